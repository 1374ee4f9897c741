/*
 * Records encoder calibration samples and plots them on a chart owned by SingleModule. The
 * constructor replaces the chart's areas and series with one fixed-range area and three line
 * series. StartRecording clears all collected state and asks parent.itf to calibrate.
 * CallbackEncCalibData appends each sample to a forward or a backward list, and OnShowTab copies
 * those lists into the first two series. Because filling and drawing happen at different times,
 * the chart shows only what was collected before the last OnShowTab call.
 */
using System.Windows.Forms;
using System.Drawing;

namespace ModuleControl
{
    class TabPageMotorEncoder
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        SingleModule parent;
        System.Windows.Forms.DataVisualization.Charting.Chart chartME;
        System.Windows.Forms.DataVisualization.Charting.Series series1, series2, series3;

        public bool flagTabActive;

        private int cnt;
        private int xOffset;
        private System.Collections.Generic.List<Point> dataEncCalibForward = new System.Collections.Generic.List<Point>();
        private System.Collections.Generic.List<Point> dataEncCalibBackwards = new System.Collections.Generic.List<Point>();
        /// <summary>
        /// These fields are static, so all instances share the extremes; the sentinels give way to
        /// the first sample, so a first forward diff of 3 sets both maxForward and minForward to 3.
        /// </summary>
        static int maxForward = -99999, minForward = 99999, maxBackward = -99999, minBackward = 99999;

        public TabPageMotorEncoder(SingleModule p, System.Windows.Forms.DataVisualization.Charting.Chart c)
        {
            parent = p;
            chartME = c;
            log.InfoFormat("TabPage MotorEncoder set up");

            chartME.Series.Clear();
            System.Windows.Forms.DataVisualization.Charting.ChartArea area = new System.Windows.Forms.DataVisualization.Charting.ChartArea();

            chartME.ChartAreas.Clear();
            chartME.ChartAreas.Add(area);
            // Fixed axis limits keep the chart from rescaling to the recorded data.
            area.AxisY.Minimum = -10;
            area.AxisY.Maximum = 10;
            area.AxisY.Name = "Y-Achse";

            area.AxisX.Minimum = 0;
            area.AxisX.Maximum = 2100;

            series1 = new System.Windows.Forms.DataVisualization.Charting.Series("FW");
            series2 = new System.Windows.Forms.DataVisualization.Charting.Series("BW");
            series3 = new System.Windows.Forms.DataVisualization.Charting.Series("With Compensation");

            series1.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
            series2.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
            series3.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;

            series1.Color = Color.Red;
            series2.Color = Color.Blue;
            series3.Color = Color.Green;

            chartME.Series.Add(series1);
            chartME.Series.Add(series2);
            chartME.Series.Add(series3);
        }

        public void StartRecording()
        {
            // Everything is cleared before the connection check, so an aborted start still leaves
            // empty lists and series.
            cnt = 0;
            maxForward = -99999; minForward = 99999;
            maxBackward = -99999; minBackward = 99999;
            dataEncCalibForward.Clear();
            dataEncCalibBackwards.Clear();
            series1.Points.Clear();
            series2.Points.Clear();
            series3.Points.Clear();

            // do the calibration
            if (parent.itf == null)
            {
                log.Error("CAN Interface not connected - abort!");
                return;
            }

            // The call returns without waiting; the lists gain points only through later
            // CallbackEncCalibData calls.
            parent.itf.CalibrateEncoder(0);
        }

        public void CallbackEncCalibData(bool flagForward, int posEncoder, int diff)
        {
            // The first sample after a reset sets the x origin: if it comes at 1500, a later
            // sample at 1520 is stored at x = 20.
            if (cnt == 0)
                xOffset = posEncoder;

            cnt++;

            if (flagForward)
            {
                dataEncCalibForward.Add(new Point(posEncoder - xOffset, diff));
                if (diff > maxForward) maxForward = diff;
                if (diff < minForward) minForward = diff;
            }
            else
            {
                dataEncCalibBackwards.Add(new Point(posEncoder - xOffset, diff));
                if (diff > maxBackward) maxBackward = diff;
                if (diff < minBackward) minBackward = diff;
            }
        }

        public void OnShowTab()
        {
            flagTabActive = true;

            series1.Points.Clear();
            series2.Points.Clear();
            series3.Points.Clear();
            for (int i = 0; i < dataEncCalibForward.Count; ++i)
                series1.Points.AddXY(dataEncCalibForward[i].X, dataEncCalibForward[i].Y);
            for (int i = 0; i < dataEncCalibBackwards.Count; ++i)
                series2.Points.AddXY(dataEncCalibBackwards[i].X, dataEncCalibBackwards[i].Y);
        }
    }
}
