/*
 * Switches a device into a high-rate streaming mode over CAN and collects its 6-byte sample
 * packets from a serial port. StartListening creates the port and starts two threads: ComThread
 * opens the port, sets the mode and appends raw bytes to a shared receive buffer. LogThread
 * repeatedly parses that buffer, writes each sample to the output file and raises DataAdded in
 * blocks. Both threads loop while m_bKeepCommunicating is true, and StopListening clears that
 * flag, joins both threads and closes the port. m_ConnectionMutex serializes starting and
 * stopping, and m_BufferMutex guards changes to the buffer between the two threads.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Threading;

namespace ModuleControl.PkgBurstMode
{
    /// <summary>
    /// Owns the serial port and both worker threads, and Dispose stops any running session before
    /// releasing the connection mutex.
    /// </summary>
    class BurstModeController : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Holds the last mode applied by SetMode; StartListening presets it to the requested mode
        /// before ComThread drives the device.
        /// </summary>
        internal BurstModeType m_CurrentMode;
        /// <summary>
        /// Bytes are appended at the end by ComThread and consumed from the front by ProcessData.
        /// </summary>
        private List<byte> m_ReceiveBuffer = new List<byte>();
        private Mutex m_ConnectionMutex = new Mutex();
        private Mutex m_BufferMutex = new Mutex();
        private SerialPort m_SerialPort = null;
        private readonly int m_Baudrate = 921600;
        /// <summary>
        /// A valid packet has m_MarkerBegin at offset 0 and m_MarkerEnd at offset 5, with two
        /// big-endian 16-bit values between them.
        /// </summary>
        private static readonly byte m_MarkerBegin = 0xBE;
        private static readonly byte m_MarkerEnd = 0xED;
        /// <summary>
        /// Used both as the number of samples per DataAdded batch and as the number of indexes
        /// between file flushes.
        /// </summary>
        private static readonly ulong m_BlockSize = 1024;

        private string m_OutputFile;
        /// <summary>
        /// Advances once per valid packet and, after the lead-in, once per discarded byte, so gaps
        /// show up in the logged index column.
        /// </summary>
        private ulong m_CurrentIndex;
        private ulong m_LastFlush;
        private Thread m_CommunicationThread;
        private Thread m_LogThread;
        private bool m_bKeepCommunicating;
        private int m_Frequency;
        /// <summary>
        /// Stays true until the first valid packet, so any junk bytes before it are dropped without
        /// being counted.
        /// </summary>
        private bool m_IsInLeadIn;
        /// <summary>
        /// The three packet counters cover only the current window of about one second, because
        /// ProcessData resets them after each statistics log line.
        /// </summary>
        private ulong m_CorrectPackets;
        private ulong m_IncorrectPackets;
        private ulong m_TotalPackets;
        private DateTime m_LastPacketLog;

        /// <summary>
        /// Exposes every sample collected since the last StartListening, which clears it.
        /// </summary>
        internal IReadOnlyList<BurstModeDataPoint> DataPoints { get { return m_DataPoints; } }
        internal BurstModeType CurrentMode { get { return m_CurrentMode; } }
        internal int Frequency { get { return m_Frequency; } }

        public delegate void ModeChangedHandler(BurstModeType newMode);
        public event ModeChangedHandler ModeChanged;

        public delegate void ChangeListeningHandler(bool isListening);
        public event ChangeListeningHandler ChangeListening;

        public delegate void DataAddedHandler(List<BurstModeDataPoint> newData);
        public event DataAddedHandler DataAdded;

        private List<BurstModeDataPoint> m_DataPoints = new List<BurstModeDataPoint>();
        private List<BurstModeDataPoint> m_UntransmittedDataPoints = new List<BurstModeDataPoint>();

        /// <summary>
        /// Does nothing when no CAN interface exists; otherwise it registers a reply handler, sends
        /// the mode request and raises ModeChanged only when the mode differs from m_CurrentMode.
        /// </summary>
        private void SetMode(BurstModeType mode)
        {
            if (Hardware.HardwareProtocolCANV2.hwInterface == null)
                return;

            Hardware.HardwareInterface.ReceiveCallbackHandler rxCBack = new Hardware.HardwareInterface.ReceiveCallbackHandler((canMsgId, can_msg_length, can_data, time) =>
            {
                // Only replies on CanID + 2 whose first four bytes match the expected header
                // update the frequency; all other messages are ignored.
                if (canMsgId == IniFileSingleton.Instance.CanID + 2)
                {
                    if (can_data[0] != 6)
                        return;
                    if (can_data[1] != 0)
                        return;
                    if (can_data[2] != 0)
                        return;
                    if (can_data[3] != 176)
                        return;

                    // The frequency is little-endian in bytes 5 and 6, e.g. byte 5 = 0xE8 and byte
                    // 6 = 0x03 give 0x03E8 = 1000.
                    m_Frequency = can_data[6] << 8 | can_data[5];
                }
            });

            Hardware.HardwareProtocolCANV2.hwInterface.ReceiveCallback += rxCBack;

            Hardware.HardwareProtocolCANV2.hwInterface.WriteCAN(IniFileSingleton.Instance.CanID, new byte[] { 1, 0xB0, (byte)mode }, 3, false);
            // Gives the device a short time to answer before the mode is treated as applied.
            Thread.Sleep(10);

            if (m_CurrentMode != mode)
            {
                m_CurrentMode = mode;

                if (Hardware.HardwareProtocolCANV2.hwInterface != null && m_CurrentMode != BurstModeType.Disabled)
                {
                    byte[] data = new byte[8];
                    int length = 8;
                    Int64 time = 0;

                    Hardware.HardwareProtocolCANV2.hwInterface.GetLastMessage(IniFileSingleton.Instance.CanID + 2, ref data, ref length, ref time);
                }

                ModeChanged?.Invoke(m_CurrentMode);
            }
        }

        /// <summary>
        /// Disables the device first, then opens the port and enables the requested mode, so no
        /// stream starts before the port can receive it.
        /// </summary>
        private void ComThread(Object arg)
        {
            BurstModeType mode = (BurstModeType)arg;
            m_LastFlush = 0;

            SetMode(BurstModeType.Disabled);

            try
            {
                m_SerialPort?.Open();
            }
            catch (Exception ex)
            {
                log.Error($"(Burstmode) An error occured: {ex.Message}");
                // Returns before SetMode(mode) is reached, so the device is left disabled.
                return;
            }

            SetMode(mode);

            while (m_bKeepCommunicating)
            {
                try
                {
                    // Reads only once at least one full packet's worth of bytes is waiting; the
                    // buffer mutex is held just for the append, never during the serial read.
                    while (m_SerialPort.BytesToRead >= 6 && m_bKeepCommunicating)
                    {
                        int rxSize = m_SerialPort.BytesToRead;
                        if (rxSize > 0)
                        {
                            byte[] rxData = new byte[rxSize];
                            int rxLen = m_SerialPort.Read(rxData, 0, rxData.Length);

                            m_BufferMutex.WaitOne();
                            try
                            {
                                for (int i = 0; i < rxLen; i++)
                                    m_ReceiveBuffer.Add(rxData[i]);
                            }
                            finally
                            {
                                m_BufferMutex.ReleaseMutex();
                            }
                        }

                        Thread.Sleep(100);
                    }
                }
                catch (Exception ex)
                {
                    log.Error($"(Burstmode) An error occured: {ex.Message}");

                    // Clears m_bKeepCommunicating so the outer loop ends; StopListeningUnchecked
                    // skips joining this thread because it is the caller.
                    StopListeningUnchecked();
                }
            }

            // Runs on every normal exit from the loop, so a stopped session always leaves the
            // device disabled.
            SetMode(BurstModeType.Disabled);
        }

        /// <summary>
        /// File.CreateText overwrites any existing file; FinalizeLog runs inside the using block so
        /// the last partial batch is delivered and flushed before the file closes.
        /// </summary>
        private void LogThread(Object arg)
        {
            using (StreamWriter wtr = File.CreateText(m_OutputFile))
            {
                wtr.WriteLine("Index;Set Point;Value");

                while (m_bKeepCommunicating)
                {
                    try
                    {
                        ProcessData(wtr);
                    }
                    catch (Exception ex)
                    {
                        log.Error($"(Burstmode) An error occured: {ex.Message}");
                    }

                    Thread.Sleep(10);
                }

                FinalizeLog(wtr);
            }
        }

        /// <summary>
        /// Any previous session is stopped first under m_ConnectionMutex, then all counters,
        /// buffers and sample lists are reset before the new threads start.
        /// </summary>
        internal void StartListening(string logfile, string port, BurstModeType mode)
        {
            m_ConnectionMutex.WaitOne();
            try
            {
                StopListeningUnchecked();

                m_CorrectPackets = 0;
                m_IncorrectPackets = 0;
                m_TotalPackets = 0;
                m_LastPacketLog = DateTime.Now;

                m_DataPoints.Clear();
                m_UntransmittedDataPoints.Clear();
                m_OutputFile = logfile;
                m_ReceiveBuffer.Clear();
                m_CurrentIndex = 0;
                m_CurrentMode = mode;

                m_IsInLeadIn = true;

                // Keeps only the text before the first hyphen, e.g. "COM5-Device" becomes "COM5".
                port = port.Split('-')[0];

                m_SerialPort = new SerialPort(port, m_Baudrate, Parity.None, 8, StopBits.One)
                {
                    DiscardNull = false,
                    ReadBufferSize = 1024,
                    ReadTimeout = 50,
                    WriteTimeout = 50
                };

                m_bKeepCommunicating = true;
                // The requested mode is handed to ComThread as its start argument, and the thread
                // runs at highest priority.
                m_CommunicationThread = new Thread(ComThread) { Name = "Burstmode UART communication thread", Priority = ThreadPriority.Highest };
                m_CommunicationThread.Start(mode);

                m_LogThread = new Thread(LogThread) { Name = "Burstmode UI update thread" };
                m_LogThread.Start();

                log.Info($"(Burstmode) Started listening on serial port {port} with {m_Baudrate} baud.");
            }
            catch (Exception ex)
            {
                log.Error($"(Burstmode) An unexpected error occured: {ex.Message}");

                StopListeningUnchecked();
            }
            finally
            {
                m_ConnectionMutex.ReleaseMutex();
                // Raised after the mutex is released, so handlers can call StartListening or
                // StopListening without blocking.
                ChangeListening?.Invoke(m_bKeepCommunicating);
            }
        }

        /// <summary>
        /// Writes one "index;setpoint;value" line, stores the sample twice (full history and
        /// pending batch) and advances m_CurrentIndex.
        /// </summary>
        private void LogDataPoint(StreamWriter wtr, short value, short setPoint)
        {
            wtr.Write(m_CurrentIndex.ToString(CultureInfo.InvariantCulture));
            wtr.Write(";");
            wtr.Write(setPoint.ToString(CultureInfo.InvariantCulture));
            wtr.Write(";");
            wtr.Write(value.ToString(CultureInfo.InvariantCulture));
            wtr.WriteLine();

            m_DataPoints.Add(new BurstModeDataPoint(m_CurrentIndex, setPoint, value));
            m_UntransmittedDataPoints.Add(new BurstModeDataPoint(m_CurrentIndex, setPoint, value));
            // The batch list is cleared right after the event returns, so a handler that keeps the
            // list must copy its contents.
            if (m_UntransmittedDataPoints.Count == (int)m_BlockSize)
            {
                DataAdded?.Invoke(m_UntransmittedDataPoints);
                m_UntransmittedDataPoints.Clear();
            }

            m_CurrentIndex++;

            // Flushes once more than m_BlockSize indexes have passed, e.g. with m_LastFlush = 0
            // the flush happens when m_CurrentIndex reaches 1025.
            if (m_CurrentIndex - m_LastFlush > m_BlockSize)
            {
                m_LastFlush = m_CurrentIndex;
                wtr.Flush();
            }
        }

        /// <summary>
        /// Delivers any batch smaller than m_BlockSize that is still pending, so listeners receive
        /// every sample once the session ends.
        /// </summary>
        private void FinalizeLog(StreamWriter wtr)
        {
            if (m_UntransmittedDataPoints.Count > 0)
            {
                DataAdded?.Invoke(m_UntransmittedDataPoints);
                m_UntransmittedDataPoints.Clear();
            }

            wtr.Flush();
        }

        #region Data processing
        public ulong CorrectPacketCounter { get => m_CorrectPackets; }
        public ulong IncorrectPackets { get => m_IncorrectPackets; }
        public ulong TotalPackets { get => m_TotalPackets; }

        /// <summary>
        /// Consumes the buffer while at least 6 bytes remain: a framed packet is logged and removed
        /// whole, otherwise a single byte is dropped and the frame search moves forward by one.
        /// </summary>
        private void ProcessData(StreamWriter wtr)
        {
            while (m_ReceiveBuffer.Count >= 6)
            {
                if (m_ReceiveBuffer[0] == m_MarkerBegin && m_ReceiveBuffer[5] == m_MarkerEnd)
                {
                    // Bytes BE 01 02 FF 38 ED give data 0x0102 = 258 and setPoint 0xFF38, which
                    // the short cast turns into -200.
                    short data = (short)((m_ReceiveBuffer[1] << 8) | m_ReceiveBuffer[2]);
                    short setPoint = (short)((m_ReceiveBuffer[3] << 8) | m_ReceiveBuffer[4]);
                    LogDataPoint(wtr, data, setPoint);

                    m_BufferMutex.WaitOne();

                    try
                    {
                        m_ReceiveBuffer.RemoveRange(0, 6);
                    }
                    catch (Exception ex)
                    {
                        log.Error($"(Burstmode) An unexpected error occured: {ex.Message}");

                        StopListeningUnchecked();
                    }
                    finally
                    {
                        m_BufferMutex.ReleaseMutex();
                    }

                    m_IsInLeadIn = false;
                    m_TotalPackets++;
                    m_CorrectPackets++;
                }
                else
                {
                    // After the lead-in, each dropped byte counts as one incorrect packet and
                    // consumes one index.
                    if (!m_IsInLeadIn)
                    {
                        m_CurrentIndex++;
                        m_TotalPackets++;
                        m_IncorrectPackets++;
                    }

                    m_BufferMutex.WaitOne();
                    try
                    {
                        m_ReceiveBuffer.RemoveAt(0);
                    }
                    catch (Exception ex)
                    {
                        log.Error($"(Burstmode) An unexpected error occured: {ex.Message}");

                        StopListeningUnchecked();
                    }
                    finally
                    {
                        m_BufferMutex.ReleaseMutex();
                    }
                }

                DateTime now = DateTime.Now;
                TimeSpan diff = now - m_LastPacketLog;
                // About once a second, logs the share of correct packets (e.g. 900 of 1000 gives
                // 90.00%) and starts a new window.
                if (diff.TotalSeconds > 1)
                {
                    if (m_TotalPackets > 0)
                    {
                        double perc = 100.0 * m_CorrectPackets / m_TotalPackets;
                        log.Info($"(Burstmode) {m_TotalPackets} packets received ({perc:f2}% ok).");
                    }

                    m_CorrectPackets = 0;
                    m_IncorrectPackets = 0;
                    m_TotalPackets = 0;
                    m_LastPacketLog = now;
                }
            }
        }
        #endregion

        /// <summary>
        /// Joins ComThread before LogThread; ComThread disables the device as it exits, and
        /// LogThread delivers the last batch and flushes the file.
        /// </summary>
        internal void StopListening()
        {
            bool stoppedSomething = false;
            m_ConnectionMutex.WaitOne();
            try
            {
                m_bKeepCommunicating = false;

                if (m_CommunicationThread != null)
                {
                    m_CommunicationThread.Join();
                    m_CommunicationThread = null;
                }

                if (m_LogThread != null)
                {
                    m_LogThread.Join();
                    m_LogThread = null;
                }

                if (m_SerialPort != null)
                {
                    m_SerialPort.Close();
                    m_SerialPort.Dispose();
                    m_SerialPort = null;

                    log.Info($"(Burstmode) Stopped listening on serial port.");
                    stoppedSomething = true;
                }
            }
            finally
            {
                m_ConnectionMutex.ReleaseMutex();
            }

            // ChangeListening(false) is raised only when a port was actually closed, and outside
            // the mutex.
            if (stoppedSomething)
                ChangeListening?.Invoke(false);
        }

        /// <summary>
        /// Takes no mutex, so it can be called from StartListening while that method holds
        /// m_ConnectionMutex and from the worker threads.
        /// </summary>
        private void StopListeningUnchecked()
        {
            m_bKeepCommunicating = false;

            if (m_CommunicationThread != null)
            {
                // A thread joining itself would block forever, so the calling worker is only
                // detached, not joined.
                if (m_CommunicationThread != Thread.CurrentThread)
                    m_CommunicationThread.Join();
                m_CommunicationThread = null;
            }

            if (m_LogThread != null)
            {
                if (m_LogThread != Thread.CurrentThread)
                    m_LogThread.Join();
                m_LogThread = null;
            }

            // Disables the device directly, because a worker that was not joined may not have
            // reached its own shutdown code.
            SetMode(BurstModeType.Disabled);

            if (m_SerialPort != null)
            {
                m_SerialPort.Close();
                m_SerialPort.Dispose();
                m_SerialPort = null;

                log.Info($"(Burstmode) Stopped listening on serial port.");

                ChangeListening?.Invoke(false);
            }
        }

        #region Dispose-Pattern
        private bool disposedValue;

        /// <summary>
        /// Only the first call does any work; it stops the session and then disposes the connection
        /// mutex, which later start or stop calls rely on.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    StopListening();

                    m_ConnectionMutex?.Dispose();
                    m_ConnectionMutex = null;
                }
                
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
