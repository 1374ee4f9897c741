/*
 * Hosts a live chart of burst-mode samples and a synthetic step-test runner for one module.
 * Incoming sample batches from the burst controller are kept in full for the pop-up viewer, and
 * are also reduced into buckets of average, minimum and maximum values that feed a rolling
 * six-line chart. The logging check box is the single switch for capture: checking it locks the
 * inputs and starts the controller, and unchecking it unlocks them and stops it. The synthetic
 * runner drives a timer-based state machine that raises a shared set point, ramps it back and
 * toggles that check box, so capture covers each test. A CSV loader replaces the captured data
 * with a file's contents.
 */
using LiveCharts;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows.Forms;

namespace ModuleControl.PkgBurstMode
{
    public partial class BurstModeControl : UserControl
    {
        /// <summary>
        /// Viewer window that is reused while open; it is reset to null when the window closes so
        /// the next show builds a new one.
        /// </summary>
        private BurstModeViewerForm m_BurstModeViewerForm = null;
        /// <summary>
        /// Tracks whether the viewer is open; the show/hide button reads it to decide which way to
        /// toggle.
        /// </summary>
        private bool m_BurstModeWindowsShown = false;
        public SingleModule SingleModule { get; set; }

        /// <summary>
        /// WPF chart placed inside the WinForms ElementHost by the constructor.
        /// </summary>
        private CartesianChart m_BurstChartInstance = new CartesianChart();
        /// <summary>
        /// Every raw sample received or loaded; the viewer window gets this list by reference, not
        /// a copy.
        /// </summary>
        private List<BurstModeDataPoint> m_DataPoints = new List<BurstModeDataPoint>();

        /// <summary>
        /// Per-bucket reductions of the live samples, built in step with the chart series and
        /// cleared whenever a new capture starts or a file is loaded.
        /// </summary>
        private List<BurstModeDataPoint> m_DataPointsAvg = new List<BurstModeDataPoint>();
        private List<BurstModeDataPoint> m_DataPointsMin = new List<BurstModeDataPoint>();
        private List<BurstModeDataPoint> m_DataPointsMax = new List<BurstModeDataPoint>();

        /// <summary>
        /// Average lines; each point is one bucket of samples plotted at the index of the bucket's
        /// first sample.
        /// </summary>
        private LineSeries m_SeriesValue = new LineSeries();
        private LineSeries m_SeriesSetPoint = new LineSeries();

        /// <summary>
        /// Minimum and maximum envelope of the measured value per bucket.
        /// </summary>
        private LineSeries m_SeriesValueMin = new LineSeries();
        private LineSeries m_SeriesValueMax = new LineSeries();

        private LineSeries m_SeriesSetPointMin = new LineSeries();
        private LineSeries m_SeriesSetPointMax = new LineSeries();

        /// <summary>
        /// Owns the serial capture; disposed in this control's Dispose and raises the
        /// ChangeListening and DataAdded events handled here.
        /// </summary>
        private BurstModeController m_BurstController = new BurstModeController();

        /// <summary>
        /// Synthetic test parameters, copied from the settings dialog; the timer turns Delay,
        /// Duration and Cooldown into milliseconds by multiplying by 1000.
        /// </summary>
        private double m_Delay;
        private double m_Amplitude;
        private double m_Duration;
        private double m_Cooldown;
        /// <summary>
        /// Which synthetic sequence is running: 0 position, 1 velocity, 2 torque, 3 PWM, matching
        /// the cases in the tick handler.
        /// </summary>
        private int m_Mode;
        /// <summary>
        /// Current step of the synthetic state machine; 0 on start, advanced by each timer tick.
        /// </summary>
        private int m_Phase;
        /// <summary>
        /// One-shot style timer: the tick handler stops it on entry and only re-arms it when
        /// another step follows.
        /// </summary>
        private System.Windows.Forms.Timer m_Timer;
        /// <summary>
        /// Cooldown split into ten steps, in seconds, with the amplitude split the same way; e.g.
        /// Cooldown 2 and Amplitude 5 give ten 0.2 s ticks each lowering the set point by 0.5.
        /// </summary>
        private double m_DividedInterval;
        private int m_CooldownCounter;
        private double m_DividedAmplitude;
        /// <summary>
        /// Set point read from the module before the test starts, written back once the ramp down
        /// finishes.
        /// </summary>
        private double m_SavedAmplitude;

        /// <summary>
        /// Wait window shown for the whole synthetic run and closed at its end or on an error
        /// abort.
        /// </summary>
        WaitForm m_WaitForm;

        /// <summary>
        /// Wires the controller events, the chart series and the synthetic timer; must run before
        /// any capture or test starts.
        /// </summary>
        public BurstModeControl()
        {
            InitializeComponent();

            Text = "Burst mode";

            // Index 0 selects "Disabled" and index 4 selects "COM5" from the designer's item
            // lists.
            m_BurstModeCombo.SelectedIndex = 0;
            m_BurstModeSerialPortCombo.SelectedIndex = 4;

            // Handlers run on whatever thread the controller raises these events from.
            m_BurstController.ChangeListening += OnBurstController_ChangeListening;
            m_BurstController.DataAdded += OnBurstController_DataAdded;

            // Hosting the WPF chart in the WinForms ElementHost that fills the lower row of the
            // layout.
            m_BurstModeChartHost.Child = m_BurstChartInstance;

            // Each series is added to the chart and then given an empty ObservablePoint collection
            // that the live update appends to.
            m_BurstChartInstance.Series.Add(m_SeriesValue);
            m_SeriesValue.Values = new ChartValues<LiveCharts.Defaults.ObservablePoint>();

            m_BurstChartInstance.Series.Add(m_SeriesSetPoint);
            m_SeriesSetPoint.Values = new ChartValues<LiveCharts.Defaults.ObservablePoint>();

            m_BurstChartInstance.Series.Add(m_SeriesSetPointMax);
            m_SeriesSetPointMax.Values = new ChartValues<LiveCharts.Defaults.ObservablePoint>();

            m_BurstChartInstance.Series.Add(m_SeriesSetPointMin);
            m_SeriesSetPointMin.Values = new ChartValues<LiveCharts.Defaults.ObservablePoint>();

            m_BurstChartInstance.Series.Add(m_SeriesValueMax);
            m_SeriesValueMax.Values = new ChartValues<LiveCharts.Defaults.ObservablePoint>();

            m_BurstChartInstance.Series.Add(m_SeriesValueMin);
            m_SeriesValueMin.Values = new ChartValues<LiveCharts.Defaults.ObservablePoint>();

            // No point markers on any line, so dense live data draws as plain lines.
            m_SeriesValue.PointGeometry = null;

            m_SeriesSetPoint.PointGeometry = null;
            m_SeriesSetPointMax.PointGeometry = null;
            m_SeriesSetPointMin.PointGeometry = null;
            m_SeriesValueMax.PointGeometry = null;
            m_SeriesValueMin.PointGeometry = null;

            // Transparent fill keeps the area under each line empty, so the overlapping series
            // stay readable.
            m_SeriesValue.Fill = System.Windows.Media.Brushes.Transparent;

            m_SeriesSetPoint.Fill = System.Windows.Media.Brushes.Transparent;
            m_SeriesSetPointMax.Fill = System.Windows.Media.Brushes.Transparent;
            m_SeriesSetPointMin.Fill = System.Windows.Media.Brushes.Transparent;
            m_SeriesValueMax.Fill = System.Windows.Media.Brushes.Transparent;
            m_SeriesValueMin.Fill = System.Windows.Media.Brushes.Transparent;

            m_SeriesValue.Stroke = BurstModeSettings.ValueBrush;

            m_SeriesSetPoint.Stroke = BurstModeSettings.SetPointBrush;
            m_SeriesSetPointMax.Stroke = BurstModeSettings.MaxSetPointBrush;
            m_SeriesSetPointMin.Stroke = BurstModeSettings.MinSetPointBrush;
            m_SeriesValueMax.Stroke = BurstModeSettings.MaxValueBrush;
            m_SeriesValueMin.Stroke = BurstModeSettings.MinValueBrush;

            m_SeriesValue.Title = "avg. value";
            m_SeriesSetPoint.Title = "avg. set point";

            m_SeriesValueMin.Title = "min. value";
            m_SeriesValueMax.Title = "max. value";

            m_SeriesSetPointMin.Title = "min. set point";
            m_SeriesSetPointMax.Title = "max. set point";

            // Replaces the designer's relative default with a file in the user's Personal folder.
            m_BurstModeLogFileTextBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + System.IO.Path.DirectorySeparatorChar + "burstmode.csv";

            // Tick handler drives every synthetic run; interval and start are set per step.
            m_Timer = new System.Windows.Forms.Timer();
            m_Timer.Tick += OnSyntheticTimer_Tick;
        }

        /// <summary>
        /// Creates the viewer if none exists, hands it the current sample list and brings it
        /// forward, then flips the toggle state to "shown".
        /// </summary>
        private void ShowChartWindow()
        {
            if (m_BurstModeViewerForm == null)
            {
                m_BurstModeViewerForm = new BurstModeViewerForm();
                m_BurstModeViewerForm.FormClosed += OnBurstModeViewerForm_FormClosed;
            }

            // Assigned on every show, so a viewer reused after a file load picks up the replaced
            // list.
            m_BurstModeViewerForm.DataPoints = m_DataPoints;

            m_BurstModeViewerForm.Show();

            m_BurstModeViewerForm.BringToFront();

            // Set after Show so the toggle button's next click goes to HideChartWindow.
            m_BurstModeWindowsShown = true;
            m_BurstViewWindowButton.Text = "Hide chart";
        }

        /// <summary>
        /// Fires both when the user closes the viewer and when HideChartWindow closes it, so the
        /// reset of button text and flag lives here.
        /// </summary>
        private void OnBurstModeViewerForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (m_BurstModeViewerForm != null)
            {
                m_BurstModeViewerForm = null;
            }
            m_BurstViewWindowButton.Text = "Show chart";

            m_BurstModeWindowsShown = false;
        }

        /// <summary>
        /// With an open viewer, closing it lets the FormClosed handler reset the state; with none,
        /// the state is reset directly.
        /// </summary>
        private void HideChartWindow()
        {
            if (m_BurstModeViewerForm != null)
            {
                // Close raises FormClosed, which nulls the reference and clears the shown flag.
                m_BurstModeViewerForm.Close();

            }
            else
            {
                m_BurstViewWindowButton.Text = "Show chart";

                m_BurstModeWindowsShown = false;
            }
        }

        /// <summary>
        /// Mirrors the controller's listening state into the check box and either clears old data
        /// for a new capture or shows the viewer when capture ends.
        /// </summary>
        private void OnBurstController_ChangeListening(bool isListening)
        {
            // Setting Checked to its current value raises no CheckedChanged, so echoing the
            // controller's state does not restart or stop it again.
            m_BurstModeLoggingCheckBox.Checked = isListening;
            // Starting a capture wipes both the raw and reduced lists and all six chart series so
            // the new run is drawn alone.
            if (isListening)
            {
                m_DataPointsAvg.Clear();
                m_DataPointsMin.Clear();
                m_DataPointsMax.Clear();
                m_DataPoints.Clear();
                m_SeriesValue.Values.Clear();
                m_SeriesSetPoint.Values.Clear();
                m_SeriesValueMin.Values.Clear();
                m_SeriesValueMax.Values.Clear();
                m_SeriesSetPointMin.Values.Clear();
                m_SeriesSetPointMax.Values.Clear();
            }
            else
            {
                // Capture end opens the viewer with the full sample list just recorded.
                ShowChartWindow();
            }
        }

        /// <summary>
        /// Mode choice takes effect only when logging starts, where BeginListening reads the
        /// combo's index.
        /// </summary>
        private void OnBurstModeCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Locks every input that affects the capture, then starts the controller with the log
        /// path, selected port text and mode.
        /// </summary>
        private void BeginListening(BurstModeType mode)
        {
            m_BurstModeLogFileTextBox.Enabled = false;
            m_BurstModeBrowseLogFileButton.Enabled = false;
            m_BurstModeSerialPortCombo.Enabled = false;
            m_BurstModeCombo.Enabled = false;
            m_BurstModeLoadChartButton.Enabled = false;
            m_RefreshButton.Enabled = false;

            // The port argument is the combo's selected item as text; after a refresh those items
            // carry a description after the port name.
            m_BurstController.StartListening(m_BurstModeLogFileTextBox.Text, (string)m_BurstModeSerialPortCombo.SelectedItem, mode);
        }

        /// <summary>
        /// Reverse of BeginListening: unlocks the inputs, then stops the controller.
        /// </summary>
        private void StopListening()
        {
            m_BurstModeLogFileTextBox.Enabled = true;
            m_BurstModeBrowseLogFileButton.Enabled = true;
            m_BurstModeSerialPortCombo.Enabled = true;
            m_BurstModeCombo.Enabled = true;
            m_RefreshButton.Enabled = true;
            m_BurstModeLoadChartButton.Enabled = true;

            // Inputs are unlocked before the stop call, so they are usable even if stopping raises
            // events that update the UI.
            m_BurstController.StopListening();
        }

        /// <summary>
        /// The check box is the only path to BeginListening and StopListening; both the user and
        /// the synthetic timer toggle it.
        /// </summary>
        private void OnBurstModeLoggingCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (m_BurstModeLoggingCheckBox.Checked)
            {
                // The combo index is cast straight to BurstModeType, so the combo's item order has
                // to match that enum's order.
                BeginListening((BurstModeType)m_BurstModeCombo.SelectedIndex);
            }
            else
            {
                StopListening();
            }
        }

        /// <summary>
        /// Picks the CSV path for logging; a cancelled dialog leaves the text box unchanged.
        /// </summary>
        private void OnBurstModeBrowseLogFileButton_Click(object sender, EventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Comma separated values (*.csv)|*.csv||";
            dlg.DefaultExt = ".csv";
            dlg.FileName = "burstmode.csv";
            dlg.OverwritePrompt = true;

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                m_BurstModeLogFileTextBox.Text = dlg.FileName;
            }
        }
        /// <summary>
        /// Stops the controller only; the inputs locked by BeginListening are not unlocked here.
        /// </summary>
        internal void NotifyDisconnect()
        {
            m_BurstController?.StopListening();
        }

        /// <summary>
        /// Keeps every raw sample and, on a worker thread, reduces the batch into buckets of one
        /// tenth of the sample frequency for the live chart.
        /// </summary>
        private void OnBurstController_DataAdded(List<BurstModeDataPoint> newData)
        {
            // The worker reads this copy, so it does not depend on the controller's list after the
            // event returns.
            List<BurstModeDataPoint> data = new List<BurstModeDataPoint>(newData);
            m_DataPoints.AddRange(newData);

            // Bucket size in samples; e.g. at 1000 Hz each bucket holds 100 samples, one tenth of
            // a second.
            int tenthOfFreq = m_BurstController.Frequency / 10;

            // Maximum points per chart series: seconds to show times buckets per second; e.g. 30 s
            // at 1000 Hz gives 30 * 1000 / 100 = 300 points.
            int Tmax = (int)(BurstModeSettings.MaxLiveChartSeconds * m_BurstController.Frequency / tenthOfFreq);

            // The reduction runs on the thread pool so the event source is not held up by the
            // bucket loop and chart updates.
            ThreadPool.QueueUserWorkItem(a =>
            {
                int i = 0;
                while (i < data.Count)
                {
                    double avgSetPoint = 0;
                    double avgValue = 0;
                    double maxSetPoint = Double.MinValue;
                    double minSetPoint = Double.MaxValue;
                    double maxValue = Double.MinValue;
                    double minValue = Double.MaxValue;
                    int count = 0;

                    // Walks one bucket, stopping early at the end of the batch; e.g. 250 samples
                    // at bucket size 100 give buckets starting at 0, 100 and 200, the last with 50
                    // samples.
                    for (int j = 0; j < tenthOfFreq; j++)
                    {
                        if (i + j >= data.Count)
                        {
                            break;
                        }
                        avgValue += data[i + j].Value;
                        avgSetPoint += data[i + j].SetPoint;

                        maxSetPoint = Math.Max(maxSetPoint, data[i + j].SetPoint);
                        minSetPoint = Math.Min(minSetPoint, data[i + j].SetPoint);

                        maxValue = Math.Max(maxValue, data[i + j].Value);
                        minValue = Math.Min(minValue, data[i + j].Value);
                        count++;
                    }

                    // count is the real number of samples in this bucket, so a short final bucket
                    // is averaged correctly.
                    avgValue /= count;
                    avgSetPoint /= count;

                    m_SeriesValue.Values.Add(new LiveCharts.Defaults.ObservablePoint(data[i].Index, avgValue));
                    m_SeriesSetPoint.Values.Add(new LiveCharts.Defaults.ObservablePoint(data[i].Index, avgSetPoint));

                    m_SeriesValueMax.Values.Add(new LiveCharts.Defaults.ObservablePoint(data[i].Index, maxValue));
                    m_SeriesValueMin.Values.Add(new LiveCharts.Defaults.ObservablePoint(data[i].Index, minValue));

                    m_SeriesSetPointMax.Values.Add(new LiveCharts.Defaults.ObservablePoint(data[i].Index, maxSetPoint));
                    m_SeriesSetPointMin.Values.Add(new LiveCharts.Defaults.ObservablePoint(data[i].Index, minSetPoint));

                    // Reduced lists store set point before value, matching the BurstModeDataPoint
                    // constructor order used by the CSV loader.
                    m_DataPointsAvg.Add(new BurstModeDataPoint(data[i].Index, avgSetPoint, avgValue));

                    m_DataPointsMin.Add(new BurstModeDataPoint(data[i].Index, minSetPoint, minValue));
                    m_DataPointsMax.Add(new BurstModeDataPoint(data[i].Index, maxSetPoint, maxValue));

                    // Drops the oldest points so each series shows only the last Tmax buckets,
                    // giving a scrolling window.
                    while (m_SeriesValue.Values.Count > Tmax)
                    {
                        m_SeriesValue.Values.RemoveAt(0);
                    }
                    while (m_SeriesSetPoint.Values.Count > Tmax)
                    {
                        m_SeriesSetPoint.Values.RemoveAt(0);
                    }
                    while (m_SeriesSetPointMax.Values.Count > Tmax)
                    {
                        m_SeriesSetPointMax.Values.RemoveAt(0);
                    }

                    while (m_SeriesSetPointMin.Values.Count > Tmax)
                    {
                        m_SeriesSetPointMin.Values.RemoveAt(0);
                    }
                    while (m_SeriesValueMax.Values.Count > Tmax)
                    {
                        m_SeriesValueMax.Values.RemoveAt(0);
                    }
                    while (m_SeriesValueMin.Values.Count > Tmax)
                    {
                        m_SeriesValueMin.Values.RemoveAt(0);
                    }
                    // Advances by one full bucket; the inner loop's break handles a final partial
                    // bucket.
                    i += tenthOfFreq;
                }
            });
        }

        /// <summary>
        /// Toggles the viewer according to the shown flag kept by the show, hide and close paths.
        /// </summary>
        private void OnShowBurstModeChartClicked(object sender, EventArgs e)
        {
            if (m_BurstModeWindowsShown == false)
            {
                ShowChartWindow();
            }
            else
            {
                HideChartWindow();
            }
        }

        /// <summary>
        /// Loads a semicolon separated CSV of index, set point and value into the sample list and
        /// opens the viewer on it.
        /// </summary>
        private void OnBurstModeLoadChartButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Comma separated values (*.csv)|*.csv||";
            dlg.DefaultExt = ".csv";
            dlg.FileName = "burstmode.csv";
            dlg.CheckFileExists = true;

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // The chosen file also becomes the log path, so a later capture writes to it.
                m_BurstModeLogFileTextBox.Text = dlg.FileName;

                List<BurstModeDataPoint> dataPoints = new List<BurstModeDataPoint>();

                using (StreamReader reader = System.IO.File.OpenText(dlg.FileName))
                {
                    while (!reader.EndOfStream)
                    {
                        // Fields are split on ';'; numbers are parsed with the current culture's
                        // format.
                        string[] text = reader.ReadLine().Split(';');
                        try
                        {
                            // Lines with fewer than three fields are skipped, and lines whose
                            // fields fail to parse are dropped by the empty catch.
                            if (text.Length > 2)
                            {
                                ulong index = UInt64.Parse(text[0]);
                                double setPoint = Double.Parse(text[1]);
                                double value = Double.Parse(text[2]);

                                dataPoints.Add(new BurstModeDataPoint(index, setPoint, value));
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
                // Replaces rather than appends, so a loaded file fully supersedes any captured
                // data.
                m_DataPoints = dataPoints;

                // The reduced lists and live series are cleared because they describe the previous
                // capture, not the loaded file.
                m_DataPointsAvg.Clear();
                m_DataPointsMax.Clear();
                m_DataPointsMin.Clear();
                m_SeriesValue.Values.Clear();
                m_SeriesSetPoint.Values.Clear();
                m_SeriesValueMin.Values.Clear();
                m_SeriesValueMax.Values.Clear();
                m_SeriesSetPointMin.Values.Clear();
                m_SeriesSetPointMax.Values.Clear();

                // Passes the new list to the viewer, reusing an open one.
                ShowChartWindow();
            }
        }

        /// <summary>
        /// Prepares a position step test: blocks the module UI, shows the wait window, switches the
        /// module to position mode and starts the timer at step 0.
        /// </summary>
        private void SyntheticCurvePosition()
        {
            SingleModule.BlockUI(true);


            m_WaitForm = new WaitForm();
            m_WaitForm.Show(this);

            // The shared set point is seeded from the module's current target so the burst starts
            // from where the axis already is.
            SingleModule.EnablePositionMode();

            m_Mode = 0;
            m_Phase = 0;

            // The timer later raises this shared value by the amplitude.
            BurstModeSharedData.Singleton.PositionSetPoint = SingleModule.GetPositionSoll();
            BurstModeSharedData.Singleton.ControlType = BurstModeControlType.Position;

            // Index 3 is "Position", which becomes the capture mode when step 1 checks the logging
            // box.
            m_BurstModeCombo.SelectedIndex = 3;

            m_Timer.Interval = 250;
            m_Timer.Start();
        }

        /// <summary>
        /// Same setup as the position test but for torque, with the saved set point and divided
        /// cooldown values needed for the ramp back.
        /// </summary>
        private void SyntheticCurveTorque()
        {
            SingleModule.BlockUI(true);

            m_WaitForm = new WaitForm();
            m_WaitForm.Show(this);

            SingleModule.EnableTorqueMode();

            m_Mode = 2;
            m_Phase = 0;

            // Kept so step 5 can restore the exact starting torque after ten ramp steps.
            m_SavedAmplitude = SingleModule.GetTorqueSoll();

            BurstModeSharedData.Singleton.TorqueSetPoint = m_SavedAmplitude;
            BurstModeSharedData.Singleton.ControlType = BurstModeControlType.Torque;

            // Index 5 is "Q-Current", used as the capture mode for this run.
            m_BurstModeCombo.SelectedIndex = 5;

            m_CooldownCounter = 0;

            // Cooldown and amplitude are split into ten equal steps, matching the ten ticks
            // counted in step 4.
            m_DividedInterval = m_Cooldown / 10.0;
            m_DividedAmplitude = m_Amplitude / 10.0;
            m_Timer.Interval = 250;
            m_Timer.Start();
        }

        /// <summary>
        /// Velocity counterpart of the torque setup, reading and later restoring the module's
        /// velocity target.
        /// </summary>
        private void SyntheticCurveVelocity()
        {
            SingleModule.BlockUI(true);

            m_WaitForm = new WaitForm();
            m_WaitForm.Show(this);

            SingleModule.EnableVelocityMode();

            m_Mode = 1;
            m_Phase = 0;
            m_SavedAmplitude = SingleModule.GetVelocitySoll();

            BurstModeSharedData.Singleton.VelocitySetPoint = m_SavedAmplitude;
            BurstModeSharedData.Singleton.ControlType = BurstModeControlType.Velocity;

            m_BurstModeCombo.SelectedIndex = 1;

            m_CooldownCounter = 0;

            m_DividedInterval = m_Cooldown / 10.0;
            m_DividedAmplitude = m_Amplitude / 10.0;
            m_Timer.Interval = 250;
            m_Timer.Start();
        }

        /// <summary>
        /// PWM counterpart of the torque setup, reading and later restoring the module's PWM
        /// target.
        /// </summary>
        private void SyntheticCurvePWM()
        {
            SingleModule.BlockUI(true);

            m_WaitForm = new WaitForm();
            m_WaitForm.Show(this);

            SingleModule.EnablePWMMode();

            m_Mode = 3;
            m_Phase = 0;

            m_SavedAmplitude = SingleModule.GetPWMSoll();

            BurstModeSharedData.Singleton.PWMSetPoint = m_SavedAmplitude;
            BurstModeSharedData.Singleton.ControlType = BurstModeControlType.PWM;

            // Index 5 is "Q-Current", so PWM runs capture in that mode.
            m_BurstModeCombo.SelectedIndex = 5;

            m_CooldownCounter = 0;

            m_DividedInterval = m_Cooldown / 10.0;
            m_DividedAmplitude = m_Amplitude / 10.0;
            m_Timer.Interval = 250;
            m_Timer.Start();
        }

        /// <summary>
        /// Runs one step of the synthetic state machine per tick, then re-arms the timer with the
        /// next step's delay or leaves it stopped when the run ends.
        /// </summary>
        private void OnSyntheticTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so each step controls whether and when the next tick comes; a step
            // that does not restart the timer ends the run.
            m_Timer.Stop();
            // Module errors abort the run only from step 2 on, after logging has begun; the
            // earlier steps reset errors themselves.
            if (SingleModule.ITF.GetErrorValue() != 0 && m_Phase > 1)
            {
                BurstModeSharedData.Singleton.ControlType = BurstModeControlType.Disabled;
                m_WaitForm.Close();
                m_WaitForm.Dispose();
                m_WaitForm = null;
                SingleModule.BlockUI(false);

                // Unchecking raises CheckedChanged, which unlocks the inputs and stops the
                // controller.
                m_BurstModeLoggingCheckBox.Checked = false;

                return;
            }

            switch (m_Mode)
            {
                case 0: //Position
                    switch (m_Phase)
                    {
                        case 0:
                            // Step 0 clears errors and enables the motors, then waits 2 s before
                            // logging starts.
                            SingleModule.ResetErrors();
                            SingleModule.EnableMotors();
                            m_Phase = 1;
                            m_Timer.Interval = 2000;
                            m_Timer.Start();
                            break;
                        case 1:
                            m_BurstModeLoggingCheckBox.Checked = true;
                            m_Phase = 2;
                            // Delay in seconds becomes milliseconds; e.g. 1.5 gives a 1500 ms
                            // pre-burst wait.
                            m_Timer.Interval = (int)(1000.0 * m_Delay);
                            m_Timer.Start();
                            break;
                        case 2:
                            // The burst itself: the shared set point steps up by the full
                            // amplitude and stays there for Duration.
                            BurstModeSharedData.Singleton.PositionSetPoint += m_Amplitude;
                            m_Phase = 3;
                            m_Timer.Interval = (int)(1000.0 * m_Duration);
                            m_Timer.Start();
                            break;
                        // Position runs end right after the burst with no ramp back, leaving the
                        // raised set point in place.
                        case 3:
                            m_BurstModeLoggingCheckBox.Checked = false;
                            BurstModeSharedData.Singleton.ControlType = BurstModeControlType.Disabled;
                            m_WaitForm.Close();
                            m_WaitForm.Dispose();
                            m_WaitForm = null;
                            SingleModule.BlockUI(false);

                            break;
                    }
                    break;
                case 1: //Velocity
                    switch (m_Phase)
                    {
                        case 0:
                            SingleModule.ResetErrors();
                            SingleModule.EnableMotors();
                            m_Phase = 1;
                            m_Timer.Interval = 2000;
                            m_Timer.Start();
                            break;
                        case 1:
                            m_BurstModeLoggingCheckBox.Checked = true;
                            m_Phase = 2;
                            m_Timer.Interval = (int)(1000.0 * m_Delay);
                            m_Timer.Start();
                            break;
                        case 2:
                            BurstModeSharedData.Singleton.VelocitySetPoint += m_Amplitude;
                            m_Phase = 3;
                            m_Timer.Interval = (int)(1000.0 * m_Duration);
                            m_Timer.Start();
                            break;
                        // Moves into the ramp-down, with the tick interval set to one tenth of the
                        // cooldown.
                        case 3:

                            m_Phase = 4;
                            m_Timer.Interval = (int)(1000.0 * m_DividedInterval);
                            m_CooldownCounter = 0;
                            m_Timer.Start();
                            break;
                        // Each tick lowers the set point by one tenth of the amplitude and re-arms
                        // with the same interval; the tenth tick moves on to step 5.
                        case 4:
                            m_CooldownCounter++;
                            BurstModeSharedData.Singleton.VelocitySetPoint -= m_DividedAmplitude;
                            // With the counter reset in step 3, this passes after exactly ten
                            // decrements, so the full amplitude has been removed.
                            if (m_CooldownCounter >= 10)
                            {
                                m_Phase = 5;
                            }
                            m_Timer.Start();
                            break;
                        // Writes back the value read at setup, which also removes any rounding
                        // left by the ten fractional steps, then waits 250 ms before stopping.
                        case 5:
                            BurstModeSharedData.Singleton.VelocitySetPoint = m_SavedAmplitude;
                            m_Phase = 6;
                            m_Timer.Interval = 250;
                            m_Timer.Start();
                            break;
                        // Stopping capture before disabling control, then releasing the wait
                        // window and module UI; no restart follows, so the run is over.
                        case 6:
                            m_BurstModeLoggingCheckBox.Checked = false;
                            BurstModeSharedData.Singleton.ControlType = BurstModeControlType.Disabled;
                            m_WaitForm.Close();
                            m_WaitForm.Dispose();
                            m_WaitForm = null;
                            SingleModule.BlockUI(false);

                            break;
                    }
                    break;
                case 2: //Torque
                    switch (m_Phase)
                    {
                        case 0:
                            SingleModule.ResetErrors();
                            SingleModule.EnableMotors();
                            m_Phase = 1;
                            m_Timer.Interval = 2000;
                            m_Timer.Start();
                            break;
                        case 1:
                            m_BurstModeLoggingCheckBox.Checked = true;
                            m_Phase = 2;
                            m_Timer.Interval = (int)(1000.0 * m_Delay);
                            m_Timer.Start();
                            break;
                        case 2:
                            BurstModeSharedData.Singleton.TorqueSetPoint += m_Amplitude;
                            m_Phase = 3;
                            m_Timer.Interval = (int)(1000.0 * m_Duration);
                            m_Timer.Start();
                            break;
                        case 3:

                            m_Phase = 4;
                            m_Timer.Interval = (int)(1000.0 * m_DividedInterval);
                            m_CooldownCounter = 0;
                            m_Timer.Start();
                            break;
                        case 4:
                            m_CooldownCounter++;
                            BurstModeSharedData.Singleton.TorqueSetPoint -= m_DividedAmplitude;
                            if (m_CooldownCounter >= 10)
                            {
                                m_Phase = 5;
                            }
                            m_Timer.Start();
                            break;
                        case 5:
                            BurstModeSharedData.Singleton.TorqueSetPoint = m_SavedAmplitude;
                            m_Phase = 6;
                            m_Timer.Interval = 250;
                            m_Timer.Start();
                            break;
                        case 6:
                            BurstModeSharedData.Singleton.ControlType = BurstModeControlType.Disabled;
                            m_BurstModeLoggingCheckBox.Checked = false;
                            m_WaitForm.Close();
                            m_WaitForm.Dispose();
                            m_WaitForm = null;
                            SingleModule.BlockUI(false);

                            break;
                    }
                    break;
                case 3: //PWM
                    switch (m_Phase)
                    {
                        case 0:
                            SingleModule.ResetErrors();
                            SingleModule.EnableMotors();
                            m_Phase = 1;
                            m_Timer.Interval = 2000;
                            m_Timer.Start();
                            break;
                        case 1:
                            m_BurstModeLoggingCheckBox.Checked = true;
                            m_Phase = 2;
                            m_Timer.Interval = (int)(1000.0 * m_Delay);
                            m_Timer.Start();
                            break;
                        case 2:
                            BurstModeSharedData.Singleton.PWMSetPoint += m_Amplitude;
                            m_Phase = 3;
                            m_Timer.Interval = (int)(1000.0 * m_Duration);
                            m_Timer.Start();
                            break;
                        case 3:

                            m_Phase = 4;
                            m_Timer.Interval = (int)(1000.0 * m_DividedInterval);
                            m_CooldownCounter = 0;
                            m_Timer.Start();
                            break;
                        case 4:
                            m_CooldownCounter++;
                            BurstModeSharedData.Singleton.PWMSetPoint -= m_DividedAmplitude;
                            if (m_CooldownCounter >= 10)
                            {
                                m_Phase = 5;
                            }
                            m_Timer.Start();
                            break;
                        case 5:
                            BurstModeSharedData.Singleton.PWMSetPoint = m_SavedAmplitude;
                            m_Phase = 6;
                            m_Timer.Interval = 250;
                            m_Timer.Start();
                            break;
                        case 6:
                            BurstModeSharedData.Singleton.ControlType = BurstModeControlType.Disabled;
                            m_BurstModeLoggingCheckBox.Checked = false;
                            m_WaitForm.Close();
                            m_WaitForm.Dispose();
                            m_WaitForm = null;
                            SingleModule.BlockUI(false);

                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads the test parameters from the settings dialog and starts the matching sequence; a
        /// cancelled dialog or an unknown mode starts nothing.
        /// </summary>
        private void OnSyntheticButton_Click(object sender, EventArgs e)
        {
            SyntheticModeSettings dlg = new SyntheticModeSettings();
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                m_Delay = dlg.Delay;
                m_Amplitude = dlg.Amplitude;
                m_Duration = dlg.Duration;
                m_Cooldown = dlg.Cooldown;

                // Dialog mode numbers 0 to 3 map to position, velocity, torque and PWM, the same
                // numbering m_Mode uses.
                switch (dlg.Mode)
                {
                    case 0:
                        SyntheticCurvePosition();
                        break;
                    case 1:
                        SyntheticCurveVelocity();
                        break;
                    case 2:
                        SyntheticCurveTorque();
                        break;
                    case 3:
                        SyntheticCurvePWM();
                        break;
                }

            }
        }

        /// <summary>
        /// Rebuilds the port list from the ports the system reports, each labelled with the
        /// matching device caption found through WMI.
        /// </summary>
        private void m_RefreshButton_Click(object sender, EventArgs e)
        {
            List<string> ports = new List<string>();
            // WMI query for Plug and Play devices whose caption contains "(COM", such as serial
            // adapters.
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Caption like '%(COM%'"))
            {
                var regportnames = System.IO.Ports.SerialPort.GetPortNames();
                var deviceList = searcher.Get().Cast<ManagementBaseObject>().ToList();
                var tList = deviceList.Select(p => p["Caption"].ToString());

                // Each entry is "port - caption"; with no matching caption the null from
                // FirstOrDefault concatenates as empty, leaving "port - ".
                ports = regportnames.Select(n => n + " - " + tList.FirstOrDefault(s => s.Contains(n))).ToList();

                foreach (string port in ports)
                {
                    Console.WriteLine(port);
                }
            }
            // Clearing the items removes the selection, so no port is selected until the user
            // picks one.
            m_BurstModeSerialPortCombo.Items.Clear();
            m_BurstModeSerialPortCombo.Items.AddRange(ports.ToArray());
        }
    }
}
