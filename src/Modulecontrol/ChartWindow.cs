/*
 * Window of the debug chart: it holds the LiveCharts chart that getChartHandler hands to
 * TabPageDebuggingChart, and the controls that start and stop recording, clear the data and show
 * or hide each series, all through SingleModule.DBGChart. Until Start is pressed the chart
 * records nothing.
 */
using System;
using System.Windows.Forms;

namespace ModuleControl
{
    /// <summary>
    /// The chart is added to Controls before the top-docked panel, and WinForms docks the
    /// last-added control first, so the panel takes its strip and the Fill chart gets what is left;
    /// swapping the two Add calls would put the chart under the panel.
    /// </summary>
    public class ChartWindow : Form
    {
        private LiveCharts.WinForms.CartesianChart chart;
        private FlowLayoutPanel panelControls;

        public ChartWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands out the same chart instance on every call, so whatever draws into it draws into
        /// this window.
        /// </summary>
        public LiveCharts.WinForms.CartesianChart getChartHandler()
        {
            return chart;
        }

        private void InitializeComponent()
        {
            this.chart = new LiveCharts.WinForms.CartesianChart();
            this.panelControls = new FlowLayoutPanel();
            this.SuspendLayout();

            this.panelControls.Dock = DockStyle.Top;
            this.panelControls.AutoSize = true;
            AddButton("Start", (s, e) => SingleModule.DBGChart.start());
            AddButton("Stop", (s, e) => SingleModule.DBGChart.stop());
            AddButton("Clear", (s, e) => SingleModule.DBGChart.clearData());
            AddSeriesCheckBox("Position", TabPageDebuggingChart.SERIESTYPE.POSITIONACT);
            AddSeriesCheckBox("Velocity", TabPageDebuggingChart.SERIESTYPE.VELOCITY);
            AddSeriesCheckBox("Current", TabPageDebuggingChart.SERIESTYPE.CURRENT);
            AddSeriesCheckBox("Board temperature", TabPageDebuggingChart.SERIESTYPE.TEMPBOARD);
            AddSeriesCheckBox("Motor temperature", TabPageDebuggingChart.SERIESTYPE.TEMPMOTOR);

            this.chart.Dock = DockStyle.Fill;

            this.ClientSize = new System.Drawing.Size(900, 500);
            this.Controls.Add(this.chart);
            this.Controls.Add(this.panelControls);
            this.Text = "Chart";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void AddButton(string text, EventHandler click)
        {
            Button button = new Button { Text = text, AutoSize = true };
            // Buttons land in the flow panel in call order, so the order of the AddButton calls is
            // the order on screen.
            button.Click += click;
            this.panelControls.Controls.Add(button);
        }

        private void AddSeriesCheckBox(string text, TabPageDebuggingChart.SERIESTYPE series)
        {
            // Each box starts checked, matching a series that is shown until the user unchecks it.
            CheckBox box = new CheckBox { Text = text, Checked = true, AutoSize = true };
            // The handler captures its own series value and passes the box's new state, so each
            // box toggles only its own series.
            box.CheckedChanged += (s, e) => SingleModule.DBGChart.changeVisibility(series, box.Checked);
            this.panelControls.Controls.Add(box);
        }
    }
}
