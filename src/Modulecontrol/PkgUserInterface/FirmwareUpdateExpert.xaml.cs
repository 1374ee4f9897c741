/*
 * Sends bootloader commands to the module at one CAN ID: restart into the bootloader, proceed to
 * the target, read the device ID, erase, and write firmware. Each button starts its command on a
 * new background thread, so the window stays responsive while the protocol waits on the bus. The
 * protocol and the updater are supplied by the caller and shared by every button. Firmware writes
 * are tracked in one thread field, so a second write cannot start while one is still running.
 */
using ModuleControl.PkgHardware;
using ModuleControl.PkgHardware.CAN;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace ModuleControl.PkgUserInterface
{
    /// <summary>
    /// Interaktionslogik für FirmwareUpdateExpert.xaml
    /// </summary>
    public partial class FirmwareUpdateExpert : Window
    {
        private Hardware.HardwareProtocolCANV2 protocol;
        private FWUpdate Updater = null;
        /// <summary>
        /// Holds the most recent firmware write thread so that bWriteFWe_Click can tell whether a
        /// write is still in progress.
        /// </summary>
        private Thread WriteToController;
        /// <summary>
        /// Target of every command; the constructor always replaces this default with the caller's
        /// ID.
        /// </summary>
        private int canID = 0x10;
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public FirmwareUpdateExpert(int canID, FWUpdate updater, Hardware.HardwareProtocolCANV2 p_protocol)
        {
            protocol = p_protocol;
            InitializeComponent();
            this.canID = canID;
            this.Updater = updater;
        }

        private void bRestart_Click(object sender, RoutedEventArgs e)
        {
            Thread t = new Thread(() =>
            {
                protocol.RestartDevice(canID, Hardware.HardwareProtocolCANV2.RESTART_STATE.RESTART_COMPLETED_BOOTLOADER);
            });
            t.Start();
        }

        private void bProceed_Click(object sender, RoutedEventArgs e)
        {
			Thread t = new Thread(() =>
			{
                protocol.ProceedToTarget(canID);
            });
            t.Start();
        }

        private void bReadDeviceID_Click(object sender, RoutedEventArgs e)
        {
            bool dummy;
			Thread t = new Thread(() =>
			{
				protocol.GetDeviceID(canID, out dummy, false, 0.3);
            });
			t.Start();
        }

        private void bErase_Click(object sender, RoutedEventArgs e)
        {
            log.Info("Erasing Firmware");

			Thread t = new Thread(() =>
			{
                protocol.EraseDevice(canID);
            });
            t.Start();
        }

        private void bWriteFWe_Click(object sender, RoutedEventArgs e)
        {
            // The hex file is chosen from the texts of the processor and product combo boxes; a
            // null result means no file matched, and nothing is written.
            HexFile hex = Updater.selectHexFromString(cProcessorSelector.Text, cProductSelector.Text);
            if (hex != null)
            {
                // A write starts only when none has run yet or the previous one has stopped; in
                // any other state the click only logs an error.
                if (WriteToController == null || WriteToController.ThreadState == System.Threading.ThreadState.Stopped)
                {
                    WriteToController = new Thread(() =>
                    {
                        Updater.WriteToController(canID, hex);
                    });
                    WriteToController.Start();
                }
                else
                {
                    log.Error("Allready writing!.");
                }
            }
            else
                log.Error("Could not write FW, no Hex specified.");
        }
    }
}
