/*
 * Drives HardwareProtocolCANV2 against a simulated CRI box over Ethernet. CriConnection starts the
 * box, connects the protocol and gives the module CAN ID 0x18, and each test class that declares
 * it as a class fixture gets one shared instance. Tests cover position, velocity, torque and PWM
 * set points, errors reported in the status frame, two-joint setups, parameter sets, stand-alone
 * motion, burst mode and the Rebel encoder messages. Most of them send commands and poll with Wait
 * until the decoded state matches. The last class connects over CAN without an adapter and expects
 * no connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Hardware;
using Hardware.AmpParameter;
using ModuleControl.PkgBurstMode;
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
        /// <summary>
        /// Every test that addresses the module directly uses this ID, set in the constructor after
        /// connecting.
        /// </summary>
        public const int CanId = 0x18;
        public readonly CriBox.CriBox Box;
        public readonly HardwareProtocolCANV2 Itf = new HardwareProtocolCANV2();

        public CriConnection()
        {
            Box = new CriBox.CriBox();
            Box.Start();
            // The order matters. Init loads a robot file, the CRI interface is selected and its
            // address set through the static hwInterface, and only then does Connect run. The ID
            // change needs the link. The final wait fails the fixture if the status never turns
            // connected within 5 s.
            Itf.Init("SingleModule", "SixAxisStandard", WriteRobotIni("PCANUSB"));
            Itf.SetInterfaceCRI();
            ((HardwareInterfaceCRI)HardwareProtocolCANV2.hwInterface).IpAddress = "127.0.0.1";
            Itf.Connect();
            Itf.ChangeCANID(0, CanId);
            Assert.True(Wait(() => Itf.GetConnectionStatus(), 5000), "not connected to the CRI stand-in");
        }

        /// <summary>A joint table with joint 0 at 0x10 and, when given, joint 1 with these attributes.</summary>
        public static string WriteRobotIni(string type, string joint1 = null)
        {
            // A GUID name keeps each file apart. Joint 0 gets ID 16 (0x10), and NrOfJoints is 1 or
            // 2 depending on whether joint1 is given. joint1 is inserted verbatim as XML
            // attributes.
            string file = Path.Combine(Path.GetTempPath(), "mc-robot-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file,
                "<IniFile><BusConfiguration Protocol=\"CPRCANV2\" CycleTimeMS=\"50\" Type=\"" + type + "\">" +
                "<Joints NrOfJoints=\"" + (joint1 == null ? 1 : 2) + "\"/><Joint0 ID=\"16\" GearScale=\"100\" GearZero=\"0\" GearReduction=\"50\"/>" +
                (joint1 == null ? "" : "<Joint1 " + joint1 + "/>") + "</BusConfiguration></IniFile>");
            return file;
        }

        /// <summary>
        /// Polls done every 10 ms and returns true as soon as it holds. It returns false once more
        /// than the given milliseconds have passed. done is tested before the clock, so a condition
        /// already true returns at once, even with 0 ms.
        /// </summary>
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
        /// the decoded actual position has matched it on ten successive set points, the window of
        /// SetJoints' input filter, so the filter has settled on it.</summary>
        public bool MoveTo(double angle, int milliseconds = 3000)
        {
            double[] actual = new double[1];
            int matches = 0;
            return Wait(() =>
            {
                Itf.SetJoints(new[] { angle });
                Itf.GetJoints(ref actual);
                // Any miss resets the count, so the ten matches must come in a row. The 1e-6
                // tolerance absorbs round-off from decoding.
                matches = Math.Abs(actual[0] - angle) < 1e-6 ? matches + 1 : 0;
                return matches >= 10;
            }, milliseconds);
        }

        public void Dispose()
        {
            Itf.Disconnect();
            // The box is stopped only after the status has dropped or 2 s have passed.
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
            // Each test starts with the module's error bits cleared, because one test sets over
            // current on the shared module.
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
            // The module holds 100 counts per degree here: 12.5 becomes 1250 and -40 becomes
            // -4000.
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
                // Fifteen commands 20 ms apart, about 300 ms, give the module time to move before
                // the position is read.
                for (int i = 0; i < 15; i++) { con.Itf.SetVelocity(new[] { velocity }); Thread.Sleep(20); }
                con.Itf.GetJoints(ref actual);
                return actual[0];
            };
            double start = drive(0);
            double forward = drive(30);
            Assert.True(forward > start, $"{forward} after {start}");
            Assert.True(drive(-30) < forward);

            drive(0);
            // SetToZeroPos makes the current position the new zero, so the following drive(0) must
            // read exactly 0.
            con.Itf.SetToZeroPos(0);
            Assert.Equal(0, drive(0));
        }

        [Fact]
        public void AnErrorInTheStatusFrameHoldsTheSetPointsUntilReset()
        {
            con.Itf.EnableMotor(true);
            Assert.True(con.MoveTo(5));
            con.Box.Module.Errors = 0x40;
            // Set points keep going out while polling, so the protocol keeps cycling until
            // GetError reports the error.
            Assert.True(CriConnection.Wait(() => { con.Itf.SetJoints(new[] { 5.0 }); return con.Itf.GetError() != "Status: no error"; }, 2000));

            // With the error held, a move to 30 within 600 ms fails. The module stays at 500
            // counts, the 5 degrees it reached before.
            Assert.False(con.MoveTo(30, 600));
            Assert.Equal(500, con.Box.Module.Position);
            Assert.Equal("Status:  - over current", con.Itf.GetError());
            Assert.Equal(" OC", con.Itf.GetErrorShort());

            // After ResetError the set points pass again and the move to 30 succeeds.
            con.Itf.ResetError();
            Assert.True(con.MoveTo(30));

            con.Itf.EnableMotor(false);
            // With the motor disabled, the short error becomes " MNE" once set points are sent.
            Assert.True(CriConnection.Wait(() => { con.Itf.SetJoints(new[] { 30.0 }); return con.Itf.GetErrorShort() == " MNE"; }, 2000));
        }

        /// <summary>A second protocol on the fixture's connection (type CRI keeps its interface):
        /// joint 0 at the module, joint 1 as given. The simulated module answers at every ID below
        /// 0xFF.</summary>
        private static HardwareProtocolCANV2 TwoJoints(string joint1)
        {
            var itf = new HardwareProtocolCANV2();
            itf.Init("SingleModule", "SixAxisStandard", CriConnection.WriteRobotIni("CRI", joint1));
            return itf;
        }

        [Fact]
        public void AJointWithoutAnswerHoldsTheSetPointsOfAllJoints()
        {
            con.Itf.EnableMotor(true);
            Assert.True(con.MoveTo(0));
            // joint 1's status would come on 0x100, which the box does not pass on
            HardwareProtocolCANV2 two = TwoJoints("ID=\"255\" GearScale=\"100\" GearZero=\"0\" GearReduction=\"50\"");
            // About 400 ms of set points for both joints. Joint 0 answers, yet the module stays at
            // 0 and the error reads module dead, so the missing answer holds every joint's set
            // point.
            for (int i = 0; i < 20; i++) { two.SetJoints(new[] { 12.5, 12.5 }); Thread.Sleep(20); }
            Assert.Equal(0, con.Box.Module.Position);
            Assert.Equal("Status:  - module dead", two.GetError());
        }

        [Fact]
        public void EachJointIsReadAndDecodedOnItsOwn()
        {
            con.Itf.EnableMotor(true);
            Assert.True(con.MoveTo(5));
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // The robot file is parsed under de-DE, where the decimal separator is a comma.
            // GearZero must still read as 99.5, so the file's numbers do not depend on the thread
            // culture. The culture is restored in finally.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            HardwareProtocolCANV2 two;
            try { two = TwoJoints("ID=\"16\" GearScale=\"50\" GearZero=\"99.5\" GearReduction=\"50\""); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
            Assert.Equal(99.5, two.joints[1].GearZero);

            for (int i = 0; i < 10; i++) { two.SetVelocity(new[] { 0.0, 0.0 }); Thread.Sleep(20); }
            // Both joints use ID 16 and therefore read the same module. Joint 0 decodes 5.0 and
            // joint 1 decodes 8.01, so the two values differ only through each joint's GearScale
            // and GearZero.
            Assert.Equal((5.0, 8.01), (two.joints[0].Position, two.joints[1].Position));
            Assert.Equal((0.0, 0.0), (two.joints[0].Velocity, two.joints[1].Velocity));
            // The wait runs on a task that is given 3 s, so a wait that never returns fails the
            // test instead of hanging it.
            Assert.True(Task.Run(() => two.wait(1000)).Wait(3000), "a wait of a second never ends");
        }

        [Fact]
        public void ParameterSetIsReadFromTheBoardAndWrittenBack()
        {
            // The cast further down relies on version 2 giving a ParameterVer2ObjectLibrary.
            IParameterInterface pif = ParameterInterface.GetParameterInterface(con.Itf, 2);
            var set = new AmpParameterSet(con.Itf.GetFWVersion(CriConnection.CanId), null);
            Assert.True(pif.ReadFromJoint(CriConnection.CanId, ref set));
            Assert.Equal((3u, 10u, 1u), set.getFWVersionFromParams());
            Assert.Equal(7424, set.objLibrary.Single(p => p.Index == 1 && p.SubIndex == 0).Value);

            // Every flag is cleared first, so only the one parameter changed below is marked for
            // writing.
            foreach (FwParameterV2 p in set.objLibrary) p.FlagChanged = false;
            FwParameterV2 tics = set.objLibrary.Single(p => p.Index == 1 && p.SubIndex == 0);
            tics.Value = 4096;
            tics.FlagChanged = true;
            int stored = con.Box.Module.StoredCount;

            // With true, the write is followed within a second by a rise in the module's
            // StoredCount. FlagChanged is cleared afterwards, and a direct read returns 4096.
            Assert.True(pif.WriteToJoints(new Dictionary<int, AmpParameterSet> { { CriConnection.CanId, set } }, true));
            Assert.False(tics.FlagChanged);
            var lib = (ParameterVer2ObjectLibrary)pif;
            Assert.Equal(4096, lib.ReadFromJoint(CriConnection.CanId, 1, 0));
            Assert.True(CriConnection.Wait(() => con.Box.Module.StoredCount > stored, 1000));
        }

        [Fact]
        public void TorqueAndPwmSetPointsGiveTheCurrentInTheStatus()
        {
            con.Itf.EnableMotor(true);
            double[] current = null;
            Assert.True(CriConnection.Wait(() => { con.Itf.SetTorque(new[] { 300.0 }); con.Itf.GetCurrent(out current); return current[0] != 0; }, 2000));
            Assert.Equal(4800, current[0]);   // 2 x 300 per mille of the module's 8000 mA
            // The sign of the reported current follows the PWM set point: -250 gives -2000.
            Assert.True(CriConnection.Wait(() => { con.Itf.SetPWM(new[] { -250.0 }); con.Itf.GetCurrent(out current); return current[0] < 0; }, 2000));
            Assert.Equal(-2000, current[0]);
        }

        /// <summary>Started and read back as the stand-alone tab does it, with GearScale 100.</summary>
        [Fact]
        public void StandAloneMotionRunsBetweenItsPositionsAndIsReadBack()
        {
            con.Itf.ResetError();
            con.Itf.EnableMotor(true);
            // Scaled by 100 for GearScale 100, the first four arguments are read back further
            // down, in the same order, under 0x21 to 0x24.
            con.Itf.StartStandAloneMotion(10 * 100, 20 * 100, 50 * 100, 10 * 100, 2);
            try
            {
                double[] actual = new double[1];
                Func<double, bool> reaches = angle => CriConnection.Wait(() =>
                {
                    con.Itf.SetJoints(new[] { actual[0] });
                    con.Itf.GetJoints(ref actual);
                    return actual[0] == angle;
                }, 3000);
                // The module is seen at 10, then 20, then 10 again, so the motion runs back and
                // forth between the two positions.
                Assert.True(reaches(10));
                Assert.True(reaches(20));
                Assert.True(reaches(10));

                var values = new Dictionary<byte, int>();
                HardwareInterface.ReceiveCallbackHandler handler = (id, length, d, time) =>
                {
                    // Only replies on CanId + 2 with bytes 0 and 2 equal to 6 and 1 are taken.
                    // Byte 3 names the value, which sits in bytes 4 to 7 with the high byte first.
                    if (id == CriConnection.CanId + 2 && d[0] == 6 && d[2] == 1)
                        lock (values) values[d[3]] = d[4] << 24 | d[5] << 16 | d[6] << 8 | d[7];
                };
                con.Itf.InstallCanMessageHandler(handler);
                foreach (byte value in new byte[] { 0x21, 0x22, 0x23, 0x24 })
                    con.Itf.SendCANMessage(CriConnection.CanId, new byte[] { 1, value, 1, 0, 0, 0, 0, 0 }, 8);
                bool all = CriConnection.Wait(() => { lock (values) return values.Count == 4; }, 2000);
                // The handler is removed before the assertion, so a failure does not leave it
                // installed.
                con.Itf.RemoveCanMessageHandler(handler);
                Assert.True(all);
                Assert.Equal(new[] { 1000, 2000, 5000, 1000 }, new byte[] { 0x21, 0x22, 0x23, 0x24 }.Select(v => values[v]));
            }
            finally
            {
                // Disabling the motor and stopping the motion in finally leaves the shared module
                // at rest for later tests.
                con.Itf.EnableMotor(false);
                con.Itf.StopStandAloneMotion();
            }
        }

        /// <summary>No serial port here: the controller still switches burst mode off first and
        /// takes the module's sample rate from its answer.</summary>
        [Fact]
        public void BurstModeControllerReadsTheModulesSampleRate()
        {
            // The controller is pointed at the fixture's module through the ini singleton before
            // it starts.
            IniFileSingleton.Instance.CanID = CriConnection.CanId;
            using (var controller = new BurstModeController())
            {
                controller.StartListening(Path.Combine(Path.GetTempPath(), "mc-burst.csv"), "none", BurstModeType.Velocity);
                // 1000 is the sample rate the module gives in its answer.
                Assert.True(CriConnection.Wait(() => controller.Frequency == 1000, 2000));
                controller.StopListening();
            }
        }

        /// <summary>Asked as the Rebel encoder tab asks: the answer is the 0xAE frame that the
        /// protocol keeps in Rebeldata.</summary>
        [Fact]
        public void RebelEncoderAnswersOffsetSerialAndVersionAndSendsItsPosition()
        {
            Func<byte, byte[], byte[]> ask = (sub, value) =>
            {
                // The flag is cleared before each request, so the wait sees only the answer to
                // this one.
                con.Itf.joints[0].RebelEncoderMSGReceived = false;
                con.Itf.SendCANMessageByIndex(0, new byte[] { 1, 0xAE, sub, value[0], value[1], value[2], value[3] }, 7);
                Assert.True(CriConnection.Wait(() => con.Itf.joints[0].RebelEncoderMSGReceived, 2000));
                return con.Itf.joints[0].Rebeldata;
            };
            byte[] none = new byte[4];
            byte[] data = ask(0x03, none);
            // Sub-command 0x03 answers with two version bytes in 3 and 4 and a two-byte number in
            // 5 and 6, high byte first, which gives 21.7.1234.
            Assert.Equal("21.7.1234", $"{data[3]}.{data[4]}.{(data[5] << 8) + data[6]}");
            data = ask(0x02, none);
            Assert.Equal((1, 4), (data[5], data[6]));

            con.Itf.SendCANMessageByIndex(0, new byte[] { 1, 0xAE, 0xFD, 0xAA, 0x55, 0x66, 0xCC }, 7);
            // The four value bytes 0xFFFFFB1E are -1250 as a signed 32-bit number.
            con.Itf.SendCANMessageByIndex(0, new byte[] { 1, 0xAE, 0xF1, 0xFF, 0xFF, 0xFB, 0x1E }, 7);   // -12.50
            data = ask(0x01, none);
            // The bytes are combined high byte first in int arithmetic. 0xFF << 24 wraps to a
            // negative int, so 0xFFFFFB1E gives -1250, which is -12.5 after dividing by 100.
            Assert.Equal(-12.5, ((data[3] << 24) + (data[4] << 16) + (data[5] << 8) + data[6]) / 100.0);

            con.Itf.SetToZeroPos(0);
            // After SetToZeroPos the encoder position reads -12.5, the offset written above. The
            // heartbeat flag must change within a second, so the encoder keeps sending.
            Assert.True(CriConnection.Wait(() => con.Itf.joints[0].RebelEncoderPos == -12.5, 2000));
            bool beat = con.Itf.joints[0].RebelHeartbeat;
            Assert.True(CriConnection.Wait(() => con.Itf.joints[0].RebelHeartbeat != beat, 1000));

            con.Itf.SendCANMessageByIndex(0, new byte[] { 1, 0xAE, 0xF1, 0, 0, 0, 0 }, 7);   // locked: kept
            data = ask(0x01, none);
            Assert.Equal(-12.5, ((data[3] << 24) + (data[4] << 16) + (data[5] << 8) + data[6]) / 100.0);
        }
    }

    /// <summary>
    /// Runs without the shared connection. A PCANUSB robot file makes Connect use the CAN adapter,
    /// and with no adapter present the interface state is not "ok" and the status reads not
    /// connected.
    /// </summary>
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
