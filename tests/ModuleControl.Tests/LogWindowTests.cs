using System.Collections.Generic;
using System.IO;
using Hardware;
using log4net;
using Xunit;

namespace ModuleControl.Tests
{
    public class LogWindowTests
    {
        [Fact]
        public void ProgramLogReachesTheLogWindowQueueInOrder()
        {
            string config = Path.Combine(Path.GetDirectoryName(typeof(ListViewAppender).Assembly.Location), "ModuleControl.exe.config");
            log4net.Config.XmlConfigurator.Configure(LogManager.GetRepository(typeof(ListViewAppender).Assembly), new FileInfo(config));
            while (ListViewAppender.nrNewMessages > 0) ListViewAppender.GetMessage();

            var itf = new HardwareProtocolCANV2();
            itf.GetError();
            itf.Init("SingleModule", "SixAxisStandard", Path.Combine(Path.GetTempPath(), "missing-robot.xml"));

            var taken = new List<string>();
            while (ListViewAppender.nrNewMessages > 0) taken.Add(ListViewAppender.GetMessage());
            int status = taken.FindIndex(m => m.EndsWith("INFO  Status: not connected"));
            int error = taken.FindIndex(m => m.Contains("ERROR Could not read robot ini file"));
            Assert.True(status >= 0, string.Join("\n", taken));
            Assert.True(error > status, string.Join("\n", taken));
            Assert.Equal(0, ListViewAppender.nrNewMessages);
            Assert.Equal("", ListViewAppender.GetMessage());
        }
    }
}
