/*
 * Part of the CRI box stand-in: one joint module as the CAN protocol sees it, at whatever base ID B
 * the host addresses. A plain device: constant supply voltage and temperatures, inputs off.
 *
 * Firmware:
 * - Set points (position 0x14, velocity 0x25, torque 0x16, PWM 0x17) are answered by a status
 *   frame on B+1 (error bits, position counts, current, inputs) and the temperatures and supply
 *   voltage on B+3 (byte 0 0x12, as the production test expects). A velocity set point moves the
 *   position for the time since the last one; torque and PWM (per mille) set the current to that
 *   share of the "max. current" parameter.
 * - Commands 01 xx: enable, disable, reset errors, set zero, reference, align, unlock, store,
 *   restart (01 CF: the bootloader starts, then the firmware after its wait of 6 s), encoder
 *   calibration (01 0F: a forward and a backward sweep over one motor revolution, sending encoder
 *   and internal position on B+4 and the index markers 06 .. .. 88 on B+2), burst mode (01 B0:
 *   sample rate on B+2; while on, sample packets BE vH vL sH sL ED go to the serial port given on
 *   the command line), product code (01 CC), stand-alone motion (01 20..24: values kept and read
 *   back with byte 2 = 01; while started the joint moves between the two positions at the given
 *   speed, waiting the given delay at each end) and the Rebel encoder (01 AE: offset, version,
 *   serial, calibration points, unlock, offset write; position frames EF on B+2 every 100 ms).
 * - Parameters are read (0x96, reply on B+1) and written (0x94, ack on B+2; refused until the
 *   EEPROM is unlocked) from a table whose parameter 0.1 holds the firmware version; entries of
 *   index below 0x10 that were never written read as 0, like an erased EEPROM, and reading any
 *   other unknown entry is refused (07 00 00 67 on B+2).
 *
 * Bootloader (entered by FE 99 77 twice, or by 01 CF): device ID (AA 09, answered in the firmware
 * too), erase (AA 04), page (BB 0A) with its 256 data frames (CC 0A) and their acks,
 * proceed (AA 0A). It keeps the pages it was sent. Anything else is refused (07 00 B0 07 00 EE).
 * Without a bootloader command within 6 s of its start it starts the firmware on its own.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace CriBox
{
    public class SimulatedModule
    {
        private const uint FirmwareVersion = (3 << 16) | (10 << 8) | 1;   // v3.10.1
        private const byte ProductCode = 0x02;                           // "CL Closed Loop"
        private const byte BootloaderProductCode = 0x01;                 // "BL Bootloader"
        private const uint BootloaderVersion = (1 << 16) | (2 << 8);     // v1.2
        private const int DeviceId = 0x1B8B, DeviceRevision = 0x0102;    // dsPIC33EP256GM706
        private const int BurstRate = 1000;                              // samples per second
        private static readonly TimeSpan BootWait = TimeSpan.FromSeconds(6);
        private static readonly byte[] RebelKey = { 0xAA, 0x55, 0x66, 0xCC };

        private readonly object sync = new object();
        private readonly Dictionary<(byte, byte), int> parameters = new Dictionary<(byte, byte), int>
        {
            { (0, 0), 1 },                     // serial number
            { (0, 1), (int)FirmwareVersion },
            { (0, 2), ProductCode },
            { (1, 0), 7424 },                  // encoder tics per motor revolution
            { (1, 6), 8000 },                  // max. current [mA]
            { (2, 13), 70 },                   // gear ratio
        };
        private readonly string burstPortName;
        private readonly object flushLock = new object();
        private List<KeyValuePair<int, byte[]>> output = new List<KeyValuePair<int, byte[]>>();
        private int baseId = -1;
        private bool enabled, unlocked, referenced, aligned;
        private int position;                  // counts
        private int positionSetPoint, velocitySetPoint, current;
        private DateTime lastSetPoint = DateTime.Now;

        private bool inBootloader, restartRequested;
        private DateTime bootDeadline = DateTime.MaxValue;
        private readonly Dictionary<uint, byte[]> flash = new Dictionary<uint, byte[]>();
        private uint pageAddress;
        private byte[] page;
        private int pageFrames;

        private readonly int[] standAlone = new int[4];   // pos 1, pos 2 [counts], speed [counts/s], acc
        private int standAloneDelay;                      // in 100 ms
        private bool standAloneRunning;
        private int standAloneTarget;
        private DateTime standAloneWait;

        private int rebelOffset;                          // 1/100 degree
        private bool rebelUnlocked;
        private readonly int?[] rebelPoints = new int?[36];
        private DateTime nextRebelFrame;

        private int burstMode, burstSent;
        private DateTime burstStart;
        private SerialPort burstPort;

        private int sweepStep = -1, sweepStart, sweepIndex;
        private const int SweepSteps = 232, SweepStepsPerTick = 8;

        /// <summary>Where the module's frames go while a host is connected.</summary>
        public Action<int, byte[]> Sink;

        /// <summary>Error bits that the module reports besides "motor not enabled" (bit 2).</summary>
        public int Errors { get; set; }

        public int Position { get { lock (sync) return position; } }

        public int StoredCount { get; private set; }

        public bool InBootloader { get { lock (sync) return inBootloader; } }

        /// <summary>The firmware pages written through the bootloader, 512 instructions of 3 bytes
        /// each, by byte address.</summary>
        public IReadOnlyDictionary<uint, byte[]> Flash { get { lock (sync) return new Dictionary<uint, byte[]>(flash); } }

        public SimulatedModule(string burstPortName = null)
        {
            this.burstPortName = burstPortName;
            new Thread(() => { while (true) { Thread.Sleep(10); Tick(); } }) { IsBackground = true }.Start();
        }

        /// <summary>Takes one frame sent to CAN ID id and sends what the module answers.</summary>
        public void Receive(int id, byte[] d)
        {
            if (d.Length == 0) return;
            lock (sync)
            {
                baseId = id;
                if (inBootloader)
                    Bootloader(id, d);
                else
                    Firmware(id, d);
            }
            Flush();
        }

        private void Firmware(int id, byte[] d)
        {
            switch (d[0])
            {
                case 0x14:
                    lastSetPoint = DateTime.Now;
                    positionSetPoint = BigEndian(d, 2);
                    current = 0;
                    if (enabled && !standAloneRunning) position = positionSetPoint;
                    AddStatus(id);
                    break;
                case 0x25:
                    double seconds = Math.Min((DateTime.Now - lastSetPoint).TotalSeconds, 0.5);
                    lastSetPoint = DateTime.Now;
                    velocitySetPoint = (short)(d[1] << 8 | d[2]);
                    current = 0;
                    if (enabled && !standAloneRunning) position += (int)(velocitySetPoint / 60.0 * seconds * parameters[(1, 0)]);
                    AddStatus(id);
                    break;
                case 0x16:
                case 0x17:
                    lastSetPoint = DateTime.Now;
                    current = enabled ? (short)(d[1] << 8 | d[2]) * parameters[(1, 6)] / 1000 : 0;
                    AddStatus(id);
                    break;
                case 0x01:
                    if (d.Length > 1) Command(id, d);
                    break;
                case 0x96:
                    int value;
                    if (parameters.TryGetValue((d[1], d[2]), out value) || d[1] < 0x10)
                        Send(id + 1, 0x96, d[1], d[2], value >> 24, value >> 16, value >> 8, value, 0);
                    else
                        Send(id + 2, 0x07, 0, 0, 0x67, 0, d[1], 0, d[2]);
                    break;
                case 0x94:
                    if (!unlocked)
                    {
                        Send(id + 2, 0x07, 0, 0, 0xAA, 0, d[1], 0, d[2]);
                    }
                    else
                    {
                        parameters[(d[1], d[2])] = BigEndian(d, 3);
                        Send(id + 2, 0x06, 0, 0, 0x68, 0, d[1], 0, d[2]);
                    }
                    break;
                case 0xAA:
                    if (d[1] == 0x09) DeviceIdReply(id, 1);
                    break;
                case 0xFE:
                    if (d.Length < 3 || d[1] != 0x99 || d[2] != 0x77) break;
                    if (!restartRequested)
                    {
                        restartRequested = true;
                        Send(id + 2, 6, 0, 0, 0xFE, 0, 1, 0, 0);
                    }
                    else
                    {
                        Send(id + 2, 6, 0, 0, 0xFE, 0, 2, 0, 0);
                        StartBootloader(id);
                    }
                    break;
            }
        }

        private void Command(int id, byte[] d)
        {
            switch (d[1])
            {
                case 0x06: Errors = 0; break;
                case 0x09: enabled = true; break;
                case 0x0A: enabled = false; break;
                case 0x08: position = 0; break;
                case 0x0B: referenced = true; break;
                case 0x0C: aligned = true; break;
                case 0xCD: unlocked = true; break;
                case 0xCE: StoredCount++; break;
                case 0xCF: StartBootloader(id); break;
                case 0xCC: StartUpFrame(id, ProductCode, FirmwareVersion); break;
                case 0x0F:
                    if (sweepStep < 0)
                    {
                        sweepStep = 0;
                        sweepStart = position;
                        int tics = parameters[(1, 0)];
                        sweepIndex = (int)Math.Ceiling(position / (double)tics) * tics;
                    }
                    break;
                case 0xB0:
                    if (d.Length < 3) break;
                    Send(id + 2, 6, 0, 0, 0xB0, 0, BurstRate & 0xFF, BurstRate >> 8, 0);
                    SetBurstMode(d[2]);
                    break;
                case 0x20:
                    standAloneRunning = d.Length > 2 && d[2] == 1;
                    standAloneTarget = 0;
                    standAloneWait = DateTime.Now;
                    break;
                case 0x21:
                case 0x22:
                case 0x23:
                case 0x24:
                    if (d.Length < 8) break;
                    int slot = d[1] - 0x21;
                    if (d[2] == 1)
                    {
                        int v = standAlone[slot];
                        Send(id + 2, 6, 0, 1, d[1], v >> 24, v >> 16, v >> 8, v);
                    }
                    else
                    {
                        standAlone[slot] = BigEndian(d, 4);
                        if (slot >= 2) standAloneDelay = d[3];
                    }
                    break;
                case 0xAE:
                    if (d.Length > 2) Rebel(id, d);
                    break;
            }
        }

        private void Rebel(int id, byte[] d)
        {
            byte sub = d[2];
            int? reply = null;
            if (sub == 0x01) reply = rebelOffset;
            else if (sub == 0x02) reply = 0x0104;                       // Rebel firmware v1.4
            else if (sub == 0x03) reply = 21 << 24 | 7 << 16 | 1234;     // serial 21.7.1234
            else if (sub >= 0x20 && sub < 0x20 + rebelPoints.Length)
            {
                int? angle = rebelPoints[sub - 0x20];
                // two tracks: A over the lower half turn, B over the upper, 0.4 per 1/100 degree
                int trackA = angle < 0 ? 500 + (angle.Value + 18000) * 2 / 5 : 0;
                int trackB = angle >= 0 ? 500 + angle.Value * 2 / 5 : 0;
                reply = trackA << 16 | trackB;
            }
            else if (sub == 0xFD)
            {
                rebelUnlocked = d.Length >= 7 && d[3] == RebelKey[0] && d[4] == RebelKey[1] && d[5] == RebelKey[2] && d[6] == RebelKey[3];
            }
            else if ((sub == 0xF0 || sub == 0xF1) && rebelUnlocked && d.Length >= 7)
            {
                rebelUnlocked = false;
                if (sub == 0xF1)
                {
                    rebelOffset = BigEndian(d, 3);
                }
                else if (d[6] < rebelPoints.Length)
                {
                    rebelPoints[d[6]] = RebelRawAngle();
                    reply = d[6];
                }
            }
            if (reply.HasValue)
            {
                int v = reply.Value;
                Send(id + 2, 0xAE, sub, 0, v >> 24, v >> 16, v >> 8, v, 0);
            }
        }

        private void Bootloader(int id, byte[] d)
        {
            if (d[0] == 0xFE && d.Length >= 3 && d[1] == 0x99 && d[2] == 0x77)
            {
                Send(id + 2, 6, 0, 0, 0xFE, 0, 0, 0, 0);
                StartBootloader(id);
                return;
            }
            // a bootloader command keeps it waiting for the host; a refused frame does not
            DateTime deadline = bootDeadline;
            bootDeadline = DateTime.MaxValue;
            if (d[0] == 0xAA && d.Length >= 4 && d[1] == 0x09)
            {
                DeviceIdReply(id, 0);
            }
            else if (d[0] == 0xAA && d.Length >= 4 && d[1] == 0x04 && d[3] == 0x40)
            {
                Send(id + 2, 6, 0, 0xB0, 0x10, 0, 0, 0, 0);
            }
            else if (d[0] == 0xAA && d.Length >= 4 && d[1] == 0x04 && d[3] == 0x79)
            {
                int erased = flash.Count;
                flash.Clear();
                Send(id + 2, 6, 0, 0xB0, 0x80, erased >> 8, erased, 0, 0);
            }
            else if (d[0] == 0xAA && d.Length >= 2 && d[1] == 0x0A)
            {
                StartFirmware(id);
            }
            else if (d[0] == 0xBB && d.Length >= 8 && d[1] == 0x0A)
            {
                pageAddress = (uint)BigEndian(d, 4);
                page = new byte[256 * 6];
                pageFrames = 0;
                Send(id + 2, 6, 0, 0xB0, 0x05, (int)(pageAddress / 2) >> 8, (int)(pageAddress / 2), 0, 0);
            }
            else if (d[0] == 0xCC && d.Length >= 8 && d[1] == 0x0A && page != null)
            {
                Array.Copy(d, 2, page, 6 * pageFrames++, 6);
                Send(id + 2, 6, 0, 0, 0xCC, (2 * pageFrames) >> 8, 2 * pageFrames, 0, 0);
                if (pageFrames == 256)
                {
                    flash[pageAddress] = page;
                    page = null;
                    Send(id + 2, 6, 0, 0xB0, 0x04, (int)(pageAddress / 2) >> 8, (int)(pageAddress / 2), 0, 0);
                }
            }
            else
            {
                bootDeadline = deadline;
                Send(id + 2, 7, 0, 0xB0, 0x07, 0, 0xEE, 0, 0);
            }
        }

        private void StartBootloader(int id)
        {
            inBootloader = true;
            restartRequested = enabled = unlocked = standAloneRunning = false;
            sweepStep = -1;
            page = null;
            SetBurstMode(0);
            bootDeadline = DateTime.Now + BootWait;
            StartUpFrame(id, BootloaderProductCode, BootloaderVersion);
        }

        private void StartFirmware(int id)
        {
            inBootloader = false;
            bootDeadline = DateTime.MaxValue;
            StartUpFrame(id, ProductCode, FirmwareVersion);
        }

        /// <summary>Device ID and revision; the last byte is 0 in the bootloader.</summary>
        private void DeviceIdReply(int id, int boot)
        {
            Send(id + 2, 6, 0, DeviceId >> 8, DeviceId, DeviceRevision >> 8, DeviceRevision, 0, boot);
        }

        /// <summary>Start-up frame: 01 02 03 04, reset flags (software reset), product code, major,
        /// minor.</summary>
        private void StartUpFrame(int id, byte product, uint version)
        {
            Send(id + 2, 1, 2, 3, 4, 0x10, product, (int)(version >> 16), (int)(version >> 8));
        }

        private void SetBurstMode(int mode)
        {
            if (mode != 0 && burstMode == 0 && burstPortName != null)
            {
                try
                {
                    burstPort = new SerialPort(burstPortName, 921600, Parity.None, 8, StopBits.One);
                    burstPort.Open();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Burst mode: could not open {0}: {1}", burstPortName, e.Message);
                    burstPort = null;
                }
            }
            else if (mode == 0 && burstPort != null)
            {
                burstPort.Close();
                burstPort = null;
            }
            burstMode = mode;
            burstStart = DateTime.Now;
            burstSent = 0;
        }

        /// <summary>Runs every 10 ms: the bootloader's wait, stand-alone motion, the encoder
        /// calibration sweep, burst samples and the Rebel position frames.</summary>
        private void Tick()
        {
            lock (sync)
            {
                DateTime now = DateTime.Now;
                if (inBootloader && now > bootDeadline)
                    StartFirmware(baseId);
                if (!inBootloader && baseId >= 0)
                {
                    if (standAloneRunning && enabled && Errors == 0 && now >= standAloneWait)
                        StandAloneStep();
                    if (sweepStep >= 0)
                        SweepStep();
                    if (burstPort != null)
                        BurstSamples(now);
                    if (now >= nextRebelFrame)
                    {
                        nextRebelFrame = now.AddMilliseconds(100);
                        int angle = Wrap(RebelRawAngle() + rebelOffset);
                        Send(baseId + 2, 0xEF, 0, 0, 0x7E, angle >> 24, angle >> 16, angle >> 8, angle);
                    }
                }
            }
            Flush();
        }

        private void StandAloneStep()
        {
            int target = standAlone[standAloneTarget];
            int step = Math.Max(1, Math.Abs(standAlone[2]) / 100);
            if (Math.Abs(target - position) <= step)
            {
                position = target;
                standAloneTarget = 1 - standAloneTarget;
                standAloneWait = DateTime.Now.AddMilliseconds(100 * standAloneDelay);
            }
            else
            {
                position += Math.Sign(target - position) * step;
            }
        }

        private void SweepStep()
        {
            int tics = parameters[(1, 0)];
            for (int n = 0; n < SweepStepsPerTick && sweepStep >= 0; n++)
            {
                bool forward = sweepStep <= SweepSteps;
                position = sweepStart + tics * (forward ? sweepStep : 2 * SweepSteps - sweepStep) / SweepSteps;
                // the encoder's reading differs from the internal position by its eccentricity
                int encoder = position + (int)Math.Round(4 * Math.Sin(2 * Math.PI * position / tics));
                Send(baseId + 4, encoder >> 24, encoder >> 16, encoder >> 8, encoder, position >> 24, position >> 16, position >> 8, position);
                if (sweepStep == 2 * SweepSteps)
                {
                    Send(baseId + 2, 6, 0, 0, 0x88, 0, sweepIndex >> 8, sweepIndex, 1);
                    sweepStep = -1;
                }
                else
                {
                    if (sweepStep == SweepSteps)
                        Send(baseId + 2, 6, 0, 0, 0x88, sweepIndex >> 8, sweepIndex, 0, 0);
                    sweepStep++;
                }
            }
        }

        private void BurstSamples(DateTime now)
        {
            int due = (int)((now - burstStart).TotalSeconds * BurstRate) - burstSent;
            if (due <= 0) return;
            int setPoint = 0, value = 0;
            switch (burstMode)
            {
                case 1: setPoint = velocitySetPoint; value = enabled ? velocitySetPoint : 0; break;
                case 2:
                case 5: setPoint = value = current; break;
                case 3: setPoint = positionSetPoint; value = position; break;
            }
            byte[] packets = new byte[6 * due];
            for (int i = 0; i < due; i++)
            {
                byte[] p = { 0xBE, (byte)(value >> 8), (byte)value, (byte)(setPoint >> 8), (byte)setPoint, 0xED };
                p.CopyTo(packets, 6 * i);
            }
            burstPort.Write(packets, 0, packets.Length);
            burstSent += due;
        }

        /// <summary>The output angle in 1/100 degree, from the position and the encoder tics and
        /// gear ratio parameters.</summary>
        private int RebelRawAngle()
        {
            double countsPerDegree = parameters[(1, 0)] * (double)parameters[(2, 13)] / 360.0;
            return Wrap((int)Math.Round(position / countsPerDegree * 100));
        }

        private static int Wrap(int centiDegree)
        {
            return ((centiDegree + 18000) % 36000 + 36000) % 36000 - 18000;
        }

        private void AddStatus(int id)
        {
            byte err = (byte)(Errors | (enabled ? 0 : 0x04));
            byte din = (byte)(0x10 | (aligned ? 0x40 : 0) | (referenced ? 0x80 : 0));
            Send(id + 1, err, position >> 24, position >> 16, position >> 8, position, current >> 8, current, din);
            const int supplyMilliVolt = 24000, motorCentiDegree = 3000, pcbCentiDegree = 3500;
            Send(id + 3, 0x12, 0, supplyMilliVolt >> 8, supplyMilliVolt, motorCentiDegree >> 8, motorCentiDegree, pcbCentiDegree >> 8, pcbCentiDegree);
        }

        private static int BigEndian(byte[] d, int at)
        {
            return d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3];
        }

        private void Send(int id, params int[] bytes)
        {
            byte[] data = new byte[8];
            for (int i = 0; i < 8; i++) data[i] = (byte)bytes[i];
            output.Add(new KeyValuePair<int, byte[]>(id, data));
        }

        /// <summary>Hands the frames queued under the lock to the host, in order.</summary>
        private void Flush()
        {
            lock (flushLock)
            {
                List<KeyValuePair<int, byte[]>> frames;
                lock (sync)
                {
                    frames = output;
                    output = new List<KeyValuePair<int, byte[]>>();
                }
                Action<int, byte[]> sink = Sink;
                if (sink != null)
                    foreach (KeyValuePair<int, byte[]> frame in frames)
                        sink(frame.Key, frame.Value);
            }
        }
    }
}
