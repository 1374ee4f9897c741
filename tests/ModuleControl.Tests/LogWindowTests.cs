/*
 * Checks that the protocol's log output reaches the log window's message queue in the order it was
 * logged. The work runs in a new AppDomain whose configuration file is the program's own, so
 * logging is set up as in the running program. The queue is drained inside that domain, and the
 * messages come back as a list for the assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Hardware;
using Xunit;

namespace ModuleControl.Tests
{
    public class LogWindowTests
    {
        /// <summary>Runs in a domain set up as the program's own: ModuleControl.exe.config is its
        /// configuration file, which log4net reads through the program's XmlConfigurator attribute.</summary>
        public class ProgramDomain : MarshalByRefObject
        {
            public List<string> LogAndTakeMessages()
            {
                // GetError on an unconnected protocol logs the not-connected status. Init with a
                // missing robot file then logs the read error. The test requires this order.
                var itf = new HardwareProtocolCANV2();
                itf.GetError();
                itf.Init("SingleModule", "SixAxisStandard", Path.Combine(Path.GetTempPath(), "missing-robot.xml"));

                var taken = new List<string>();
                while (ListViewAppender.nrNewMessages > 0) taken.Add(ListViewAppender.GetMessage());
                // The last entry records the count left after draining and one more GetMessage.
                // The test expects 0 and an empty string from the empty queue.
                taken.Add(ListViewAppender.nrNewMessages + " left, next \"" + ListViewAppender.GetMessage() + "\"");
                return taken;
            }
        }

        [Fact]
        public void ProgramLogReachesTheLogWindowQueueInOrder()
        {
            string dir = Path.GetDirectoryName(typeof(ListViewAppender).Assembly.Location);
            var setup = new AppDomainSetup { ApplicationBase = dir, ConfigurationFile = Path.Combine(dir, "ModuleControl.exe.config") };
            // A new domain reads the configuration file given in its setup. The test's own domain
            // would use the test runner's configuration instead.
            AppDomain domain = AppDomain.CreateDomain("ModuleControl", null, setup);
            try
            {
                // ProgramDomain derives from MarshalByRefObject, so this returns a proxy. The
                // method runs inside the new domain, and its List<string> result is serialized
                // back to the test's domain.
                var program = (ProgramDomain)domain.CreateInstanceFromAndUnwrap(typeof(ProgramDomain).Assembly.Location, typeof(ProgramDomain).FullName);
                List<string> taken = program.LogAndTakeMessages();
                int status = taken.FindIndex(m => m.EndsWith("INFO  Status: not connected"));
                int error = taken.FindIndex(m => m.Contains("ERROR Could not read robot ini file"));
                Assert.True(status >= 0, string.Join("\n", taken));
                Assert.True(error > status, string.Join("\n", taken));
                Assert.Equal("0 left, next \"\"", taken[taken.Count - 1]);
            }
            finally
            {
                // Unloading in finally drops the domain and its logging setup even when an
                // assertion fails.
                AppDomain.Unload(domain);
            }
        }
    }
}
