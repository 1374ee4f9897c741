/*
 * Stand-in for the LiveCharts chart library, with only the members ModuleControl calls. A chart
 * library is a renderer, which is not rebuilt here: the charts keep the series, values and axes
 * that the code hands them and draw nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace LiveCharts
{
    public interface IChartValues : IList
    {
        void AddRange(IEnumerable<object> values);
    }

    public class ChartValues<T> : List<T>, IChartValues
    {
        void IChartValues.AddRange(IEnumerable<object> values)
        {
            foreach (object value in values)
                Add((T)value);
        }
    }

    public interface ISeries
    {
        IChartValues Values { get; set; }
    }

    public class SeriesCollection : List<ISeries>
    {
    }

    public enum ZoomingOptions { None, X, Y, Xy }

    public enum PanningOptions { None, X, Y, Xy }

    public enum AxisPosition { LeftBottom, RightTop }

    public enum LegendLocation { None, Top, Bottom, Left, Right }
}

namespace LiveCharts.Defaults
{
    public class ObservablePoint
    {
        public ObservablePoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }
}

namespace LiveCharts.Wpf
{
    public class LineSeries : ISeries
    {
        public IChartValues Values { get; set; }
        public string Title { get; set; }
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public Brush PointForeground { get; set; }
        public Geometry PointGeometry { get; set; }
        public double LineSmoothness { get; set; }
        public int ScalesYAt { get; set; }
        public Visibility Visibility { get; set; }
    }

    public class Axis
    {
        public string Title { get; set; }
        public Func<double, string> LabelFormatter { get; set; }
        public Brush Foreground { get; set; }
        public AxisPosition Position { get; set; }
        public double MinValue { get; set; } = double.NaN;
        public double MaxValue { get; set; } = double.NaN;
        public Visibility Visibility { get; set; }

        public void UpdateLayout()
        {
        }
    }

    public class AxesCollection : List<Axis>
    {
    }

    /// <summary>The WPF chart control: an empty element that keeps its series and axes.</summary>
    public class CartesianChart : System.Windows.Controls.UserControl
    {
        public SeriesCollection Series { get; set; } = new SeriesCollection();
        public AxesCollection AxisX { get; set; } = new AxesCollection();
        public AxesCollection AxisY { get; set; } = new AxesCollection();
        public bool DisableAnimations { get; set; }
    }
}

namespace LiveCharts.WinForms
{
    /// <summary>The Windows Forms chart control: an empty control that keeps its series and axes.</summary>
    public class CartesianChart : System.Windows.Forms.UserControl
    {
        public SeriesCollection Series { get; set; } = new SeriesCollection();
        public Wpf.AxesCollection AxisX { get; set; } = new Wpf.AxesCollection();
        public Wpf.AxesCollection AxisY { get; set; } = new Wpf.AxesCollection();
        public bool DisableAnimations { get; set; }
        public ZoomingOptions Zoom { get; set; }
        public PanningOptions Pan { get; set; }
        public LegendLocation LegendLocation { get; set; }
    }
}
