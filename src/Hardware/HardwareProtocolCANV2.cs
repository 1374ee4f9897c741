/*
 * Drives joint motor modules over the CAN interface held in the static hwInterface. Init reads the
 * joint table from XML, Connect creates the interface, and each SetJoints, SetVelocity, SetTorque
 * or SetPWM call sends one setpoint frame per joint to its base ID, then decodes that joint's
 * newest status frame from base ID + 1. Other replies use fixed offsets: +2 events and acks, +3
 * temperatures, +5 forces. flagAllMotorsEnabled gates every setpoint and is set only while every
 * joint's error code is zero. Bootloader routines install a temporary receive handler, send
 * a request and poll until the handler reports or a timeout passes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using AmpIO;
using Hardware.AmpParameter;
using log4net;
using ModuleControl;
using ModuleControl.PkgHardware.FWUpdate;

namespace Hardware
{
    public class HardwareProtocolCANV2 : HardwareProtocol
    {
        // Problem: sort of singleton used with model view paradigm, so better make this a static variable.
        public static HardwareInterface hwInterface { get; private set; }

        /// <summary>
        /// Messages from this class are tagged with this type.
        /// </summary>
        public static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Digital output byte per joint, built bit by bit in SetIO and sent as byte 7 of each
        /// SetJoints frame; ResetError and EnableMotor clear it. Its 16 slots limit joint indices
        /// to 0..15.
        /// </summary>
        private int[] dOutSoll = new int[16];
        /// <summary>
        /// GetFrequency returns this while connected; it is only ever set to 0.
        /// </summary>
        private double frequency;

        /// <summary>
        /// Thirty text slots per direction printed side by side by DumpCANMessages, together with
        /// the two counters below.
        /// </summary>
        private string[] dumpOut = new string[30];
        private string[] dumpIn = new string[30];
        private int dumpOutCnt;
        private int dumpInCnt;

        // Values for DRALATRA
        // from BoardIO
        public jointData[] joints;
        private double[,] biasBuffer = new double[50, 6];

        /// <summary>
        /// Rolling byte put into every setpoint frame; it is shared by all joints and modes, so
        /// consecutive frames carry consecutive values and it wraps from 255 to 0.
        /// </summary>
        private byte timeStamp;
        /// <summary>
        /// Counts setpoint cycles; the cyclic methods reset it and read temperatures once it
        /// exceeds 100, i.e. on every 101st call.
        /// </summary>
        private int slowCnt;

        /// <summary>
        /// Ten slots, but the constructor creates only the first eight, and SetJoints uses entries
        /// 0..nrOfJoints-1, so that path needs nrOfJoints of 8 or fewer.
        /// </summary>
        private DataTypes.FilterAverage[] inputFilter = new DataTypes.FilterAverage[10];
        /// <summary>
        /// Optional CSV writers; each is written only when not null, and Disconnect flushes and
        /// closes whichever are open.
        /// </summary>
        private StreamWriter linearError;
        private StreamWriter currentDump;
        private StreamWriter dump;
        /// <summary>
        /// Gate for all setpoints: while false, SetJoints commands the measured position,
        /// SetVelocity, SetTorque and SetPWM send zero, and SetIO does nothing. Connect, Disconnect
        /// and GetError clear it; the cyclic methods set it once no joint reports an error.
        /// </summary>
        private bool flagAllMotorsEnabled;
        /// <summary>
        /// Last status text from GetError, kept so the same status is logged only once.
        /// </summary>
        private string lastStatus;
        /// <summary>
        /// Cleared by Init; while true, every setpoint method returns before sending or reading
        /// anything.
        /// </summary>
        private bool flagStopTransmittsion;
        /// <summary>
        /// Limits logging of the interface state to one message per outage; any fresh status frame
        /// clears it again.
        /// </summary>
        private bool flagWroteErrorOnce;
        /// <summary>
        /// Multiplier applied to the raw signed 16-bit current from each status frame.
        /// </summary>
        private double currentScale = 1.0;
        /// <summary>
        /// Counts callbacks for frames with ID 0x60 or above.
        /// </summary>
        private int callbackCnt;

        public delegate void ConnectionStatusHandler(bool connected);

        /// <summary>
        /// Raised with hwInterface.IsConnected whenever the active interface reports a connection
        /// change, via HwInterface_ConnectionStatusChanged.
        /// </summary>
        public event ConnectionStatusHandler ConnectionStatusChanged;

        private bool flagWriteLinearError;
        private StreamWriter currValues;
        private StreamWriter specialValues;
        /// <summary>
        /// When set, SetJoints writes one line to absEncValues every cntAbsEncLogMax + 1 cycles (21
        /// with the default of 20); absEncValues must be opened before this flag is set.
        /// </summary>
        public bool flagAbsEncLog;
        private StreamWriter absEncValues;
        public int cntAbsEncLog;
        public int cntAbsEncLogMax = 20;

        /// <summary>
        /// Nominal control period; SetVelocity's factor 20 and SetJoints' 0.050 divisor both assume
        /// 50 ms.
        /// </summary>
        private long cycleTime = 50; // time in ms
        /// <summary>
        /// Age limit for status frames, in 100 ns ticks; the initial 500000 is 50 ms, and
        /// SetInterfaceCAN/CRI recompute it as 5 × 50 × 10000 = 2,500,000 ticks, i.e. 250 ms.
        /// </summary>
        private long cycleTimeInTics = 500000; // time in 100ns

        /// <summary>
        /// Holds the erase handshake between EraseDevice, which polls state, and OnCanMessage,
        /// which the interface calls for every received frame.
        /// </summary>
        private sealed class EraseCallbackState
        {
            public int canId;
            public ERASE_STATE state;
            public byte[] can_msg_erase_request2;
            public int length;
            public int pages_erased;

            internal void OnCanMessage(int canMsgId, int can_length, byte[] can_data, long time)
            {
                // Only frames on the module's reply ID (base + 2) take part in the handshake.
                if (canMsgId == this.canId + 2)
                {
                    // First acknowledgement: accepted only in the REQUESTED state, so a repeated
                    // ack does not send the second erase frame twice; that frame is sent straight
                    // from the callback.
                    if (can_data[0] == 6 && can_data[1] == 0x00 && can_data[2] == 0xB0 && can_data[3] == 0x10 && this.state == ERASE_STATE.ERASE_STATE_REQUESTED)
                    {
                        this.state = ERASE_STATE.ERASE_STATE_REQUEST_ACK1;
                        // send second erase command
                        HardwareProtocolCANV2.hwInterface.WriteCAN(this.canId, this.can_msg_erase_request2, this.length, false);
                    }
                    // Completion frame; it is accepted in any state, and bytes 4–5 give the erased
                    // page count big-endian, e.g. 0x01, 0x20 → 288.
                    if (can_data[0] == 6 && can_data[1] == 0x00 && can_data[2] == 0xB0 && can_data[3] == 0x80 && can_data[6] == 0 && can_data[7] == 0)
                    {
                        this.state = ERASE_STATE.ERASED;
                        this.pages_erased = can_data[4] << 8 | can_data[5];
                    }
                }
            }
        }


        /// <summary>
        /// Zeroes the bias buffer, creates averaging filters for the first eight joints, and opens
        /// linearError.csv only when flagWriteLinearError is already true at construction.
        /// </summary>
        public HardwareProtocolCANV2()
            : base()
        {
            this.frequency = 0;
            for (int i = 0; i < 50; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    this.biasBuffer[i, j] = 0.0;
                }
            }
            for (int i = 0; i < 8; i++)
            {
                this.inputFilter[i] = new DataTypes.FilterAverage(10);
            }

            if (flagWriteLinearError)
            {
                linearError = new StreamWriter("linearError.csv");
            }
        }

        /// <summary>
        /// Reads the newest frame on base + 5 of each joint; both outputs are zeroed first and
        /// filled only when byte 0 is 48. Both arrays need at least nrOfJoints slots.
        /// </summary>
        public override void GetForces(ref double[] forces, ref double[] offsets)
        {
            byte[] canData = new byte[8];

            for (int i = 0; i < nrOfJoints; i++)
            {
                int receivedLength = 0;
                long time = 0;
                hwInterface.GetLastMessage(joints[i].messageID + 5, ref canData, ref receivedLength, ref time);

                forces[i] = 0;
                offsets[i] = 0;

                if (canData[0] == 48)
                {
                    // Force is a 32-bit big-endian value in bytes 1–4 scaled by 1/1000, e.g. raw
                    // 2500 → 2.5.
                    int x = canData[1] << 24 | canData[2] << 16 | canData[3] << 8 | canData[4];
                    forces[i] = x/1000.0;
                    // Offset is a 24-bit two's-complement value in bytes 5–7, sign-extended from
                    // bit 7 of byte 5: 0xFF, 0xFF, 0xFE → -2, while 0x00, 0x01, 0x00 → 256.
                    int y = ((canData[5] & 0x80) != 0 ? unchecked((int)0xff000000) : 0) | (canData[5] << 16) | (canData[6] << 8) | canData[7];
                    offsets[i] = y;
                }
            }
        }

        // response to incoming message
        public void CallbackDataReceived(int id, int length, byte[] data, long time)
        {

            // Runs on the interface's receive path for every frame. Only joint 0's reply ID (base
            // + 2) is decoded here, by byte 0: 6 event, 7 bootloader error, 0xAE raw encoder
            // frame, 0xE0 extended errors, 0xEF encoder position.
            if (id == joints[0].messageID + 2)
            {
                if (data[0] == 6)
                {
                    // Event code from bytes 2–3 and argument from bytes 4–5, both big-endian; e.g.
                    // bytes 0x00, 0x88 select the index message.
                    int syncCode = 256 * data[2] + data[3];
                    int nr = 256 * data[4] + data[5];

                    if (syncCode == 0x88)
                    {
                        log.InfoFormat("Found Index at {0}", nr);
                    }

                    if (syncCode == 0x89)
                    {
                        log.InfoFormat("Found Index Inline at {0}", nr);
                    }

                    if (syncCode == 0xa0)
                    {
                        log.InfoFormat("Stator Index Calibration started {0}", nr);
                    }

                    if (syncCode == 0xa1)
                    {
                        log.InfoFormat("Stator Index Calibration search motion started {0}", nr);
                    }

                    if (syncCode == 0xa2)
                    {
                        log.InfoFormat("Stator Index Calibration value found {0}", nr);
                    }

                    if (syncCode == 0xa3)
                    {
                        log.InfoFormat("Stator Index Calibration finished {0}", nr);
                    }
                    // The same 0xB080 code that EraseCallbackState treats as erase completion,
                    // with the page count in bytes 4–5.
                    if (syncCode == 0xB080)
                    {
                        log.InfoFormat("Bootloader: {0} pages erased", nr);
                    }
                }
                else if (data[0] == 7)
                {
                    // Bootloader error frame: code in bytes 2–3, page in 4–5, count in 6–7.
                    int syncCode = 256 * data[2] + data[3];
                    int memPage = 256 * data[4] + data[5];
                    int numErrors = 256 * data[6] + data[7];

                    if (syncCode == 0xB004)
                    {
                        log.ErrorFormat("Bootloader ERROR: page at 0x{0} with {1} errors", memPage.ToString("X"), numErrors);
                    }

                    if (syncCode == 0xB005)
                    {
                        // For this code the logged address is taken from bytes 6–7.
                        log.ErrorFormat("Bootloader ERROR: trying to write in forbidden area at 0x{0}", numErrors.ToString("X"));
                    }
                }
                else if (data[0] == 0xAE)
                {
                    handleRebelEncoder(id, data, length);
                }
                else if (data[0] == 0xE0)
                {
                    // Extended error bytes 1–4 are stored for joint 0 unchanged; DecodeErrorCode
                    // does not look at them.
                    joints[0].Motor_Ext_Error = data[1];
                    joints[0].ADC_Ext_Error = data[2];
                    joints[0].REBELENC_Ext_Error = data[3];
                    joints[0].CONTROLLER_Ext_Error = data[4];
                }
                else if (data[0] == 0xEF)
                {
                    int position = 0;

                    // Position is 32-bit big-endian in bytes 4–7 and stored divided by 100, e.g.
                    // raw 12345 → 123.45.
                    position = data[4] << 24 | data[5] << 16 | data[6] << 8 | data[7];

                    // When specialValues is open, each frame adds a line pairing this reading with
                    // joint 0's position; byte 3 other than 0x7E writes -1 instead of the reading.
                    if (specialValues != null)
                    {
                        if (data[3] == 0x7E)
                        {
                            specialValues.WriteLine("{0} ; {1}", position / 100.0, joints[0].Position);
                        }
                        else
                        {
                            specialValues.WriteLine("{0} ; {1}", -1.0, joints[0].Position);
                        }
                    }

                    joints[0].RebelEncoderPos = position/100.0;
                    // Toggled on every such frame so a reader can tell new frames are arriving
                    // even if the value repeats.
                    joints[0].RebelHeartbeat = !joints[0].RebelHeartbeat;
                }
            }

            // Applies to every ID from 0x60 up, including the reply ID handled above, so one frame
            // can update both places.
            if (id >= 0x60)
            {
                callbackCnt++;
                // Each 16-bit value is built in a short from two bytes; a high byte of 0x80 or
                // more gives a negative value, e.g. 0xFF, 0xFF → -1.
                short value1 = 0;
                value1 += data[2];
                value1 <<= 8;
                value1 += data[3];

                short firstArgument = 0;
                firstArgument += data[4];
                firstArgument <<= 8;
                firstArgument += data[5];

                short secondArgument = 0;
                secondArgument += data[6];
                secondArgument <<= 8;
                secondArgument += data[7];

                // Integer products divided by 100 with truncation: value1 200 and first argument
                // 50 give 100; GetSpecialValues returns these.
                joints[0].value1 = (value1 * firstArgument) / 100;
                joints[0].value2 = (value1 * secondArgument) / 100;


            }

            // common start message for all modules

            if (length == 8 && data[0] == 1 && data[1] == 2 && data[2] == 3 && data[3] == 4)
            {
                // Start-up frame from any module: bytes 0–3 are 1, 2, 3, 4, byte 4 holds
                // reset-cause bits, byte 5 the hardware ID, bytes 6–7 the version. For example,
                // flags 0x03 produce " BOR POR".
                byte resetFlags = data[4];
                string resetflags = "";

                if (resetFlags == 0) resetflags = "none";
                else
                {
                    if ((resetFlags & 0x01) != 0)
                    {
                        resetflags = resetflags + " BOR";
                    }
                    if ((resetFlags & 0x02) != 0)
                    {
                        resetflags = resetflags + " POR";
                    }
                    if ((resetFlags & 0x04) != 0)
                    {
                        resetflags = resetflags + " IDLE";
                    }
                    if ((resetFlags & 0x08) != 0)
                    {
                        resetflags = resetflags + " WDTO";
                    }
                    if ((resetFlags & 0x10) != 0)
                    {
                        resetflags = resetflags + " SWR";
                    }
                    if ((resetFlags & 0x20) != 0)
                    {
                        resetflags = resetflags + " EXTR";
                    }
                    if ((resetFlags & 0x40) != 0)
                    {
                        resetflags = resetflags + " IOPUWR";
                    }
                    if ((resetFlags & 0x80) != 0)
                    {
                        resetflags = resetflags + " TRAPR";
                    }
                    // Drops the leading space added before the first flag name.
                    if (resetflags.Length > 1)
                        resetflags = resetflags.Substring(1);
                }

                byte hwId = data[5];
                string hwName = ProductCodeDictionary.getProductName(hwId);
                // IDs unknown to ProductCodeDictionary are shown as hex, e.g. 0x2A.
                if (hwName == ProductCodeDictionary.getDefaultReturn())
                {
                    hwName = "0x" + hwId.ToString("X2");
                }

                uint majorVersionNr = data[6];
                uint minorVersionNr = data[7];

                // The logged ID is the received ID minus 2, the base ID when the frame came on the
                // reply channel.
                log.Info($"CAN start up message: 0x{id - 0x02:X} {resetflags} HW: {hwName} Version: {majorVersionNr}.{minorVersionNr}");
            }
        }

        /// <summary>
        /// Reads parameter 0 on page 1 through the version-2 parameter interface and hands the raw
        /// word to FwParameterV2.ParseVersion. Any failure, including the cast to
        /// ParameterVer2ObjectLibrary, is rethrown with the CAN ID in the message.
        /// </summary>
        public (uint, uint, uint) GetFWVersion(int canId)
        {
            IParameterInterface paramIface = ParameterInterface.GetParameterInterface(this, 2);

            uint paramId = 0;
            uint pageID = 1;

            uint paramData;
            try 
            { 
                paramData = (uint)((ParameterVer2ObjectLibrary)paramIface).ReadFromJoint(
                    canId, paramId, pageID); 
            } catch (Exception e)
            {
                throw new Exception($"Couldn't get FW Version from Board on CAN ID 0x{canId:X2}" + " - " + e.Message);
            }
            return FwParameterV2.ParseVersion(paramData);
        }

        /// <summary>
        /// Arrays have at least six entries; only index 0 is filled, from joint 0's values computed
        /// in CallbackDataReceived.
        /// </summary>
        public override void GetSpecialValues(out int[] specialValue1, out int[] specialValue2)
        {
            // returns the array of the joint values
            specialValue1 = new int[Math.Max(this.nrOfJoints, 6)];
            specialValue2 = new int[Math.Max(this.nrOfJoints, 6)];

            specialValue1[0] = joints[0].value1;
            specialValue2[0] = joints[0].value2;
        }

        // DataHandlingProtocol functions

        // read the initialization file
        public override void Init(string name,  string type, string filename)
        {
            // Resets names, joint count and both flags, then streams the XML. The Joints element
            // must come before the JointN elements, because it creates the arrays they fill.
            this.RobotName = name;
            this.RobotType = type;
            this.nrOfJoints = 0;
            this.flagAllMotorsEnabled = false;
            this.flagStopTransmittsion = false;

            // Use PCANUSB by default
            string interfaceType = "PCANUSB"; // or "RS232"
            try
            {

                // XmlResolver = null keeps external resources in the file from being fetched.
                XmlTextReader reader = new XmlTextReader(filename);
                reader.XmlResolver = null;
                reader.MoveToContent();

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "BusConfiguration")
                        {
                            // GetAttribute returns null for a missing Type, which leaves
                            // interfaceType null and skips SetInterfaceCAN below.
                            interfaceType = reader.GetAttribute("Type");
                            if (interfaceType == "RS232")
                            {
                                string comPort = reader.GetAttribute("ComPort");
                                int baudRate = int.Parse(reader.GetAttribute("BaudRate"));
                            }
                        }


                        if (reader.Name == "Joints")
                        {
                            this.nrOfJoints = int.Parse(reader.GetAttribute("NrOfJoints"));
                            this.joints = new jointData[this.nrOfJoints];
                            this.gearRatio = new float[this.nrOfJoints];
                            this.gearZero = new int[this.nrOfJoints];
                        }

                        // Each element is compared with Joint0..Joint(n-1); elements with other
                        // names or indices are ignored.
                        for (int i = 0; i < this.nrOfJoints; i++)
                        {
                            string currentJoint = "Joint" + i.ToString();

                            if (reader.Name == currentJoint)
                            {
                                string attr = reader.GetAttribute("ID");
                                // The ID is parsed as int and cast to byte, so only its low 8 bits
                                // are kept: 288 becomes 32.
                                this.joints[i].messageID = (byte)int.Parse(attr);
                                // GearScale, GearReduction and GearZero are parsed with en-US rules, so
                                // the decimal separator is '.'.
                                this.joints[i].GearScale = double.Parse(reader.GetAttribute("GearScale"), new CultureInfo("en-US"));
                                this.joints[i].GearReduction = double.Parse(reader.GetAttribute("GearReduction"), new CultureInfo("en-US"));
                                this.joints[i].GearZero = double.Parse(reader.GetAttribute("GearZero"), new CultureInfo("en-US"));
                                // Copies into the base class arrays; gearZero is truncated toward
                                // zero, e.g. 499.7 → 499.
                                this.gearRatio[i] = (float)this.joints[i].GearScale;
                                this.gearZero[i] = (int)this.joints[i].GearZero;
                                // values for DRALATRA  (added non-DRALATRA stuff, too.//BoardIO)
                                this.joints[i].SetPointPosition = 0;
                                this.joints[i].motorEnabled = 0;
                                this.joints[i].GearPlayCurrent = 0.0;
                                this.joints[i].GearPlayDirection = true;
                                this.joints[i].zeroContact = false; // CRI Board specific


                            }
                        }
                    }
                }
                reader.Close();

                // For PCANUSB this only drops any old interface; Connect creates the new one.
                if (interfaceType == "PCANUSB")
                {
                    this.SetInterfaceCAN();
                }

                log.InfoFormat($"Robot ini file for CANV2 read");
            }
            catch (Exception e)
            {
                // Parse and file errors are logged and swallowed, so joint arrays can stay unset
                // or partly filled.
                log.ErrorFormat("Could not read robot ini file for CAN Protocol - using standard values ({0})", e.Message);
            }
        }

        // set the hardware interface
        public void SetInterfaceCAN()
        {
            // remove old connections
            if (hwInterface != null)
            {
                // Unsubscribes before dropping the reference so the old interface stops calling
                // into this instance.
                hwInterface.ConnectionStatusChanged -= this.HwInterface_ConnectionStatusChanged;
            }
            // A null interface makes Connect take its second branch and build a fresh
            // HardwareInterfacePeakCAN.
            hwInterface = null;

            // 5 × 50 ms in 100 ns ticks: 2,500,000, so status frames up to 250 ms old still count
            // as fresh.
            cycleTimeInTics = 5 * this.cycleTime * 10000;
        }

        // set the hardware interface
        public void SetInterfaceCRI()
        {

            // remove old connections
            if (hwInterface != null)
            {
                // Only the status handler is removed here before the interface is replaced.
                hwInterface.ConnectionStatusChanged -= this.HwInterface_ConnectionStatusChanged;
            }

            // The CRI interface is created and subscribed now; Connect then only connects it and
            // sends its query.
            hwInterface = new HardwareInterfaceCRI();
            hwInterface.ConnectionStatusChanged += this.HwInterface_ConnectionStatusChanged;
            hwInterface.ReceiveCallback += CallbackDataReceived;
            cycleTimeInTics = 5 * this.cycleTime * 10000;
        }

        private void HwInterface_ConnectionStatusChanged()
        {
            // Relays the interface's parameterless event with the current connection state.
            ConnectionStatusChanged?.Invoke(hwInterface.IsConnected);
        }

        // connect the protocol
        public override void Connect()
        {
            // Setpoints stay held until a decode sees a zero error code after connecting.
            this.flagAllMotorsEnabled = false;

            // The CRI interface must already exist from SetInterfaceCRI; any other state,
            // including null, takes the second branch.
            if (hwInterface is HardwareInterfaceCRI)
            {
                hwInterface.Connect();

                // Query the ARC box about active boards
                (hwInterface as HardwareInterfaceCRI).SendCommand("1234 CMD GetActive");
            }
            else
            {
                log.InfoFormat("Connecting with PEAK PCAN-USB");
                // Every Connect on this branch creates a new interface object and subscribes both
                // handlers to it; handlers installed on an earlier object do not carry over.
                hwInterface = new HardwareInterfacePeakCAN();
                hwInterface.ConnectionStatusChanged += this.HwInterface_ConnectionStatusChanged;
                hwInterface.ReceiveCallback += CallbackDataReceived;
                hwInterface.Connect();
            }

        }

        public override void Disconnect()
        {
            // Setpoints are held again from here until the next zero error decode.
            this.flagAllMotorsEnabled = false;

            if (hwInterface != null) hwInterface.Disconnect();
            // Each optional log is flushed before closing so buffered lines reach the file.
            if (currValues != null)
            {
                currValues.Flush();
                currValues.Close();
            }
            if (specialValues != null)
            {
                specialValues.Flush();
                specialValues.Close();
            }
            if (linearError != null)
            {
                linearError.Flush();
                linearError.Close();
            }
            if (currentDump != null)
            {
                currentDump.Flush();
                currentDump.Close();
            }
            if (dump != null)
            {
                dump.Flush();
                dump.Close();
            }
            if (absEncValues != null)
            {
                absEncValues.Flush();
                absEncValues.Close();
            }
        }

        public override int GetErrorValue()
        {
            // Only joint 0's code is returned; before Init has created joints the result is 0.
            if(joints!=null)
                return joints[0].errorCode;
            else
                return 0;
        }

        // short error status
        public override string GetErrorShort()
        {
            // Both wrappers call the full GetError, so they also update flagAllMotorsEnabled and
            // may log a status change.
            string ec = "";
            string ecs = "";

            this.GetError(ref ec, ref ecs);
            return ecs;
        }

        public override string GetError()
        {
            string ec = "";
            string ecs = "";

            this.GetError(ref ec, ref ecs);
            return ec;
        }

        /// <summary>
        /// ORs every joint's error code, decodes the result and sets flagAllMotorsEnabled only when
        /// no bit is set. For example, codes 0x004 and 0x010 give 0x014, " - motor not enabled -
        /// position lag" and " MNE LAG". Without a connected interface the flag stays false.
        /// </summary>
        public override void GetError(ref string ec, ref string ecs)
        {
            string longStatus = "";
            string shortStatus = "";
            int errorSum = 0;

            this.flagAllMotorsEnabled = false;

            if (hwInterface != null && hwInterface.IsConnected)
            {
                for (int i = 0; i < this.nrOfJoints; i++)
                {
                    errorSum = errorSum | this.joints[i].errorCode;
                }

                longStatus = "";
                shortStatus = "";

                DecodeErrorCode(errorSum, out longStatus, out shortStatus);

                if (longStatus.Equals("no error"))
                {
                    longStatus = "no error";
                    shortStatus = "No Error";
                    this.flagAllMotorsEnabled = true;
                }
            }
            else
            {
                longStatus = "not connected";
                shortStatus = "Not Connected";
            }

            longStatus = "Status: " + longStatus;
            // Logged only when the text differs from the previous call, so repeated polling does
            // not flood the log.
            if (!longStatus.Equals(this.lastStatus))
            {
                log.InfoFormat(longStatus);
            }

            this.lastStatus = longStatus;

            ec = longStatus;
            ecs = shortStatus;
        }

        /// <summary>
        /// Copies each joint's short status from the last decode; the array needs nrOfJoints slots.
        /// </summary>
        public override void GetError(ref string[] jointErrors)
        {
            for (int i = 0; i < this.nrOfJoints; i++)
            {
                jointErrors[i] = this.joints[i].status;
            }
        }


        // error codes
        // Bit0: amplifier is too hot
        // Bit1: supply voltage too low / System not activated / EStop
        // Bit2: motor not enabled
        // Bit3: Communication Timeout
        // Bit4: position lag
        // Bit5: encoder error
        // Bit6: overcurrent
        // Bit7: driver error
        // Bit8: CAN bus disconnected/dead
        // Bit9: module disconnected/dead
     

        private void DecodeErrorCode( int code , out string longStatus, out string shortStatus)
        {
            // code is a uint16 

            string lstat = "";
            string sstat = "";

            // Each set bit appends one phrase in bit order, so codes combine, e.g. 0x041 → " -
            // over temperature - over current" and " TEMP OC". Bits above 0x200 add nothing, so
            // 0x400 alone counts as no error.
            if ((code & 0x001) != 0)
            {
                lstat += " - over temperature";
                sstat += " TEMP";
            }
            if ((code & 0x002) != 0)
            {
                lstat += " - EStop/LowVolt";
                sstat += " ESTOP";
            }
            if ((code & 0x004) != 0)
            {
                lstat += " - motor not enabled";
                sstat += " MNE";
            }
            if ((code & 0x008) != 0)
            {
                lstat += " - comm watch dog";
                sstat += " COM";
            }
            if ((code & 0x010) != 0)
            {
                lstat += " - position lag";
                sstat += " LAG";
            }
            if ((code & 0x020) != 0)
            {
                lstat += " - encoder error";
                sstat += " ENC";
            }
            if ((code & 0x040) != 0)
            {
                lstat += " - over current";
                sstat += " OC";
            }
            if ((code & 0x080) != 0)
            {
                lstat += " - driver Error";
                sstat += " DRV";
            }
            if ((code & 0x100) != 0)
            {
                lstat += " - bus dead";
                sstat += " BUS";
            }
            if ((code & 0x200) != 0)
            {
                lstat += " - module dead";
                sstat += " DEAD";
            }
            if (lstat.Equals(""))
            {
                lstat = "no error";
                sstat = "No Error";
            }

            longStatus = lstat;
            shortStatus = sstat;
        }

        /// <summary>
        /// Sends the two-byte reset command to every joint with 5 ms between frames, and clears
        /// each joint's digital output byte so the next position frame sends 0 there.
        /// </summary>
        public override void ResetError()
        {
            byte[] canData = new byte[8];
            canData[0] = 0x01;
            canData[1] = 0x06; 	// Reset Error / Submodules again
            int canLength = 2;

            log.Info("Reset errors");
            for (int i = 0; i < this.nrOfJoints; i++)
            {
                this.dOutSoll[i] = 0;

                int id = this.joints[i].messageID;

                hwInterface.WriteCAN(id, canData, canLength, false);

                this.wait(5);
            }
        }

        /// <summary>
        /// Byte 1 is 0x09 to enable and 0x0a to disable; frames go out 2 ms apart.
        /// flagAllMotorsEnabled is not changed here; it follows the status frames.
        /// </summary>
        public override void EnableMotor(bool enable)
        {
            byte[] canData = new byte[8];
            canData[0] = 0x01;

            if (enable)
            {
                canData[1] = 0x09;
                log.Info("Enabling motors");
            }
            else
            {
                canData[1] = 0x0a;
                log.Info("Disabling motors");
            }


            int canLength = 2;

            for (int i = 0; i < this.nrOfJoints; i++)
            {
                this.dOutSoll[i] = 0;

                int id = this.joints[i].messageID;

                hwInterface.WriteCAN(id, canData, canLength, false);

                this.wait(2);
            }
        }


        /// <summary>
        /// Logs at debug level a header with the joint and both counters, then the 30 dump slots
        /// pairwise.
        /// </summary>
        private void DumpCANMessages(int j)
        {

            log.DebugFormat("");
            log.DebugFormat("------------- A{0} ----- cnt at {1} {2} ----------------", j, dumpOutCnt, dumpInCnt);
            for (int i = 0; i < 30; i++)
            {
                log.DebugFormat("{0}  --  {1}", dumpOut[i], dumpIn[i]);
            }
            log.DebugFormat("");
        }

        // DRALATRA functions

        public override void SetJoints(double[] axesFromRobotState)
        {
            // quit when not connected

            if (!this.GetConnectionStatus()) return;
            // Both guards return before any send or read, so joint data keeps its last values
            // while disconnected or stopped.
            if (this.flagStopTransmittsion) return;

            double[] motorPosition = new double[this.nrOfJoints];
            for (int i = 0; i < this.nrOfJoints; i++)
            {
                // Each target passes through that joint's averaging filter before scaling.
                motorPosition[i] = this.inputFilter[i].GetNewAverage(axesFromRobotState[i]);
            }

            byte[] canData = new byte[8];

            try
            {
                double desired = 0.0;

                for (int i = 0; i < this.nrOfJoints; i++)
                {
                    desired = motorPosition[i];

                    // While setpoints are held the command is the measured position, so the motor
                    // is asked to stay where it is.
                    if (!this.flagAllMotorsEnabled)
                    {
                        desired = this.joints[i].Position;
                    }

                    this.joints[i].SetPointPosition = desired;
                    this.joints[i].Mode = (byte)ControlMode.MOVE_POSITION;


                    int id = this.joints[i].messageID;
                    canData[0] = 0x14;
                    canData[1] = 0x64;

                    // Degrees to counts: target × GearScale + GearZero, truncated. With 10.0,
                    // scale 1000 and zero 500: 10500 = 0x2904, sent as 00 00 29 04 in bytes 2–5.
                    desired = desired * this.joints[i].GearScale + this.joints[i].GearZero;
                    int tpos = (int)(desired);
                    canData[5] = (byte)((tpos) & 0xff);			// low byte
                    canData[4] = (byte)((tpos >> 8) & 0xff);		// mid byte
                    canData[3] = (byte)((tpos >> 16) & 0xff);		// mid byte
                    canData[2] = (byte)((tpos >> 24) & 0xff);		// high byte
                    // Byte 6 carries the rolling timestamp and byte 7 the digital outputs set by
                    // SetIO.
                    canData[6] = timeStamp++;
                    canData[7] = (byte)dOutSoll[i];
                    int length = 8;
                    hwInterface.WriteCAN(id, canData, length, false);
                    // 2 ms between joints; with n joints the send phase takes at least 2n ms.
                    this.wait(2);
                }

                // Reuses canData for joint 0's base + 4 frame; its two 32-bit big-endian words are
                // written as one line.
                if(flagAbsEncLog)
                {
                    cntAbsEncLog++;
                    if(cntAbsEncLog > cntAbsEncLogMax)
                    {
                        long time = 0;
                        int canLength = 0;
                        hwInterface.GetLastMessage(joints[0].messageID + 4, ref canData, ref canLength, ref time);
                        int a1 = canData[0] * 256*65536 + canData[1] * 65536 + canData[2] * 256 + canData[3];
                        int b1 = canData[4] * 256 * 65536 + canData[5] * 65536 + canData[6] * 256 + canData[7];
                        string s = a1.ToString() + " " + b1.ToString();
                        absEncValues.WriteLine(s);
                        absEncValues.Flush();
                        cntAbsEncLog = 0;
                    }
                }

                string longStat = "";
                for (int i = 0; i < this.nrOfJoints; i++)
                {
                    int position = 0;
                    byte dIn = 0;

                    long time = 0;
                    int canLength = 0;

                    canData = new byte[8];
                    // A fresh buffer per joint so a short reply cannot leave bytes from the
                    // previous joint.
                    hwInterface.GetLastMessage(joints[i].messageID + 1, ref canData, ref canLength, ref time);

                    // Fresh means the frame's receive time is within cycleTimeInTics of
                    // DateTime.Now.Ticks; older frames take the else branch.
                    if (DateTime.Now.Ticks - time < cycleTimeInTics)
                    {

                        joints[i].errorCode = canData[0];
                        DecodeErrorCode(joints[i].errorCode, out longStat, out joints[i].status);
                        if (joints[i].errorCode == 0)
                        {
                            joints[i].motorEnabled = 1;
                        }
                        else
                        {
                            joints[i].motorEnabled = 0;
                        }

                        // Status frame layout: byte 0 error bits, bytes 1–4 position, bytes 5–6
                        // signed current, byte 7 digital inputs; e.g. current bytes 0xFF, 0x38 →
                        // -200.
                        position = canData[1] * 256 * 65536 + canData[2] * 65536 + canData[3] * 256 + canData[4];
                        short current = (short)((256 * canData[5]) + canData[6]);
                        dIn = canData[7];

                        // for debugging
                        joints[i].divValue = canData[6];
                        // Byte 6 mapped to a signed range: 200 becomes -56, while values up to 128
                        // stay as they are.
                        if (joints[i].divValue > 128) joints[i].divValue -= 256;

                        double oldValue = joints[i].Position;
                        // Inverse of the scaling in the send loop: (10500 - 500) / 1000 = 10.0.
                        joints[i].Position = (position - joints[i].GearZero) / joints[i].GearScale;
                        joints[i].Current = this.currentScale * current;
                        // Velocity assumes exactly 50 ms since the last read: 10.0 → 10.5 gives 10
                        // per second.
                        joints[i].Velocity = (joints[i].Position - oldValue) / 0.050;
                        joints[i].DIn = dIn;
                        // Input bit 7 raises the calibration request and bit 3 the zero contact
                        // flag.
                        if (dIn > 127)
                            joints[i].flagCalibRequest = true;
                        else
                            joints[i].flagCalibRequest = false;
                        if ((dIn & 0x08) != 0)
                            joints[i].zeroContact = true;
                        else
                            joints[i].zeroContact = false;

                        if (this.flagWriteLinearError)
                        {
                            // Logs raw position with bytes 6–7 read as an unsigned value.
                            int pos = (canData[6] * 256 + canData[7]);
                            string err = position.ToString() + ";" + pos.ToString();
                            this.linearError.WriteLine(err);
                            this.linearError.Flush();
                        }

                        flagWroteErrorOnce = false;
                    }
                    else
                    {
                        // Stale frame: a non-"ok" interface state marks the bus dead (0x100),
                        // otherwise the module dead (0x200); either disables the joint.
                        string error = hwInterface.GetState();
                        if (error != "ok")
                        {
                            joints[i].errorCode = 0x100;

                            joints[i].motorEnabled = 0;

                            // The interface state is logged once per outage.
                            if (!flagWroteErrorOnce)
                            {
                                log.Debug(error);
                            }

                            flagWroteErrorOnce = true;
                        }
                        else
                        {
                            joints[i].errorCode = 0x200;

                            joints[i].motorEnabled = 0;
                        }

                    }

                }
                // Setpoints go out only while no joint reports an error.
                this.flagAllMotorsEnabled = this.joints.All(j => j.errorCode == 0);

                if (this.currentDump != null)
                {
                    long time = 0;
                    int canLength = 0;

                    canData = new byte[8];
                    // Joint 0's base + 5 frame, written only when it has the full 8 bytes.
                    hwInterface.GetLastMessage(joints[0].messageID + 5, ref canData, ref canLength, ref time);

                    if (canLength == 8)
                    {
                        int c1 = (256 * canData[1] + canData[2]) ;
                        // Positive 16-bit values are shifted down by 513 and zero stays zero: raw
                        // 600 is logged as 87.
                        if(c1>0) c1 -= 513;

                        int c2 = (256 * canData[3] + canData[4]) ;
                        if (c2 > 0) c2 -= 513;

                        int c3 = (256 * canData[5] + canData[6]) ;
                        if (c3 > 0) c3 -= 513;

                        string data = c1.ToString() + ";" + c2.ToString() + ";" + c3.ToString();
                        this.currentDump.WriteLine(data);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the rest of this cycle's work but is only logged; the
                // temperature counter below still advances.
                log.Error(e.Message);
            }

            this.slowCnt++;
            if (this.slowCnt > 100)
            {
                this.slowCnt = 0;
                this.GetTemperatureFromCAN();
            }

        }

        /// <summary>
        /// Reads each joint's base + 3 frame: bytes 6–7 PCB temperature ÷ 100, bytes 4–5 motor
        /// temperature ÷ 100, bytes 2–3 voltage ÷ 1000. For example, 0x0A, 0x28 → 2600 → 26.00.
        /// supplyVoltage is overwritten per joint, so the last joint's value remains.
        /// </summary>
        public void GetTemperatureFromCAN()
        {
            for (int i = 0; i < this.nrOfJoints; i++)
            {
                long time = 0;
                int canLength = 0;
                byte[] canData = new byte[8];
                hwInterface.GetLastMessage(joints[i].messageID + 3, ref canData, ref canLength, ref time);
                double temper = (canData[6] * 256 + canData[7]) / 100.0;
                this.joints[i].tempPCB = temper;
                temper = (256 * canData[4] + canData[5]) / 100.0;
                this.joints[i].tempMotor = temper;
                double volts = (256 * canData[2] + canData[3]) / 1000.0;
                this.supplyVoltage = volts;
            }
        }

        /// <summary>
        /// Returns cached values, which change only when GetTemperatureFromCAN runs; the array
        /// needs nrOfJoints slots.
        /// </summary>
        public override void GetTempPCB(ref double[] temp)
        {
            for (int i = 0; i < this.nrOfJoints; i++)
            {
                temp[i] = this.joints[i].tempPCB;
            }
        }

        public override void GetTempMotor(ref double[] temp)
        {
            for (int i = 0; i < this.nrOfJoints; i++)
            {
                temp[i] = this.joints[i].tempMotor;
            }
        }

        public override void SetVelocity(double[] jointVelocities)
        {
            // quit when not connected

            if (!this.GetConnectionStatus()) return;
            // Same guards as SetJoints; nothing is sent or read while disconnected or stopped.
            if (this.flagStopTransmittsion) return;

            byte[] canData = new byte[8];

            try
            {
                double desired = 0.0;

                for (int i = 0; i < this.nrOfJoints; i++)
                {
                    desired = jointVelocities[i];

                    // A negative GearScale flips the sign so the velocity direction matches the
                    // position scaling.
                    if (this.joints[i].GearScale<0)
                    {
                        desired *= -1.0;
                    }

                    if (!this.flagAllMotorsEnabled)
                    {
                        desired = 0.0;
                    }

                    this.joints[i].SetPointVelocity = desired;
                    this.joints[i].Mode = (byte)ControlMode.MOVE_VELOCITY;

                    int id = this.joints[i].messageID;
                    canData[0] = 0x25;
                    // Degrees per second to motor rpm: 90 °/s with GearReduction 100 gives 90 × 60
                    // × 100 / 360 = 1500.
                    double rpm = this.joints[i].SetPointVelocity * 60 * this.joints[i].GearReduction/360;
                    double sign = Math.Sign(rpm);
                    // Truncates toward zero and keeps the sign: -12.7 → -12; values outside the
                    // short range wrap in the cast.
                    short tvel = (short)(Math.Floor(Math.Abs(rpm)) * sign);
                    // Four-byte frame: command, rpm high byte, rpm low byte, timestamp.
                    canData[1] = (byte)((tvel>> 8) & 0xff);   // high byte
                    canData[2] = (byte)((tvel) & 0xff);		  // low byte 
                    canData[3] = timeStamp++;
                    int length = 4;
                    hwInterface.WriteCAN(id, canData, length, false);
                    this.wait(2);
                }
                // Extra 10 ms after the last frame before the status frames are read back.
                this.wait(10);


                string longStat = "";
                for (int i = 0; i < this.nrOfJoints; i++)
                {
                    int position = 0;
                    byte dIn = 0;

                    long time = 0;
                    int canLength = 0;

                    canData = new byte[8];
                    hwInterface.GetLastMessage(joints[i].messageID + 1, ref canData, ref canLength, ref time);

                    if (DateTime.Now.Ticks - time < cycleTimeInTics)
                    {

                        joints[i].errorCode = canData[0];
                        DecodeErrorCode(joints[i].errorCode, out longStat, out joints[i].status);
                        if (joints[i].errorCode == 0)
                        {
                            joints[i].motorEnabled = 1;
                        }
                        else
                        {
                            joints[i].motorEnabled = 0;
                        }

                        position = canData[1] * 256 * 65536 + canData[2] * 65536 + canData[3] * 256 + canData[4];
                        short current = (short)((256 * canData[5]) + canData[6]);
                        dIn = canData[7];

                        double oldValue = joints[i].Position;
                        joints[i].Position = (position - joints[i].GearZero) / joints[i].GearScale;
                        joints[i].Current = this.currentScale * current;
                        // Difference times 20 equals division by the 50 ms period.
                        double vel = (joints[i].Position - oldValue) * 20; // aufteilen auf CAN Skalierung
                        joints[i].Velocity = vel; 
                        joints[i].DIn = dIn;
                        if (dIn > 127)
                            joints[i].flagCalibRequest = true;
                        else
                            joints[i].flagCalibRequest = false;
                        if ((dIn & 0x08) != 0)
                            joints[i].zeroContact = true;
                        else
                            joints[i].zeroContact = false;

                        if (this.flagWriteLinearError)
                        {
                            // Here bytes 6–7 are read as a signed 16-bit value.
                            short pos = (short)(canData[6] * 256 + canData[7]);
                            string err = position.ToString() + ";" + pos.ToString();
                            this.linearError.WriteLine(err);
                            this.linearError.Flush();
                        }

                        flagWroteErrorOnce = false;
                    }
                    else
                    {
                        string error = hwInterface.GetState();
                        if (error != "ok")
                        {
                            joints[i].errorCode = 0x100;

                            joints[i].motorEnabled = 0;

                            if (!flagWroteErrorOnce)
                            {
                                log.Debug(error);
                            }

                            flagWroteErrorOnce = true;
                        }
                        else
                        {
                            joints[i].errorCode = 0x200;

                            joints[i].motorEnabled = 0;
                        }

                    }

                }
                // Setpoints go out only while no joint reports an error.
                this.flagAllMotorsEnabled = this.joints.All(j => j.errorCode == 0);

                if (this.currentDump != null)
                {
                    long time = 0;
                    int canLength = 0;

                    canData = new byte[8];
                    hwInterface.GetLastMessage(joints[0].messageID + 5, ref canData, ref canLength, ref time);

                    if (canLength == 8)
                    {
                        int c1 = (256 * canData[1] + canData[2]);
                        if (c1 > 0) c1 -= 513;

                        int c2 = (256 * canData[3] + canData[4]);
                        if (c2 > 0) c2 -= 513;

                        int c3 = (256 * canData[5] + canData[6]);
                        if (c3 > 0) c3 -= 513;

                        string data = c1.ToString() + ";" + c2.ToString() + ";" + c3.ToString();
                        this.currentDump.WriteLine(data);
                    }
                }

                // In this method the counter sits inside the try, so a failing cycle does not
                // advance it.
                this.slowCnt++;
                if (this.slowCnt > 100)
                {
                    this.slowCnt = 0;
                    this.GetTemperatureFromCAN();
                }
            }
            catch (Exception e)
            {
                log.Error(e.Message);
            }

        }

        public override void SetTorque(double[] jointTorques)
        {
            // quit when not connected

            if (!this.GetConnectionStatus()) return;
            if (this.flagStopTransmittsion) return;

            byte[] canData = new byte[8];

            try
            {
                double desired = 0.0;
                for (int i = 0; i < this.nrOfJoints; i++)
                {
                    // The torque is doubled and clamped to ±1000: 600 → 1200 → 1000.
                    desired = 2 * jointTorques[i];

                    if (desired > 1000.0)
                    {
                        desired = 1000.0;
                    }
                    if (desired < -1000.0)
                    {
                        desired = -1000.0;
                    }

                    if (!this.flagAllMotorsEnabled)
                    {
                        desired = 0.0;
                    }


                    int id = this.joints[i].messageID;
                    canData[0] = 0x16;
                    // Cast to short truncates toward zero (12.9 → 12); sent big-endian in bytes
                    // 1–2 with the timestamp in byte 3.
                    short ttorque = (short)desired;

                    canData[2] = (byte)((ttorque) & 0xff);		  // low byte 
                    canData[1] = (byte)((ttorque >> 8) & 0xff);   // high byte
                    canData[3] = timeStamp++;
                    int length = 4;
                    hwInterface.WriteCAN(id, canData, length, false);
                    this.wait(2);
                }


                string longStat = "";
                for (int i = 0; i < this.nrOfJoints; i++)
                {
                    int position = 0;
                    byte dIn = 0;

                    long time = 0;
                    int canLength = 0;

                    canData = new byte[8];
                    hwInterface.GetLastMessage(joints[i].messageID + 1, ref canData, ref canLength, ref time);

                    if (DateTime.Now.Ticks - time < cycleTimeInTics)
                    {

                        joints[i].errorCode = canData[0];
                        DecodeErrorCode(joints[i].errorCode, out longStat, out joints[i].status);
                        if (joints[i].errorCode == 0)
                        {
                            joints[i].motorEnabled = 1;
                        }
                        else
                        {
                            joints[i].motorEnabled = 0;
                        }

                        position = canData[1] * 256 * 65536 + canData[2] * 65536 + canData[3] * 256 + canData[4];
                        short current = (short)((256 * canData[5]) + canData[6]);
                        dIn = canData[7];

                        // for debugging
                        joints[i].divValue = canData[6];
                        if (joints[i].divValue > 128) joints[i].divValue -= 256;

                        // Read-back here updates position, current and inputs only; velocity and
                        // the calibration and contact flags keep their old values.
                        joints[i].Position = (position - joints[i].GearZero) / joints[i].GearScale;
                        joints[i].Current = this.currentScale * current;
                        joints[i].DIn = dIn;

                        flagWroteErrorOnce = false;
                    }
                    else
                    {
                        string error = hwInterface.GetState();
                        if (error != "ok")
                        {
                            joints[i].errorCode = 0x100;

                            joints[i].motorEnabled = 0;

                            if (!flagWroteErrorOnce)
                            {
                                log.Debug(error);
                            }

                            flagWroteErrorOnce = true;
                        }
                        else
                        {
                            joints[i].errorCode = 0x200;

                            joints[i].motorEnabled = 0;
                        }

                    }
                }
                // Setpoints go out only while no joint reports an error.
                this.flagAllMotorsEnabled = this.joints.All(j => j.errorCode == 0);

                this.slowCnt++;
                if (this.slowCnt > 100)
                {
                    this.slowCnt = 0;
                    this.GetTemperatureFromCAN();
                }
            }
            catch (Exception e)
            {
                log.Error(e.Message);
            }

        }

        public override void SetPWM(double[] jointPWM)
        {
            // quit when not connected

            if (!this.GetConnectionStatus()) return;
            if (this.flagStopTransmittsion) return;

            byte[] canData = new byte[8];

            try
            {
                double desired = 0.0;
                for (int i = 0; i < this.nrOfJoints; i++)
                {
                    // PWM values are not scaled, only clamped to ±1000 and truncated.
                    desired = jointPWM[i];

                    if (desired > 1000.0)
                    {
                        desired = 1000.0;
                    }
                    if (desired < -1000.0)
                    {
                        desired = -1000.0;
                    }

                    if (!this.flagAllMotorsEnabled)
                    {
                        desired = 0.0;
                    }

                    int id = this.joints[i].messageID;
                    // Same four-byte layout as the torque frame, with command 0x17.
                    canData[0] = 0x17;
                    short tpwm = (short)desired;

                    canData[2] = (byte)((tpwm) & 0xff);		  // low byte 
                    canData[1] = (byte)((tpwm >> 8) & 0xff);   // high byte
                    canData[3] = timeStamp++;
                    int length = 4;
                    hwInterface.WriteCAN(id, canData, length, false);
                    this.wait(2);
                }


                string longStat = "";
                for (int i = 0; i < this.nrOfJoints; i++)
                {
                    int position = 0;
                    byte dIn = 0;

                    long time = 0;
                    int canLength = 0;

                    canData = new byte[8];
                    hwInterface.GetLastMessage(joints[i].messageID + 1, ref canData, ref canLength, ref time);

                    if (DateTime.Now.Ticks - time < cycleTimeInTics)
                    {

                        joints[i].errorCode = canData[0];
                        DecodeErrorCode(joints[i].errorCode, out longStat, out joints[i].status);
                        if (joints[i].errorCode == 0)
                        {
                            joints[i].motorEnabled = 1;
                        }
                        else
                        {
                            joints[i].motorEnabled = 0;
                        }

                        position = canData[1] * 256 * 65536 + canData[2] * 65536 + canData[3] * 256 + canData[4];
                        short current = (short)((256 * canData[5]) + canData[6]);
                        dIn = canData[7];

                        joints[i].Position = (position - joints[i].GearZero) / joints[i].GearScale;
                        joints[i].Current = this.currentScale * current;
                        joints[i].DIn = dIn;


                        flagWroteErrorOnce = false;
                    }
                    else
                    {
                        string error = hwInterface.GetState();
                        if (error != "ok")
                        {
                            joints[i].errorCode = 0x100;

                            joints[i].motorEnabled = 0;

                            if (!flagWroteErrorOnce)
                            {
                                log.Debug(error);
                            }

                            flagWroteErrorOnce = true;
                        }
                        else
                        {
                            joints[i].errorCode = 0x200;

                            joints[i].motorEnabled = 0;
                        }

                    }
                }
                // Setpoints go out only while no joint reports an error.
                this.flagAllMotorsEnabled = this.joints.All(j => j.errorCode == 0);
                this.slowCnt++;
                if (this.slowCnt > 100)
                {
                    this.slowCnt = 0;
                    this.GetTemperatureFromCAN();
                }
            }
            catch (Exception e)
            {
                log.Error(e.Message);
            }
        }

        // referencing

        public override void StartReferencing(int joint)
        {
            // hwInterface must exist; a null interface throws here rather than logging.
            if (!hwInterface.IsConnected)
            {
                log.Info("cannot reference before connecting.");
                return;
            }

            // Out-of-range joints are ignored.
            if (joint >= nrOfJoints) return;

            int id = this.joints[joint].messageID;

            byte[] msg = new byte[8];

            msg[0] = 0x01;  // set home
            msg[1] = 0x0B;

            int length = 2;
            // The command is sent twice, 10 ms apart.
            hwInterface.WriteCAN(id, msg, length, false);
            wait(10);
            hwInterface.WriteCAN(id, msg, length, false);

            log.InfoFormat("Referencing started...");
        }

        // alignRotor

        public override void AlignRotor(int joint)
        {
            if (!hwInterface.IsConnected)
            {
                log.Info("cannot align before connecting.");
                return;
            }

            if (joint >= nrOfJoints) return;

            int id = this.joints[joint].messageID;

            byte[] msg = new byte[8];

            msg[0] = 0x01; // align rotor
            msg[1] = 0x0C;
            msg[2] = msg[3] = msg[4] = msg[5] = msg[6] = msg[7];

            // Only two bytes are sent, so bytes 2–7 never reach the bus.
            int length = 2;
            hwInterface.WriteCAN(id, msg, length, false);
            wait(10);
            hwInterface.WriteCAN(id, msg, length, false);

            log.InfoFormat("AlignRotor started...");
        }

        /// <summary>
        /// Always targets joint 0 with five frames 10 ms apart: 0x21 position 1, 0x22 position 2,
        /// 0x23 speed, 0x24 acceleration, then 0x20 start. Values are truncated and sent big-endian
        /// in bytes 4–7.
        /// </summary>
        public override void StartStandAloneMotion(double pos1, double pos2, double speed, double acc, double delay)
        {
            uint value;

            if (!hwInterface.IsConnected)
            {
                log.Info("cannot start before connected");
                return;
            }

            byte[] msg = new byte[8];

            int id = this.joints[0].messageID;


            msg[0] = 0x01;
            msg[1] = 0x21; // pos 1
            // Bytes 2–3 are zero for the position frames; the speed and acceleration frames carry
            // delay in byte 3 instead.
            msg[2] = msg[3] = 0;
            int pos = (int)pos1;
            msg[7] = (byte)(pos & 0xff);
            msg[6] = (byte)((pos >> 8) & 0xff);
            msg[5] = (byte)((pos >> 16) & 0xff);
            msg[4] = (byte)((pos >> 24) & 0xff);

            int length = 8;
            hwInterface.WriteCAN(id, msg, length, false);
            wait(10);

            id = this.joints[0].messageID;


            msg[0] = 0x01;
            msg[1] = 0x22; // pos 2
            msg[2] = msg[3] = 0;
            pos = (int)pos2;
            msg[7] = (byte)(pos & 0xff);
            msg[6] = (byte)((pos >> 8) & 0xff);
            msg[5] = (byte)((pos >> 16) & 0xff);
            msg[4] = (byte)((pos >> 24) & 0xff);

            length = 8;
            hwInterface.WriteCAN(id, msg, length, false);
            wait(10);

            id = this.joints[0].messageID;


            msg[0] = 0x01;
            msg[1] = 0x23; // speed
            msg[2] = 0;
            // delay is truncated into one byte.
            msg[3] = (byte)delay;
            value = (uint)speed;
            msg[7] = (byte)(value & 0xff);
            msg[6] = (byte)((value >> 8) & 0xff);
            msg[5] = (byte)((value >> 16) & 0xff);
            msg[4] = (byte)((value >> 24) & 0xff);
            length = 8;
            hwInterface.WriteCAN(id, msg, length, false);
            wait(10);

            id = this.joints[0].messageID;

            msg[0] = 0x01;
            msg[1] = 0x24; // acc
            msg[2] = 0;
            msg[3] = (byte)delay;
            value = (uint)acc;
            msg[7] = (byte)(value & 0xff);
            msg[6] = (byte)((value >> 8) & 0xff);
            msg[5] = (byte)((value >> 16) & 0xff);
            msg[4] = (byte)((value >> 24) & 0xff);
            length = 8;
            hwInterface.WriteCAN(id, msg, length, false);
            wait(10);

            id = this.joints[0].messageID;
            msg[0] = 0x01;
            msg[1] = 0x20;  // start
            msg[2] = 1;
            msg[3] = msg[4] = msg[5] = msg[6] = msg[7] = 0;
            // Length 3 so byte 2 (1 here, 0 in StopStandAloneMotion) is the start/stop flag.
            length = 3;
            hwInterface.WriteCAN(id, msg, length, false);
            wait(10);

            log.InfoFormat("StandAlone started...");
        }

        public override void StopStandAloneMotion()
        {
            // Has no connection check; hwInterface and joint 0 must exist.
            wait(10);

            int id = this.joints[0].messageID;

            byte[] msg = new byte[8];
            msg[0] = 0x01;
            msg[1] = 0x20; // start
            msg[2] = 0;
            msg[3] = msg[4] = msg[5] = msg[6] = msg[7] = 0;
            int length = 3;
            hwInterface.WriteCAN(id, msg, length, false);
            wait(10);

            log.InfoFormat("StandAlone stopped...");
        }

        // Stator Index Calibration

        public override void CalibrateStator(int joint)
        {
            // Progress of this calibration comes back as type-6 events 0xa0–0xa2, which
            // CallbackDataReceived logs for joint 0 only.
            if (!hwInterface.IsConnected)
            {
                log.Info("cannot calibrate stator before connecting.");
                return;
            }

            if (joint >= nrOfJoints) return;

            int id = this.joints[joint].messageID;

            byte[] msg = new byte[8];

            msg[0] = 0x01;
            msg[1] = 0x0E;
            msg[2] = msg[3] = msg[4] = msg[5] = msg[6] = msg[7];


            int length = 2;
            hwInterface.WriteCAN(id, msg, length, false);
            wait(10);
            hwInterface.WriteCAN(id, msg, length, false);

            log.InfoFormat("CalibStator started...");
        }

        // Sensor range on Position Encoder

        public override void CalibrateEncoder(int joint)
        {
            // Same two-byte, twice-sent pattern as the other calibration commands, with command
            // 0x0f.
            if (!hwInterface.IsConnected)
            {
                log.Info("cannot CalibrateEncoder before connecting.");
                return;
            }

            if (joint >= nrOfJoints) return;

            int id = this.joints[joint].messageID;

            byte[] msg = new byte[8];

            msg[0] = 0x01;
            msg[1] = 0x0f;
            msg[2] = msg[3] = msg[4] = msg[5] = msg[6] = msg[7];


            int length = 2;
            hwInterface.WriteCAN(id, msg, length, false);
            wait(10);
            hwInterface.WriteCAN(id, msg, length, false);

            log.InfoFormat("CalibrateEncoder started...");
        }

        // MemoryUpdate

        public override void RequestMemoryUpdate(int joint)
        {
            // Command 0xCE, sent twice 10 ms apart; no reply is awaited here.
            if (!hwInterface.IsConnected)
            {
                log.Info("cannot RequestMemoryUpdate before connecting.");
                return;
            }

            if (joint >= nrOfJoints) return;

            int id = this.joints[joint].messageID;

            byte[] msg = new byte[8];

            msg[0] = 0x01;
            msg[1] = 0xCE;
            msg[2] = msg[3] = msg[4] = msg[5] = msg[6] = msg[7] = 0;


            int length = 2;
            hwInterface.WriteCAN(id, msg, length, false);
            wait(10);
            hwInterface.WriteCAN(id, msg, length, false);

            log.InfoFormat("RequestMemoryUpdate started...");
        }

        // RestartMotorController

        public override void RestartMotorController(int joint)
        {
            // Command 0xCF; any start-up frame that follows is logged by CallbackDataReceived.
            if (!hwInterface.IsConnected)
            {
                log.Info("cannot RestartMotorController before connecting.");
                return;
            }

            if (joint >= nrOfJoints) return;

            int id = this.joints[joint].messageID;

            byte[] msg = new byte[8];

            msg[0] = 0x01;
            msg[1] = 0xCF;
            msg[2] = msg[3] = msg[4] = msg[5] = msg[6] = msg[7];


            int length = 2;
            hwInterface.WriteCAN(id, msg, length, false);
            wait(10);
            hwInterface.WriteCAN(id, msg, length, false);

            log.InfoFormat("RestartMotorController started...");
        }

        // write current position in EEPROM as Zero

        public override void SetToZeroPos(int joint)
        {
            if (!hwInterface.IsConnected)
            {
                log.Info("cannot set to zero pos before connecting.");
                return;
            }

            if (joint >= nrOfJoints) return;

            int id = this.joints[joint].messageID;

            byte[] msg = new byte[8];

            // Four bytes are sent with bytes 2–3 zero.
            msg[0] = 0x01;
            msg[1] = 0x08;
            msg[2] = 0;
            msg[3] = 0;
            int length = 4;
            hwInterface.WriteCAN(id, msg, length, false);
            wait(10);
            hwInterface.WriteCAN(id, msg, length, false);

            log.InfoFormat("Setting joint {0} to zero pos", joint);
        }

        // report the current values

        public override void GetCurrent(out double[] currentValues)
        {
            // returns the array of the joint values
            currentValues = new double[Math.Max(this.nrOfJoints, 6)];

            // At least six entries; those beyond nrOfJoints stay 0. Values come from the last
            // status decode.
            try
            {
                for (int i = 0; i < this.nrOfJoints; i++)
                {
                    currentValues[i] = this.joints[i].Current;
                }
            }
            catch (Exception e)
            {
                log.Error(e.Message);
            }
        }

        public override void GetJoints(ref double[] jointValues)
        {
            // Cached positions from the last status decode; an array shorter than nrOfJoints
            // causes an exception that is logged.
            try
            {
                for (int i = 0; i < this.nrOfJoints; i++)
                {
                    jointValues[i] = this.joints[i].Position;
                }
            }
            catch (Exception e)
            {
                log.Error(e.Message);
            }
        }

        public override double GetFrequency()
        {

            // Returns 0 whenever no connected interface exists.
            if (hwInterface != null && hwInterface.IsConnected)
            {

                return frequency;
            }
            return 0;
        }

        public override bool GetConnectionStatus()
        {
            return (hwInterface!=null && hwInterface.IsConnected);
        }

        public override void SetIO(int joint, int which, bool state)
        {
            if (!this.GetConnectionStatus()) return;
            // Outputs can change only while connected and enabled; otherwise the call does
            // nothing.
            if (!this.flagAllMotorsEnabled) return;

            switch (which)
            {
                case 0:
                    // which 0–3 selects bits 0–3, and clearing also keeps only the low byte: 0x0F
                    // with which = 1 cleared gives 0x0D. The byte is sent in the next SetJoints
                    // frame; other values of which are ignored.
                    if (state) this.dOutSoll[joint] |= 0x01;
                    else this.dOutSoll[joint] &= 0xFE;
                    break;
                case 1:
                    if (state) this.dOutSoll[joint] |= 0x02;
                    else this.dOutSoll[joint] &= 0xFD;
                    break;
                case 2:
                    if (state) this.dOutSoll[joint] |= 0x04;
                    else this.dOutSoll[joint] &= 0xFB;
                    break;
                case 3:
                    if (state) this.dOutSoll[joint] |= 0x08;
                    else this.dOutSoll[joint] &= 0xF7;
                    break;
                default:
                    break;
            }

            if (System.Diagnostics.Debugger.IsAttached)
            {
                log.DebugFormat("DIO: joint {0}, DOut {1} set to {2}", joint, which, state);
            }
        }

        /// <summary>
        /// Installs a handler function to be called on CAN MSG receive
        /// handler will be passed can_msg_id, can_msg_length, can_data, timestamp of receive
        /// </summary>
        /// <param name="Callback">Handler</param>
        public void InstallCanMessageHandler(HardwareInterface.ReceiveCallbackHandler Callback)
        {
            // Adds the handler to the current interface; with none, it is skipped and a polling
            // routine relying on it will only time out.
            if (hwInterface != null)
            {
                hwInterface.ReceiveCallback += Callback;
            }
        }

        /// <summary>
        /// Removes a handler function to be called on CAN MSG receive
        /// </summary>
        /// <param name="Callback">Handler</param>
        public void RemoveCanMessageHandler(HardwareInterface.ReceiveCallbackHandler Callback)
        {
            if (hwInterface != null)
            {
                // Delegate removal matches by target and method, so a new delegate wrapping the
                // same instance method removes the one added earlier.
                hwInterface.ReceiveCallback -= Callback;
            }
        }

        // internal helper function

        private void UnlockEEPROM(int jointNr)
        {
            // Sends command 0xCD to the joint's base ID and waits 2 ms.
            byte[] canData = new byte[8];
            canData[0] = 0x01;
            canData[1] = 0xCD; // unlock EEPROM

            int canLength = 2;

            int id = this.joints[jointNr].messageID;

            hwInterface.WriteCAN(id, canData, canLength, false);
            this.wait(2);
        }

        // change the CAN identifier

        public override void ChangeCANID(int joint, byte id)
        {
            // Only the local table changes; nothing is sent to the module.
            log.InfoFormat("Using CAN ID 0x{0:X}", id);
            this.joints[joint].messageID = id;
        }


        public override void GetDigitalIO(int module, ref int DInBase)
        {
            // With no joints configured DInBase is left unchanged.
            if (this.nrOfJoints > 0)
            {
                DInBase = this.joints[module].DIn;
            }
        }

        public override void SendCANMessage(int canId, byte[] data, int length)
        {
            // hwInterface must exist; when it is not connected the frame is dropped with an error
            // log.
            if (!hwInterface.IsConnected)
            {
                log.ErrorFormat("Cannot send CAN message: not connected");
                return;
            }
            hwInterface.WriteCAN(canId, data, length, false);
        }

        public override void SendCANMessageByIndex(int joint, byte[] data, int length)
        {
            // Out-of-range joint indices are ignored.
            if (joint >= nrOfJoints) return;
            int canId = this.joints[joint].messageID;

            SendCANMessage(canId, data, length);
        }

        public override void GetLastCANMessage(int id, ref byte[] data, ref int nrOfBytes, ref long time)
        {
            // Returns whatever the interface last stored for that ID, along with its length and
            // receive time.
            hwInterface.GetLastMessage(id, ref data, ref nrOfBytes, ref time);
        }

        /// <summary>
        /// Unlocks EEPROM on CAN ID
        /// </summary>
        /// <param name="id">CAN ID</param>
        public void UnlockEEPROM_CANid(int id)
        {
            // Same command as UnlockEEPROM but by raw CAN ID, through SendCANMessage, followed by
            // a 15 ms wait.
            log.Info($"Device on CAN id {id:X2}: Unlocking EEPROM");

            byte[] canData = new byte[8];
            int canLength = 2;

            canData[0] = 0x01;
            canData[1] = 0xCD; // unlock EEPROM

            SendCANMessage(id, canData, canLength);
            wait(15);
        }

        public void handleRebelEncoder(int id, byte[] data, int length)
        {
            // A new array each time, filled with the first length bytes of the frame; the flag
            // marks a frame as waiting for a reader.
            joints[0].Rebeldata= new byte[8];

            for(int i=0; i<length; i++)
            {
                joints[0].Rebeldata[i] = data[i];
            }
            joints[0].RebelEncoderMSGReceived = true;
        }

        /// <summary>
        /// Sends the first erase request; OnCanMessage sends the second after the first ack and
        /// marks ERASED on the completion frame. After 100 ms it polls every 10 ms for up to 5 s,
        /// then removes the handler. Returns true only if ERASED was reached.
        /// </summary>
        public bool EraseDevice(int canId)
        {
            EraseCallbackState callbacks_state_object = new EraseCallbackState();
            callbacks_state_object.canId = canId;
            byte[] can_msg_erase_request = new byte[] { 0xAA, 0x04, 0x00, 0x40, 0x00, 0x00, 0x00, 0x00 };
            callbacks_state_object.can_msg_erase_request2 = new byte[] { 0xAA, 0x04, 0x00, 0x79, 0x00, 0x00, 0x00, 0x00 };
            callbacks_state_object.length = 8;

            log.Info($"Device on CAN id 0x{callbacks_state_object.canId:X2}: Starting to erase firmware");

            callbacks_state_object.state = ERASE_STATE.ERASE_STATE_REQUESTED;
            callbacks_state_object.pages_erased = 0;

            InstallCanMessageHandler(new HardwareInterface.ReceiveCallbackHandler(callbacks_state_object.OnCanMessage));
            hwInterface.WriteCAN(callbacks_state_object.canId, can_msg_erase_request, callbacks_state_object.length, false);
            System.Threading.Thread.Sleep(100);

            DateTime StartTime = DateTime.Now;
            do
            {
                System.Threading.Thread.Sleep(10);
            } while (callbacks_state_object.state != ERASE_STATE.ERASED && DateTime.Now - StartTime < TimeSpan.FromSeconds(5));

            // The removal uses a new delegate; it matches the installed one because target and
            // method are equal.
            RemoveCanMessageHandler(new HardwareInterface.ReceiveCallbackHandler(callbacks_state_object.OnCanMessage));
            // Short pause after removing the handler before the result is read.
            System.Threading.Thread.Sleep(50);

            if (callbacks_state_object.state == ERASE_STATE.ERASED)
            {
                log.Info($"Device on CAN id 0x{callbacks_state_object.canId:X2}: Erased firmware ({callbacks_state_object.pages_erased} MemPages)");
            }
            return callbacks_state_object.state == ERASE_STATE.ERASED;
        }

        public void ProceedToTarget(int CANid)
        {
            // Builds the fixed 8-byte frame and sends it with the final WriteCAN flag set, then
            // waits 100 ms.
            byte[] can_msg_proceed_request = { 0xAA, 0x0A, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };    // proceed to target command
            int can_msg_length = 8;

            hwInterface.WriteCAN(CANid, can_msg_proceed_request, can_msg_length, true);
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// Handshake driven by the handler: ack1 resends the restart request, ack2 or the
        /// in-bootloader ack move to ACK2, and a start-up frame then moves ACK2 →
        /// COMPLETED_BOOTLOADER → COMPLETED_FIRMWARE. Polls every 1 ms for up to 9 s and throws if
        /// target was not reached.
        /// </summary>
        public void RestartDevice(int CANid, RESTART_STATE target = RESTART_STATE.RESTART_COMPLETED_BOOTLOADER)
        {
            log.InfoFormat($"Restarting device with ID 0x{CANid.ToString("X2")}");
            byte[] can_msg_restart_request = new byte[] { 0xFE, 0x99, 0x77 };
            byte[] can_msg_reboot_ack1 = { 0x06, 0x00, 0x00, 0xFE, 0x00, 0x01, 0x00, 0x00 };
            byte[] can_msg_reboot_ack2 = { 0x06, 0x00, 0x00, 0xFE, 0x00, 0x02, 0x00, 0x00 };
            byte[] can_msg_reboot_ack_in_bootloader = { 0x06, 0x00, 0x00, 0xFE, 0x00, 0x00, 0x00, 0x00 };

            RESTART_STATE restart_progress = RESTART_STATE.RESTART_REQUESTED;
            // restart_progress is a captured local, written by the handler and read by the polling
            // loop below.
            HardwareInterface.ReceiveCallbackHandler handler = delegate (int canMsgId, int can_msg_length, byte[] can_data, long time)
            {
                if (canMsgId == CANid + 2)
                {
                    log.Debug($"CAN msg on 0x{canMsgId:X2}: 0x{can_data[0]:X2}, 0x{can_data[1]:X2}, 0x{can_data[2]:X2}, 0x{can_data[3]:X2}, 0x{can_data[4]:X2}, 0x{can_data[5]:X2}, 0x{can_data[6]:X2}  0x{can_data[7]:X2}");
                    if (can_data.SequenceEqual(can_msg_reboot_ack1))
                    {
                        restart_progress = RESTART_STATE.RESTART_REQUEST_ACK1;
                        log.Debug($"reboot of device on CAN id {CANid:X2} ack1");
                        hwInterface.WriteCAN(CANid, can_msg_restart_request, can_msg_restart_request.Length, false);
                    }
                    else if (can_data.SequenceEqual(can_msg_reboot_ack2))
                    {
                        restart_progress = RESTART_STATE.RESTART_REQUEST_ACK2;
                        log.Debug($"reboot of device on CAN id {CANid:X2} ack2");
                    }
                    else if (can_data.SequenceEqual(can_msg_reboot_ack_in_bootloader))
                    {
                        restart_progress = RESTART_STATE.RESTART_REQUEST_ACK2;
                        log.Debug($"reboot of device on CAN id {CANid:X2} ack (device was in bootloader)");
                    }
                    else if ((can_data[0] == 0x01 && can_data[1] == 0x02 && can_data[2] == 0x03 && can_data[3] == 0x04))
                    {
                        if (restart_progress == RESTART_STATE.RESTART_REQUEST_ACK2)
                        {
                            restart_progress = RESTART_STATE.RESTART_COMPLETED_BOOTLOADER;
                            log.Debug($"reboot of device to bootloader on CAN id {CANid:X2} done");

                        }
                        else if (restart_progress == RESTART_STATE.RESTART_COMPLETED_BOOTLOADER)
                        {
                            restart_progress = RESTART_STATE.RESTART_COMPLETED_FIRMWARE;
                            log.Debug($"reboot of device to target-fw on CAN id {CANid:X2} done");
                        }
                        else
                        {
                            // A start-up frame in any other state ends with an exception raised
                            // from inside the handler.
                            string reboot_fail_msg = $"reboot of device on CAN id {CANid:X2} done (but it was weird)";
                            log.Error(reboot_fail_msg);
                            throw new Exception(reboot_fail_msg);
                        }
                    }

                    // if we on firmware and need to leave bootloader:
                    if (target == RESTART_STATE.RESTART_COMPLETED_FIRMWARE 
                        & restart_progress == RESTART_STATE.RESTART_COMPLETED_BOOTLOADER)
                    {
                        byte[] can_msg_proceed_request = { 0xAA, 0x0A, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                        Thread.Sleep(100);
                        hwInterface.WriteCAN(CANid, can_msg_proceed_request, can_msg_proceed_request.Length, true);
                    }
                }

            };
            InstallCanMessageHandler(handler);
            hwInterface.WriteCAN(CANid, can_msg_restart_request, can_msg_restart_request.Length, false);

            DateTime StartTime = DateTime.Now;
            // With the default target the wait ends as soon as the device reports from the
            // bootloader.
            while (restart_progress != target && DateTime.Now - StartTime < TimeSpan.FromSeconds(9))
            {
                System.Threading.Thread.Sleep(1);
            }
            RemoveCanMessageHandler(handler);

            if (restart_progress != target)
            {
                throw new Exception($"Could not restart device on CAN id 0x{CANid:X2}");
            }
        }

        public string GetDeviceID(int CANid, 
                                  out bool module_in_bootloader, 
                                  bool legacy_support = false, 
                                  double timeout = 0.3)
        {

            log.Debug($"Requesting device ID on CAN id {CANid:X2}");
            if (!legacy_support)
            {
                log.Debug("device ID request without legacy support (fw version check)");
            }
            // Throws instead of waiting when there is no connected interface.
            if (hwInterface == null || !hwInterface.IsConnected)
            {
                throw new Exception("Not Connected!");
            }

            byte[] can_msg_request_id = new byte[] { 0xAA, 0x09, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            int DeviceIdCode = 0;
            int DeviceRevisionCode = 0;
            int ExpectDeviceIdFrom = CANid;
            bool ModuleInBootloader = false;

            HardwareInterface.ReceiveCallbackHandler handler = delegate (int canMsgId, int can_msg_length, byte[] can_data, long time)
            {
                // Replies count only on base + 2 with bytes 0–1 = 6, 0 and a non-zero byte 4; ID
                // from bytes 2–3, revision from 4–5, bootloader when byte 7 is 0.
                if (canMsgId == ExpectDeviceIdFrom+2)
                {
                    if (can_data[4] != 0x00)
                    {
                        if (can_data[0] == 0x06 && can_data[1] == 0x00)
                        {
                            DeviceIdCode = (can_data[2] << 8) + can_data[3];
                            DeviceRevisionCode = (can_data[4] << 8) + can_data[5];
                            ModuleInBootloader = (can_data[7] == 0x00);
                        }
                    }
                }
            };
            InstallCanMessageHandler(handler);
            int retry_query_device_id = 3;
            // Three requests are sent, each followed by a wait of timeout seconds (about 0.9 s in
            // all by default); the handler keeps the last matching reply. A CANid of 0 sends no
            // request.
            for (int test = 0; ExpectDeviceIdFrom != 0 && test < retry_query_device_id; test++)
            {
                hwInterface.WriteCAN(CANid, can_msg_request_id, can_msg_request_id.Length, false);
                DateTime StartTime = DateTime.Now;
                do
                {
                    System.Threading.Thread.Sleep(10);

                } while (ExpectDeviceIdFrom != 0 && DateTime.Now - StartTime < TimeSpan.FromSeconds(timeout));
            }
            RemoveCanMessageHandler(handler);

            module_in_bootloader = ModuleInBootloader;
            // With legacy_support and no ID, the firmware version decides: major and minor both at
            // most 3 (e.g. 3.2) get the fixed ID and count as not in the bootloader; any error
            // here is ignored.
            if (legacy_support && DeviceIdCode == 0)
            {
                try
                {
                    string internal_message = $"Could not get device ID on CAN id 0x{CANid:X2}. Checking for firmware version...";
                    log.Debug(internal_message);
                    (uint major, uint minor, uint micro) = GetFWVersion(CANid);
                    string fw_info = $"Firmware version on CAN id 0x{CANid:X2} is v{major:2}.{minor:2}.{micro:2}";
                    log.Debug(fw_info);
                    if (major <= 3 && minor <= 3)
                    {
                        DeviceIdCode = 0x1B4B;
                        module_in_bootloader = false;
                    }
                }
                catch
                {

                }
            }

            // No ID from either path is reported as an exception.
            if (DeviceIdCode == 0)
            {
                string error_msg = $"Error getting device ID on CAN id 0x{CANid:X2}: No response";
                log.Debug(error_msg);
                throw new Exception(error_msg);
            }

            string deviceName = DeviceIDDictionary.getDeviceName((uint)DeviceIdCode);
            {
                log.Debug($"On CAN-ID 0x{CANid:X2}:" + Environment.NewLine
                          + $"DeviceID: 0x{DeviceIdCode:X4}" + Environment.NewLine
                          + deviceName + Environment.NewLine
                          + $"Revision: 0x{DeviceRevisionCode:X4}"
                          + (module_in_bootloader ? Environment.NewLine + " (Device in Bootlaoder)" : ""));
            }
            return deviceName;
        }

        /// <summary>
        /// Gets Device Productcode
        /// </summary>
        /// <param name="CANid">CAN-ID of Board</param>
        /// <returns></returns>
        public uint GetProductCode(int CANid, bool check_in_target = true)
        {
            // With check_in_target the direct query is tried first. On failure GetDeviceID checks
            // whether the module is in its bootloader and, if so, RebootToTargetNeededException
            // tells the caller; otherwise the query below runs again.
            if (hwInterface == null || !hwInterface.IsConnected)
            {
                throw new Exception($"Error while requesting Product Code on 0x{CANid:X2}: Not connected!");
            }


            log.Debug($"Requesting Product Code on 0x{CANid:X2}");

            if (check_in_target)
            {
                // Special case: Boards without this functionality
                //               will answer on CAN IDs +1!
                try
                {
                    return GetProductCode(CANid, false);
                }
                catch (RebootToTargetNeededException e)
                {
                    // Passed on unchanged so the caller can restart the device and retry.
                    throw e;
                }
                catch
                {
                    log.Debug($"Check if Device on  0x{CANid:X2} is in target");
                    GetDeviceID(CANid, out bool boot, true);

                    if (boot)
                    {
                        log.Debug($"Reboot needed for Device on 0x{CANid:X2} to read product code");
                        throw new RebootToTargetNeededException($"0x{CANid:X2} not in Target");
                    }
                }
            }

            // Only the first two bytes, 0x01 and 0xCC, are sent.
            byte[] can_msg_request_id = { 0x01, 0xCC, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            byte[] bootloader_cmd_not_known = { 0x07, 0x00, 0xB0, 0x07, 0x00, 0xEE, 0 ,0 };

            int ProductCodeReceived = -1;

            bool i_dont_know_if_device_in_bootloader = true;
            HardwareInterface.ReceiveCallbackHandler handler = delegate (int canMsgId, int can_msg_length, byte[] can_data, long time)
            {
                // Replies are accepted on base, base + 1 and base + 2.
                if ((canMsgId - CANid <= 2) && (canMsgId - CANid >= 0))
                {
                    // The answer uses the start-up frame format; the code is byte 5, the same byte
                    // CallbackDataReceived logs as hardware ID.
                    if ((can_data[0] == 0x01 && can_data[1] == 0x02 && can_data[2] == 0x03 && can_data[3] == 0x04))
                    {
                        ProductCodeReceived = can_data[5];
                    }
                    else if (can_data.SequenceEqual(bootloader_cmd_not_known))
                    {
                        // This fixed reply ends the retries without a code, which leads to the
                        // exception below.
                        i_dont_know_if_device_in_bootloader = false;
                    }
                    else
                    {
                        log.Debug($"Unhandled CAN msg on 0x{canMsgId:X2} while rebooting: 0x{can_data[0]:X2}, 0x{can_data[1]:X2}, 0x{can_data[2]:X2}, 0x{can_data[3]:X2}, 0x{can_data[4]:X2}, 0x{can_data[5]:X2}, 0x{can_data[6]:X2}  0x{can_data[7]:X2}");
                    }
                }
            };
            InstallCanMessageHandler(handler);
            int retry_query_device_id = 2;
            // At most two requests, each waiting up to 1 s (2.0 / 2) while polling every 1 ms.
            for (int test = 0; i_dont_know_if_device_in_bootloader && ProductCodeReceived == -1 && test < retry_query_device_id; test++)
            {
                hwInterface.WriteCAN(CANid, can_msg_request_id, 2, false);
                DateTime StartTime = DateTime.Now;
                do
                {
                    System.Threading.Thread.Sleep(1);

                } while (ProductCodeReceived == -1 && DateTime.Now - StartTime < TimeSpan.FromSeconds(2.0 / retry_query_device_id));
            }
            RemoveCanMessageHandler(handler);

            if (ProductCodeReceived == -1)
            {
                throw new Exception("Could not get product code!");
            }

            return (uint)ProductCodeReceived;
        }

        /// <summary>
        /// Sends six bytes of mempage.data starting at 4·i, skipping offsets 4·i+3 and 4·i+7: i = 2
        /// sends bytes 8, 9, 10, 12, 13 and 14. WriteMempage steps i by 2, so each call consumes
        /// eight source bytes.
        /// </summary>
        public void WriteMempageData(int canId, dsPIC33EMemoryPage mempage, int i)
        {
            byte[] can_msg_data = new byte[8];
            int can_msg_length = 8;
            can_msg_data[0] = 0xCC;
            can_msg_data[1] = 0x0A;
            can_msg_data[2] = mempage.data[4 * i];
            can_msg_data[3] = mempage.data[4 * i + 1];
            can_msg_data[4] = mempage.data[4 * i + 2];
            can_msg_data[5] = mempage.data[4 * i + 4];
            can_msg_data[6] = mempage.data[4 * i + 5];
            can_msg_data[7] = mempage.data[4 * i + 6];

            // The Next Device Checksum is the CheckSum from 0x0000 ... 0x200
            // So the next expected write is at 0x202.
            int ExpectedDataAddress = i;
            const int MEMPAGE_SIZE = 1024 + 2; // size in words + pseudo-address
            // Expected reply address is (i mod 1026) + 2, except 1024 maps to 0: i = 0 expects 2,
            // i = 510 expects 512.
            ExpectedDataAddress %= MEMPAGE_SIZE;
            if (ExpectedDataAddress == MEMPAGE_SIZE - 2)
            {
                ExpectedDataAddress = 0x00;
            }
            else
            {
                ExpectedDataAddress += 2;
            }

            bool ExpectDataResponse = true;
            HardwareInterface.ReceiveCallbackHandler handler = delegate (int canMsgId, int can_msg_length, byte[] can_data, long time)
            {
                if (canMsgId == canId + 2)
                {

                    // Only a 6/0 frame with bytes 2–3 = 0x00, 0xCC counts; its bytes 4–5 give the
                    // address the module reports.
                    if (can_data[0] == 0x06 && can_data[1] == 0x00)                         // MandatoryAck
                    {
                        if (can_data[2] == 0x00 && can_data[3] == 0xCC)                     // HasAck requested
                        {
                            int responseAddress = (can_data[4] << 8) | can_data[5];               // last register writed
                            if (responseAddress == ExpectedDataAddress)
                            {
                                ExpectDataResponse = false;
                            }
                            else
                            {
                                // A mismatched address is logged while still waiting; a later
                                // matching reply can still succeed.
                                if (ExpectDataResponse)
                                {
                                    log.Error($"Error on CAN id 0x{canId:X2}: expected AddressResponse 0x{ExpectedDataAddress:X2} got 0x{responseAddress:X2}!");
                                }
                            }
                        }
                    }
                }
            };
            InstallCanMessageHandler(handler);

            hwInterface.WriteCAN(canId, can_msg_data, can_msg_length, false);
            DateTime StartTime = DateTime.Now;
            // Busy-waits with Thread.Yield for up to 1.5 s, then removes the handler and throws if
            // the expected address never arrived.
            do
            {
                Thread.Yield();
            } while (ExpectDataResponse && DateTime.Now - StartTime < TimeSpan.FromSeconds(1.5));

            RemoveCanMessageHandler(handler);
            System.Threading.Thread.Sleep(2);
            if (ExpectDataResponse)
            {
                throw new Exception($"Could not write MempageData at address 0x{i:X}");
            }
        }

        /// <summary>
        /// Announces a page by sending its 32-bit address big-endian in bytes 4–7, then waits up to
        /// 2 s for confirmation of addr / 2: e.g. address 0x2000 expects 0x1000.
        /// </summary>
        internal void registerMemPageWrite(int canId, uint addr)
        {
            byte[] can_msg_reg = new byte[8];
            can_msg_reg[0] = 0xBB;
            can_msg_reg[1] = 0x0A;
            can_msg_reg[2] = 0; // memPageWriteRepeat,
            can_msg_reg[3] = 0; // not used,
            can_msg_reg[4] = (byte)((addr >> 24) & 0xFF);
            can_msg_reg[5] = (byte)((addr >> 16) & 0xFF);
            can_msg_reg[6] = (byte)((addr >> 8) & 0xFF);
            can_msg_reg[7] = (byte)((addr >> 0) & 0xFF);

            FirmwareWrongException fw_wrong_ex = null;
            bool got_addr_response = false;
            
            HardwareInterface.ReceiveCallbackHandler handler = delegate (int canMsgId, int can_msg_length, byte[] can_data, long time)
            {
                if (canMsgId == canId + 2)
                {
                    if (can_data[0] == 0x06)
                    {
                        if (can_msg_length != 8) throw new Exception("Could not register MemPage write: CAN-Message length != 8"); // assert
                        // Confirmation on base + 2: a type-6 frame with code 0xB005 and bytes 4–5
                        // equal to addr / 2.
                        if ((256 * can_data[2] + can_data[3]) == 0xB005)
                        {
                            log.Debug($"CAN msg on 0x{canMsgId:X2}: 0x{can_data[0]:X2}, 0x{can_data[1]:X2}, 0x{can_data[2]:X2}, 0x{can_data[3]:X2}, 0x{can_data[4]:X2}, 0x{can_data[5]:X2}, 0x{can_data[6]:X2}  0x{can_data[7]:X2}");
                            if (((can_data[4] << 8) +can_data[5]) == addr/2)
                            {
                                got_addr_response = true;
                            }
                        }
                    }
                    else if (can_data[0] == 0x07)
                    {

                        // Bootloader errors are stored and thrown after the handler is removed,
                        // ending the wait early.
                        int syncCode = 256 * can_data[2] + can_data[3];
                        int memPage = 256 * can_data[4] + can_data[5];
                        int numErrors = 256 * can_data[6] + can_data[7];

                        if (syncCode == 0xB004)
                        {
                            fw_wrong_ex = new FirmwareWrongException($"Bootloader ERROR: page at 0x{memPage:X} with {numErrors} errors");
                        }
                        else if (syncCode == 0xB005)
                        {
                            fw_wrong_ex = new FirmwareWrongException($"Bootloader ERROR: trying to write in forbidden area at 0x{numErrors:X}");
                        }
                        else
                        {
                            log.Debug($"CAN msg on 0x{canMsgId:X2}: Unhandled Error 0x{can_data[0]:X2}, 0x{can_data[1]:X2}, 0x{can_data[2]:X2}, 0x{can_data[3]:X2}, 0x{can_data[4]:X2}, 0x{can_data[5]:X2}, 0x{can_data[6]:X2}  0x{can_data[7]:X2}");
                        }
                    }
                }

                if (canMsgId == canId + 3)
                {
                    if (can_msg_length != 8) throw new Exception("Could not register MemPage write: CAN-Message length != 8"); // assert
                    log.Debug($"CAN msg on 0x{canMsgId:X2}: 0x{can_data[0]:X2}, 0x{can_data[1]:X2}, 0x{can_data[2]:X2}, 0x{can_data[3]:X2}, 0x{can_data[4]:X2}, 0x{can_data[5]:X2}, 0x{can_data[6]:X2}  0x{can_data[7]:X2}");
                    // Confirmation can also come on base + 3, with bytes 6–7 equal to addr / 2.
                    if (((can_data[6] << 8) + can_data[7]) == addr / 2)
                    {
                        got_addr_response = true;
                    }
                }
            };
            InstallCanMessageHandler(handler);

            hwInterface.WriteCAN(canId, can_msg_reg, can_msg_reg.Length, false);
            DateTime StartTime = DateTime.Now;

            do
			{
				System.Threading.Thread.Sleep(1);
			}
			while (!got_addr_response && fw_wrong_ex == null 
                && DateTime.Now - StartTime < TimeSpan.FromSeconds(2));


            RemoveCanMessageHandler(handler);
            System.Threading.Thread.Sleep(2);
            // A bootloader error takes precedence over a missing confirmation.
            if (fw_wrong_ex != null)
            {
                throw fw_wrong_ex;
            }
            if (!got_addr_response)
            {
                throw new Exception("Could not register MemPage");
            }
        }

        internal void WriteMempage(int canId, dsPIC33EMemoryPage page)
        {
            
            // Starts as the failure to throw; the handler sets it to null on verification or
            // replaces it on a reported error.
            Exception not_veryfied_exception = new Exception($"MemPage write at Address 0x{page.baseAddress:X} was not verified!");

            HardwareInterface.ReceiveCallbackHandler handler = delegate (int canMsgId, int can_msg_length, byte[] can_data, long time)
            {
                if ((canId + 2) == canMsgId)
                {
                    // Verification is a type-6 frame with code 0xB004; a type-7 frame with that
                    // code reports a corrupted page.
                    int syncCode = 256 * can_data[2] + can_data[3];
                    int memPage = 256 * can_data[4] + can_data[5];
                    int numErrors = 256 * can_data[6] + can_data[7];

                    if (can_data[0] == 0x06)
                    {
                        if (syncCode == 0xB004)
                        {
                            log.Debug($"Device on 0x{canMsgId:X2}: MemPage write at 0x{memPage/2:X} verified");
                            not_veryfied_exception = null;
                        }
                    }
                    else if (can_data[0] == 0x07)
                    {
                        if (syncCode == 0xB004)
                        {
                            not_veryfied_exception = new Exception($"MemPage write at 0x{memPage:X} unsuccessful with {numErrors} errors! MemPage corrupted!");
                        }
                    }
                }
            };

            try
            {
                // Installed before the page is registered so a verification that arrives during
                // the data writes is not missed.
                InstallCanMessageHandler(handler);

                registerMemPageWrite(canId, page.baseAddress);
                log.Debug($"CAN id 0x{canId:X2}: Memory Page at Address 0x{page.baseAddress:X} registered.");

                // 51 ms between registration and the first data frame.
                System.Threading.Thread.Sleep(20 + 31);
                // 256 data frames, i = 0, 2, …, 510, each acknowledged before the next is sent.
                for (int i = 0; i < 512; i += 2)
                {
                    WriteMempageData(canId, page, i);
                }

                DateTime StartTime = DateTime.Now;
                // Waits up to about 2 s for the verification; the finally block removes the
                // handler on every path.
                while (not_veryfied_exception != null && DateTime.Now - StartTime < TimeSpan.FromSeconds(2.013))
                {
                    System.Threading.Thread.Sleep(1);
                }

                if (not_veryfied_exception != null)
                {
                    throw not_veryfied_exception;
                }
            }
            finally
            {
                RemoveCanMessageHandler(handler);
            }
        }

        #region NESTED TYPES
        /// <summary>
        /// Thrown by GetProductCode when the module is in its bootloader, so callers can catch it
        /// separately from other failures.
        /// </summary>
        public class RebootToTargetNeededException : Exception
        {
            public RebootToTargetNeededException(string message) : base(message) { }
        }



        /// <summary>
        /// Erase handshake steps in order, set by EraseDevice and EraseCallbackState.OnCanMessage.
        /// </summary>
        public enum ERASE_STATE : UInt16
        {
            ERASE_STATE_REQUESTED = 0,
            ERASE_STATE_REQUEST_ACK1 = 1,
            ERASED = 2
        }
        /// <summary>
        /// Restart handshake steps in order; RestartDevice waits until its progress equals the
        /// chosen target, so a firmware target passes through the bootloader state first.
        /// </summary>
        public enum RESTART_STATE : UInt16
        {
            RESTART_REQUESTED = 0,
            RESTART_REQUEST_ACK1 = 1,
            RESTART_REQUEST_ACK2 = 2,
            RESTART_COMPLETED_BOOTLOADER = 3,
            RESTART_COMPLETED_FIRMWARE = 4,
        }
        #endregion
    }
}
