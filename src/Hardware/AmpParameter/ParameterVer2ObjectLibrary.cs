/*
 * Moves per-joint firmware parameter sets between backup files and joints on a CAN bus.
 * WriteToFile writes an AmpParameter document with a Configuration element and one JointN element
 * per dictionary entry, and ReadFromFile parses that layout back into a dictionary keyed by CAN
 * ID. Each bus exchange follows the same pattern: install a temporary receive handler on the
 * shared protocol, send a request frame, poll a local flag or state that the handler sets, then
 * remove the handler. WriteToJoints writes each parameter and then asks the joint for a memory
 * update. ReadFromJoint either fetches one value or fills a whole set with timed retries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Hardware.AmpParameter
{
    class ParameterVer2ObjectLibrary : IParameterInterface
    {
        /// <summary>
        /// Every frame is sent, and every temporary receive handler is installed, through this
        /// protocol object.
        /// </summary>
        private readonly HardwareProtocolCANV2 Protocol;
        

        /// <summary>
        /// The write reply handler sets these states. NotStarted holds until the first reply, and
        /// Waiting is set after an unlock-and-resend. Only Success ends the write wait loop early.
        /// </summary>
        enum MessageReceivedState
        {
            NotStarted,
            Waiting,
            Success,
            Error_NotUnlocked,
            Error_CouldNotWrite
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public ParameterVer2ObjectLibrary(HardwareProtocol protocol)
        {
            // The cast throws InvalidCastException if the given protocol is not a
            // HardwareProtocolCANV2.
            Protocol = (HardwareProtocolCANV2)protocol;
        }

        /// <summary>
        /// The filename is a ref parameter: on return it holds the full path actually written.
        /// Returns the number of sets written, or 0 if any exception occurs, including one in the
        /// middle of the file.
        /// </summary>
        public int WriteToFile(ref string filename, Dictionary<int, AmpParameterSet> par, bool failed)
        {
            try
            {
                // The base path comes from three chained Directory.GetParent calls on the
                // application base directory. Both generated and caller-given names are resolved
                // against it.
                string BasePath = System.IO.Directory.GetParent(System.IO.Directory.GetParent(System.IO.Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).ToString()).ToString()).ToString();

                if (filename.Length == 0)
                {
                    DateTime ct = DateTime.Now;
                    // The parts are not zero-padded, so month 3, day 5 gives "3-5", and 9:07:04
                    // gives "9-7-4".
                    string Date = ct.Date.Year.ToString() + "-" + ct.Date.Month.ToString() + "-" + ct.Date.Day.ToString();
                    string Time = ct.Hour.ToString() + "-" + ct.Minute.ToString() + "-" + ct.Second.ToString();

                    string Failed = failed ? "_failed" : "";

                    // The generated name is relative and carries the Backup prefix. The directory
                    // is created here because StreamWriter does not create missing folders.
                    string filename_string = "Backup\\AmpParamBackup_" + Date + "_" + Time + Failed + ".dat";
                    filename = filename_string;
                    System.IO.Directory.CreateDirectory(BasePath + "\\Backup");
                }

                // A caller-supplied name is also treated as relative to BasePath, so it is
                // prefixed the same way.
                filename = BasePath + "\\" + filename;

                log.InfoFormat("Writing parameter file with {0} sets: {1}", par.Count, filename);

                // written is incremented in the loop header, so it only reaches nrofsets if every
                // set is written. An exception skips the return and yields 0.
                int nrofsets = par.Count;
                int written = 0;

                string type = "ObjectLibrary";
                using (System.IO.StreamWriter stream = new System.IO.StreamWriter(filename))
                {
                    stream.WriteLine("<!-- Parameter set for Nordwind Automation robotics control  /-->");
                    stream.WriteLine("<!-- support@nordwind-automation.example                      /-->");
                    stream.WriteLine("<AmpParameter>");

                    // ReadFromFile uses NrOfJoints as the upper bound for accepted JointN element
                    // numbers, so it must match the number of Joint elements that follow.
                    stream.WriteLine("    <Configuration ModuleType=\"" + type + "\" NrOfJoints=\"" + nrofsets.ToString() + "\"/>");
                    stream.WriteLine("");

                    for (int i = 0; i < nrofsets; i++, written++)
                    {
                        // The element name carries the position i, and the ID attribute carries
                        // the CAN ID key. Keys and Values are read with the same index, and they
                        // enumerate in matching order, so each ID is paired with its own set.
                        stream.WriteLine("<Joint" + i.ToString() + " ID=\"" + par.Keys.ElementAt(i) + "\" Version=\"" + par.Values.ElementAt(i).version + "\">");
                        
                        // Errors while writing a set's parameters are logged inside the helper, so
                        // the Joint element is still closed and the file stays well-formed.
                        WriteParameterSetToStream(i, par.Values.ElementAt(i).objLibrary, stream);

                        stream.WriteLine("</Joint" + i.ToString() + ">");
                        stream.WriteLine("");
                    }

                    stream.WriteLine("</AmpParameter>");
                    stream.Flush();
                    stream.Close();
                }

                log.InfoFormat("Parameter file {0} written successfully.", filename);

                return written;
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Could not write parameter file {0}: {1}", filename, ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Writes one indented line per parameter from its ToStringXML form. nrOfSet is used only
        /// in the error log, and an exception stops the remaining lines of this set only.
        /// </summary>
        private void WriteParameterSetToStream(int nrOfSet, List<FwParameterV2> paramList, System.IO.StreamWriter stream)
        {
            try
            {
                int paramsPerSet = paramList.Count;
                for (int i = 0; i < paramsPerSet; i++)
                {
                    stream.WriteLine("   " + paramList[i].ToStringXML());
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Could not write parameter set {0}: {1}", nrOfSet, ex.Message);
            }
        }


        /// <summary>
        /// Reads the file as a stream. The Configuration element must come before the Joint
        /// elements, because read starts at 0 and every JointN with N not below read is ignored.
        /// Throws on a module type mismatch, a missing or non-numeric NrOfJoints, an unparsable ID,
        /// or a duplicate CAN ID (Dictionary.Add). Returns NrOfJoints as declared, not the number
        /// of Joint elements parsed.
        /// </summary>
        public int ReadFromFile(string filename, out Dictionary<int, AmpParameterSet> par)
        {
            par = new Dictionary<int, AmpParameterSet>();

            int read = 0;

            string type = "ObjectLibrary";
            XmlTextReader xmlIn = new XmlTextReader(filename);
            // With no resolver, external resources referenced by the document are not fetched.
            xmlIn.XmlResolver = null;
            xmlIn.MoveToContent();

            while (xmlIn.Read())
            {
                if (xmlIn.NodeType == XmlNodeType.Element)
                {
                    if (xmlIn.Name == "Configuration")
                    {
                        read = Int32.Parse(xmlIn.GetAttribute("NrOfJoints"));

                        string type_check = xmlIn.GetAttribute("ModuleType");
                        if (type_check != type)
                        {
                            throw new Exception("Module type not matching!");
                        }
                    }

                    int paramSet;
                    // For "Joint3", Substring(5) gives "3", which is accepted when read is at
                    // least 4. A name such as "Joints" fails TryParse and is skipped.
                    if (xmlIn.Name.StartsWith("Joint") && Int32.TryParse(xmlIn.Name.Substring(5), out paramSet) && paramSet >= 0 && paramSet < read)
                    {
                        if (!int.TryParse(xmlIn.GetAttribute("ID"), out var canID))
                        {
                            throw new Exception("Could not read joint CAN ID");
                        }

                        (uint Major, uint Minor, uint Patch) firmware_version = (0,0,0);

                        List<FwParameterV2> cache = new List<FwParameterV2>();
                        // ReadToDescendant positions the reader on the first FWParameter child,
                        // and the FwParameterV2 constructor reads from that position.
                        // ReadToNextSibling then advances to the next one. A joint with no
                        // FWParameter children is still added with an empty list and version
                        // (0,0,0).
                        if (xmlIn.ReadToDescendant("FWParameter"))
                        {
                            do
                            {
                                FwParameterV2 p = new FwParameterV2(xmlIn);

                                cache.Add(p);

                                // The version is taken from the parameter named "Firmware version"
                                // or from index 0, subindex 1. If several match, the last one
                                // wins.
                                if (p.Name == "Firmware version" || (p.Index == 0 && p.SubIndex == 1))
                                {
                                    firmware_version = FwParameterV2.ParseVersion((uint)p.Value);
                                }
                                
                            } while (xmlIn.ReadToNextSibling("FWParameter"));
                    
                        }

                        par.Add(canID, new AmpParameterSet(firmware_version, cache));
                    }
                }
            }
            xmlIn.Close();

            log.InfoFormat("Parameter file for {0} modules read", read);

            return read;
        }

        /// <summary>
        /// For each device in dictionary order, writes every parameter, or only those with
        /// FlagChanged set when changedOnly is true. A successful write clears FlagChanged, and
        /// writes are paced 10 ms apart. Then the device's memory update is requested. The first
        /// exception, such as a missing write response, stops all remaining devices, shows an error
        /// dialog and returns false.
        /// </summary>
        public bool WriteToJoints(Dictionary<int, AmpParameterSet> par, bool changedOnly = false)
        {
            try
            {
                int nrofsets = par.Count;
                for (int deviceIdx = 0; deviceIdx < nrofsets; deviceIdx++)
                {
                    log.Debug(string.Format("Device on CAN id 0x0x{0:X2}: Starting to update firmware parameters", par.Keys.ElementAt(deviceIdx)));

                    int nrParametersUpdated = 0;
                    int paramsPerSet = par.Values.ElementAt(deviceIdx).objLibrary.Count();
                    for (int i = 0; i < paramsPerSet; i++)
                    {
                        if (changedOnly && !par.Values.ElementAt(deviceIdx).objLibrary[i].FlagChanged)
                            continue;

                        // The count is incremented before the write. A write to CAN ID 0 returns
                        // false without throwing, so it is still counted but its flag stays set.
                        nrParametersUpdated++;

                        log.Debug(string.Format("Writing Param to CAN id 0x{0:X2}: index {1}:{2} -> {3} := {4}", par.Keys.ElementAt(deviceIdx), par.Values.ElementAt(deviceIdx).objLibrary[i].Index, par.Values.ElementAt(deviceIdx).objLibrary[i].SubIndex, par.Values.ElementAt(deviceIdx).objLibrary[i].Name, par.Values.ElementAt(deviceIdx).objLibrary[i].Value));

                        uint index = par.Values.ElementAt(deviceIdx).objLibrary[i].Index;
                        uint subindex = par.Values.ElementAt(deviceIdx).objLibrary[i].SubIndex;
                        if (WriteParameterToJoint(par.Keys.ElementAt(deviceIdx), index, subindex, par.Values.ElementAt(deviceIdx).objLibrary[i].Value, par.Values.ElementAt(deviceIdx).objLibrary[i].FlagOptional))
                        {
                            // Optional parameters report success even without a reply, so their
                            // FlagChanged is cleared too.
                            par.Values.ElementAt(deviceIdx).objLibrary[i].FlagChanged = false;
                        }

                        System.Threading.Thread.Sleep(10);
                    }

                    // The memory update is sent even when no parameter of this device was written.
                    RequestMemoryUpdate(par.Keys.ElementAt(deviceIdx));

                    log.Info(string.Format("Device on CAN id 0x{0:X2}: {1} firmware parameter updated.", par.Keys.ElementAt(deviceIdx), nrParametersUpdated));
                }

                return true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Failed to write firmware parameters, please try again or check the log file for more information", "Parameter transmission error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                log.ErrorFormat("WriteAllFWParameter Thread Error: {0}", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Reads one value. A reply arrives on canId+1 with the index in byte 1, the subindex in
        /// byte 2 and a big-endian 32-bit value in bytes 3 to 6. An error frame on canId+2 with
        /// code 103 in bytes 2 and 3 is only logged and does not end the wait. Throws if no
        /// matching reply arrives within about 500 one-millisecond polls.
        /// </summary>
        public long ReadFromJoint(int canId, uint index, uint subindex)
        {
            long ret = 0;
            bool data_read = false;
            
            
            HardwareInterface.ReceiveCallbackHandler h = (int canMsgId, int length, byte[] callbackdata, long time) =>
            {
                if (canMsgId == canId + 1)
                {
                    byte read_index = callbackdata[1];
                    uint read_subindex = callbackdata[2];

                    if (read_index == index && read_subindex == subindex)
                    {
                        // For example, bytes 00 00 01 2C give 300.
                        ret = (callbackdata[3] << 24) | (callbackdata[4] << 16) | (callbackdata[5] << 8) | callbackdata[6];

                        data_read = true;
                    }
                }
                else if (canMsgId == canId + 2 && ((callbackdata[2] << 8) | callbackdata[3]) == 103)
                {
                    // Masking clears the low three bits, so message ID 0x4A gives 0x48.
                    int id = canMsgId & 0b11111000;

                    int failed_index = (callbackdata[4] << 8) | callbackdata[5];
                    int failed_subindex = (callbackdata[6] << 8) | callbackdata[7];

                    log.DebugFormat("Message from joint with ID 0x{2}: Failed to read parameter with index {0:X} and subindex {1:X}", failed_index, failed_subindex, id.ToString("X2"));
                }
            };

            Protocol.InstallCanMessageHandler(h);

            System.Threading.Thread.Sleep(2);

            RequestParameterFromJoint(canId, index, subindex);

            System.Threading.Thread.Sleep(2);

            // The loop exits early once the callback sets the captured data_read flag. Otherwise
            // it sleeps at least 500 ms in total.
            int timeout_counter = 500;
            while (timeout_counter > 0)
            {
                if (!data_read)
                {
                    System.Threading.Thread.Sleep(1);
                    timeout_counter--;
                }
                else
                {
                    timeout_counter = 0;
                }
            }

            // The handler is removed before the failure check, so no callback touches these locals
            // after the method returns or throws.
            Protocol.RemoveCanMessageHandler(h);


            if (!data_read)
            {
                throw new Exception(string.Format("Could not read parameter {0}.{1} from CAN ID 0x{2:X2}", index, subindex, canId));
            }


            return ret;
        }

        /// <summary>
        /// Sends a three-byte request with command, index and subindex. Index and subindex are
        /// truncated to one byte each, so index 0x1A3 is sent as 0xA3. CAN ID 0 is refused with an
        /// error log and nothing is sent.
        /// </summary>
        private void RequestParameterFromJoint(int canID, uint index, uint subindex)
        {
            if (canID == 0)
            {
                log.ErrorFormat("Tried to request parameter {0}.{1} from CAN ID 0!", index, subindex);

                return;
            }

            byte[] buffer = new byte[8];
            buffer[0] = 0x96;
            buffer[1] = (byte)index;
            buffer[2] = (byte)subindex;

            Protocol.SendCANMessage(canID, buffer, 3);
        }

        /// <summary>
        /// Packs the index into bits 24 to 31, the subindex into bits 16 to 23, and ORs in the CAN
        /// ID below them. For example, index 2, subindex 3, ID 0x48 gives 0x02030048. Shifting a
        /// uint drops higher bits of index.
        /// </summary>
        private uint EncodeObjectDictionaryKey(int jointCanId, uint index, uint subindex)
        {
            return ((index << 24) | (subindex << 16) | (uint)jointCanId);
        }

        /// <summary>
        /// Fills the given set in place, using FlagChanged as a "received" marker. Entries that
        /// already have FlagChanged set are treated as read and are never requested. A duplicate
        /// index and subindex in the set makes Add throw. Returns true when every non-optional
        /// entry was received.
        /// </summary>
        public bool ReadFromJoint(int canId, ref AmpParameterSet requestedParameters)
        {
            bool TimedOutFlag = false;

            SortedDictionary<uint, FwParameterV2> ObjectDictionary = new SortedDictionary<uint, FwParameterV2>();
            ObjectDictionary.Clear();

            foreach (var item in requestedParameters.objLibrary)
            {
                // The key uses canId as given, but the handler builds its key from the reply ID
                // with the low three bits masked off. Replies therefore match only when canId has
                // those bits clear: for example, canId 0x48 receives replies on 0x49, which masks
                // back to 0x48.
                uint Okey = EncodeObjectDictionaryKey(canId, item.Index, item.SubIndex);
                ObjectDictionary.Add(Okey, item);
            }

            void OnReceiveCanMessage(int canMsgId, int length, byte[] data, long time)
            {
                if (canMsgId == canId + 1)
                {
                    int id = canMsgId & 0b11111000;
                    uint read_index = data[1];
                    uint read_subindex = data[2];
                    uint key = EncodeObjectDictionaryKey(id, read_index, read_subindex);

                    // Only the first reply for an entry is stored. Later duplicates are ignored
                    // because FlagChanged is already true.
                    if (ObjectDictionary.ContainsKey(key) && !ObjectDictionary[key].FlagChanged)
                    {
                        FwParameterV2 p = ObjectDictionary[key];
                        p.Value = (data[3] << 24) | (data[4] << 16) | (data[5] << 8) | data[6];
                        p.FlagChanged = true;
                    }
                }
                else if (canMsgId == canId + 2 && ((data[2] << 8) | data[3]) == 103)
                {
                    int id = canMsgId & 0b11111000;

                    int failed_index = (data[4] << 8) | data[5];
                    int failed_subindex = (data[6] << 8) | data[7];

                    log.Warn(string.Format("Device on CAN id 0x{0:X2}: Failed to read parameter with index {1}:{2}", id, failed_index, failed_subindex));
                }
            }

            // The handler is attached directly to the hardware receive event and detached after
            // the retry loop.
            HardwareProtocolCANV2.hwInterface.ReceiveCallback += OnReceiveCanMessage;

            // Ten wait times give up to eleven passes. Passes 0 to 9 re-request each missing entry
            // and sleep waitTimes[pass] after each request. The last pass only checks. The loop
            // ends as soon as a pass finds no missing non-optional entry, even if optional entries
            // are still missing.
            int[] waitTimes = { 1, 1, 2, 3, 4, 4, 5, 5, 10, 20 };
            int retries = waitTimes.Length;
            bool doubleBreak = false;
            int numRetries;
            for (numRetries = 0; numRetries < retries + 1 && !doubleBreak; numRetries++)
            {
                doubleBreak = true;
                foreach (KeyValuePair<uint, FwParameterV2> entry in ObjectDictionary)
                {
                    if (!entry.Value.FlagChanged)
                    {
                        // optional parameters are skipped
                        if (!entry.Value.FlagOptional)
                            doubleBreak = false;

                        if (numRetries < retries)
                        {
                            RequestParameterFromJoint(canId, entry.Value.Index, entry.Value.SubIndex);
                            System.Threading.Thread.Sleep(waitTimes[numRetries]);
                        }
                    }
                }
            }

            HardwareProtocolCANV2.hwInterface.ReceiveCallback -= OnReceiveCanMessage;

            if (!doubleBreak)
            {
                // ToArray snapshots the missing entries, and every unreceived entry is logged,
                // optional ones included.
                foreach (KeyValuePair<uint, FwParameterV2> entry in ObjectDictionary.Where(entry => !entry.Value.FlagChanged).ToArray())
                {
                    log.WarnFormat("Missing from CAN ID 0x{0}: {1}", canId.ToString("X2"), entry.Value.ToString());
                }

                TimedOutFlag = true;
            }
            else
            {
                TimedOutFlag = false;

                log.Info(string.Format("Device on CAN id 0x{0:X2}: Loaded {1} firmware parameter(s)", canId, ObjectDictionary.Count));
            }

            return TimedOutFlag == false;
        }
        
                

        /// <summary>
        /// Sends a 7-byte frame: command, index, subindex and the value as big-endian 32 bits. It
        /// then yields in a loop for up to 2 seconds until the handler reports Success. An unlock
        /// error triggers an EEPROM unlock and a resend of the same frame. Returns true on success
        /// or for optional parameters, throws on timeout for the others, and returns false only for
        /// CAN ID 0.
        /// </summary>
        private bool WriteParameterToJoint(int canId, uint index, uint subindex, long value, bool parameterIsOptional)
        {
            if (canId == 0)
            {
                log.ErrorFormat("Tried to write parameter {0}.{1} at CAN ID 0!", index, subindex);

                return false;
            }

            byte[] buffer = new byte[8];
            buffer[0] = 0x94; // write register
            buffer[1] = (byte)index;
            buffer[2] = (byte)subindex;

            // Only the low 32 bits are sent, so 0x1_0000_0005 is written as 5.
            int value_int = (int)value;

            buffer[3] = (byte)((value_int >> 24) & 0xFF);
            buffer[4] = (byte)((value_int >> 16) & 0xFF);
            buffer[5] = (byte)((value_int >> 8) & 0xFF);
            buffer[6] = (byte)((value_int) & 0xFF);

            // write answer
            MessageReceivedState WriteReceiveState = MessageReceivedState.NotStarted;

            int WriteReceiveCanId = canId;
            uint WriteReceiveIndex = index;
            uint WriteReceiveSubIndex = subindex;



            bool first_try = true;




            HardwareInterface.ReceiveCallbackHandler h = (int canMsgId, int can_msg_length, byte[] can_data, long time) =>
            {
                // Replies come on canId+2. The first four bytes select an acknowledgement or one
                // of two error kinds, and any other frame is ignored.
                if (canMsgId == (WriteReceiveCanId + 2))
                {
                    // write message was received
                    if (can_data[0] == 0x06 && can_data[1] == 0x00 && can_data[2] == 0x00 && can_data[3] == 0x68)
                    {
                        WriteReceiveState = MessageReceivedState.Success;
                    }
                    else if (can_data[0] == 0x07 && can_data[1] == 0x00 && can_data[2] == 0x00 && can_data[3] == 0xAA)
                    {
                        uint failed_index = can_data[5];
                        uint failed_subindex = can_data[7];

                        if (index == 0x94)
                        {
                            log.ErrorFormat("Could not write FW parameter to module with ID 0x{0}: EEPROM not unlocked", (canMsgId - 2).ToString("X2"));
                        }
                        else if (WriteReceiveIndex == failed_index && WriteReceiveSubIndex == failed_subindex)
                        {
                            log.ErrorFormat("Could not write FW parameter {1}.{2} to module with ID 0x{0}: EEPROM not unlocked", (canMsgId - 2).ToString("X2"), failed_index, failed_subindex);
                        }
                        else
                        {
                            string Message = String.Format($"Received unexpected error message for FW parameter {failed_index}.{failed_subindex} (expected {WriteReceiveIndex}.{WriteReceiveSubIndex}) of module with ID 0x{(canMsgId - 2):X2}: EEPROM not unlocked");
                            if (!first_try) log.Error(Message);
                            else log.Debug(Message);
                            // The first unexpected error is logged at Debug level and later ones
                            // at Error level, since a reply for another parameter can still be in
                            // flight.
                            first_try = false;
                        }
                        // Any unlock error, whichever parameter it names, sets NotUnlocked, so the
                        // wait loop unlocks and resends.
                        WriteReceiveState = MessageReceivedState.Error_NotUnlocked;
                    }
                    else if (can_data[0] == 0x07 && can_data[1] == 0x00 && can_data[2] == 0x00 && can_data[3] == 0x68)
                    {
                        uint failed_index = can_data[4];
                        uint failed_subindex = can_data[5];

                        if (subindex == 0x94)
                        {
                            log.ErrorFormat("Could not write FW parameter to module with ID 0x{0}: Could not write to EEPROM", (canMsgId - 2).ToString("X2"));
                            WriteReceiveState = MessageReceivedState.Error_CouldNotWrite;
                        }
                        else if (WriteReceiveIndex == index && WriteReceiveSubIndex == subindex)
                        {
                            log.ErrorFormat("Could not write FW parameter {1}.{2} to module with ID 0x{0}: Could not write to EEPROM", (canMsgId - 2).ToString("X2"), index, subindex);
                            WriteReceiveState = MessageReceivedState.Error_CouldNotWrite;
                        }
                        else
                        {
                            log.ErrorFormat("Received unexpected error message for FW parameter {1}.{2} (expected {3}.{4}) of module with ID 0x{0}: Could not write to EEPROM", (canMsgId - 2).ToString("X2"), index, subindex, WriteReceiveIndex, WriteReceiveSubIndex);
                        }
                    }
                }
            };
            Protocol.InstallCanMessageHandler(h);


            HardwareProtocolCANV2.hwInterface.WriteCAN(canId, buffer, 7, false);

            DateTime tstart = DateTime.Now;

            // Error_CouldNotWrite does not end the loop: it keeps waiting until the 2-second limit
            // unless a later reply reports Success.
            do
            {
                System.Threading.Thread.Yield();

                if (WriteReceiveState == MessageReceivedState.Error_NotUnlocked)
                {
                    // After unlocking, the state is reset to Waiting before the identical frame is
                    // resent. This way the same error is not acted on twice, and a repeat error
                    // triggers another unlock.
                    Protocol.UnlockEEPROM_CANid(WriteReceiveCanId);

                    WriteReceiveState = MessageReceivedState.Waiting;
                    HardwareProtocolCANV2.hwInterface.WriteCAN(canId, buffer, 7, false);
                }

            } while (WriteReceiveState != MessageReceivedState.Success && DateTime.Now - tstart < TimeSpan.FromSeconds(2));

            Protocol.RemoveCanMessageHandler(h);

            bool OperationSuccessful = (WriteReceiveState == MessageReceivedState.Success);

            // For an optional parameter, a missing or failed response is ignored and the method
            // reports success.
            if (parameterIsOptional) OperationSuccessful = true;

            if (!OperationSuccessful)
            {
                log.ErrorFormat("Writing parameter {0}.{1} to module with ID 0x{2} failed", index, subindex, canId.ToString("X2"));
                throw new Exception($"Could not get WriteParameter response {index}.{subindex} from module with ID 0x{canId:X2}");
            }

            return OperationSuccessful;
        }

        private void OnCanWriteMessageReceived(int canMsgId, int length, byte[] data, long time)
        {
        }

        private void StartWriteReceiveHandler(int canId, uint index, uint subindex)
        {
        }


        /// <summary>
        /// Sends a two-byte frame with the memory update command twice, 10 ms apart. Only the first
        /// two buffer bytes go out, since the length is 2.
        /// </summary>
        private void RequestMemoryUpdate(int canId)
        {
            log.Info("Requesting module memory update...");

            byte[] buffer = new byte[8];
            buffer[0] = 1;
            buffer[1] = 0xCE; // write to eeprom
            
            buffer[2] = buffer[3] = buffer[4] = buffer[5] = buffer[6] = buffer[7] = 0;

            int cnt = 2;
            Protocol.SendCANMessage(canId, buffer, cnt);
            System.Threading.Thread.Sleep(10);
            Protocol.SendCANMessage(canId, buffer, cnt);
        }
    }
}
