/*
 * Drives a PCAN adapter through the PCAN-Basic API. Connect initializes the channel at the chosen
 * baud rate, checks its status and starts a background read thread. That thread polls the driver,
 * records the newest frame per CAN id in msgBuffer and forwards each frame to ReceiveCallback.
 * WriteCAN sends standard-id frames directly, and Disconnect stops the thread before resetting and
 * releasing the channel. m_bRunning controls the read thread, while IsConnected gates sending,
 * flushing and reading.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Peak.Can.Basic;

namespace Hardware
{
    class HardwareInterfacePeakCAN : HardwareInterface
    {
        private byte m_PcanHandle = PCANBasic.PCAN_USBBUS1;	// PCAN-Handle
        private TPCANBaudrate m_Baudrate = TPCANBaudrate.PCAN_BAUD_500K;
        private TPCANType m_HwType = TPCANType.PCAN_TYPE_ISA;   

        private Thread m_ReadLoopThread = null;		// read thread
        private bool m_bRunning;

        /// <summary>
        /// msgBuffer holds 2048 slots, one per 11-bit standard id, and each gets an 8-byte array so
        /// the read thread can copy into data without allocating.
        /// </summary>
        public HardwareInterfacePeakCAN()
        {
            IsConnected = false;

            for (int i = 0; i < msgBuffer.Length; i++)
            {
                msgBuffer[i] = new CanMessage();
                msgBuffer[i].data = new byte[8];
            }
        }

        public override void SetBaudRate(string br)
        {
            // Matches case-insensitively; an unknown string is logged and the previous rate stays.
            // A new rate takes effect only at the next Connect, which passes it to Initialize.
            string br2 = br.ToLower();
            if (br2 == "1mbaud")  m_Baudrate = TPCANBaudrate.PCAN_BAUD_1M;
            else if (br2 == "500kbaud") m_Baudrate = TPCANBaudrate.PCAN_BAUD_500K;
            else if (br2 == "250kbaud") m_Baudrate = TPCANBaudrate.PCAN_BAUD_250K;
            else if (br2 == "125kbaud") m_Baudrate = TPCANBaudrate.PCAN_BAUD_125K;
            else if (br2 == "100kbaud") m_Baudrate = TPCANBaudrate.PCAN_BAUD_100K;
            else
            {
                log.ErrorFormat("Baud error: {0}", br);
                return;
            }
        }

        public override string GetState()
        {
            string str = "na";
            try
            {
                TPCANStatus status;
                StringBuilder buffer = new StringBuilder(256);

                // Returns "ok" or the driver's error text for the current channel status. Driver
                // exceptions are rethrown with a PeakCAN prefix.
                status = PCANBasic.GetStatus(m_PcanHandle);
                if ((UInt32)status != PCANBasic.PCAN_ERROR_OK)
                {
                    buffer = new StringBuilder(256);
                    PCANBasic.GetErrorText(status, 0, buffer);
                    str = string.Format("USB error: {0}", buffer.ToString());
                }
                else
                {
                    str = "ok";
                }
            }
            catch (Exception e)
            {
                throw new Exception("PeakCAN::GetState - " + e.Message);
            }

            return str;
        }

        /// <summary>
        /// Reset Hardwareinterface
        /// </summary>
        public override void Reset()
        {
            PCANBasic.Reset(this.m_PcanHandle);
        }

        public override void Connect()
        {
            // A running read thread is stopped and joined first, so reconnecting never leaves two
            // threads polling the same channel.
            if (m_ReadLoopThread != null)
            {
                m_bRunning = false;
                m_ReadLoopThread.Join();
                m_ReadLoopThread = null;
            }

            TPCANStatus stsResult;
            StringBuilder strMsg = new StringBuilder(256);

            try
            {
                // try to use the desired handle and CAN baudrate
                stsResult = PCANBasic.Initialize(m_PcanHandle, m_Baudrate, m_HwType, 100, 3);
                // Reset runs only after a successful Initialize, and its status replaces the
                // Initialize result.
                if ((UInt32)stsResult == PCANBasic.PCAN_ERROR_OK)
                    stsResult = PCANBasic.Reset(m_PcanHandle);
                System.Threading.Thread.Sleep(200);

                // check if it fails, the desired handle or any CAN baudrate are not available
                if ((UInt32)stsResult != PCANBasic.PCAN_ERROR_OK)
                {
                    // A failed initialize is only logged; the connection decision below rests on
                    // GetStatus alone.
                    IsConnected = false;

                    // Gets the text using the GetErrorText API function
                    // If the function success, the translated error is returned. If it fails,
                    // a text describing the current error is returned.
                    PCANBasic.GetErrorText(stsResult, 0, strMsg);
                    log.Error(strMsg);
                }

                System.Threading.Thread.Sleep(200);

                // A non-OK status leaves IsConnected false and starts no read thread. An OK status
                // sets IsConnected, which raises ConnectionStatusChanged, and starts reading.
                stsResult = PCANBasic.GetStatus(m_PcanHandle);
                if ((UInt32)stsResult != PCANBasic.PCAN_ERROR_OK)
                {
                    IsConnected = false;
                    strMsg = new StringBuilder(256);
                    PCANBasic.GetErrorText(stsResult, 0, strMsg);
                    log.ErrorFormat("Could not establish CAN connection. USB device connected? (Error code: {0})", strMsg);
                }
                else
                {
                    IsConnected = true;

                    // m_bRunning is set before the thread starts so that its loop does not exit
                    // immediately.
                    m_bRunning = true;
                    m_ReadLoopThread = new System.Threading.Thread(ReadLoopEntryPoint);
                    m_ReadLoopThread.Start(this);

                    log.Info("CAN connected");

                    UInt32 iBuffer;
                    // Turns on the driver's automatic recovery from bus-off.
                    iBuffer = Convert.ToUInt32(PCANBasic.PCAN_PARAMETER_ON);
                    PCANBasic.SetValue(this.m_PcanHandle, TPCANParameter.PCAN_BUSOFF_AUTORESET, ref iBuffer, sizeof(UInt32));
                }
            }
            catch (Exception e)
            {
                IsConnected = false;
                log.ErrorFormat("Error in connecting PCAN: {0}", e.Message);
            }
        }

        public override void Disconnect()
        {
            m_bRunning = false;
            if (m_ReadLoopThread != null)
            {
                // Joining is skipped when Disconnect runs on the read thread itself, for example
                // from a ReceiveCallback, because a thread cannot wait for its own end. The loop
                // still exits because m_bRunning is false.
                if (Thread.CurrentThread != m_ReadLoopThread)
                {
                    m_ReadLoopThread.Join();
                    m_ReadLoopThread = null;
                }
            }

            try
            {
                // IsConnected is cleared whether or not the driver calls throw.
                PCANBasic.Reset(this.m_PcanHandle);
                PCANBasic.Uninitialize(m_PcanHandle);
                IsConnected = false;
                log.Info("CAN disconnected");
            }
            catch (Exception e)
            {
                IsConnected = false;
                log.ErrorFormat(e.Message);
            }
        }

        public override void Flush()
        {
            if (!IsConnected)
                return;

            TPCANMsg CANMsg;
            TPCANTimestamp CANTimeStamp;

            // prevents blocking
            int cnt = 0;
            // Discards queued frames, stopping at a zero-length read or after 10 reads so that a
            // busy bus cannot keep it looping.
            do
            {
                // Read all available messages
                PCANBasic.Read(m_PcanHandle, out CANMsg, out CANTimeStamp);
                cnt++;
            } while (CANMsg.LEN > 0 && cnt < 10);
        }

        public override void WriteCAN(int id, byte[] data, int nrOfBytes, bool waitForAnswer)
        {
            if (!IsConnected)
                return;

            // Prepare the CAN message  
            TPCANMsg msgTx = new TPCANMsg();
            msgTx.ID = (UInt32)id;
            // nrOfBytes must be 0 to 8, and data must hold that many bytes. DATA is always 8 bytes
            // long, with the unused tail left zero.
            msgTx.LEN = (byte)nrOfBytes;
            msgTx.DATA = new byte[8];
            for (int i = 0; i < nrOfBytes; i++)
                msgTx.DATA[i] = data[i];
            
            msgTx.MSGTYPE = TPCANMessageType.PCAN_MESSAGE_STANDARD;

            // Send CAN Message
            TPCANStatus writeResult = PCANBasic.Write(m_PcanHandle, ref msgTx);
            if (writeResult != TPCANStatus.PCAN_ERROR_OK)
            {
                StringBuilder error = new StringBuilder(256);
                PCANBasic.GetErrorText(writeResult, 0, error);
                string errStr = error.ToString();

                // The error text is compared against two no-error texts, so a write status whose
                // text reads as no error is not logged.
                if (!errStr.Equals("Kein Fehler") && !errStr.Equals("No Error"))
                {
                    log.Error("CAN write error: " + error);
                }
            }
        }

        /// +++++++++++++++++++++++
        /// READ thread
        /// +++++++++++++++++++++++
        private void ReadLoop()
        {
            TPCANMsg CANMsg = new TPCANMsg();
            TPCANTimestamp CANTimeStamp = new TPCANTimestamp();

            int ID;
            int Len = 0;
            byte[] Buffer = new byte[8];
            long timestamp;
            UInt32 timestamp_millis;
            bool dataAvail = false;
            // The callback is checked once, when the thread starts; a callback assigned after
            // Connect is not called until the thread is restarted.
            if (ReceiveCallback != null)
                dataAvail = true;

            while (m_bRunning)
            {
                if (IsConnected)
                {
                    try
                    {
                        // Each pass makes at most 10 reads and then sleeps 1 ms, so a full driver
                        // queue is drained in batches.
                        for (int i = 0; i < 10; i++)
                        {
                            // Read all available messages
                            if (PCANBasic.Read(m_PcanHandle, out CANMsg, out CANTimeStamp) == TPCANStatus.PCAN_ERROR_OK)
                            {
                                // message received (including status messages -> id=0, len=0)
                                ID = (int)CANMsg.ID;
                                // The CAN id indexes msgBuffer directly; standard ids 0 to 2047
                                // fit its 2048 slots.
                                Len = CANMsg.LEN;

                                timestamp_millis = CANTimeStamp.millis;

                                // Buffer is one array reused for every frame and passed to the
                                // callback. Bytes past Len hold older data, and a handler that
                                // keeps the array sees it overwritten by the next frame.
                                for (int j = 0; j < Len; j++)
                                    Buffer[j] = CANMsg.DATA[j];

                                // store newest message in buffer 
                                timestamp = DateTime.Now.Ticks;
                                // msgBuffer keeps DateTime ticks, while the callback receives the
                                // driver's millisecond timestamp, so the two times are on
                                // different scales.
                                msgBuffer[ID].time = timestamp;

                                msgBuffer[ID].length = CANMsg.LEN;
                                for (int j = 0; j < CANMsg.LEN; j++)
                                    msgBuffer[ID].data[j] = CANMsg.DATA[j];

                                // call back
                                if (dataAvail)
                                    ReceiveCallback(ID, Len, Buffer, timestamp_millis);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("CAN read error: " + e.Message);
                    }

                    Thread.Sleep(1);
                }
            }
        }

        private static void ReadLoopEntryPoint(object Context)
        {
            ((HardwareInterfacePeakCAN)Context).ReadLoop();
        }

        /// <summary>
        /// Formats a CAN message as a string and writes it to the log
        /// </summary>
        /// <param name="msg">A PCAN-Basic TPCANMsg structure with the message to be parsed</param>
        public string MsgToString(TPCANMsg msg)
        {
            // Example: ID 0x10, LEN 2 and DATA 1 and 2 give "CAN message: 010 2 01 02 ", which is
            // also logged at info level.
            string msgStr = "";

            for (int i = 0; i < msg.LEN; i ++)
            {
                msgStr += msg.DATA[i].ToString("X2");
                msgStr += " ";
            }

            string theMsg = string.Format("CAN message: {0} {1} {2}", msg.ID.ToString("X3"), msg.LEN.ToString(), msgStr);
            log.Info(theMsg);
            return theMsg;
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    }
}
