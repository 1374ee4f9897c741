using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ModuleControl.PkgHardware.CAN;
using Xunit;

namespace ModuleControl.Tests
{
    /// <summary>A module that answers the bootloader frames of a firmware update.</summary>
    public class BootloaderModule : CriBox.SimulatedModule
    {
        public bool AnswerErase = true;
        public bool Proceeded;
        public readonly List<uint> Pages = new List<uint>();
        public readonly List<byte[]> DataFrames = new List<byte[]>();
        private int restarts;
        private int pageFrames;

        public override List<KeyValuePair<int, byte[]>> Receive(int id, byte[] d)
        {
            var r = new List<KeyValuePair<int, byte[]>>();
            if (d[0] == 0xFE && d[1] == 0x99)
            {
                if (restarts++ % 2 == 0)
                    r.Add(Frame(id + 2, 6, 0, 0, 0xFE, 0, 1, 0, 0));
                else
                {
                    r.Add(Frame(id + 2, 6, 0, 0, 0xFE, 0, 2, 0, 0));
                    r.Add(Frame(id + 2, 1, 2, 3, 4, 0, 0x01, 1, 0));
                }
            }
            else if (d[0] == 0xAA && d[1] == 0x09)
                r.Add(Frame(id + 2, 6, 0, 0x1B, 0x8B, 0x01, 0x02, 0, 0));
            else if (d[0] == 0xAA && d[1] == 0x04)
            {
                if (AnswerErase && d[3] == 0x40) r.Add(Frame(id + 2, 6, 0, 0xB0, 0x10, 0, 0, 0, 0));
                if (AnswerErase && d[3] == 0x79) r.Add(Frame(id + 2, 6, 0, 0xB0, 0x80, 0, 84, 0, 0));
            }
            else if (d[0] == 0xBB && d[1] == 0x0A)
            {
                uint address = (uint)(d[4] << 24 | d[5] << 16 | d[6] << 8 | d[7]);
                Pages.Add(address);
                pageFrames = 0;
                r.Add(Frame(id + 2, 6, 0, 0xB0, 0x05, (int)(address / 2) >> 8, (int)(address / 2) & 0xFF, 0, 0));
            }
            else if (d[0] == 0xCC && d[1] == 0x0A)
            {
                DataFrames.Add(d);
                pageFrames++;
                r.Add(Frame(id + 2, 6, 0, 0, 0xCC, (2 * pageFrames) >> 8, (2 * pageFrames) & 0xFF, 0, 0));
                if (pageFrames == 256) r.Add(Frame(id + 2, 6, 0, 0xB0, 0x04, 0, 0, 0, 0));
            }
            else if (d[0] == 0xAA && d[1] == 0x0A)
            {
                Proceeded = true;
                r.Add(Frame(id + 2, 1, 2, 3, 4, 0, 0x02, 3, 10));
            }
            else
                return base.Receive(id, d);
            return r;
        }
    }

    public sealed class BootloaderConnection : CriConnection
    {
        public BootloaderConnection() : base(new BootloaderModule())
        {
        }

        public BootloaderModule Module => (BootloaderModule)Box.Module;
    }

    public class FirmwareUpdateTests : IClassFixture<BootloaderConnection>
    {
        private readonly BootloaderConnection con;

        public FirmwareUpdateTests(BootloaderConnection con)
        {
            this.con = con;
        }

        private static string Record(int address, int type, params byte[] data)
        {
            var bytes = new List<byte> { (byte)data.Length, (byte)(address >> 8), (byte)address, (byte)type };
            bytes.AddRange(data);
            bytes.Add((byte)(-bytes.Sum(b => b) & 0xFF));
            return ":" + string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        /// <summary>16 bytes 0x00..0x0F at address 0 (page 0) and 8 bytes 0xA0..0xA7 at 0x1000
        /// (page 2).</summary>
        private static string HexText()
        {
            return Record(0, 0, Enumerable.Range(0, 16).Select(i => (byte)i).ToArray()) + "\n" +
                   Record(0x1000, 0, Enumerable.Range(0xA0, 8).Select(i => (byte)i).ToArray()) + "\n" +
                   Record(0, 1) + "\n";
        }

        private static string TempFile(string name, string content)
        {
            string dir = Path.Combine(Path.GetTempPath(), "mc-fw-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, name);
            File.WriteAllText(file, content);
            return file;
        }

        [Fact]
        public void IntelHexReachesTheRightPagesAndTheVersionComesFromTheName()
        {
            var hex = new HexFile();
            hex.ReadFile(TempFile("BELBEFEN_V03_10_02.hex", HexText()));
            Assert.True(hex.Check());
            Assert.Equal((3u, 10u, 2u), hex.TargetFWVersion);
            Assert.Equal(3, hex.MemPages.Count);
            Assert.True(hex.MemPages[0].flagUsed);
            Assert.False(hex.MemPages[1].flagUsed);
            Assert.True(hex.MemPages[2].flagUsed);
            Assert.Equal(4096u, hex.MemPages[2].baseAddress);
            Assert.Equal(Enumerable.Range(0, 16).Select(i => (byte)i), hex.MemPages[0].data.Take(16));
            Assert.Equal(0xFF, hex.MemPages[0].data[16]);
            Assert.Equal(Enumerable.Range(0xA0, 8).Select(i => (byte)i), hex.MemPages[2].data.Take(8));
        }

        [Fact]
        public void FwFileGivesTheFirmwareForItsProductAndProcessorOnly()
        {
            string fw = "<UpdateFile Date=\"2026-01-01\"><Updates>" +
                        "<Firmware Type=\"HEX\" Product=\"2\" Processor=\"dsPIC33EP256GM706\" Version=\"3.10.2\">" + HexText() + "</Firmware>" +
                        "</Updates></UpdateFile>";
            var update = new FWUpdate(con.Itf);
            Assert.True(update.UpdateFile.ReadFile(TempFile("BELBEFEN.fw", fw)));
            HexFile hex = update.selectHexFromString("dsPIC33EP256GM706", ProductCodeDictionary.getProductName(2));
            Assert.NotNull(hex);
            Assert.Equal((3u, 10u, 2u), hex.TargetFWVersion);
            Assert.Null(update.selectHexFromString("dsPIC33EP256GM706", ProductCodeDictionary.getProductName(1)));
            Assert.Null(update.selectHexFromString("dsPIC33EP128MC506", ProductCodeDictionary.getProductName(2)));
        }

        [Fact]
        public void FirmwareIsWrittenPageByPageThroughTheBootloader()
        {
            con.Module.AnswerErase = true;
            con.Module.Pages.Clear();
            con.Module.DataFrames.Clear();
            var update = new FWUpdate(con.Itf);
            Assert.True(update.UpdateFile.ReadFile(TempFile("BELBEFEN_V03_10_02.hex", HexText())));
            HexFile hex = update.selectHexFromString("dsPIC33EP256GM706", "CL Closed Loop");

            Assert.True(update.WriteToController(CriConnection.CanId, hex));
            Assert.Equal(new uint[] { 0, 4096 }, con.Module.Pages);
            Assert.Equal(512, con.Module.DataFrames.Count);
            Assert.Equal(new byte[] { 0xCC, 0x0A, 0, 1, 2, 4, 5, 6 }, con.Module.DataFrames[0]);
            Assert.Equal(new byte[] { 0xCC, 0x0A, 8, 9, 10, 12, 13, 14 }, con.Module.DataFrames[1]);
            Assert.Equal(new byte[] { 0xCC, 0x0A, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, con.Module.DataFrames[2]);
            Assert.Equal(new byte[] { 0xCC, 0x0A, 0xA0, 0xA1, 0xA2, 0xA4, 0xA5, 0xA6 }, con.Module.DataFrames[256]);
            Assert.True(con.Module.Proceeded);
        }

        [Fact]
        public void UpdateFailsWhenTheModuleDoesNotAnswerTheErase()
        {
            con.Module.AnswerErase = false;
            con.Module.Proceeded = false;
            con.Module.DataFrames.Clear();
            var update = new FWUpdate(con.Itf);
            Assert.True(update.UpdateFile.ReadFile(TempFile("BELBEFEN_V03_10_02.hex", HexText())));

            Assert.False(update.WriteToController(CriConnection.CanId, update.selectHexFromString("HEX", "Generic")));
            Assert.Empty(con.Module.DataFrames);
            Assert.False(con.Module.Proceeded);
        }
    }
}
