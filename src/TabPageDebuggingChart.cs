/*
 * Plots timestamped measurements on a LiveCharts WinForms chart. Reinit builds seven line series
 * and five Y axes, and addDataPoint appends a point to the series chosen by a SERIESTYPE value
 * while recording is active. The x value is milliseconds since a shared start time, which start,
 * clearData and Reinit reset. Each series drops its oldest point once it grows past MaxDataCnt.
 * Reinit must run before the other methods, because the series collection and chart stay null
 * until then.
 */
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using System;

class TabPageDebuggingChart
{
    /// <summary>
    /// Each member's numeric value is used as an index into _data, so this order must match the
    /// order of the series in the SeriesCollection built in Reinit.
    /// </summary>
    public enum SERIESTYPE : int
    {
        CURRENT,
        POSITIONACT,
        POSITIONCMD,
        LAG,
        VELOCITY,
        TEMPBOARD,
        TEMPMOTOR
    };

    LiveCharts.WinForms.CartesianChart _Chart;

    /// <summary>
    /// Gates addDataPoint. It is set by start, cleared by stop and false after construction, so
    /// points are ignored until start is called.
    /// </summary>
    bool _active = false;

    /// <summary>
    /// Static, so all instances share one time origin; calling start or clearData on one instance
    /// shifts the x values of all of them.
    /// </summary>
    static DateTime StartTime;

    LineSeries _Current;
    LineSeries _Lag;
    LineSeries _Velocity;
    LineSeries _PosAct;
    LineSeries _PosCMD;
    LineSeries _TempBoard;
    LineSeries _TempMotor;

    SeriesCollection _data;

    /// <summary>
    /// Public and reset to 200 by Reinit. A series can hold one more point than this value, because
    /// the oldest point is removed only when the count already exceeds it.
    /// </summary>
    public uint MaxDataCnt;

    public TabPageDebuggingChart() { }

    public TabPageDebuggingChart(LiveCharts.WinForms.CartesianChart Chart)
    {
        Reinit(Chart);
    }

    public void addDataPoint(SERIESTYPE Stype, double value)
    {
        if (_active == true)
        {
            if (Stype == SERIESTYPE.TEMPBOARD || Stype == SERIESTYPE.TEMPMOTOR)
            {
                // Temperatures outside 0 to 200 are replaced by 0 rather than dropped, so a
                // reading of 250 plots as a point at 0.
                if (value < 0 || value > 200) value = 0;
            }
                

            // With MaxDataCnt 200, a series at 201 points drops its first point and then gains
            // one, so it stays at 201.
            if (_data[(int)Stype].Values.Count > MaxDataCnt)
                _data[(int)Stype].Values.RemoveAt(0);


            _data[(int)Stype].Values.Add(new ObservablePoint(tdiffMilli(StartTime, DateTime.Now), value));
        }
    }
    public void changeVisibility(SERIESTYPE Stype, bool visibility)
    {
        System.Windows.Visibility tvis;
        if (visibility)
            tvis = System.Windows.Visibility.Visible;
        else
            tvis = System.Windows.Visibility.Hidden;

        switch (Stype)
        {
            case SERIESTYPE.CURRENT:
                _Current.Visibility = tvis;
                // The current axis is index 2 because it is the third Y axis added in Reinit, and
                // it is hidden together with its series.
                _Chart.AxisY[2].Visibility = tvis;
                _Chart.AxisY[2].UpdateLayout();
                break;

            // Actual position, commanded position and lag are all toggled by this one case.
            case SERIESTYPE.POSITIONACT:
                _PosCMD.Visibility = tvis;
                _PosAct.Visibility = tvis;
                _Lag.Visibility = tvis;
                _Chart.AxisY[0].UpdateLayout();
                break;

            case SERIESTYPE.VELOCITY:
                _Velocity.Visibility = tvis;
                _Chart.AxisY[1].UpdateLayout();
                break;

            case SERIESTYPE.TEMPBOARD:
                _TempBoard.Visibility = tvis;
                _Chart.AxisY[4].UpdateLayout();
                break;

            case SERIESTYPE.TEMPMOTOR:
                _TempMotor.Visibility = tvis;
                _Chart.AxisY[4].UpdateLayout();
                break;
        }
    }
    public void clearData()
    {
        foreach(var el in _data)
        {
            el.Values.Clear();
        }
        // Resetting the time origin makes the next points start near x = 0. The recording state is
        // left as it is.
        StartTime = DateTime.Now;
    }
    public void start() {
        StartTime = DateTime.Now;
        _active = true;
    }
    public void stop() => _active = false;
    public bool getState() => _active;
    /// <summary>
    /// Ticks and TicksPerMillisecond are long, so the division truncates before the conversion to
    /// double: 15,000 ticks give 1 ms, not 1.5.
    /// </summary>
    private double tdiffMilli(DateTime tStart, DateTime tMeas) {
        return (tMeas.Ticks - tStart.Ticks) / TimeSpan.TicksPerMillisecond;
    }

    public void Reinit(LiveCharts.WinForms.CartesianChart Chart)
    {
        _Chart = Chart;
        _Chart.DisableAnimations = true;
        _Chart.Zoom = LiveCharts.ZoomingOptions.X;
        _Chart.Pan = LiveCharts.PanningOptions.Xy;


        StartTime = DateTime.Now;
        MaxDataCnt = 200;

        #region Data for Chart

        // ScalesYAt indexes the AxisY list in the order the axes are added below: 0 Position, 1
        // Velocity, 2 Current, 3 Lag, 4 Temperature.
        _Current = new LineSeries
        {
            Title = "Current",
            LineSmoothness = 0,
            Values = new ChartValues<ObservablePoint>(),
            ScalesYAt = 2,
            Fill = System.Windows.Media.Brushes.Transparent,
            PointForeground = System.Windows.Media.Brushes.Orange,
            Stroke = System.Windows.Media.Brushes.Yellow
        };


        _PosCMD = new LineSeries
        {
            Title = "PositionCMD",
            LineSmoothness = 0,
            Values = new ChartValues<ObservablePoint>(),
            ScalesYAt = 0,
            Fill = System.Windows.Media.Brushes.Transparent,
            PointForeground = System.Windows.Media.Brushes.Blue,
            Stroke = System.Windows.Media.Brushes.Blue
        };

        _PosAct = new LineSeries
        {
            Title = "PositionACT",
            LineSmoothness = 0,
            Values = new ChartValues<ObservablePoint>(),
            ScalesYAt = 0,
            Fill = System.Windows.Media.Brushes.Transparent,
            PointForeground = System.Windows.Media.Brushes.Aqua,
            Stroke = System.Windows.Media.Brushes.Aqua
        };


        _Velocity = new LineSeries
        {

            Title = "Velocity",
            LineSmoothness = 0,
            Values = new ChartValues<ObservablePoint>(),
            ScalesYAt = 1,
            Fill = System.Windows.Media.Brushes.Transparent,
            PointForeground = System.Windows.Media.Brushes.LimeGreen,
            Stroke = System.Windows.Media.Brushes.LimeGreen
        };

        _Lag = new LineSeries
        {
            Title = "PositionLag",
            LineSmoothness = 0,
            Values = new ChartValues<ObservablePoint>(),
            ScalesYAt = 3,
            Fill = System.Windows.Media.Brushes.Transparent,
            PointForeground = System.Windows.Media.Brushes.DarkOliveGreen,
            Stroke = System.Windows.Media.Brushes.DarkOliveGreen
        };

        _TempBoard = new LineSeries
        {
            Title = "Board Temperature",
            LineSmoothness = 0,
            Values = new ChartValues<ObservablePoint>(),
            ScalesYAt = 4,
            Fill = System.Windows.Media.Brushes.Transparent,
            PointForeground = System.Windows.Media.Brushes.Red,
            Stroke = System.Windows.Media.Brushes.Red
        };


        _TempMotor = new LineSeries
        {
            Title = "Motor Temperature",
            LineSmoothness = 0,
            Values = new ChartValues<ObservablePoint>(),
            ScalesYAt = 4,
            Fill = System.Windows.Media.Brushes.Transparent,
            PointForeground = System.Windows.Media.Brushes.OrangeRed,
            Stroke = System.Windows.Media.Brushes.OrangeRed
        };


        // The order must follow SERIESTYPE, because addDataPoint indexes this collection with the
        // enum value.
        _data = new SeriesCollection
        {
            _Current,
            _PosAct,
            _PosCMD,
            _Lag,
            _Velocity,
            _TempBoard,
            _TempMotor
        };
        #endregion

        // Axes and series are appended, not replaced, so the index mapping holds only when the
        // chart's axis and series lists start empty.
        _Chart.AxisX.Add
        (
            new LiveCharts.Wpf.Axis
            {
                Title = "Time",
                LabelFormatter = val => string.Format("{0:F0}s", 0.001 * val),
            }
        );

        _Chart.AxisY.Add(
            new LiveCharts.Wpf.Axis
            {
                Foreground = System.Windows.Media.Brushes.DodgerBlue,
                Title = "Position",
                LabelFormatter = val => string.Format("{0:F1}", val)
            }
        );

        _Chart.AxisY.Add(
            new LiveCharts.Wpf.Axis
            {
                Foreground = System.Windows.Media.Brushes.LimeGreen,
                Title = "Velocity",
                LabelFormatter = val => string.Format("{0:F1}", val)
            }
        );

        _Chart.AxisY.Add(
            new LiveCharts.Wpf.Axis
            {
                Foreground = System.Windows.Media.Brushes.Orange,
                Title = "Current",
                Position = LiveCharts.AxisPosition.RightTop,
                LabelFormatter = val => string.Format("{0:F1}mA", val)
            }
        );

        _Chart.AxisY.Add(
            new LiveCharts.Wpf.Axis
            {
                Foreground = System.Windows.Media.Brushes.DarkOliveGreen,
                Title = "Lag",
                Position = LiveCharts.AxisPosition.RightTop,
                LabelFormatter = val => string.Format("{0:F1}", val)
            }
        );

        // Board and motor temperature share this axis, so changeVisibility refreshes index 4 for
        // either of them.
        _Chart.AxisY.Add(
            new LiveCharts.Wpf.Axis
            {
                Foreground = System.Windows.Media.Brushes.Red,
                Title = "Temperature",
                Position = LiveCharts.AxisPosition.RightTop,
                LabelFormatter = val => string.Format("{0:F1}°C", val)
            }
        );

        foreach (var el in _data)
            _Chart.Series.Add(el);
        _Chart.LegendLocation = LiveCharts.LegendLocation.Top;
    }

        
}
