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
