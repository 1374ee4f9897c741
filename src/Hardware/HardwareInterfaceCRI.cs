/*
 * Bridges CAN traffic over a TCP text protocol. Connect opens a client socket on port 3920 and
 * starts a read thread and a write thread; the threads share the socket, flagStopRequest and
 * bridgeWorking. Every outgoing command goes through SendCommand, which wraps it as "CRISTART
 * <counter> <command> CRIEND". The write thread sends a keep-alive every half second and requests
 * bridge mode until the first CAN frame arrives. The read thread scans the stream for framed
 * replies, ParseString dispatches them, and ParseCANMessage stores CAN frames in msgBuffer and
 * calls ReceiveCallback. Setting flagStopRequest ends both threads, after which the read thread
 * closes the socket and clears IsConnected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Hardware;

namespace Hardware
{
    class HardwareInterfaceCRI : HardwareInterface
    {
        public string IpAddress = "192.168.3.11"; // 192.168.3.11

        /// <summary>
        /// Starts true so both loops count as stopped before Connect. Disconnect, a failed
        /// SendCommand and the end of the read loop all set it to stop both loops.
        /// </summary>
        private bool flagStopRequest = true;  // Flag for terminating the Thread
        private TcpClient clientSocket;
        private Thread ReadLoopThread;
        private Thread WriteLoopThread;
       

        /// <summary>
        /// Sequence number placed in each outgoing frame; it runs from 0 to 9999 and then wraps to
        /// 1, guarded by the lock in SendCommand.
        /// </summary>
        private int sendCnt;

        /// <summary>
        /// Becomes true once a CAN Msg frame has been parsed; until then the write thread keeps
        /// requesting bridge mode.
        /// </summary>
        bool bridgeWorking;

        public HardwareInterfaceCRI()
        {
        }

        public override String GetState()
        {
            if (IsConnected)
                return "ok";
            else
                return "not connected";
        }

        /// <summary>
        /// Open the connection to the robot through the CRI interface
        /// A net connection is opened in the form of a client connection.
        /// </summary>
        public override void Connect()
        {
            // Reset the Message Buffer
            for (int i = 0; i < msgBuffer.Length; i++)
            {
                // Each slot gets its own 8-byte array because ParseCANMessage and GetLastMessage
                // copy into and out of data without checking for null.
                msgBuffer[i] = new CanMessage();
                msgBuffer[i].data = new byte[8];
            }

            flagStopRequest = false;
            bridgeWorking = false;

            try
            {
                clientSocket = new TcpClient();
                clientSocket.Connect(IpAddress, 3920);

                // IsConnected is not set here. The read thread sets it when it starts, and
                // SendCommand drops commands until then.
                if (clientSocket.Connected)
                {
                    ReadLoopThread = new Thread(ReadLoop);
                    WriteLoopThread = new Thread(WriteLoop);

                    // Both threads receive this instance as their context because the loop methods
                    // are static.
                    ReadLoopThread.Start(this);

                    WriteLoopThread.Start(this);
                }
            }
            catch (Exception e)
            {
                // Clears the thread state so a later Connect starts afresh. It then rethrows with
                // a message that separates a refused connection from other failures; the original
                // exception survives only as text.
                IsConnected = false;
                flagStopRequest = true;
                ReadLoopThread = null;
                WriteLoopThread = null;

                SocketException socketException = e as SocketException;
                if (socketException != null && socketException.SocketErrorCode == SocketError.ConnectionRefused)
                {
                    throw new Exception(string.Format("CRIClient: Connection to address {0} refused: {1}", IpAddress, e.Message));
                }
                else
                {
                    throw new Exception(string.Format("CRIClient: Could not connect to address {0}: {1}", IpAddress, e.Message));
                }

            }
        }

        /// <summary>
        /// Close the connection to the robot through the CRI interface
        /// </summary>
        public override void Disconnect()
        {
            // Only requests the stop. The read thread notices the flag, sends CANBridge SwitchOff,
            // closes the socket and clears IsConnected, so the disconnect completes
            // asynchronously.
            flagStopRequest = true;
        }

        public override void Flush()
        {
        }

        /// <summary>
        /// Send a CAN message
        /// </summary>
        public override void WriteCAN(int id, byte[] data,  int nrOfBytes, bool waitForAnswer)
        {
            // Always sends 8 data bytes, zero-padded past nrOfBytes, so data must hold at least
            // min(nrOfBytes, 8) bytes. Example: id 16, nrOfBytes 2 and data {1, 2} send "CANBridge
            // Msg ID 16 Len 2 Data 1 2 0 0 0 0 0 0".
            byte[] paddedData = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                if (i < nrOfBytes)
                    paddedData[i] = data[i];
                else
                    paddedData[i] = 0;
            }

            // While disconnected, or while a stop is pending, nothing is sent and no error is
            // raised.
            if (IsConnected && !flagStopRequest)
            {
                string msg = "CANBridge Msg ID " + id + " Len " + nrOfBytes + " Data " + paddedData[0] + " " + paddedData[1] + " " + paddedData[2] + " " + paddedData[3] +
                                                                                        " " + paddedData[4] + " " + paddedData[5] + " " + paddedData[6] + " " + paddedData[7];
                SendCommand(msg);
            }
        }

        // *********************************************************************
        // Read and Write methods for accessing the network port
        // *********************************************************************

        /// <summary>
        /// The loop method for reading from the CRI interface. Is normally executed in a separate thread.
        /// </summary>
        private static void ReadLoop(object context)
        {
            HardwareInterfaceCRI tthis = (HardwareInterfaceCRI)context;
            // Setting IsConnected here raises ConnectionStatusChanged on this read thread.
            tthis.IsConnected = true;

            try
            {
                using (NetworkStream stream = tthis.clientSocket.GetStream())
                {
                    // The short read timeout keeps a blocked ReadByte from holding the loop. A
                    // timeout surfaces as an exception that the inner handler logs before the loop
                    // continues.
                    stream.ReadTimeout = 50;

                    Thread.Sleep(50);
                    stream.Flush();
                    stream.Flush();
                    stream.Flush();

                    // Start time for the five-second check below, which tests whether any reply
                    // arrives at all.
                    DateTime dtLoopStart = DateTime.Now;

                    bool flagReceivedData = false;
                    byte[] buffer = new byte[4096];

                    while (!tthis.flagStopRequest && tthis.clientSocket.Connected)
                    {
                        try
                        {
                            if(stream.DataAvailable)
                            {
                                // Search for message start on byte level
                                bool flagMessageStart = false;
                                // Shifts the bytes one place left and appends the next byte, so
                                // buffer[0..7] forms a sliding window matched against the
                                // 8-character start token. Bytes before the token are discarded.
                                while (stream.DataAvailable)
                                {
                                    buffer[0] = buffer[1];
                                    buffer[1] = buffer[2];
                                    buffer[2] = buffer[3];
                                    buffer[3] = buffer[4];
                                    buffer[4] = buffer[5];
                                    buffer[5] = buffer[6];
                                    buffer[6] = buffer[7];
                                    buffer[7] = (byte)stream.ReadByte();
                                    if (buffer[0] == 'C' && buffer[1] == 'R' && buffer[2] == 'I' && buffer[3] == 'S' && buffer[4] == 'T' && buffer[5] == 'A' && buffer[6] == 'R' && buffer[7] == 'T')
                                    {
                                        flagMessageStart = true;
                                        break;
                                    }
                                }

                                // If the stream runs dry before a start token appears, the partial
                                // window is kept and scanning resumes on the next pass.
                                if (flagMessageStart)
                                {
                                    bool flagMessageEnd = false;
                                    int index = 0;

                                    // Read the message from the surface level
                                    index = 8;   // load buffer with the rest of the CRISTART token                            
                                    // Reads byte by byte until the last six bytes spell CRIEND. If
                                    // all 4096 bytes fill first, flagMessageEnd stays false and
                                    // the frame is dropped.
                                    while (index < buffer.Length)
                                    {
                                        buffer[index] = (byte)stream.ReadByte();
                                        index++;

                                        // Search the End of Line String "CRIEND
                                        if (buffer[index - 6] == 'C' && buffer[index - 5] == 'R' && buffer[index - 4] == 'I' && buffer[index - 3] == 'E' && buffer[index - 2] == 'N' && buffer[index - 1] == 'D')
                                        {
                                            flagMessageEnd = true;
                                            break;
                                        }
                                    }

                                    // Resolve the response message             
                                    if (flagMessageEnd)
                                    {
                                        // index is one past the last byte read, so the string
                                        // spans from CRISTART through CRIEND.
                                        string currentMsg = Encoding.ASCII.GetString(buffer, 0, index);
                                        tthis.ParseString(currentMsg);
                                        flagReceivedData = true;
                                    }
                                }

                            }
                            else
                            {
                                Thread.Sleep(1);
                            }
                        }
                        catch (Exception e)
                        {
                            log.ErrorFormat("Could not read from robot controller: {0}", e.Message);
                            Thread.Sleep(1);
                        }


                        // Check if there is any data
                        if (!flagReceivedData)
                        {
                            // The timeout applies only until the first complete reply; once
                            // flagReceivedData is true it is never checked again. Throwing here
                            // leaves the loop through the outer handler, which logs the error and
                            // closes the connection.
                            TimeSpan dtSinceStart = DateTime.Now - dtLoopStart;

                            if (dtSinceStart.TotalSeconds >= 5)
                            {
                                throw new Exception(string.Format("CRIClient: Connection failed, server at address {0} acceppted connection but did not respond. Is another program connected?", tthis.IpAddress));
                            }


                        }
                    }
                    // Reached on a normal stop while IsConnected is still true, so the bridge
                    // switch-off command goes out before the stream is disposed.
                    tthis.RequestBridgeMode(false);
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("CRIClient: Could not read from server: {0}", e.Message);
            }

            // Runs after both a normal exit and an error. Setting the flag also ends the write
            // thread, and clearing IsConnected raises ConnectionStatusChanged.
            tthis.flagStopRequest = true;
            tthis.IsConnected = false;

            if (tthis.clientSocket != null)
                tthis.clientSocket.Close();
            log.Info("CRIClient disconnected");
        }

        /// <summary>
        /// The loop method for writing to the CRI interface. Is normally executed in a separate thread.
        /// </summary>
        private static void WriteLoop(object context)
        {
            HardwareInterfaceCRI tthis = (HardwareInterfaceCRI)context;

            // Each pass sends a zeroed ALIVEJOG keep-alive and then waits about 500 ms. The loop
            // ends when a stop is requested or the socket drops.
            while (!tthis.flagStopRequest && tthis.clientSocket.Connected)
            {
                try
                {
                    tthis.SendCommand("ALIVEJOG 0 0 0 0 0 0 0 0 0");

                    // Set Buss Bridge Mode to on
                    if (!tthis.bridgeWorking)
                    {
                        // Bridge mode is requested again on every pass until ParseCANMessage sets
                        // bridgeWorking.
                        Thread.Sleep(10);
                        tthis.RequestBridgeMode(true);
                    }


                    Thread.Sleep(500);
                }
                catch (Exception e)
                {
                    log.ErrorFormat("Could not send message to server: {0}", e.Message);
                }
                
            }
        }

        /// <summary>
        /// Parse protocol string form CRIServer
        /// </summary>
        /// <param name="msg"></param>
        private void ParseString(String msg)
        {
            try
            {
                string remaining_msg = msg;

                // Handles each CRISTART...CRIEND frame in the string in turn. A string from
                // ReadLoop holds one frame, so this normally runs once.
                while (remaining_msg.Contains("CRIEND"))
                {
                    int current_msg_start = remaining_msg.IndexOf("CRISTART");

                    // Example: in "CRISTART 3 CMD Active true CRIEND", CRIEND starts at 27, so the
                    // length is 27 + 6 - 0 = 33, which covers the whole frame.
                    int current_msg_length = remaining_msg.IndexOf("CRIEND") + 6 - current_msg_start; // 6 = length of CRIEND

                    // cut out current message
                    string current_msg = remaining_msg.Substring(0, current_msg_length);

                    // cut current message out of total message
                    remaining_msg = remaining_msg.Remove(0, current_msg_length);

                    string[] msgTok = current_msg.Split(' ');

                    // Tokens are the start token, the sequence number and the object type. A frame
                    // without them ends parsing of the whole string.
                    if (!(msgTok.Length >= 3 && msgTok[0] == "CRISTART"))
                    {
                        return;
                    }

                    string objectType = msgTok[2];

                    if (objectType == "CANBridge")
                    {
                        ParseCANMessage(current_msg);
                    }
                    else if (objectType == "CMD")
                    {
                        // A CMD frame reporting Active false means control was refused, and
                        // Disconnect then stops both loops.
                        if (msgTok.Length >= 6 && msgTok[3] == "Active" && msgTok[4].ToLower() == "false")
                        {
                            log.ErrorFormat("CRIClient: Could not get control authority. Is another programm connected?");
                            Disconnect();
                        }
                    }
                    else
                    {
                        // Ignore object
                    }
                }

            }
            catch (Exception e)
            {
                log.ErrorFormat("Could not parse CRIServer string: {0}", e.Message);
            }
        }

        private void ParseCANMessage(String msg)
        {
            // Expected tokens are [3] "Msg", [5] the id, [7] the length, [9..16] eight decimal
            // data bytes, and a token at [20]. A missing or non-numeric token throws, and
            // ParseString logs it before anything is stored or called back.
            string[] msgTok = msg.Split(' ');

            if (msgTok[3] == "Msg")
            {
                bridgeWorking = true;
                int ID;
                int Len;
                byte[] Data = new byte[8];

                ID = int.Parse(msgTok[5]);
                Len = int.Parse(msgTok[7]);
                for (int i = 0; i < 8; i++)
                {
                    Data[i] = (byte)int.Parse(msgTok[9 + i]);
                }

                // The stored and reported time is the local DateTime ticks at parse time, not a
                // value taken from the frame.
                long Stamp = DateTime.Now.Ticks;
                long Stamp6 = long.Parse(msgTok[20]);

                // Only ids 0 to 255 are kept in msgBuffer, though ReceiveCallback gets every id.
                // Len is stored as sent, while all 8 data bytes are copied regardless of Len.
                if (ID >= 0 && ID < 256)
                {
                    msgBuffer[ID].length = Len;
                    for (int i = 0; i < 8; i++)
                    {
                        msgBuffer[ID].data[i] = Data[i];
                    }
                    msgBuffer[ID].time = Stamp;
                }
                    
                // A throwing callback is logged and swallowed, so parsing continues with later
                // frames.
                try
                {
                    if (ReceiveCallback != null)
                        ReceiveCallback(ID, Len, Data, Stamp);
                }
                catch (Exception e)
                {
                    log.Error(String.Format("Error in CAN-Callback for CAN id 0x{0:X2}: {1}", ID, e.Message));
                }
            }
            else
            {
                log.ErrorFormat("CRIClient: unknown CAN object: {0}", msg);
            }
        }

        /// <summary>
        /// Transform a telegram between the byte representation at the client and a simplified string representation at the hardware interface class
        /// </summary>
        /// <param name="cmd"></param> The CRI command as a string
        /// 
        public void SendCommand(string cmd)
        {
            // Commands are silently dropped while IsConnected is false.
            if (!IsConnected)
                return;
            try
            {
                // The lock serializes the keep-alive thread with callers of WriteCAN, so frames
                // and counter updates never interleave.
                lock (this)
                {
                    String modified_cmd = "CRISTART " + sendCnt.ToString() + " " + cmd + " CRIEND";
                    Byte[] ba = System.Text.Encoding.ASCII.GetBytes(modified_cmd);

                    // Get a client stream for reading and writing.
                    NetworkStream stream = clientSocket.GetStream();

                    // Send the command to the connected TCP server.      
                    stream.Write(ba, 0, ba.Length);
                    stream.Flush();
                    sendCnt++;
                    // Example: after frame 9999 is sent, the counter becomes 10000 and is reset to
                    // 1. The value 0 appears only in the first frame after construction.
                    if (sendCnt >= 10000)
                        sendCnt = 1;

                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("CRIClient: Could not write message to server: {0}", e.Message);

                // A write failure stops both loops, and the read thread then tears the connection
                // down.
                flagStopRequest = true;
            }
        }

        /// <summary>
        /// Switches the server-side CAN bridge. The write thread calls it until bridging is
        /// confirmed, and the read thread calls it on shutdown.
        /// </summary>
        private void RequestBridgeMode(bool enable)
        {
            if (enable)
                SendCommand("CANBridge SwitchOn");
            else
                SendCommand("CANBridge SwitchOff");
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
