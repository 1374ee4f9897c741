/*
 * Buffers one program memory page for a dsPIC33E while lines of a hex file are parsed. Each byte
 * goes to its offset from baseAddress, and bytes never written keep 0xFF. cntBytes counts the
 * bytes written, and cntCmds counts the 4-byte commands they make up. The buffer holds 4 ×
 * pageSize = 2048 bytes and is allocated by Init on the first AddCommand. ToString dumps it as hex
 * rows.
 */
using System;
using System.Linq;

namespace ModuleControl
{
    public class dsPIC33EMemoryPage
    {
        public uint baseAddress;
        private UInt16 baseAddressH;
        private UInt16 baseAddressL;
        public bool flagUsed;
        public int cntBytes;
        public int cntCmds;
        public byte[] data;

        public dsPIC33EMemoryPage()
        {
        }

        public dsPIC33EMemoryPage(uint adr)
        {
            baseAddress = adr;
            baseAddressL = (UInt16)((adr) & 0xFF);
            baseAddressH = (UInt16)((adr >> 16) & 0xFF);
        }

        public void Init()
        {
            data = new byte[4 * pageSize];
            for (int i = 0; i < (4 * pageSize); i++)
            {
                data[i] = 0xFF;
            }
            flagUsed = true;
            cntBytes = 0;
            cntCmds = 0;
        }

        /// <summary>
        /// write line from *.hex file into block memory page
        /// </summary>
        /// <param name="adr">address</param>
        /// <param name="ln">data line (big endian ordering)</param>
        public void AddCommand(uint adr, string ln)
        {
            if (flagUsed == false)
            {
                Init();
            }

            byte b1;

            // ln must hold one byte as hex text. For example, "A5" gives 0xA5, and text above FF
            // throws an OverflowException.
            b1 = Convert.ToByte(ln, 16);

            // For example, an address of baseAddress + 5 lands at index 5. An address outside the
            // 2048-byte page gives an index outside data, and the write throws.
            data[(int)(adr - baseAddress)] = b1;
            cntBytes++;

            // Four bytes make one command, so 10 bytes give 2.
            cntCmds = (cntBytes) / 4;
        }

        public override string ToString()
        {
            string s = "\r\n" + "memPage:" + "\r\n";

            if (flagUsed == false)
            {
                return "memPage not used";
            }
            else
            {
                // 2048 / 16 = 128 rows, each prefixed with its address in at least four hex
                // digits.
                for (int i = 0; i < (4 * pageSize / 16); i++)
                {
                    s += (baseAddress + i * 16).ToString("X4") + " ";
                    for (int k = 0; k < 16; k++)
                    {
                        s += data[i * 16 + k].ToString("X2");
                    }
                    s += "\r\n";
                }
            }

            return s;
        }

        public static int pageSize { get; private set; } = 512; //dsPIC33E
    }
}
