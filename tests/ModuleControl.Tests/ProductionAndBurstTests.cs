/*
 * Covers the burst-mode shared data and two production tools. The burst singleton must report the
 * set point that matches its control type. The encoder calibrator must write a CSV of a sweep that
 * runs first forward and then backward. The SQTP generator must write Intel HEX records, each
 * holding one serial number. The first two tests use the shared CriConnection. Folders for the
 * last two are arranged beneath the working directory or made for the test's duration.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using ModuleControl.PkgBELBEFENProduction;
using ModuleControl.PkgBELBEFENProduction.UI;
using ModuleControl.PkgBurstMode;
using Xunit;

namespace ModuleControl.Tests
{
    public class ProductionAndBurstTests : IClassFixture<CriConnection>
    {
        private readonly CriConnection con;

        public ProductionAndBurstTests(CriConnection con)
        {
            this.con = con;
        }

        [Fact]
        public void BurstSetPointFollowsTheChosenControlType()
        {
            // The singleton's state outlives the test. Each set point therefore gets a distinct
            // value, and ControlType is returned to Disabled at the end.
            BurstModeSharedData shared = BurstModeSharedData.Singleton;
            shared.PositionSetPoint = 12.5;
            shared.VelocitySetPoint = -30;
            shared.TorqueSetPoint = 400;
            shared.PWMSetPoint = 250;

            shared.ControlType = BurstModeControlType.Disabled;
            shared.GetState(out BurstModeControlType type, out double setPoint);
            Assert.Equal(BurstModeControlType.Disabled, type);
            // Disabled reports 0 whatever set points are stored.
            Assert.Equal(0, setPoint);

            var expected = new[] { (BurstModeControlType.Position, 12.5), (BurstModeControlType.Velocity, -30.0),
                                   (BurstModeControlType.Torque, 400.0), (BurstModeControlType.PWM, 250.0) };
            foreach (var (control, value) in expected)
            {
                shared.ControlType = control;
                shared.GetState(out type, out setPoint);
                Assert.Equal(control, type);
                Assert.Equal(value, setPoint);
            }
            shared.ControlType = BurstModeControlType.Disabled;
        }

        /// <summary>As "Start encoder calibration" does it, at the recorder's CAN ID 0x10. Under
        /// MONO_IOMAP the export's C:\ path lies below the working directory.</summary>
        [Fact]
        public void EncoderCalibrationSweepIsExportedAsCsv()
        {
            string work = Path.Combine(Path.GetTempPath(), "mc-enc-" + Guid.NewGuid().ToString("N"));
            string folder = Path.Combine(work, "C:", "git", "Matlab_Encoderkalibrierung");
            // The export folder must exist before calibration starts. It is made inside a fresh
            // temporary working directory.
            Directory.CreateDirectory(folder);
            string old = Environment.CurrentDirectory;
            Environment.CurrentDirectory = work;
            // The module's ID is changed for the calibration and restored in finally, so the
            // fixture's CanId still holds for other tests even when this one fails.
            con.Itf.ChangeCANID(0, 0x10);
            try
            {
                // The calibrator is created before CalibrateEncoder and is not kept in a variable.
                // The CSV still appears, so the created object goes on working after this line.
                new EncoderCalibrator();
                con.Itf.CalibrateEncoder(0);

                string[] lines = null;
                // The file may be missing or partly written while polling. Any IOException,
                // including file- or folder-not-found, counts as not ready. Polling ends once the
                // last line ends in Backward.
                Assert.True(CriConnection.Wait(() =>
                {
                    try { lines = File.ReadAllLines(Path.Combine(folder, "EncoderMessung.csv")); }
                    catch (IOException) { return false; }
                    return lines.Length > 1 && lines.Last().EndsWith("Backward");
                }, 5000));
                Assert.Equal("entry; EncoderPos;InternalPos;Diff;Direction", lines[0]);
                string[][] entries = lines.Skip(1).Select(l => l.Split(';')).ToArray();
                // Entries are numbered 0, 1, 2 and so on in invariant culture. On every row Diff
                // is InternalPos minus EncoderPos, so EncoderPos 1480 with InternalPos 1500 must
                // show 20.
                Assert.Equal(Enumerable.Range(0, entries.Length).Select(i => i.ToString(CultureInfo.InvariantCulture)), entries.Select(e => e[0]));
                Assert.All(entries, e => Assert.Equal(int.Parse(e[2]) - int.Parse(e[1]), int.Parse(e[3])));
                int forward = entries.Count(e => e[4] == "Forward");
                // All Forward rows come first, there is more than one, and the internal position
                // at the last Forward row is above the first row's.
                Assert.True(forward > 1 && entries.Take(forward).All(e => e[4] == "Forward"));
                Assert.True(int.Parse(entries[forward - 1][2]) > int.Parse(entries[0][2]));
            }
            finally
            {
                Environment.CurrentDirectory = old;
                con.Itf.ChangeCANID(0, CriConnection.CanId);
            }
        }

        /// <summary>Under MONO_IOMAP the generator's file-server folder is /fileserver.example/...
        /// on this machine; the test makes it for the time it runs.</summary>
        [Fact]
        public void SqtpLinesAreDataRecordsWithTheSerialLowByteFirst()
        {
            string root = "/fileserver.example";
            // made records whether the root did not exist before, so finally deletes it only in
            // that case.
            bool made = !Directory.Exists(root);
            Directory.CreateDirectory(root + "/share/_RELEASE_FIRMWARE/ClosedLoop/EWMS_RUND/Customer Arm");
            string file = null;
            try
            {
                // With 600 serials the file has 602 lines: one leading record, one record per
                // serial with serial n on line n, and the end-of-file record.
                file = new SQTPGenerator(600).Generate();
                string[] lines = File.ReadAllLines(file);
                Assert.Equal(602, lines.Length);
                Assert.Equal(":0200000400807A", lines[0]);
                Assert.Equal(":00000001FF", lines[601]);
                foreach (int serial in new[] { 5, 600 })
                {
                    byte[] record = SQTPGenerator.StringToByteArray(lines[serial].Substring(1));
                    // Each serial record carries 8 data bytes at address 0x0FF8, type 0. The
                    // serial fills the first two data bytes low byte first, so 600 = 0x0258 is
                    // stored as 0x58 and then 0x02. The checksum makes the record's bytes sum to
                    // zero modulo 256.
                    Assert.Equal(new byte[] { 8, 0x0F, 0xF8, 0 }, record.Take(4));
                    Assert.Equal(serial, record[4] | record[5] << 8);
                    Assert.Equal(0, record.Sum(b => b) & 0xFF);
                }
                // For serial 5 the text shows the byte order directly: the data starts 05 00.
                Assert.StartsWith(":080FF80005000000", lines[5]);
            }
            finally
            {
                if (file != null) File.Delete(file);
                if (made) Directory.Delete(root, true);
            }
        }
    }
}
