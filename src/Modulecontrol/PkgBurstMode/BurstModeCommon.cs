using System.Windows.Media;
namespace ModuleControl.PkgBurstMode
{
    #region Datapoint definition
    struct BurstModeDataPoint
    {
        internal ulong Index;
        internal double SetPoint;
        internal double Value;

        internal BurstModeDataPoint(ulong Index, double SetPoint, double Value)
        {
            this.Index = Index;
            this.SetPoint = SetPoint;
            this.Value = Value;
        }
    }
    #endregion
    #region Modes
    /// <summary>
    /// What the module records in burst mode, in the order of the mode combo box; sent as the mode
    /// byte of the CAN frame {1, 0xB0, mode}.
    /// </summary>
    enum BurstModeType
    {
        Disabled = 0,
        Velocity,
        RMSCurrent,
        Position,
        DCurrent,
        QCurrent
    }

    /// <summary>
    /// Which set point the main window's motion timer takes from BurstModeSharedData.
    /// </summary>
    enum BurstModeControlType
    {
        Disabled = 0,
        Position,
        Velocity,
        Torque,
        PWM
    }
    #endregion
    #region All related Settings
    static class BurstModeSettings
    {
        internal static readonly Brush ValueBrush = Brushes.Blue;
        internal static readonly Brush SetPointBrush = Brushes.Red;
        internal static readonly Brush MinValueBrush = Brushes.Gray;
        internal static readonly Brush MinSetPointBrush = Brushes.LightBlue;
        internal static readonly Brush MaxValueBrush = Brushes.Gray;
        internal static readonly Brush MaxSetPointBrush = Brushes.LightBlue;

        internal static readonly double MaxLiveChartSeconds = 10;
    }
    #endregion
}
