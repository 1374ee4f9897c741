/*
 * Binds a DataGridView to a list of firmware parameters and moves that list between the grid,
 * parameter files and the connected module. objLibrary is the working list, and objLibraryBinding
 * is the grid's data source. RefreshGrid rebuilds objLibraryBinding from objLibrary in the same
 * order, so a grid row index also indexes objLibrary. Board reads and writes run on a task and
 * then marshal RefreshGrid back through the parent's DispatcherUI. Grid edits reach the entries
 * through CellStartEditing, which sets their FlagChanged. FlagRequestGridUpdate lets OnShowTab
 * skip the rebuild once the grid has been filled.
 */
using Hardware;
using Hardware.AmpParameter;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ModuleControl
{
    public class TabPageFirmwareParameterV2
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly SingleModule Parent;
        private readonly DataGridView Grid;
        public BindingList<FwParameterV2> objLibraryBinding = new BindingList<FwParameterV2>();
        public List<FwParameterV2> objLibrary = new List<FwParameterV2>();
        public bool FlagRequestGridUpdate = true;

        public TabPageFirmwareParameterV2(SingleModule p, DataGridView g)
        {
            Parent = p;
            Grid = g;
            // Columns are generated from the public properties of FwParameterV2 when the binding
            // list is set as data source, so the column indices used below follow that property
            // order.
            Grid.AutoGenerateColumns = true;
            Grid.AutoSize = true;
            Grid.AllowUserToAddRows = false;

            objLibraryBinding.Clear();
            Grid.DataSource = objLibraryBinding;

            Grid.Rows.Clear();
            Grid.RowHeadersVisible = false;
            Grid.Refresh();
            Grid.AutoSize = false;
            for (int i = 0; i < Grid.Columns.Count; i++)
            {
                Grid.Columns[i].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
                // Only columns 3 and 5 stay editable; CellStartEditing treats them as the value
                // and the download request.
                switch (i)
                {
                    case 3: continue; // readonly == false
                    case 5: continue; // readonly == false

                    default:
                        Grid.Columns[i].ReadOnly = true;
                        break;
                }
            }
        }

        public void OnShowTab()
        {
            if (FlagRequestGridUpdate)
            {
                RefreshGrid();
            }
        }

        public void LoadFile()
        {
            OpenFileDialog od = new OpenFileDialog();
            od.Filter = "FW Parameter Files (*.datcl;*.dat)|*.datcl;*.dat|CL FW Parameter Files (*.datcl)|*.datcl|DravaLix/iRC FW Parameter Files (*.dat)|*.dat|All Files (*.*)|*.*";

            // Set initial directory.
            string[] Layer = System.Windows.Forms.Application.StartupPath.Split('\\');
            string dataFolder = "";
            // Drops the last three path segments and appends DataParameter. For example, a startup
            // path of C:\a\b\bin\Debug splits into five parts, keeps C: and a, and gives
            // C:\a\DataParameter\. With three or fewer segments the loop does not run, and the
            // folder is the relative DataParameter\.
            for (int i = 0; i < (Layer.Length - 3); i++)
            {
                dataFolder += Layer[i];
                dataFolder += "\\";
            }
            dataFolder += "DataParameter\\";
            od.InitialDirectory = dataFolder;
            od.RestoreDirectory = true;
            if (od.ShowDialog() == DialogResult.OK)
            {
                string filepath = od.FileName;
                log.InfoFormat("Loading parameter set from {0}...", filepath);
                // The file contents replace the whole list, and RefreshGrid is called directly
                // because the dialog runs on the UI thread.
                objLibrary.Clear();
                objLibrary.InsertRange(0, ParameterFileClosedLoop.ReadParameterFile(filepath));
                RefreshGrid();
            }
            else
                log.ErrorFormat("No FW Parameter file chosen...");
        }

        public void SaveFile()
        {
            SaveFileDialog od = new SaveFileDialog();
            od.Filter = "CL FW Parameter Files (*.datcl)|*.datcl|All Files (*.*)|*.*";

            // Set initial directory.
            string[] Layer = System.Windows.Forms.Application.StartupPath.Split('\\');
            string dataFolder = "";
            for (int i = 0; i < (Layer.Length - 3); i++)
            {
                dataFolder += Layer[i];
                dataFolder += "\\";
            }
            dataFolder += "DataParameter\\";
            od.InitialDirectory = dataFolder;
            od.RestoreDirectory = true;
            if (od.ShowDialog() == DialogResult.OK)
            {
                string filepath = od.FileName;
                log.InfoFormat("Saving parameter set as {0}...", filepath);
                ParameterFileClosedLoop.WriteParameterFile(1, ref filepath, objLibrary);

                // Goes through DispatcherUI like the board operations, so the grid is rebuilt on
                // the UI thread.
                Parent.DispatcherUI.Invoke(new System.Action(() =>
                {
                    RefreshGrid();
                }));
            }
            else
                log.ErrorFormat("No FW Parameter file chosen...");
        }

        public void LoadFromBoard()
        {
            // Without an interface no task is started.
            if (null == Parent.itf)
            {
                log.Error("Cannot Load, not connected!");
                return;
            }

            Task.Factory.StartNew(() =>
            {
                // get ParameterInterface
                IParameterInterface pif = ParameterInterface.GetParameterInterface(Parent.itf, 2); 

                // Only the first joint's message ID is used, so a single module is read.
                int AmpAdr = Parent.itf.joints[0].messageID;

                log.InfoFormat("Starting to read firmware parameters from module with ID 0x{0}", AmpAdr.ToString("X2"));
                try
                {
                    // get Version
                    (uint major_num, uint minor_num, uint bug_num) fw_version = Parent.itf.GetFWVersion(AmpAdr);
                    log.InfoFormat(string.Format("FW version: v{0}.{1}.{2}", fw_version.major_num, fw_version.minor_num, fw_version.bug_num));

                    // create temp set with correct version and empty parameter list
                    AmpParameterSet tempSet = new AmpParameterSet(fw_version, null);
                    // read from Adr into tempSet
                    pif.ReadFromJoint(AmpAdr, ref tempSet);
                    // objLibrary is replaced only after the read returns, so a failed read leaves
                    // the previous list in place.
                    objLibrary.Clear();
                    objLibrary.InsertRange(0, tempSet.objLibrary);
                    foreach (FwParameterV2 updatedPar in objLibrary)
                    {
                        // The values now match the board, so no entry counts as changed.
                        updatedPar.FlagChanged = false;
                    }
                }
                catch (Exception error)
                {
                    string AmpAdrText = AmpAdr.ToString("X2");
                    System.Windows.Forms.MessageBox.Show(error.Message, "Could not load parameter from module (CAN id 0x" + AmpAdrText + ")", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // Runs after both success and failure, so the grid always reflects objLibrary
                // after a load attempt.
                Parent.DispatcherUI.Invoke(new System.Action(() =>
                {
                    RefreshGrid();
                }));

            });
        }

        public void SaveChangesOnBoard(bool changedOnly)
        {
            if (null == Parent.itf)
            {
                log.Error("Cannot Save, not connected!");
                return;
            }
            Task.Factory.StartNew(() =>
            {
                // get ParameterInterface
                IParameterInterface pif = ParameterInterface.GetParameterInterface(Parent.itf, 2); 

                int AmpAdr = 0;
                log.Info("");

                AmpAdr = Parent.itf.joints[0].messageID;

                log.InfoFormat("Starting to write selected Firmware parameters to module with ID 0x{0}", AmpAdr.ToString("X2"));

                Dictionary<int, AmpParameterSet> workingSet = new Dictionary<int, AmpParameterSet>();
                try
                {
                    (uint major_num, uint minor_num, uint bug_num) fw_version = AmpParameterSet.GetVersionFromParmList(objLibrary);
                    // The dictionary holds one entry, keyed by the first joint's address, and
                    // changedOnly is passed on with it to WriteToJoints.
                    workingSet.Add(AmpAdr, new AmpParameterSet(fw_version, objLibrary));
                }
                catch (Exception error)
                {
                    string AmpAdrText = AmpAdr.ToString("X2");
                    System.Windows.Forms.MessageBox.Show(error.Message, "Could not save parameter to module (ID:0x" + AmpAdrText + ")" , MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // write parameters
                pif.WriteToJoints(workingSet, changedOnly);

                Parent.DispatcherUI.Invoke(new System.Action(() =>
                {
                    RefreshGrid();
                }));

            });
        }

        public void CellStartEditing(int row, int col)
        {
            // With an empty list no row exists, so the row index would be out of range for both
            // lists.
            if (objLibrary.Count == 0)
            {
                return;
            }

            // Starting an edit of the value column marks the row changed before any value is
            // committed.
            if (col == 3) // Value
            {
                objLibraryBinding[row].FlagChanged = true;
                objLibrary[row].FlagChanged = true;
            }
            if (col == 5) // ReqDownload
            {
                // Copies the download request flag held by the grid row into the objLibrary entry
                // at the same index.
                objLibrary[row].FlagChanged = objLibraryBinding[row].FlagChanged;
            }
            Grid.Refresh();
        }

        private void RefreshGrid()
        {
            // Current cell and first visible row are saved before the rows are cleared, so they
            // can be restored after the rebuild.
            bool flagReselectCell = false;
            int selectedRow = 0, selectedCol = 0, firstRow = 0;
            if (Grid.CurrentCell != null)
            {
                firstRow = Grid.FirstDisplayedCell.RowIndex;
                selectedRow = Grid.CurrentCell.RowIndex;
                selectedCol = Grid.CurrentCell.ColumnIndex;
                flagReselectCell = true;
            }

            Grid.Rows.Clear();
            objLibraryBinding.Clear();
            foreach (FwParameterV2 par in objLibrary)
            {
                // Appending at Count keeps objLibrary order, which CellStartEditing relies on to
                // match row indices.
                objLibraryBinding.Insert(objLibraryBinding.Count, par);

            }
            Grid.Refresh();
            if (flagReselectCell)
            {
                // Restores the selection only if it still fits. With a new list of 20 rows, a
                // saved row of 35 is dropped. A saved row of 10 with a first visible row of 30
                // selects row 10 and scrolls to Math.Min(30, 19) = 19.
                if (selectedRow < Grid.Rows.Count && selectedCol < Grid.Columns.Count)
                {
                    Grid.CurrentCell = Grid.Rows[selectedRow].Cells[selectedCol];
                    Grid.FirstDisplayedScrollingRowIndex = Math.Min(firstRow, Grid.Rows.Count - 1);
                }
            }

            // The grid is now current, so OnShowTab skips rebuilding it.
            FlagRequestGridUpdate = false;
        }
    }
}
