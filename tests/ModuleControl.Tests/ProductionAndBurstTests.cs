using ModuleControl.PkgBELBEFENProduction;
using ModuleControl.PkgBurstMode;
using Xunit;

namespace ModuleControl.Tests
{
    public class ProductionAndBurstTests
    {
        [Fact]
        public void BurstSetPointFollowsTheChosenControlType()
        {
            BurstModeSharedData shared = BurstModeSharedData.Singleton;
            shared.PositionSetPoint = 12.5;
            shared.VelocitySetPoint = -30;
            shared.TorqueSetPoint = 400;
            shared.PWMSetPoint = 250;

            shared.ControlType = BurstModeControlType.Disabled;
            shared.GetState(out BurstModeControlType type, out double setPoint);
            Assert.Equal(BurstModeControlType.Disabled, type);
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

        [Fact]
        public void EncoderCalibrationEntryGivesItsDifferenceAsCsv()
        {
            var entry = new EncoderCalibrationDataEntry(1200, 1150, EncoderCalibrationDirection.Backward);
            Assert.Equal(-50, entry.Diff);
            Assert.Equal("1200;1150;-50;Backward", entry.ToString());
            Assert.Equal("EncoderPos;InternalPos;Diff;Direction", entry.getHeader());
        }

        [Fact]
        public void GamepadConnectReportsNoController()
        {
            var pad = new GamingController();
            Assert.False(pad.connect());
            Assert.False(pad.isConnected());
        }
    }
}
