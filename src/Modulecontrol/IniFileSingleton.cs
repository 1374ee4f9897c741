/*
 * Keeps one shared set of drive-module settings in public fields and fills them from an XML file
 * when the first instance is built. Instance creates the object on first use. The constructor then
 * calls ReadFile on the relative filename, which copies the attributes of known elements into the
 * fields, or calls WriteFile to create the file from the current values when it is absent.
 * WriteFile builds the XML by string concatenation, so its element and attribute names must match
 * the ones ReadFile looks for. CanID is the only setting whose change raises an event.
 */
using log4net;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace ModuleControl
{
    class IniFileSingleton
    {
        private readonly static ILog log =
        LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Captured once at construction and used only in the log message; the relative filename is
        /// resolved against this working directory.
        /// </summary>
        private readonly string currentDir = Environment.CurrentDirectory;

        /// <summary>
        /// Handlers receive the new ID after it has been stored.
        /// </summary>
        public delegate void CanIdChangedHandler(int canId);
        
        /// <summary>
        /// A relative path, so the file that is read and written depends on the working directory;
        /// ReadFile (from the constructor) and WriteFile both use this path.
        /// </summary>
        public string filename = @"..\..\..\BELBEFENSingleModuleInitialization.xml";
        /// <summary>
        /// Read from and written as the CycleTimeMS attribute of BusConfiguration.
        /// </summary>
        public int cycleTime = 50;
        /// <summary>
        /// Backing field for CanID; ReadFile assigns it directly, so loading the file never raises
        /// CanIdChanged.
        /// </summary>
        private int canid = 16;
        public event CanIdChangedHandler CanIdChanged;
        public double gearScale = 100;
        public double gearZero = 0;
        public double gearReduction = 0;
        public string protocol = "CPRCANV2";
        public string adapterType = "PCANUSB";
        public string comPort = "COM2";
        public int baudRate = 460800;
        public double sinusSpeed = 1;
        public double sinusScale = 9;
        public double lagrangeRadius = 1;
        public double lagrangeMass = 1;

        public string FirmwareUpdateCanIDs = "";
        public string FirmwareUpdateHexFile = "";
        public string FirmwareUpdateParamFile = "";
        public int FirmwareUpdateParamSource = -1;
        public bool FirmwareUpdateCreateParamBackup = true;

        public double StandaloneModePos1 = -90;
        public double StandaloneModePos2 = 90;
        public double StandaloneModeSpeed = 30;
        public double StandaloneModeAcc = 10;
        public double StandaloneModeDelay = 0.1;

        //Singleton
        private static IniFileSingleton instance = null;
        /// <summary>
        /// Creates the object lazily, so the first access triggers the file read.
        /// </summary>
        public static IniFileSingleton Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new IniFileSingleton();
                }
                return instance;
            }
        }

        //Constructor
        public IniFileSingleton()
        {
            // Only the first object loads the file; an object created directly once instance is
            // set keeps the field defaults and does not replace instance.
            if (instance == null)
            {

                try
                {
                    log.DebugFormat("current directory: {0}", currentDir);
                    ReadFile(filename);
                }
                catch (Exception e)
                {
                    // Read errors are shown to the user and logged; fields parsed before the
                    // failure keep their new values, and the rest keep their defaults.
                    MessageBox.Show("Could not open .ini-File " + filename + ": " + e.Message);
                    log.Error(e.Message);
                }
                // Assigned even after a failed read, so Instance keeps returning this object and
                // never retries the load.
                instance = this;

            }
        }

        public int CanID
        {
            get { return canid; }
            set {
                // Setting the same value raises nothing: 16 to 16 is silent, while 16 to 17 raises
                // the event with 17.
                if(value != canid)
                {
                    canid = value;
                    // Raised after the field update, so handlers that read CanID see the new
                    // value; with no subscribers nothing is called.
                    CanIdChanged?.Invoke(canid);
                }
            }
        }

        //read file 
        public void ReadFile(String path)
        {
            if (File.Exists(path))
            {
                XmlTextReader file = new XmlTextReader(path);
                // MoveToContent places the reader on the root, and Read then visits every element
                // at any depth, so Joint0 is found even though it is nested in BusConfiguration;
                // unknown elements are ignored.
                file.MoveToContent();
                while (file.Read())
                {
                    if (file.NodeType == XmlNodeType.Element)
                    {
                        if (file.Name == "BusConfiguration")
                        {
                            protocol = file.GetAttribute("Protocol");
                            cycleTime = Int32.Parse(file.GetAttribute("CycleTimeMS"));
                            adapterType = file.GetAttribute("Type");
                            // ComPort and BaudRate are read only for RS232; for other adapters
                            // those fields keep their current values.
                            if (adapterType == "RS232")
                            {
                                comPort = file.GetAttribute("ComPort");
                                baudRate = Int32.Parse(file.GetAttribute("BaudRate"));
                            }
                        }
                        else if (file.Name == "Joint0")
                        {
                            canid = Int32.Parse(file.GetAttribute("ID"));
                            // The gear numbers use en-US both here and in WriteFile, as the protocol
                            // reads them, so "100.5" parses the same on any machine.
                            gearScale = double.Parse(file.GetAttribute("GearScale"), new CultureInfo("en-US"));
                            gearZero = double.Parse(file.GetAttribute("GearZero"), new CultureInfo("en-US"));
                            gearReduction = double.Parse(file.GetAttribute("GearReduction"), new CultureInfo("en-US"));
                        }

                        else if (file.Name == "Sinus")
                        {
                            sinusScale = double.Parse(file.GetAttribute("Scale"));
                            sinusSpeed = double.Parse(file.GetAttribute("Speed"));
                        }

                        else if (file.Name == "Lagrange")
                        {
                            // Invariant culture is used in both directions, as in WriteFile.
                            lagrangeMass = double.Parse(file.GetAttribute("Mass"), CultureInfo.InvariantCulture);
                            lagrangeRadius = double.Parse(file.GetAttribute("Radius"), CultureInfo.InvariantCulture);
                        }

                        else if (file.Name == "FirmwareUpdate")
                        {
                            // The ?? "" keeps these strings non-null when an attribute is absent.
                            FirmwareUpdateCanIDs = file.GetAttribute("MultiCanIDs") ?? "";
                            FirmwareUpdateHexFile = file.GetAttribute("HexFile") ?? "";
                            FirmwareUpdateParamFile = file.GetAttribute("ParamFile") ?? "";
                            // Accepts the "True"/"False" text that WriteFile produces; for a
                            // missing or unparsable value, TryParse stores false or 0 rather than
                            // keeping the default.
                            Boolean.TryParse(file.GetAttribute("CreateBackup"), out FirmwareUpdateCreateParamBackup);
                            Int32.TryParse(file.GetAttribute("ParamSource"), out FirmwareUpdateParamSource);
                        }

                        else if (file.Name == "StandaloneMode")
                        {
                            // As above, a missing or unparsable attribute leaves 0 in the field.
                            Double.TryParse(file.GetAttribute("Pos1"), out StandaloneModePos1);
                            Double.TryParse(file.GetAttribute("Pos2"), out StandaloneModePos2);
                            Double.TryParse(file.GetAttribute("Speed"), out StandaloneModeSpeed);
                            Double.TryParse(file.GetAttribute("Acc"), out StandaloneModeAcc);
                            Double.TryParse(file.GetAttribute("Delay"), out StandaloneModeDelay);
                        }
                    }
                }
                file.Close();
            }
            else
            {
                log.WarnFormat("Configuration file '{0}' does not exist, using default settings", path);
                // Writes the current field values, which on first construction are the defaults,
                // so the next start finds a file.
                WriteFile();
            }
        }

        //write file 
        public void WriteFile()
        {
            try
            {
                // Always writes to filename, whatever path was given to ReadFile.
                String path = filename;

                // StreamWriter replaces any existing file at this path.
                StreamWriter file = new StreamWriter(path);
                string output = "<IniFile>";
                file.WriteLine(output);
                // Commented-out sample lines; ReadFile skips comments because it matches only
                // elements.
                output = "<!--BusConfiguration Protocol=\"CPRCAN\" CycleTimeMS=\"50\" Type=\"RS232\" ComPort=\"COM15\" BaudRate=\"460800\"-->";
                file.WriteLine(output);
                output = "<!--BusConfiguration Protocol=\"CPRCANV2\" Type=\"PCANUSB\" CycleTime=\"50\"-->";
                file.WriteLine(output);
                // Any adapter type other than PCANUSB is written as RS232, e.g. COM2 at 460800
                // gives Type="RS232" ComPort="COM2" BaudRate="460800".
                if (adapterType == "PCANUSB")
                {
                    output = "<BusConfiguration Protocol=\"" + protocol + "\" CycleTimeMS=\"" + cycleTime + "\" Type=\"PCANUSB\">";
                }
                else
                {
                    output = "<BusConfiguration Protocol=\"" + protocol + "\" CycleTimeMS=\"" + cycleTime + "\" Type=\"RS232\" ComPort=\"" + comPort + "\" BaudRate=\"" + baudRate + "\">";
                }
                file.WriteLine(output);
                output = "   <Joints NrOfJoints=\"1\"/>";
                file.WriteLine(output);
                // The gear numbers are formatted with en-US to match ReadFile; the others use the
                // current culture.
                output = "   <Joint0 ID=\"" + canid + "\" GearScale=\"" + gearScale.ToString(new CultureInfo("en-US")) + "\" GearZero=\"" + gearZero.ToString(new CultureInfo("en-US")) + "\" GearReduction=\"" + gearReduction.ToString(new CultureInfo("en-US")) + "\"/>";
                file.WriteLine(output);
                output = "</BusConfiguration>";
                file.WriteLine(output);
                output = "<Sinus Speed=\"" + sinusSpeed + "\" Scale=\"" + sinusScale + "\"/>";
                file.WriteLine(output);
                output = "<Lagrange Mass=\"" + lagrangeMass.ToString(CultureInfo.InvariantCulture) + "\" Radius=\"" + lagrangeRadius.ToString(CultureInfo.InvariantCulture) + "\"/>";
                file.WriteLine(output);
                // A bool is written as "True" or "False", which Boolean.TryParse reads back.
                output = "<FirmwareUpdate MultiCanIDs=\"" + FirmwareUpdateCanIDs + "\" HexFile=\"" + FirmwareUpdateHexFile + "\" ParamFile=\"" + FirmwareUpdateParamFile + "\" CreateBackup=\"" + FirmwareUpdateCreateParamBackup + "\" ParamSource=\"" + FirmwareUpdateParamSource + "\" />";
                file.WriteLine(output);
                output = "<StandaloneMode Pos1=\"" + StandaloneModePos1 + "\" Pos2=\"" + StandaloneModePos2 + "\" Speed=\"" + StandaloneModeSpeed + "\" Acc=\"" + StandaloneModeAcc + "\" Delay=\"" + StandaloneModeDelay + "\" />";
                file.WriteLine(output);
                output = "</IniFile>";
                file.WriteLine(output);
                file.Flush();        
                file.Close();
                log.InfoFormat("Ini file written: {0}", path);
            }
            catch(Exception e)
            {
                // Write errors are only logged and are not shown to the user.
                log.ErrorFormat("Could not write ini file: {0}", e.Message);
            }
        }
    }
}
