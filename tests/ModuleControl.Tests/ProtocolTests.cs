using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Hardware;
using Hardware.AmpParameter;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ModuleControl.Tests
{
    /// <summary>
    /// The CRI box stand-in on 127.0.0.1:3920 and a protocol connected to it over Ethernet, joined
    /// as SingleModule.ConnectEthernet joins them.
    /// </summary>
    public class CriConnection : IDisposable
    {
        public const int CanId = 0x18;
        public readonly CriBox.CriBox Box;
        public readonly HardwareProtocolCANV2 Itf = new HardwareProtocolCANV2();

        public CriConnection() : this(null)
        {
        }

        protected CriConnection(string burstPort)
        {
            Box = new CriBox.CriBox(3920, burstPort);
            Box.Start();
            Itf.Init("SingleModule", "SixAxisStandard", WriteRobotIni("PCANUSB"));
            Itf.SetInterfaceCRI();
            ((HardwareInterfaceCRI)HardwareProtocolCANV2.hwInterface).IpAddress = "127.0.0.1";
            Itf.Connect();
            Itf.ChangeCANID(0, CanId);
            Assert.True(Wait(() => Itf.GetConnectionStatus(), 5000), "not connected to the CRI stand-in");
        }

        public static string WriteRobotIni(string type)
        {
            string file = Path.Combine(Path.GetTempPath(), "mc-robot-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file,
                "<IniFile><BusConfiguration Protocol=\"CPRCANV2\" CycleTimeMS=\"50\" Type=\"" + type + "\">" +
                "<Joints NrOfJoints=\"1\"/><Joint0 ID=\"16\" GearScale=\"100\" GearZero=\"0\" GearReduction=\"50\"/>" +
                "</BusConfiguration></IniFile>");
            return file;
        }

        public static bool Wait(Func<bool> done, int milliseconds)
        {
            var sw = Stopwatch.StartNew();
            while (!done())
            {
                if (sw.ElapsedMilliseconds > milliseconds) return false;
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>Sends the set point every 20 ms, as the main window's motion timer does, until
        /// the decoded actual position reaches it.</summary>
        public bool MoveTo(double angle, int milliseconds = 3000)
        {
            double[] actual = new double[1];
            return Wait(() =>
            {
                Itf.SetJoints(new[] { angle });
                Itf.GetJoints(ref actual);
                return Math.Abs(actual[0] - angle) < 1e-6;
            }, milliseconds);
        }

        public void Dispose()
        {
            Itf.Disconnect();
            Wait(() => !Itf.GetConnectionStatus(), 2000);
            Box.Stop();
        }
    }

    public class ProtocolTests : IClassFixture<CriConnection>
    {
        private readonly CriConnection con;

        public ProtocolTests(CriConnection con)
        {
            this.con = con;
            con.Box.Module.Errors = 0;
        }

        [Fact]
        public void EthernetConnectionReadsTheFirmwareVersion()
        {
            Assert.Equal((3u, 10u, 1u), con.Itf.GetFWVersion(CriConnection.CanId));
        }

        [Fact]
        public void PositionSetPointsReachTheModuleAndComeBack()
        {
            con.Itf.EnableMotor(true);
            Assert.True(con.MoveTo(12.5));
            Assert.Equal(1250, con.Box.Module.Position);
            Assert.True(con.MoveTo(-40));
            Assert.Equal(-4000, con.Box.Module.Position);
            Assert.Equal("Status: no error", con.Itf.GetError());
        }

        [Fact]
        public void VelocitySetPointsMoveTheModuleAndSetZeroResetsIt()
        {
            con.Itf.EnableMotor(true);
            double[] actual = new double[1];
            Func<double, double> drive = velocity =>
            {
                for (int i = 0; i < 15; i++) { con.Itf.SetVelocity(new[] { velocity }); Thread.Sleep(20); }
                con.Itf.GetJoints(ref actual);
                return actual[0];
            };
            double start = drive(0);
            double forward = drive(30);
            Assert.True(forward > start, $"{forward} after {start}");
            Assert.True(drive(-30) < forward);

            drive(0);
            con.Itf.SetToZeroPos(0);
            Assert.Equal(0, drive(0));
        }

        [Fact]
        public void AnErrorInTheStatusFrameHoldsTheSetPointsUntilReset()
        {
            con.Itf.EnableMotor(true);
            Assert.True(con.MoveTo(5));
            con.Box.Module.Errors = 0x40;
            Assert.True(CriConnection.Wait(() => { con.Itf.SetJoints(new[] { 5.0 }); return con.Itf.GetError() != "Status: no error"; }, 2000));

            Assert.False(con.MoveTo(30, 600));
            Assert.Equal(500, con.Box.Module.Position);
            Assert.Equal("Status:  - over current", con.Itf.GetError());
            Assert.Equal(" OC", con.Itf.GetErrorShort());

            con.Itf.ResetError();
            Assert.True(con.MoveTo(30));

            con.Itf.EnableMotor(false);
            Assert.True(CriConnection.Wait(() => { con.Itf.SetJoints(new[] { 30.0 }); return con.Itf.GetErrorShort() == " MNE"; }, 2000));
        }

        [Fact]
        public void ParameterSetIsReadFromTheBoardAndWrittenBack()
        {
            IParameterInterface pif = ParameterInterface.GetParameterInterface(con.Itf, 2);
            var set = new AmpParameterSet(con.Itf.GetFWVersion(CriConnection.CanId), null);
            Assert.True(pif.ReadFromJoint(CriConnection.CanId, ref set));
            Assert.Equal((3u, 10u, 1u), set.getFWVersionFromParams());
            Assert.Equal(7424, set.objLibrary.Single(p => p.Index == 1 && p.SubIndex == 0).Value);

            foreach (FwParameterV2 p in set.objLibrary) p.FlagChanged = false;
            FwParameterV2 tics = set.objLibrary.Single(p => p.Index == 1 && p.SubIndex == 0);
            tics.Value = 4096;
            tics.FlagChanged = true;
            int stored = con.Box.Module.StoredCount;

            Assert.True(pif.WriteToJoints(new Dictionary<int, AmpParameterSet> { { CriConnection.CanId, set } }, true));
            Assert.False(tics.FlagChanged);
            var lib = (ParameterVer2ObjectLibrary)pif;
            Assert.Equal(4096, lib.ReadFromJoint(CriConnection.CanId, 1, 0));
            Assert.True(CriConnection.Wait(() => con.Box.Module.StoredCount > stored, 1000));
        }
    }

    public class CanAdapterTests
    {
        [Fact]
        public void ConnectingOverCanWithoutAnAdapterEndsNotConnected()
        {
            var itf = new HardwareProtocolCANV2();
            itf.Init("SingleModule", "SixAxisStandard", CriConnection.WriteRobotIni("PCANUSB"));
            itf.Connect();
            Assert.False(itf.GetConnectionStatus());
            Assert.NotEqual("ok", HardwareProtocolCANV2.hwInterface.GetState());
            Assert.Equal("Status: not connected", itf.GetError());
            itf.Disconnect();
        }
    }
}
