/*
 * Writes a file of serial-number records in Intel HEX record layout, one line per serial, each
 * with a two's-complement checksum. Generate names the file after the current two-digit year and
 * week of year. It uses the desktop when a debugger is attached and a fixed share otherwise, and
 * refuses to overwrite an existing file. The data lines carry serial numbers 1 through nrOfEntries
 * together with the week and year.
 */
using System;
using System.IO;
using System.Linq;

namespace ModuleControl.PkgBELBEFENProduction.UI
{
    class SQTPGenerator
    {
        const uint adress = 0x80FF8u;
        private readonly uint nrOfEntries = 600;

        public SQTPGenerator()
        {
        }

        /// <summary>
        /// Counts above 1000 are clamped to 1000; zero yields a file with only the fixed first and
        /// last lines.
        /// </summary>
        public SQTPGenerator(uint NrOfEntries)
        {
            if (NrOfEntries > 1000)
            {
                this.nrOfEntries = 1000;
                return;
            }

            this.nrOfEntries = NrOfEntries;
        }

        /// <summary>
        /// Formats a Sring as HEX to ByteArray
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        public static byte[] StringToByteArray(String hex)
        {
            // Parses each pair of hex digits into a byte, so "0A1F" gives 0x0A, 0x1F; an odd
            // length makes the last Substring throw ArgumentOutOfRangeException.
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Calculates the Hex checksum of a String of Hex numbers
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        private uint getCheckSum(string line)
        {
            byte[] bytesArray = StringToByteArray(line);

            // The byte sum wraps modulo 256, and XOR with 0xFF plus one is its two's complement:
            // bytes 0x02, 0x00, 0x00 sum to 0x02, invert to 0xFD and give 0xFE.
            byte sum = 0;
            foreach (byte item in bytesArray)
            {
                sum += item;
            }
            sum = (byte)(sum ^ 0xFF);
            sum++;

            return sum;
        }

        private int getActWeekOfYear()
        {
            // The German culture fixes the week rule and first day of week regardless of the
            // machine culture.
            var ci = new System.Globalization.CultureInfo("de-DE");
            
            return ci.Calendar.GetWeekOfYear(
                    DateTime.Now,
                    ci.DateTimeFormat.CalendarWeekRule,
                    ci.DateTimeFormat.FirstDayOfWeek);
        }

        public string Generate()
        {
            int weekOfYear = getActWeekOfYear();
            // Two-digit year, written with D2 in both the file name and the records.
            int year = DateTime.Now.Year - 2000;

            string filename = String.Format("Serial_{0:D2}{1:D2}.num" , year, weekOfYear);

            string folder;
            if (System.Diagnostics.Debugger.IsAttached)
            {
                folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory) + '\\';
            }
            else
            {
                folder = @"\\fileserver.example\share\_RELEASE_FIRMWARE\ClosedLoop\EWMS_RUND\Customer Arm\";
            }

            if (!Directory.Exists(folder))
            {
                throw new Exception("Path not available!");
            }

            // An existing file for the same year and week is never overwritten; an exception is
            // thrown instead.
            if (!File.Exists(folder + filename))
            {
                using (StreamWriter writer = new StreamWriter(folder + filename, false))
                {
                    writer.WriteLine(":0200000400807A");

                    // Entry i = 299 gives serial 300 = 0x12C, written as 2C01. Week and year are
                    // written as D2 decimal digits inside the hex text, so week 7 becomes the byte
                    // 07.
                    for (uint i = 0; i < nrOfEntries; i++)
                    {
                        // record type 00, the serial in the first two data bytes, low byte first
                        string line = String.Format("0{0:X5}00{1:X2}{2:X2}0000{3:D2}{4:D2}0000", adress, (i + 1) & 0xFF, (i + 1) >> 8, weekOfYear, year);
                        // The checksum covers every byte of the line before the leading colon is
                        // added.
                        uint checkSumLine = getCheckSum(line);
                        line += String.Format("{0:X2}", checkSumLine);
                        writer.WriteLine(":" + line);
                    }

                    writer.WriteLine(":00000001FF");

                    writer.Close();
                }
            }
            else
            {
                throw new Exception("SQTP File already exists!");
            }

            return folder + filename;
        }
    }
}
