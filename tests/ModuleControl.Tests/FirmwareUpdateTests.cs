/*
 * Exercises the firmware path against the simulated module of the shared CriConnection. Intel HEX
 * text is built here and parsed by HexFile into memory pages. A .fw XML file is searched by
 * processor and product name. FWUpdate then writes the chosen pages through the module's
 * bootloader. The last test shows that a module left in its bootloader throws on the product-code
 * query until it is restarted into firmware.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Hardware;
using ModuleControl.PkgHardware.CAN;
using Xunit;

namespace ModuleControl.Tests
{
    public class FirmwareUpdateTests : IClassFixture<CriConnection>
    {
        private readonly CriConnection con;

        public FirmwareUpdateTests(CriConnection con)
        {
            this.con = con;
        }

        /// <summary>
        /// Builds one Intel HEX record: byte count, big-endian 16-bit address, record type, the
        /// data, then a checksum chosen so that all bytes of the record sum to zero modulo 256. For
        /// example, Record(0, 1) has bytes 00 00 00 01 summing to 1, so its checksum is 0xFF and it
        /// returns ":00000001FF".
        /// </summary>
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
            // The trailing type-1 record with no data is the end-of-file record.
            return Record(0, 0, Enumerable.Range(0, 16).Select(i => (byte)i).ToArray()) + "\n" +
                   Record(0x1000, 0, Enumerable.Range(0xA0, 8).Select(i => (byte)i).ToArray()) + "\n" +
                   Record(0, 1) + "\n";
        }

        private static string TempFile(string name, string content)
        {
            // Each call gets its own GUID-named folder, so the same file name can be written more
            // than once without overwriting an earlier file.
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
            // The version 3.10.2 comes from the V03_10_02 part of the file name. None of the
            // records carry it.
            hex.ReadFile(TempFile("BELBEFEN_V03_10_02.hex", HexText()));
            Assert.True(hex.Check());
            Assert.Equal((3u, 10u, 2u), hex.TargetFWVersion);
            // The page list runs up to the highest used page. Page 1 holds nothing but is still
            // present, with flagUsed false.
            Assert.Equal(3, hex.MemPages.Count);
            Assert.True(hex.MemPages[0].flagUsed);
            Assert.False(hex.MemPages[1].flagUsed);
            Assert.True(hex.MemPages[2].flagUsed);
            Assert.Equal(4096u, hex.MemPages[2].baseAddress);
            Assert.Equal(Enumerable.Range(0, 16).Select(i => (byte)i), hex.MemPages[0].data.Take(16));
            // Bytes of a used page that no record fills read 0xFF.
            Assert.Equal(0xFF, hex.MemPages[0].data[16]);
            Assert.Equal(Enumerable.Range(0xA0, 8).Select(i => (byte)i), hex.MemPages[2].data.Take(8));

            var broken = new HexFile();   // a record that is not hex: nothing of the file may pass
            // ZZ cannot be read as hex. Check must then fail for the whole file, even though the
            // other two records are valid.
            broken.ReadFile(TempFile("BELBEFEN_V03_10_02.hex", Record(0, 0, 1, 2, 3, 4) + "\n:04001000ZZ\n" + Record(0, 1) + "\n"));
            Assert.False(broken.Check());
        }

        [Fact]
        public void FwFileGivesTheFirmwareForItsProductAndProcessorOnly()
        {
            string fw = "<UpdateFile Date=\"2026-01-01\"><Updates>" +
                        "<Firmware Type=\"HEX\" Product=\"2\" Processor=\"dsPIC33EP256GM706\" Version=\"3.10.2\">" + HexText() + "</Firmware>" +
                        "</Updates></UpdateFile>";
            var update = new FWUpdate(con.Itf);
            // A .hex file is read first, so the .fw read must replace it. The same .fw is then
            // read a second time, which must also succeed.
            Assert.True(update.UpdateFile.ReadFile(TempFile("BELBEFEN_V03_10_02.hex", HexText())));
            string file = TempFile("BELBEFEN.fw", fw);
            Assert.True(update.UpdateFile.ReadFile(file));   // in place of the .hex file
            Assert.True(update.UpdateFile.ReadFile(file));
            // The lookup needs both the processor and the product name to match. Product 1's name,
            // or another processor, gives null.
            HexFile hex = update.selectHexFromString("dsPIC33EP256GM706", ProductCodeDictionary.getProductName(2));
            Assert.NotNull(hex);
            Assert.Equal((3u, 10u, 2u), hex.TargetFWVersion);
            Assert.Null(update.selectHexFromString("dsPIC33EP256GM706", ProductCodeDictionary.getProductName(1)));
            Assert.Null(update.selectHexFromString("dsPIC33EP128MC506", ProductCodeDictionary.getProductName(2)));
        }

        [Fact]
        public void FirmwareIsWrittenPageByPageThroughTheBootloader()
        {
            var update = new FWUpdate(con.Itf);
            Assert.True(update.UpdateFile.ReadFile(TempFile("BELBEFEN_V03_10_02.hex", HexText())));
            HexFile hex = update.selectHexFromString("dsPIC33EP256GM706", "CL Closed Loop");

            Assert.True(update.WriteToController(CriConnection.CanId, hex));
            IReadOnlyDictionary<uint, byte[]> flash = con.Box.Module.Flash;
            Assert.Equal(new uint[] { 0, 4096 }, flash.Keys.OrderBy(k => k));
            // Of each four bytes in the hex data only the first three reach flash. Bytes at
            // offsets 3, 7, 11 and 15 are dropped, so 0..15 becomes 0,1,2,4,5,6,8,9,10,12,13,14
            // and 0xA0..0xA7 becomes A0,A1,A2,A4,A5,A6. Unwritten flash follows as 0xFF.
            Assert.Equal(new byte[] { 0, 1, 2, 4, 5, 6, 8, 9, 10, 12, 13, 14, 0xFF }, flash[0].Take(13));
            Assert.Equal(new byte[] { 0xA0, 0xA1, 0xA2, 0xA4, 0xA5, 0xA6, 0xFF }, flash[4096].Take(7));
            // After the write the module leaves its bootloader without a further call. It still
            // reports 3.10.1, not the 3.10.2 taken from the file name.
            Assert.True(CriConnection.Wait(() => !con.Box.Module.InBootloader, 1000));
            Assert.Equal((3u, 10u, 1u), con.Itf.GetFWVersion(CriConnection.CanId));
        }

        [Fact]
        public void AModuleInItsBootloaderMustBeRestartedToGiveItsProductCode()
        {
            // Without a state argument RestartDevice leaves the module in its bootloader, where
            // GetProductCode throws. The finally block restarts it into firmware, so later tests
            // on the shared connection find a running module even if the assertion fails.
            con.Itf.RestartDevice(CriConnection.CanId);
            try
            {
                Assert.Throws<HardwareProtocolCANV2.RebootToTargetNeededException>(() => con.Itf.GetProductCode(CriConnection.CanId));
            }
            finally
            {
                con.Itf.RestartDevice(CriConnection.CanId, HardwareProtocolCANV2.RESTART_STATE.RESTART_COMPLETED_FIRMWARE);
            }
            Assert.Equal(2u, con.Itf.GetProductCode(CriConnection.CanId));
        }
    }
}
