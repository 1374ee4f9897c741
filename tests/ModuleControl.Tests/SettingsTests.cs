/*
 * Tests for three settings helpers: the settings file is created, written and read back, and the
 * hardware layer reads the same file; a key sequence completes only on its full, in-order last
 * key; gearbox names map to gear scales. The first test changes process-wide state (the
 * singleton's static field, the working directory, the thread culture) and restores the last two
 * in its finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ModuleControl;
using ModuleControl.PkgHardware;
using Modulecontrol;
using Xunit;

namespace ModuleControl.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsFileIsWrittenWhenMissingAndReadBack()
        {
            // A fresh temporary root per run keeps runs apart; the working directory is set three
            // levels below it, and the test expects the file to be created at the root.
            string root = Path.Combine(Path.GetTempPath(), "mc-ini-" + Guid.NewGuid().ToString("N"));
            string work = Path.Combine(root, "a", "b", "c");
            Directory.CreateDirectory(work);
            string old = Environment.CurrentDirectory;
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Environment.CurrentDirectory = work;
            try
            {
                // another test may have made the settings already: start afresh in this folder
                typeof(IniFileSingleton).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                IniFileSingleton ini = IniFileSingleton.Instance;
                string file = Path.Combine(root, "BELBEFENSingleModuleInitialization.xml");
                Assert.True(File.Exists(file));
                Assert.Same(ini, IniFileSingleton.Instance);

                var changes = new List<int>();
                // The test expects the self-assignment below to raise nothing and only the real
                // change to 0x28 to be recorded.
                ini.CanIdChanged += id => changes.Add(id);
                ini.CanID = ini.CanID;
                ini.CanID = 0x28;
                Assert.Equal(new[] { 0x28 }, changes);

                ini.gearScale = 1443.555;
                ini.gearZero = 499.7;
                ini.gearReduction = 50.5;
                ini.cycleTime = 20;
                ini.FirmwareUpdateCanIDs = "16;24";
                ini.FirmwareUpdateParamSource = 2;
                ini.StandaloneModePos1 = -45;
                // on a machine whose decimal separator is a comma
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                ini.WriteFile();

                // A second instance, separate from the singleton, proves the values come from the
                // file and not from memory.
                var copy = new IniFileSingleton();
                copy.ReadFile(copy.filename);
                Assert.Equal(0x28, copy.CanID);
                Assert.Equal((1443.555, 499.7, 50.5), (copy.gearScale, copy.gearZero, copy.gearReduction));
                Assert.Equal(20, copy.cycleTime);
                var itf = new Hardware.HardwareProtocolCANV2();   // as Connect reads the same file
                itf.Init("SingleModule", "SixAxisStandard", copy.filename);
                Assert.Equal((1443.555, 499.7, 50.5), (itf.joints[0].GearScale, itf.joints[0].GearZero, itf.joints[0].GearReduction));
                Assert.Equal("16;24", copy.FirmwareUpdateCanIDs);
                Assert.Equal(2, copy.FirmwareUpdateParamSource);
                // This flag is never set above, so it must come back true from the default or the
                // file.
                Assert.True(copy.FirmwareUpdateCreateParamBackup);
                Assert.Equal(-45, copy.StandaloneModePos1);
            }
            finally
            {
                // Restoring the working directory before the delete moves the process out of the
                // folder tree being removed.
                Thread.CurrentThread.CurrentCulture = culture;
                Environment.CurrentDirectory = old;
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void KeySequenceOpensOnlyWhenComplete()
        {
            var code = new[] { Keys.Up, Keys.Up, Keys.Down, Keys.Down, Keys.Left, Keys.Right, Keys.Left, Keys.Right };
            var konami = new KonamiSequence();
            for (int i = 0; i < code.Length - 1; i++)
                Assert.False(konami.IsCompletedBy(code[i]));
            Assert.True(konami.IsCompletedBy(code[code.Length - 1]));

            var broken = new KonamiSequence();
            // Up, Up, then A breaks the sequence, so the full code typed afterwards must still
            // complete it; opened keeps only the last key's result.
            Assert.False(broken.IsCompletedBy(Keys.Up));
            Assert.False(broken.IsCompletedBy(Keys.Up));
            Assert.False(broken.IsCompletedBy(Keys.A));
            bool opened = false;
            foreach (Keys key in code)
                opened = broken.IsCompletedBy(key);
            Assert.True(opened);
        }

        [Fact]
        public void GearScaleFollowsTheGearboxName()
        {
            var gears = new GearScaleDictionary();
            Assert.Equal(1443.555, gears.getGearScale("105er"));
            Assert.Equal(1031.11, gears.getGearScale("80er"));
            // A custom gearbox and an unknown name both give 0.
            Assert.Equal(0, gears.getGearScale("Custom"));
            Assert.Equal(0, gears.getGearScale("unknown"));
            Assert.Equal(new[] { "Custom", "105er", "80er" }, gears.getEntries());
        }
    }
}
