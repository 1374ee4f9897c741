/*
 * Plots a list of burst-mode data points as six LiveCharts line series: the average, minimum and
 * maximum of the measured value and of the set point. Assigning DataPoints resets the low and high
 * range controls to the whole list and then rebuilds the chart. A rebuild reads the detail combo
 * and range controls on the UI thread and sets the X axis. It then queues a thread-pool job that
 * refills all six series under a shared mutex. Checkbox handlers only toggle series visibility,
 * while the detail combo and the range controls trigger a rebuild.
 */
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace ModuleControl.PkgBurstMode
{
    public partial class BurstModeViewerCtrl
    {
        /// <summary>
        /// Backing list for DataPoints; PopulateData does nothing while it is null.
        /// </summary>
        List<BurstModeDataPoint> m_DataPoints;
        internal List<BurstModeDataPoint> DataPoints
        {
            get
            {
                return m_DataPoints;
            }
            set
            {
                // Replacing the list resets the visible range to the whole list and redraws at
                // once, so callers need no separate refresh call.
                m_DataPoints = value;
                InitializeData();
            }
        }

        /// <summary>
        /// The six series are created once and reused for the control's lifetime; each rebuild
        /// clears and refills their Values collections rather than replacing them.
        /// </summary>
        LineSeries m_SeriesValue = new LineSeries();
        LineSeries m_SeriesSetPoint = new LineSeries();
        LineSeries m_SeriesValueMin = new LineSeries();
        LineSeries m_SeriesValueMax = new LineSeries();
        LineSeries m_SeriesSetPointMin = new LineSeries();
        LineSeries m_SeriesSetPointMax = new LineSeries();

        private void PopulateData()
        {
            // Reading the combo, the range controls and the chart axes requires the UI thread, so
            // a call from another thread re-enters synchronously through the dispatcher and
            // returns.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() =>
                {
                    PopulateData();
                });
                return;
            }
            if (m_DataPoints != null)
            {
                // Target number of plotted points per series. The fallback of 128 also covers a
                // combo index outside 0 to 4, such as -1 when nothing is selected.
                int nSize = 128;

                switch (m_DetailCombo.SelectedIndex)
                {
                    case 0:
                        nSize = 128;
                        break;
                    case 1:
                        nSize = 256;
                        break;
                    case 2:
                        nSize = 512;
                        break;
                    case 3:
                        nSize = 1024;
                        break;
                    case 4:
                        nSize = 2048;
                        break;
                }

                m_SeriesValue.Title = "avg. value";
                m_SeriesSetPoint.Title = "avg. set point";
                m_SeriesValueMin.Title = "min. value";
                m_SeriesValueMax.Title = "max. value";
                m_SeriesSetPointMin.Title = "min. set point";
                m_SeriesSetPointMax.Title = "max. set point";

                // The range is [nLowEnd, nHighEnd) with an exclusive high end; an empty control
                // falls back to the whole list.
                int nLowEnd = m_LowEndCtrl.Value ?? 0;
                int nHighEnd = m_HighEndCtrl.Value ?? m_DataPoints.Count;

                m_Chart.AxisX.Clear();
                // Clamp to the list; for example, with 1000 points a low of -5 becomes 0 and a
                // high of 1500 becomes 1000.
                if (nLowEnd < 0 )
                    nLowEnd = 0;
                if (nHighEnd > m_DataPoints.Count)
                    nHighEnd = m_DataPoints.Count;
                // The old axis is already cleared, so an empty or inverted range leaves the chart
                // with no explicit X axis.
                if (nLowEnd < nHighEnd)
                {
                    // X coordinates are the points' Index values, not list positions, so the axis
                    // limits come from the first and last points in range.
                    Axis ax = new Axis
                    {
                        MinValue = m_DataPoints[nLowEnd].Index,
                        MaxValue = m_DataPoints[nHighEnd - 1].Index
                    };
                    m_Chart.AxisX.Add(ax);
                }

                // Series are filled off the UI thread, using the nLowEnd, nHighEnd and nSize
                // values captured above. PopulateData therefore returns before the chart is
                // refilled. The mutex stops a later job's Clear from interleaving with an earlier
                // job's AddRange.
                ThreadPool.QueueUserWorkItem(o =>
                {
                    m_PopulationMutex.WaitOne();
                    try
                    {
                        m_SeriesValue.Values.Clear();
                        m_SeriesSetPoint.Values.Clear();
                        m_SeriesValueMin.Values.Clear();
                        m_SeriesValueMax.Values.Clear();
                        m_SeriesSetPointMin.Values.Clear();
                        m_SeriesSetPointMax.Values.Clear();

                        // Points are first collected locally, so each series receives a single
                        // AddRange instead of one add per point.
                        List<ObservablePoint> aSetPoints = new List<ObservablePoint>();
                        List<ObservablePoint> aSetPointsMin = new List<ObservablePoint>();
                        List<ObservablePoint> aSetPointsMax = new List<ObservablePoint>();
                        List<ObservablePoint> aValues = new List<ObservablePoint>();
                        List<ObservablePoint> aValuesMin = new List<ObservablePoint>();
                        List<ObservablePoint> aValuesMax = new List<ObservablePoint>();

                        int nRange = nHighEnd - nLowEnd;
                        // This is so that we can adjust the render time
                        if (nRange > nSize)
                        {
                            // Integer division, always at least 1 here because nRange exceeds
                            // nSize. For example, 1000 points at detail 128 gives groups of 7, so
                            // about 143 plotted points, and the last group has 6 points. With 255
                            // points the group size is 1, so all 255 are plotted.
                            int nGroupSize = nRange / nSize;
                            // The outer bound is the list count rather than nHighEnd. Groups that
                            // start at or past nHighEnd break out immediately with no points and
                            // are dropped by the count check below.
                            for (int nGroupStart = nLowEnd; nGroupStart < m_DataPoints.Count; nGroupStart += nGroupSize)
                            {
                                int nPointCount = 0;
                                double dfSetPointSum = 0;
                                // The extreme seeds make the first point in the group replace both
                                // the min and the max.
                                double dfSetPointMax = double.MinValue;
                                double dfSetPointMin = double.MaxValue;
                                double dfValueSum = 0;
                                double dfValueMax = double.MinValue;
                                double dfValueMin = double.MaxValue;
                                for (int nI = 0; nI < nGroupSize; nI++)
                                {
                                    // This stops the final group at the exclusive high end, so
                                    // that group may be partial.
                                    if (nGroupStart + nI >= nHighEnd)
                                        break;

                                    dfSetPointSum += m_DataPoints[nGroupStart + nI].SetPoint;
                                    dfValueSum += m_DataPoints[nGroupStart + nI].Value;

                                    dfSetPointMax = Math.Max(dfSetPointMax, m_DataPoints[nGroupStart + nI].SetPoint);
                                    dfValueMax = Math.Max(dfValueMax, m_DataPoints[nGroupStart + nI].Value);

                                    dfSetPointMin = Math.Min(dfSetPointMin, m_DataPoints[nGroupStart + nI].SetPoint);
                                    dfValueMin = Math.Min(dfValueMin, m_DataPoints[nGroupStart + nI].Value);

                                    nPointCount++;
                                }

                                // Only groups that gathered at least one point produce output,
                                // which also rules out dividing by zero.
                                if (nPointCount != 0)
                                {
                                    dfSetPointSum = dfSetPointSum / nPointCount; // avg
                                    dfValueSum = dfValueSum / nPointCount; // avg

                                    // The X position is the group's first Index plus half the
                                    // group size, which is the group's middle when Index values
                                    // are consecutive. For example, a start of 700 with groups of
                                    // 7 gives 703.
                                    aSetPoints.Add(new ObservablePoint(m_DataPoints[nGroupStart].Index + (ulong)(nGroupSize / 2), dfSetPointSum));
                                    aValues.Add(new ObservablePoint(m_DataPoints[nGroupStart].Index + (ulong)(nGroupSize / 2), dfValueSum));

                                    aSetPointsMax.Add(new ObservablePoint(m_DataPoints[nGroupStart].Index + (ulong)(nGroupSize / 2), dfSetPointMax));
                                    aValuesMax.Add(new ObservablePoint(m_DataPoints[nGroupStart].Index + (ulong)(nGroupSize / 2), dfValueMax));

                                    aSetPointsMin.Add(new ObservablePoint(m_DataPoints[nGroupStart].Index + (ulong)(nGroupSize / 2), dfSetPointMin));
                                    aValuesMin.Add(new ObservablePoint(m_DataPoints[nGroupStart].Index + (ulong)(nGroupSize / 2), dfValueMin));
                                }
                            }

                            m_SeriesValue.Values.AddRange(aValues);
                            m_SeriesSetPoint.Values.AddRange(aSetPoints);

                            m_SeriesValueMin.Values.AddRange(aValuesMin);
                            m_SeriesValueMax.Values.AddRange(aValuesMax);

                            m_SeriesSetPointMin.Values.AddRange(aSetPointsMin);
                            m_SeriesSetPointMax.Values.AddRange(aSetPointsMax);
                        }
                        else
                        {
                            // No grouping is needed here, so each point in range is plotted as it
                            // is. Its average, min and max all equal its own value and set point,
                            // and all six series share the same X.
                            for (int nI = nLowEnd; nI < nHighEnd; nI++)
                            {
                                double dfSetPointSum = 0;
                                double dfSetPointMax = double.MinValue;
                                double dfSetPointMin = double.MaxValue;
                                double dfValueSum = 0;
                                double dfValueMax = double.MinValue;
                                double dfValueMin = double.MaxValue;
                                dfSetPointSum += m_DataPoints[nI].SetPoint;
                                dfValueSum += m_DataPoints[nI].Value;

                                dfSetPointMax = Math.Max(dfSetPointMax, m_DataPoints[nI].SetPoint);
                                dfValueMax = Math.Max(dfValueMax, m_DataPoints[nI].Value);

                                dfSetPointMin = Math.Min(dfSetPointMin, m_DataPoints[nI].SetPoint);
                                dfValueMin = Math.Min(dfValueMin, m_DataPoints[nI].Value);

                                aSetPoints.Add(new ObservablePoint(m_DataPoints[nI].Index, dfSetPointSum));
                                aValues.Add(new ObservablePoint(m_DataPoints[nI].Index, dfValueSum));

                                aSetPointsMax.Add(new ObservablePoint(m_DataPoints[nI].Index, dfSetPointMax));
                                aValuesMax.Add(new ObservablePoint(m_DataPoints[nI].Index, dfValueMax));

                                aSetPointsMin.Add(new ObservablePoint(m_DataPoints[nI].Index, dfSetPointMin));
                                aValuesMin.Add(new ObservablePoint(m_DataPoints[nI].Index, dfValueMin));
                            }

                            m_SeriesValue.Values.AddRange(aValues);
                            m_SeriesSetPoint.Values.AddRange(aSetPoints);

                            m_SeriesValueMin.Values.AddRange(aValuesMin);
                            m_SeriesValueMax.Values.AddRange(aValuesMax);

                            m_SeriesSetPointMin.Values.AddRange(aSetPointsMin);
                            m_SeriesSetPointMax.Values.AddRange(aSetPointsMax);
                        }
                    }
                    finally
                    {
                        // Released in finally so that a failing job cannot block every later
                        // rebuild.
                        m_PopulationMutex.ReleaseMutex();
                    }
                });
            }
        }

        /// <summary>
        /// While this is true, the range controls' ValueChanged handlers skip their rebuild.
        /// </summary>
        bool m_DisableRezoom = false;

        /// <summary>
        /// Resets the range to the whole list and then draws once. It runs on the UI thread because
        /// it writes to the range controls.
        /// </summary>
        void InitializeData()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() =>
                {
                    InitializeData();
                });
                return;
            }
            // Setting both range controls would otherwise fire two extra rebuilds, each with a
            // half-updated range, before the intended one below.
            m_DisableRezoom = true;
            m_LowEndCtrl.Value = 0;
            // The high end is exclusive, so Count covers the last point.
            m_HighEndCtrl.Value = m_DataPoints.Count;
            m_DisableRezoom = false;

            PopulateData();
        }

        /// <summary>
        /// Shared by every rebuild job of this control. A Mutex belongs to the thread that acquires
        /// it, so each job waits on it and releases it on its own thread.
        /// </summary>
        Mutex m_PopulationMutex = new Mutex();

        /// <summary>
        /// Builds the chart once: empty point collections, the six series added to the chart, and
        /// the styling and legend colours applied.
        /// </summary>
        public BurstModeViewerCtrl()
        {
            // Each series needs a ChartValues collection because rebuilds only clear it and add to
            // it.
            m_SeriesValue.Values = new ChartValues<ObservablePoint>();
            m_SeriesSetPoint.Values = new ChartValues<ObservablePoint>();
            m_SeriesValueMin.Values = new ChartValues<ObservablePoint>();
            m_SeriesValueMax.Values = new ChartValues<ObservablePoint>();
            m_SeriesSetPointMin.Values = new ChartValues<ObservablePoint>();
            m_SeriesSetPointMax.Values = new ChartValues<ObservablePoint>();

            InitializeComponent();

            // The series can only be attached after InitializeComponent has created m_Chart.
            m_Chart.Series.Add(m_SeriesValueMin);
            m_Chart.Series.Add(m_SeriesValueMax);
            m_Chart.Series.Add(m_SeriesSetPointMin);
            m_Chart.Series.Add(m_SeriesSetPointMax);
            m_Chart.Series.Add(m_SeriesValue);
            m_Chart.Series.Add(m_SeriesSetPoint);

            // A null PointGeometry draws no marker on each point, which keeps dense series
            // readable. A transparent Fill stops a LineSeries shading the area under its line.
            m_SeriesValue.PointGeometry = null;
            m_SeriesSetPoint.PointGeometry = null;
            m_SeriesSetPointMax.PointGeometry = null;
            m_SeriesSetPointMin.PointGeometry = null;
            m_SeriesValueMax.PointGeometry = null;
            m_SeriesValueMin.PointGeometry = null;
          
            m_SeriesValue.Fill = Brushes.Transparent;
            m_SeriesSetPoint.Fill = Brushes.Transparent;
            m_SeriesSetPointMax.Fill = Brushes.Transparent;
            m_SeriesSetPointMin.Fill = Brushes.Transparent;
            m_SeriesValueMax.Fill = Brushes.Transparent;
            m_SeriesValueMin.Fill = Brushes.Transparent;

            m_SeriesValue.Stroke = BurstModeSettings.ValueBrush;
            m_SeriesSetPoint.Stroke = BurstModeSettings.SetPointBrush;
            m_SeriesSetPointMax.Stroke = BurstModeSettings.MaxSetPointBrush;
            m_SeriesSetPointMin.Stroke = BurstModeSettings.MinSetPointBrush;
            m_SeriesValueMax.Stroke = BurstModeSettings.MaxValueBrush;
            m_SeriesValueMin.Stroke = BurstModeSettings.MinValueBrush;

            // The legend swatches reuse the stroke brushes, so each swatch always matches its
            // line.
            m_MaxSetPointColorGrid.Background = m_SeriesSetPointMax.Stroke;
            m_MinSetPointColorGrid.Background = m_SeriesSetPointMin.Stroke;
            m_AvgSetPointColorGrid.Background = m_SeriesSetPoint.Stroke;
            m_MaxValueColorGrid.Background = m_SeriesValueMax.Stroke;
            m_MinValueColorGrid.Background = m_SeriesValueMin.Stroke;
            m_AvgValueColorGrid.Background = m_SeriesValue.Stroke;

            // Each rebuild replaces whole series, so animations are turned off.
            m_Chart.DisableAnimations = true;          
        }

        /// <summary>
        /// A new detail level changes nSize, so the series are rebuilt.
        /// </summary>
        private void m_DetailCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            PopulateData();
        }

        /// <summary>
        /// Visibility handlers leave the series data alone, so a hidden series reappears without a
        /// rebuild.
        /// </summary>
        private void m_AvgSetPointCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            m_SeriesSetPoint.Visibility = Visibility.Visible;
        }

        private void m_AvgSetPointCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            m_SeriesSetPoint.Visibility = Visibility.Collapsed;
        }

        private void m_AvgValueCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            m_SeriesValue.Visibility = Visibility.Visible;
        }

        private void m_AvgValueCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            m_SeriesValue.Visibility = Visibility.Collapsed;
        }

        private void m_MinSetPointCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            m_SeriesSetPointMin.Visibility = Visibility.Visible;
        }

        private void m_MinSetPointCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            m_SeriesSetPointMin.Visibility = Visibility.Collapsed;
        }

        private void m_MinValueCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            m_SeriesValueMin.Visibility = Visibility.Visible;
        }

        private void m_MinValueCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            m_SeriesValueMin.Visibility = Visibility.Collapsed;
        }

        private void m_MaxSetPointCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            m_SeriesSetPointMax.Visibility = Visibility.Visible;
        }

        private void m_MaxSetPointCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            m_SeriesSetPointMax.Visibility = Visibility.Collapsed;
        }

        private void m_MaxValueCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            m_SeriesValueMax.Visibility = Visibility.Visible;
        }

        private void m_MaxValueCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            m_SeriesValueMax.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Editing either range bound redraws for the new range, except while InitializeData is
        /// resetting both bounds.
        /// </summary>
        private void m_LowEndCtrl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (m_DisableRezoom)
                return;
            PopulateData();
        }

        /// <summary>
        /// Same as the low-end handler: a rebuild unless the flag is set.
        /// </summary>
        private void m_HighEndCtrl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (m_DisableRezoom)
                return;
            PopulateData();
        }
    }
}
