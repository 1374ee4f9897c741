/*
 * Part of the CRI box stand-in: one joint module as the CAN protocol sees it, at whatever base ID B
 * the host addresses. Set points (position 0x14, velocity 0x25, torque 0x16, PWM 0x17) are answered
 * by a status frame on B+1 (error bits, position counts, current, inputs) and the temperatures and
 * supply voltage on B+3; a velocity set point moves the position for the time since the last one.
 * Commands 01 xx enable, disable, reset errors, set zero, reference, align, unlock, store and
 * restart. Parameters are read (0x96, reply on B+1) and written (0x94, ack on B+2; refused until
 * the EEPROM is unlocked) from a table whose parameter 0.1 holds the firmware version; entries of
 * index below 0x10 that were never written read as 0, like an erased EEPROM, and reading any other
 * unknown entry is refused (07 00 00 67 on B+2).
 */
using System;
using System.Collections.Generic;

namespace CriBox
{
    public class SimulatedModule
    {
        public const uint FirmwareVersion = (3 << 16) | (10 << 8) | 1;   // v3.10.1
        public const byte ProductCode = 0x02;

        private readonly object sync = new object();
        private readonly Dictionary<(byte, byte), int> parameters = new Dictionary<(byte, byte), int>
        {
            { (0, 0), 1 },                     // serial number
            { (0, 1), (int)FirmwareVersion },
            { (0, 2), ProductCode },
            { (1, 0), 7424 },                  // encoder tics per motor revolution
        };
        private bool enabled;
        private bool unlocked;
        private bool referenced;
        private bool aligned;
        private int position;                  // counts
        private DateTime lastSetPoint = DateTime.Now;

        /// <summary>Error bits that the module reports besides "motor not enabled" (bit 2).</summary>
        public int Errors { get; set; }

        public int Position { get { lock (sync) return position; } }

        public bool Enabled { get { lock (sync) return enabled; } }

        public int StoredCount { get; private set; }

        /// <summary>Takes one frame sent to CAN ID id and returns the frames the module answers.</summary>
        public virtual List<KeyValuePair<int, byte[]>> Receive(int id, byte[] d)
        {
            var replies = new List<KeyValuePair<int, byte[]>>();
            if (d.Length == 0) return replies;
            lock (sync)
            {
                double seconds = Math.Min((DateTime.Now - lastSetPoint).TotalSeconds, 0.5);
                switch (d[0])
                {
                    case 0x14:
                        lastSetPoint = DateTime.Now;
                        if (enabled) position = BigEndian(d, 2);
                        AddStatus(id, replies);
                        break;
                    case 0x25:
                        lastSetPoint = DateTime.Now;
                        if (enabled) position += (int)((short)(d[1] << 8 | d[2]) / 60.0 * seconds * parameters[(1, 0)]);
                        AddStatus(id, replies);
                        break;
                    case 0x16:
                    case 0x17:
                        lastSetPoint = DateTime.Now;
                        AddStatus(id, replies);
                        break;
                    case 0x01:
                        Command(id, d, replies);
                        break;
                    case 0x96:
                        int value;
                        if (parameters.TryGetValue((d[1], d[2]), out value) || d[1] < 0x10)
                            replies.Add(Frame(id + 1, 0x96, d[1], d[2], (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value, 0));
                        else
                            replies.Add(Frame(id + 2, 0x07, 0, 0, 0x67, 0, d[1], 0, d[2]));
                        break;
                    case 0x94:
                        if (!unlocked)
                        {
                            replies.Add(Frame(id + 2, 0x07, 0, 0, 0xAA, 0, d[1], 0, d[2]));
                        }
                        else
                        {
                            parameters[(d[1], d[2])] = BigEndian(d, 3);
                            replies.Add(Frame(id + 2, 0x06, 0, 0, 0x68, 0, d[1], 0, d[2]));
                        }
                        break;
                }
            }
            return replies;
        }

        private void Command(int id, byte[] d, List<KeyValuePair<int, byte[]>> replies)
        {
            if (d.Length < 2) return;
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
                case 0xCF:
                    enabled = false;
                    unlocked = false;
                    replies.Add(Frame(id + 2, 1, 2, 3, 4, 0x10, ProductCode, (int)(FirmwareVersion >> 16) & 0xFF, (int)(FirmwareVersion >> 8) & 0xFF));
                    break;
            }
        }

        private void AddStatus(int id, List<KeyValuePair<int, byte[]>> replies)
        {
            byte err = (byte)(Errors | (enabled ? 0 : 0x04));
            byte din = (byte)(0x10 | (aligned ? 0x40 : 0) | (referenced ? 0x80 : 0));
            replies.Add(Frame(id + 1, err, (byte)(position >> 24), (byte)(position >> 16), (byte)(position >> 8), (byte)position, 0, 0, din));
            const int supplyMilliVolt = 24000, motorCentiDegree = 3000, pcbCentiDegree = 3500;
            replies.Add(Frame(id + 3, 0, 0, supplyMilliVolt >> 8, supplyMilliVolt & 0xFF,
                motorCentiDegree >> 8, motorCentiDegree & 0xFF, pcbCentiDegree >> 8, pcbCentiDegree & 0xFF));
        }

        private static int BigEndian(byte[] d, int at)
        {
            return d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3];
        }

        protected static KeyValuePair<int, byte[]> Frame(int id, params int[] bytes)
        {
            byte[] data = new byte[8];
            for (int i = 0; i < 8; i++) data[i] = (byte)bytes[i];
            return new KeyValuePair<int, byte[]>(id, data);
        }
    }
}
