/*
 * The firmware update tab of the main window. It keeps its choices in IniFileSingleton's
 * FirmwareUpdate settings: the CAN IDs to update (picked in MultiAxisCanIdSelectorWindow), the
 * firmware file (.hex or .fw), whether the parameters are backed up first, where the parameters
 * written after the update come from (ParamSource 0 the backup, 1 the parameter file, otherwise
 * none) and the parameter file. Update runs on a worker thread and updates each module with
 * FWUpdate, showing its progress in SingleModule.bootloader_status and the log. After
 * activateExpertMode an Expert button opens FirmwareUpdateExpert for the first selected ID.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Hardware;
using Hardware.AmpParameter;
using ModuleControl.PkgHardware.CAN;

namespace ModuleControl.PkgUserInterface
{
    public partial class FirmwareUpdateTab : UserControl
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Null until Initialize has run; Settings_Changed checks it so that change events raised
        /// while Initialize fills the controls save nothing.
        /// </summary>
        private SingleModule module;

        public FirmwareUpdateTab()
        {
            InitializeComponent();
        }

        public void Initialize(SingleModule singleModule)
        {
            IniFileSingleton ini = IniFileSingleton.Instance;
            tbCanIds.Text = ini.FirmwareUpdateCanIDs;
            tbFirmwareFile.Text = ini.FirmwareUpdateHexFile;
            tbParamFile.Text = ini.FirmwareUpdateParamFile;
            cbBackup.IsChecked = ini.FirmwareUpdateCreateParamBackup;
            // Sources 0 and 1 map to the same combo index; anything else shows index 2, none. For
            // example a stored -1 gives index 2, and Settings_Changed writes index 2 back as -1.
            cbParamSource.SelectedIndex = ini.FirmwareUpdateParamSource >= 0 && ini.FirmwareUpdateParamSource < 2 ? ini.FirmwareUpdateParamSource : 2;
            // set last: filling the controls above must not save them half filled
            module = singleModule;
        }

        public void activateExpertMode()
        {
            bExpert.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Every change rewrites all five settings and the ini file, not just the one that changed.
        /// </summary>
        private void Settings_Changed(object sender, RoutedEventArgs e)
        {
            if (module == null)
                return;
            IniFileSingleton ini = IniFileSingleton.Instance;
            ini.FirmwareUpdateCanIDs = tbCanIds.Text;
            ini.FirmwareUpdateHexFile = tbFirmwareFile.Text;
            ini.FirmwareUpdateParamFile = tbParamFile.Text;
            ini.FirmwareUpdateCreateParamBackup = cbBackup.IsChecked == true;
            ini.FirmwareUpdateParamSource = cbParamSource.SelectedIndex < 2 ? cbParamSource.SelectedIndex : -1;
            ini.WriteFile();
        }

        private void bSelectCanIds_Click(object sender, RoutedEventArgs e)
        {
            MultiAxisCanIdSelectorWindow window = new MultiAxisCanIdSelectorWindow(tbCanIds.Text);
            // The ID text is replaced and saved only when the selector returns true; on cancel the
            // old selection stays.
            if (window.ShowDialog() == true)
            {
                tbCanIds.Text = window.GetAxesString();
                Settings_Changed(sender, e);
            }
        }

        private void bBrowseFirmware_Click(object sender, RoutedEventArgs e)
        {
            Browse(tbFirmwareFile, "Firmware (*.hex;*.fw)|*.hex;*.fw");
            // Runs even when the file dialog was cancelled; it then just writes the unchanged
            // values again.
            Settings_Changed(sender, e);
        }

        private void bBrowseParamFile_Click(object sender, RoutedEventArgs e)
        {
            Browse(tbParamFile, "Parameter file (*.dat;*.xml)|*.dat;*.xml|All files (*.*)|*.*");
            Settings_Changed(sender, e);
        }

        private static void Browse(TextBox target, string filter)
        {
            // The dialog opens on the current path, and the text box is left as it was when the
            // user cancels.
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog { Filter = filter, FileName = target.Text };
            if (dialog.ShowDialog() == true)
            {
                target.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// The protocol of the main window with the firmware file loaded; null (logged) when not
        /// connected or the file cannot be read.
        /// </summary>
        private FWUpdate CreateUpdater()
        {
            // Each call builds a new FWUpdate and reads the firmware file again, so a file changed
            // on disk since the last click is picked up.
            if (module.itf == null || !module.itf.GetConnectionStatus())
            {
                log.Error("Firmware update: not connected");
                return null;
            }
            FWUpdate updater = new FWUpdate(module.itf);
            if (!updater.UpdateFile.ReadFile(tbFirmwareFile.Text))
            {
                log.ErrorFormat("Firmware update: could not load firmware file \"{0}\"", tbFirmwareFile.Text);
                return null;
            }
            return updater;
        }

        private void bExpert_Click(object sender, RoutedEventArgs e)
        {
            int[] ids = MultiAxisCanIdSelector.ParseCanIdString(tbCanIds.Text, out _);
            FWUpdate updater = CreateUpdater();
            if (updater != null)
            {
                // With no parsable ID in the text, the expert window opens for the ini file's
                // CanID.
                new FirmwareUpdateExpert(ids.Length > 0 ? ids[0] : IniFileSingleton.Instance.CanID, updater, module.itf).Show();
            }
        }

        private void bUpdate_Click(object sender, RoutedEventArgs e)
        {
            int[] ids = MultiAxisCanIdSelector.ParseCanIdString(tbCanIds.Text, out _);
            if (ids.Length == 0)
            {
                log.Error("Firmware update: no CAN ID selected");
                return;
            }
            FWUpdate updater = CreateUpdater();
            if (updater == null)
                return;
            // The settings are read from the controls here on the UI thread, because the worker
            // below must not touch WPF controls.
            bool backup = cbBackup.IsChecked == true;
            int source = cbParamSource.SelectedIndex;
            string paramFile = tbParamFile.Text;
            HardwareProtocolCANV2 itf = module.itf;

            bUpdate.IsEnabled = false;
            module.BlockUI(true);
            // Modules are updated one after another in the order of ids; UpdateModule catches its
            // own failures, so one failed module does not stop the rest. The summary reads, for
            // example, 2 of 3 module(s) updated.
            Task.Run(() =>
            {
                int updated = 0;
                foreach (int id in ids)
                {
                    if (UpdateModule(updater, itf, id, backup, source, paramFile))
                        updated++;
                }
                module.bootloader_status = $"Firmware update: {updated} of {ids.Length} module(s) updated";
                log.Info(module.bootloader_status);
                module.BlockUI(false);
                // The button belongs to the UI thread, so it is re-enabled through the dispatcher.
                Dispatcher.Invoke(() => bUpdate.IsEnabled = true);
            });
        }

        /// <summary>
        /// Steps per module: check the parameter file, back up or read the parameters, pick the
        /// firmware, write it, then write parameters back. Any step that fails throws into the
        /// catch below, so the later steps are skipped; returns true only when every step got
        /// through.
        /// </summary>
        private bool UpdateModule(FWUpdate updater, HardwareProtocolCANV2 itf, int id, bool backup, int source, string paramFile)
        {
            IParameterInterface pif = ParameterInterface.GetParameterInterface(itf, 2);
            try
            {
                Dictionary<int, AmpParameterSet> saved = null;
                Dictionary<int, AmpParameterSet> fromFile = null;
                if (source == 1)
                {
                    // read before the firmware is written, so a wrong file stops the update first
                    pif.ReadFromFile(paramFile, out fromFile);
                    // The file must hold an entry for this ID; otherwise the update stops here
                    // before anything on the module has changed.
                    if (!fromFile.ContainsKey(id))
                        throw new Exception($"the parameter file holds no parameters for 0x{id:X2}");
                }
                // The parameters are read from the running firmware, whose version builds the set,
                // so the backup and source 0 hold the values from before the update.
                if (backup || source == 0)
                {
                    module.bootloader_status = $"0x{id:X2}: reading parameters";
                    AmpParameterSet set = new AmpParameterSet(itf.GetFWVersion(id), null);
                    if (!pif.ReadFromJoint(id, ref set))
                        throw new Exception("could not read the parameters");
                    // The dictionary holds only this ID, so the later WriteToJoints touches just
                    // this module.
                    saved = new Dictionary<int, AmpParameterSet> { { id, set } };
                    string backupFile = "";
                    pif.WriteToFile(ref backupFile, saved, false);
                }

                // a .hex file serves every module; a .fw file holds one firmware per product and processor
                HexFile hex;
                // Contains takes product then processor, selectHexFromString processor then
                // product; both calls here ask for product Generic with processor HEX.
                if (updater.UpdateFile.Contains("Generic", "HEX"))
                {
                    hex = updater.selectHexFromString("HEX", "Generic");
                }
                else
                {
                    // An unknown product code gives "unknown product", which matches no firmware,
                    // so hex stays null and the update stops below.
                    string product = ProductCodeDictionary.getProductName(itf.GetProductCode(id));
                    string processor = itf.GetDeviceID(id, out bool inBootloader, true);
                    hex = updater.selectHexFromString(processor, product);
                }
                if (hex == null)
                    throw new Exception("the firmware file holds no firmware for this module");

                module.bootloader_status = $"0x{id:X2}: writing firmware";
                // WriteToController logs its own error and returns false; turning that into an
                // exception here sets the failed status in the catch.
                if (!updater.WriteToController(id, hex))
                    throw new Exception("the firmware could not be written");

                if (source == 1)
                    saved = new Dictionary<int, AmpParameterSet> { { id, fromFile[id] } };

                // Source 0 writes back what was read before the update, source 1 what came from
                // the file; with any other source no parameters are written.
                if (source == 0 || source == 1)
                {
                    module.bootloader_status = $"0x{id:X2}: writing parameters";
                    // the module starts its new firmware before it takes parameters
                    System.Threading.Thread.Sleep(2000);
                    if (!pif.WriteToJoints(saved))
                        throw new Exception("the parameters could not be written");
                }
                log.InfoFormat("Firmware update of 0x{0:X2} done", id);
                return true;
            }
            catch (Exception ex)
            {
                // Returns false, so bUpdate_Click counts only the modules that succeeded.
                module.bootloader_status = $"0x{id:X2}: firmware update failed";
                log.ErrorFormat("Firmware update of 0x{0:X2} failed: {1}", id, ex.Message);
                return false;
            }
        }
    }
}
