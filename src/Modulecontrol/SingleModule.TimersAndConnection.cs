/*
 * Runs a single-module control form: it opens and closes the hardware link, drives two periodic
 * timers and talks to the Rebel encoder over CAN. The motion timer reads actual position and
 * current from `itf` and sends one setpoint (position, velocity, torque or PWM), chosen by
 * whichever control flag is set first. The UI timer works out those setpoints from the knob or
 * from the burst-mode shared state and refreshes labels, LEDs, meters and charts. Both timers
 * share `positionSoll`, `positionIst`, `avgCurrent` and the control flags. Connecting runs on a
 * task that locks the connect buttons through `DispatcherUI`, and encoder reads run on their own
 * threads that marshal results back with `Invoke`.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Multimedia;
using LBSoft.IndustrialCtrls.Knobs;
using ModuleControl.PkgHardware;
using ModuleControl.PkgBurstMode;
using DataTypes;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Modulecontrol;
using LBSoft.IndustrialCtrls.Leds;

namespace ModuleControl
{
    public partial class SingleModule : Form 
    {
        //Gaming Variables
        private GamingController Gamepad = new GamingController();
		private RebelCalibrationData CalibData = new RebelCalibrationData();
        readonly String _version = "V06-019";
		private ChartWindow ChartForm = new ChartWindow();
        List<TabPage> hiddenPages = new List<TabPage>();
        /// <summary>
        /// Position mode is on from the start, which matches the initial `lastCtrlMode` of 1.
        /// </summary>
        bool flagPositionControl = true;
        /// <summary>
        /// Restored when the start tab is selected: 1 position, 2 velocity, 3 torque, 4 PWM. Any
        /// other value leaves every mode off.
        /// </summary>
        int lastCtrlMode = 1;
        /// <summary>
        /// Time of the latest `positionIst` sample, set by `TimerMotionTick` and `ResetErrors`. The
        /// UI tick divides by the gap between two such stamps to get speed.
        /// </summary>
        DateTime positionIstTime = System.DateTime.Now;

        /// <summary>
        /// Window lengths count motion-timer samples. With the 20 ms motion period, the short
        /// window of 30 samples spans about 0.6 s.
        /// </summary>
        int numAvgCurrent = 30;
		int numAvgCurrent10sec = 333;
		/// <summary>
		/// Current history with the newest sample at index 0. It is trimmed to the larger of the
		/// two windows.
		/// </summary>
		List<double> lastCurrents = new List<double>();

		String moduleError = "n/a";

        private KonamiSequence Konami = new KonamiSequence();

        /// <summary>
        /// Captured while the form is being built, so it belongs to the thread that created the
        /// form. Worker threads use it to run button changes on that thread.
        /// </summary>
        public readonly System.Windows.Threading.Dispatcher DispatcherUI = System.Windows.Threading.Dispatcher.CurrentDispatcher;

        public event ModuleErrorHandler ModuleErrorChanged;
        public String ModuleError
        {
            get { return moduleError; }
            set
            {
                // Fires `ModuleErrorChanged` only on a real change, so setting the same text twice
                // raises nothing.
                if (moduleError != value)
                {
                    moduleError = value;
                    if (ModuleErrorChanged != null)
                        ModuleErrorChanged(moduleError);
                }
            }
        }

		/// <summary>
		/// Static, so one chart tab page is shared by every instance of this form. The constructor
		/// replaces it with one bound to its own `ChartForm`.
		/// </summary>
		internal static TabPageDebuggingChart DBGChart
		{
			get { return dBGChart; }
			set { dBGChart = value; }
		}

        public string bootloader_status { get; set; }

        /// <summary>
        /// Worker-thread body. It sends a 7-byte request on joint index 0 and busy-waits in 1 ms
        /// sleeps for up to 2000 polls for `RebelEncoderMSGReceived`. It then joins reply bytes 3
        /// to 6 into one integer and divides it by 100.
        /// </summary>
        public void threadReadRebelOffset()
        {
            if (itf == null)
            {
                log.Error("CAN Interface not connected - abort!");
                return;
            }

            int waitCount = 0;
            byte[] data = new byte[8];
            data[0] = 0x01;
            data[1] = 0xAE;
            data[2] = 0x01;
            data[3] = 0x00;
            data[4] = 0x00;
            data[5] = 0x00;
            data[6] = 0x00;

            // The flag is cleared before sending, so an earlier reply is not taken as the answer
            // to this request.
            itf.joints[0].RebelEncoderMSGReceived = false;
            itf.SendCANMessageByIndex(0, data, 7);

            // wait for the answer of the rebel encoder
            while (!itf.joints[0].RebelEncoderMSGReceived)
            {
                waitCount++;
                if (waitCount > 2000)
                {
                    log.Error("Rebelencoder no response!");
                    // On timeout it also clears `_ThreadRebelReadCalibrationRunning` and leaves
                    // the label unchanged.
                    _ThreadRebelReadCalibrationRunning = false;
                    return;
                }
                itf.joints[0].RebelEncoderMSGReceived = false;
                System.Threading.Thread.Sleep(1);
            }

            // Big-endian join: bytes 0x00, 0x00, 0x30, 0x39 give 12345, which becomes 123.45 after
            // the division.
            int rawOffset = (itf.joints[0].Rebeldata[3] << 24) + (itf.joints[0].Rebeldata[4] << 16) + (itf.joints[0].Rebeldata[5] << 8) + itf.joints[0].Rebeldata[6];
            double offset = rawOffset;
            offset /= 100.0;
            writeToRebelOffsetLabel(offset);
        }

        /// <summary>
        /// `IsBackground` is not set, so this foreground thread keeps the process alive until its
        /// wait loop ends.
        /// </summary>
        public void startThreadReadRebelOffset()
        {
            System.Threading.Thread readOffsetThread = new System.Threading.Thread(new ThreadStart(threadReadRebelOffset));
            readOffsetThread.Priority = ThreadPriority.Normal;
            readOffsetThread.Name = "ReadEncoderOffsetRead";
            readOffsetThread.Start();
        }

        /// <summary>
        /// When called from a worker thread, it re-invokes itself on the UI thread and waits for
        /// the result, so the text box is only touched there. 123.456 is shown as "123.46".
        /// </summary>
        public bool writeToRebelOffsetLabel(double offset)
        {
            if (this.InvokeRequired)
            {
                return (bool)this.Invoke(new Func<double, bool>(writeToRebelOffsetLabel), offset);
            }
            textBoxRebelencoderOffset.Text = String.Format("{0:F2}", offset);
            return true;
        }

        /// <summary>
        /// Does nothing without an interface. The 20 ms sleep blocks the calling thread, which is
        /// the UI thread when reached from `buttonReset_Click`.
        /// </summary>
        public void setRebelEncToConfigMode()
        {
            if (itf != null)
            {
                byte[] data = new byte[8];
                data[0] = 0x01;
                data[1] = 0xEF;
                data[2] = 0xF0;
                data[3] = 0x00;
                data[4] = 0x00;
                data[5] = 0x00;
                itf.SendCANMessageByIndex(0, data, 2);
                System.Threading.Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Same request, poll and timeout handshake as the offset read, but with a different
        /// request byte.
        /// </summary>
        public void threadReadRebelEncoderSerial()
        {
            if (itf == null)
            {
                log.Error("CAN Interface not connected - abort!");
                return;
            }

            log.Info("Rebelencoder reading serialnumber");

            int waitCount = 0;
            byte[] data = new byte[8];
            data[0] = 0x01;
            data[1] = 0xAE;
            data[2] = 0x03;
            data[3] = 0x00;
            data[4] = 0x00;
            data[5] = 0x00;
            data[6] = 0x00;

            itf.joints[0].RebelEncoderMSGReceived = false;
            itf.SendCANMessageByIndex(0, data, 7);

            // wait for the answer of the rebel encoder
            while (!itf.joints[0].RebelEncoderMSGReceived)
            {
                waitCount++;
                if (waitCount > 2000)
                {
                    log.Error("Rebelencoder no response!");
                    _ThreadRebelReadCalibrationRunning = false;
                    return;
                }
                itf.joints[0].RebelEncoderMSGReceived = false;
                System.Threading.Thread.Sleep(1);
            }

            // Formats as "a.b.c", where the third part is a 16-bit value from bytes 5 and 6. Bytes
            // 1, 2, 0x01, 0x02 give "1.2.258".
            int serialPart1 = itf.joints[0].Rebeldata[3];
            int serialPart2 = itf.joints[0].Rebeldata[4];
            int serialPart3 = itf.joints[0].Rebeldata[5] << 8;
            serialPart3 += itf.joints[0].Rebeldata[6];
            string serial = String.Format("{0}.{1}.{2}", serialPart1, serialPart2, serialPart3);
            writeToRebelSerialLabel(serial);
        }

        /// <summary>
        /// Marshals to the UI thread the same way as `writeToRebelOffsetLabel`.
        /// </summary>
        public bool writeToRebelSerialLabel(string Serial)
        {
            if (this.InvokeRequired)
            {
                return (bool)this.Invoke(new Func<string, bool>(writeToRebelSerialLabel), Serial);
            }
            labelRebelencoderSerialnumber.Text = Serial;
            return true;
        }

        public void startThreadReadRebelEncoderSerial()
        {
            System.Threading.Thread readSerialThread = new System.Threading.Thread(new ThreadStart(threadReadRebelEncoderSerial));
            readSerialThread.Priority = ThreadPriority.Normal;
            readSerialThread.Name = "ReadRebelEncoderSerial";
            readSerialThread.Start();
        }

        /// <summary>
        /// Has no null check on `itf`, so callers need a live interface. It pauses 1 ms after
        /// sending.
        /// </summary>
        private void unlockRebelEncoderEEPROM()
        {
            byte[] data = new byte[8];
            data[0] = 0x01;
            data[1] = 0xAE;
            data[2] = 0xFD;
            data[3] = 0xAA;
            data[4] = 0x55;
            data[5] = 0x66;
            data[6] = 0xCC;
            itf.SendCANMessageByIndex(0, data, 7);
            System.Threading.Thread.Sleep(1);
        }

        /// <summary>
        /// Touches controls directly, so it must run on the UI thread.
        /// </summary>
        private void clearRebelLog()
        {
            textBoxRebelKalibrierung.Clear();
            setColorRebelLog(Color.White);
        }

		/// <summary>
		/// The order matters. UI and tab pages are built first, the gearbox list is loaded outside
		/// the first try so it still runs if that block throws, and the timers start last.
		/// </summary>
		public SingleModule()
        {
            try
            {
                InitializeComponent();
                m_BurstModeControl.SingleModule = this;
                
                this.Text = "BELBEFEN Module Control CLOSED LOOP " + this._version;
                // With en-US as the application culture, numbers in the UI are formatted with a
                // decimal point.
                System.Globalization.CultureInfo culture_EN_US = new System.Globalization.CultureInfo("en-US");
                System.Windows.Forms.Application.CurrentCulture = culture_EN_US;
                setLogLevel(log4net.Core.Level.Info);
                tpFirmwareParameterV2 = new TabPageFirmwareParameterV2(this, DataGridViewV2);
				DBGChart = new TabPageDebuggingChart(ChartForm.getChartHandler());
				textBoxGearScale.Text = IniFileSingleton.Instance.gearScale.ToString(culture_EN_US);
                textBoxGearReduction.Text = IniFileSingleton.Instance.gearReduction.ToString(culture_EN_US);

                // hide some pages unless a debugger is attached
                if (!System.Diagnostics.Debugger.IsAttached)
                {
                    changeVisibilityTabPage(m_BurstModeTabPage, false);
                    changeVisibilityTabPage(tabPageInternal, false);
                }
      

                // search in comboBoxCANID1 for selected can id from config
                for (int i = 0; i < comboBoxCANID1.Items.Count; i++)
                {
                    // Each item is expected to look like "0x1A". `Substring(2, 2)` takes "1A",
                    // which parses as hex 26. A shorter item throws and ends up in the catch
                    // below.
                    if (Convert.ToInt32(comboBoxCANID1.Items[i].ToString().Substring(2, 2), 16) == IniFileSingleton.Instance.CanID)
                    {
                        comboBoxCANID1.SelectedItem = comboBoxCANID1.Items[i];
                        break;
                    }
                }

                // subscribe to CanIdChanged event configuration file
                IniFileSingleton.Instance.CanIdChanged += SetCanIdUI;

                firmwareUpdateTab.Initialize(this);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Exception in Startup (General): " + ex.Message);
            }

            // Load gearbox dictionary for rebel calibration
            cbRebelCalibrationGearboxSelector.Items.Clear();
            GearScaleDictionary dictionary = new PkgHardware.GearScaleDictionary();
            foreach(String entry in dictionary.getEntries())
            {
                cbRebelCalibrationGearboxSelector.Items.Add(entry);
            }

            try
            {
                // create a timer and start it
                TimerMotion = new Multimedia.Timer();
                TimerMotion.Tick += new EventHandler(TimerMotionTick);
                TimerMotion.Resolution = 1;
                TimerMotion.Period = 20;
                TimerMotion.Start();

                // WinForms timer, so `TimerUITick` runs on the UI thread every 50 ms.
                TimerUI = new System.Windows.Forms.Timer();
                TimerUI.Tick += new EventHandler(TimerUITick);
                TimerUI.Interval = 50;
                TimerUI.Enabled = true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Exception in Startup (Timer): " + ex.Message);
            }

        }

        /// <summary>
        /// Formats as uppercase hex with a "0x" prefix, so 26 becomes "0x1A". The cast requires
        /// string items.
        /// </summary>
        private void SetCanIdUI(int canId)
        {
 
            string hexString = $"0x{canId:X}";

            // Skips the assignment when the selection already matches, so the handler that writes
            // CanID back is not started again.
            if ((string)comboBoxCANID1.SelectedItem != hexString)
            { 
                comboBoxCANID1.SelectedItem = hexString;
            }
        }

		/// <summary>
		/// Saves the ini file and drops the link directly. `OnClosed` then calls `Disconnect()`,
		/// which acts only while the status still reads connected.
		/// </summary>
		private void SingleModule_FormClosing(object sender, FormClosingEventArgs e)
		{
			IniFileSingleton.Instance.WriteFile();

			if (itf != null)
				itf.Disconnect();
		}

		protected override void OnClosed(EventArgs e)
		{
			Disconnect();
			base.OnClosed(e);
			// Ends the whole application once this form closes.
			System.Windows.Forms.Application.Exit();
		}

		/// <summary>
		/// On the parameter and firmware-update tabs, every motion flag and checkbox is switched
		/// off so no setpoints are sent. The start tab restores the mode stored in `lastCtrlMode`.
		/// </summary>
		private void tabSelectedIndexChanged(object sender, EventArgs e)
		{
			log.InfoFormat("Switching to tab page \"{0}\"", tabcontrol.SelectedTab.Text);
			bootloader_status = "";
            // Shown by default and hidden again only for the firmware-update tab.
            singleCanIdForm.Visible = true;

            if (tabcontrol.SelectedTab.Name.Equals("tabPageFWParameterV2"))
            {
                flagPWMControl = false;
                flagTorqueControl = false;
                flagVelocityControl = false;
                flagPositionControl = false;
                checkBoxPositionControl.Checked = false;
				checkBoxPositionControlRebel.Checked = false;
				checkBoxVelControl.Checked = false;
                checkBoxVelControlRebel.Checked = false;
				checkBoxTorqueControl.Checked = false;
                // Asks the parameter page to refresh its grid on its next `OnShowTab`.
                tpFirmwareParameterV2.FlagRequestGridUpdate = true;
                log.Info("Disabling motion when changing to FWParameterV2 tab");
            }
            else if (tabcontrol.SelectedTab.Name.Equals("tabPageFWUpdate"))
            {
                singleCanIdForm.Visible = false;
                flagPWMControl = false;
                flagTorqueControl = false;
                flagPositionControl = false;
                checkBoxPositionControl.Checked = false;
		  		checkBoxPositionControlRebel.Checked = false;
                flagVelocityControl = false;
                checkBoxVelControl.Checked = false;
                checkBoxVelControlRebel.Checked = false;
                log.Info("Disabling motion when changing to FWUpdate tab");
            }
            else if(tabcontrol.SelectedTab.Name.Equals("tabPageStart"))
            {
				// All flags are cleared first, so at most one mode is active after the switch.
				flagPositionControl = flagVelocityControl = flagTorqueControl = flagPWMControl = false;
				switch (lastCtrlMode)
                {
                    case 1:
                        flagPositionControl = true;
                        checkBoxPositionControl.Checked = true;
                        checkBoxPositionControlRebel.Checked = true;
                        break;
                    case 2:
                        flagVelocityControl = true;
                        checkBoxVelControl.Checked = true;
                        checkBoxVelControlRebel.Checked = true;
                        break;
                    case 3:
                        flagTorqueControl = true;
                        checkBoxTorqueControl.Checked = true;
                        break;
                    case 4:
                        flagPWMControl = true;
                        checkBoxPWMControl.Checked = true;
                        break;
                    default:
                        break;
                }
            }
            else if(tabcontrol.SelectedTab.Name.Equals("tabPageStandAlone"))
            {
                // set comboboxes to ini-file values
                textBoxPos1.Text = IniFileSingleton.Instance.StandaloneModePos1.ToString();
                textBoxPos2.Text = IniFileSingleton.Instance.StandaloneModePos2.ToString();
                textBoxSpeed.Text = IniFileSingleton.Instance.StandaloneModeSpeed.ToString();
                textBoxAcc.Text = IniFileSingleton.Instance.StandaloneModeAcc.ToString();
                textBoxDelay.Text = IniFileSingleton.Instance.StandaloneModeDelay.ToString();
            }
        }

        internal double GetPositionSoll() {return positionSoll;}
        internal double GetVelocitySoll() { return velocitySoll; }
        internal double GetTorqueSoll() { return torqueSoll; }
        internal double GetPWMSoll() { return pwmSoll; }

		DateTime lastTimeForSpeed = System.DateTime.Now;
		/// <summary>
		/// Order per tick: heartbeat LED, gamepad and encoder routines, setpoint from burst state
		/// or knob, knob sync, bars, speed and chart every fifth tick, telemetry, meters, then the
		/// message log.
		/// </summary>
		private void TimerUITick(Object sender, EventArgs e) 
        {
            if (itf == null)
            {
                // A knob colour marks the not-connected state.
                PositionKnob.ScaleColor = Color.FromArgb(48,128,153);
            }
            else
            {
                // The LED is on only while the link is connected and the encoder heartbeat is set.
                if (itf.GetConnectionStatus() && (itf.joints[0].RebelHeartbeat == true))
                {
                    LED_Rebel_Heartbeat.State = LBLed.LedState.On;
                }
                else
                {
                    LED_Rebel_Heartbeat.State = LBLed.LedState.Off;
                }
            }


			handleGamingController();
            cyclicRebelExecution();

		    BurstModeControlType modeBurst;
            double setValueBurstMode;
            // While burst mode is active, its setpoint overrides the knob for the matching
            // quantity.
            BurstModeSharedData.Singleton.GetState(out modeBurst, out setValueBurstMode);

            switch (modeBurst)
            {
                case BurstModeControlType.Position:
                    positionSoll = setValueBurstMode;
                    break;
                case BurstModeControlType.Torque:
                    torqueSoll = setValueBurstMode;
                    break;
                case BurstModeControlType.Velocity:
                    velocitySoll = setValueBurstMode;
                    break;
                case BurstModeControlType.PWM:
                    pwmSoll = setValueBurstMode;
                    break;
                case BurstModeControlType.Disabled:
					//check if rebel encoder mode is activated
					if (flagRebelEncoderControl)
                    {
                        positionSoll = positionSollRebel;
                        PositionKnob.Value = (float)(positionSoll + PositionKnob.MaxValue / 2);
                    }
					else if (flagPositionControl)
                    {
                        // The knob centre is zero. With `MaxValue` 200 and `Value` 150, the
                        // setpoint is 50.
                        positionSoll = (double)PositionKnob.Value - ((double)PositionKnob.MaxValue / 2.0);
                    }
                    else if (flagVelocityControl)
                    {
                        velocitySoll = (double)PositionKnob.Value - ((double)PositionKnob.MaxValue / 2.0);
                    }
                    else if (flagTorqueControl)
                    {
                        torqueSoll = (double)PositionKnob.Value - ((double)PositionKnob.MaxValue / 2.0);
                    }
					else if (flagPWMControl)
					{
						// Same centring, then scaled by 5: the example above gives 250.
						pwmSoll = ((double)PositionKnob.Value - ((double)PositionKnob.MaxValue / 2.0))*5;
					}
					break;
                default:
                    break;
            }


            if (modeBurst != BurstModeControlType.Disabled)
            {
                // Inverse of the knob mapping, so the knob follows the burst setpoint. It is
                // written only when the value differs.
                float knobVal = (float)(setValueBurstMode + PositionKnob.MaxValue / 2);
                if (PositionKnob.Value != knobVal)
                {
                    PositionKnob.Value = knobVal;
                }
            }

            // update progress bar
            {
                // The bar takes the absolute average current clamped to 0..8000, so -9000 shows as
                // 8000.
                progressBarCurrent.Value = (int)Math.Min(8000, Math.Max(0, Math.Abs(avgCurrent)));
				progressRebelEncoder.Value = RebelProgress;
				// call OnShowTab method of tab page to update the grid with new data (in case
				// statusword changes)

				tpFirmwareParameterV2.OnShowTab();
            }

            // Every fifth 50 ms tick, about 250 ms, speed is computed from the two latest motion
            // samples and their timestamps, not from the tick time.
            if (++TimerUICnt >= 5)
            {
                TimerUICnt = 0;

                double velocity = positionIst - lastPositionForSpeed;
                lastPositionForSpeed = positionIst;

                TimeSpan ts = positionIstTime - lastTimeForSpeed;
                lastTimeForSpeed = positionIstTime;

                // Moving 5 units in 250 ms gives 5 * 1000 / 250 = 20 per second.
                velocity = velocity * 1000.0; // convert to degree per second
                velocity /= ts.TotalMilliseconds;

                labelSpeed.Text = velocity.ToString("0.00") + "°/s";

				// add points to chart
				DBGChart.addDataPoint(TabPageDebuggingChart.SERIESTYPE.VELOCITY, velocity);
				DBGChart.addDataPoint(TabPageDebuggingChart.SERIESTYPE.POSITIONACT, positionIst);
				DBGChart.addDataPoint(TabPageDebuggingChart.SERIESTYPE.POSITIONCMD, positionSoll);
				DBGChart.addDataPoint(TabPageDebuggingChart.SERIESTYPE.LAG, positionSoll - positionIst);
				DBGChart.addDataPoint(TabPageDebuggingChart.SERIESTYPE.CURRENT, currentIst);
			}

            if (itf != null)
            {
                double voltage = itf.supplyVoltage;
                labelVoltage.Text = voltage.ToString(".0") + " V";

                double[] tempMotor = new double[2];
                itf.GetTempMotor(ref tempMotor);
                // Motor temperatures of 654.0 or more are shown as "n/A". The chart still receives
                // the raw value.
                labelTempMotor.Text = ((tempMotor[0] < 654.0) ? tempMotor[0].ToString(".0") : "n/A") + " °C";
				DBGChart.addDataPoint(TabPageDebuggingChart.SERIESTYPE.TEMPMOTOR, tempMotor[0]);

				double[] tempBoard = new double[2];
                itf.GetTempPCB(ref tempBoard);
                labelTempBoard.Text = tempBoard[0].ToString(".0") + " °C";
				DBGChart.addDataPoint(TabPageDebuggingChart.SERIESTYPE.TEMPBOARD, tempBoard[0]);

				setExtendedErrorLEDs();

                setDIN();

                setErrorToStatusPage();
            }
            else
            {
                labelErrorCode.Text = "not connected";
            }

            // The cast through `float` rounds the value to single precision before display.
            lbDigitalMeterCurrentPos1.Value = (double)(float)positionIst;
            lbDigitalMeterCurrentPos2.Value = (double)(float)positionIst;
			if (itf != null)
            {
				lbDigitalMeterCurrentRebelencPos.Value = (double)(float)(itf.joints[0].RebelEncoderPos);

				if ((float)(itf.joints[0].RebelEncoderPos) < 0)
				{
					lbDigitalMeterCurrentRebelencPos.ForeColor = Color.Red;
				}
				else
				{
					lbDigitalMeterCurrentRebelencPos.ForeColor = Color.DimGray;
				}
			}

			// Position mode fills both set-point meters, while velocity and torque fill only the
			// first. In PWM mode the meters keep their last values.
			if (flagPositionControl)
            {
                lbDigitalMeterSetPointPos1.Value = 1.0*(float)(positionSoll);
                lbDigitalMeterSetPointPos2.Value = 1.0*(float)(positionSoll);
			}
            else if(flagVelocityControl)
            {
                lbDigitalMeterSetPointPos1.Value = (double)(float)(velocitySoll);
            }
            else if(flagTorqueControl)
            {
                lbDigitalMeterSetPointPos1.Value = (double)(float)(torqueSoll);
            }

            if (lbDigitalMeterCurrentPos1.Value < 0)
            {
                lbDigitalMeterCurrentPos1.ForeColor = Color.Red;
                lbDigitalMeterCurrentPos2.ForeColor = Color.Red;
            }
            else
            {
                lbDigitalMeterCurrentPos1.ForeColor = Color.DimGray;
                lbDigitalMeterCurrentPos2.ForeColor = Color.DimGray;
            }

            if (lbDigitalMeterSetPointPos1.Value < 0)
            {
                lbDigitalMeterSetPointPos1.ForeColor = Color.Red;
                lbDigitalMeterSetPointPos2.ForeColor = Color.Red;
            }
            else
            {
                lbDigitalMeterSetPointPos1.ForeColor = Color.DimGray;
                lbDigitalMeterSetPointPos2.ForeColor = Color.DimGray;
            }

            groupBoxCurrent.Text = String.Format("Current: {0:0} mA", avgCurrent);
			labelAvgCurrent10sec.Text = String.Format("{0:0} mA", avgCurrent10sec);


            // From the WinForms timer `InvokeRequired` is false, so the log is drained directly.
            // The other branch serves calls from other threads.
            if (this.InvokeRequired)
            {
                this.Invoke(new Invoker(InvokeUpdateMessageLog));
                return;
            }
            else
            {
                InvokeUpdateMessageLog();
            }
        }

        /// <summary>
        /// Builds 6-axis arrays but fills only axis 0. It reads joints and currents, derives
        /// velocity and sends the setpoint of the first active flag. It then updates the current
        /// averages. Without an interface, a current of 0 is still averaged in.
        /// </summary>
        private void TimerMotionTick(object sender, EventArgs e) 
        {
            double[] positionIstArray = new double[6];
            double[] velocitySollArray = new double[6];
			double[] torqueSollArray = new double[6];
			double[] pwmSollArray = new double[6];
			double[] currentArray = new double[6];

			RobotState robotStateSoll = new RobotState();

            robotStateSoll.axis[0] = positionSoll;
            // The second axis gets the mirrored position setpoint.
            robotStateSoll.axis[1] = -positionSoll;

            velocitySollArray[0] = velocitySoll;
            torqueSollArray[0] = torqueSoll;
            pwmSollArray[0] = pwmSoll;

            if ( itf != null )
            {
                itf.GetJoints(ref positionIstArray);

                // The previous sample is kept so velocity comes from two consecutive reads.
                positionLastIst = positionIst;
                positionIst = positionIstArray[0];
                positionIstTime = System.DateTime.Now;

				// calculate actual velocity
				double tMotion = 0.001 * TimerMotion.Period;

                // With period 20, `tMotion` is 0.02 s, so a change of 0.1 gives 5 per second.
                velocityIst = (positionIst - positionLastIst) / tMotion; 

                itf.GetCurrent(out currentArray);
  
                if (flagPositionControl)
                {
                    itf.SetJoints(robotStateSoll.axis);
                }
                else if (flagVelocityControl)
                {
                    itf.SetVelocity(velocitySollArray);
                }
                else if (flagTorqueControl)
                {
                    itf.SetTorque(torqueSollArray);
                }
				else if (flagPWMControl)
				{
					itf.SetPWM(pwmSollArray);
				}


			}

            // The new sample is inserted before averaging, so the count is at least 1 and neither
            // division divides by zero.
            lastCurrents.Insert(0, currentArray[0]);
            // Each window is capped by the history length: with 10 samples both averages cover
            // those 10.
            int numAvg = (numAvgCurrent < lastCurrents.Count)? numAvgCurrent : lastCurrents.Count;
            avgCurrent = lastCurrents.Take(numAvg).Sum() / numAvg;
            numAvg = (numAvgCurrent10sec < lastCurrents.Count)? numAvgCurrent10sec : lastCurrents.Count;
            avgCurrent10sec = lastCurrents.Take(numAvg).Sum() / numAvg;

            // The history is cut to the longer window (333 samples), which still covers the
            // shorter average.
            int numAvgMax = (numAvgCurrent10sec > numAvgCurrent)? numAvgCurrent10sec : numAvgCurrent;
            if (lastCurrents.Count > numAvgMax)
            {
                lastCurrents.RemoveRange(numAvgMax, lastCurrents.Count - numAvgMax);
            }

            currentIst = currentArray[0];
        }

        /// <summary>
        /// The loop condition is re-read after each `GetMessage`. Empty messages are dropped rather
        /// than added as blank lines.
        /// </summary>
        private void InvokeUpdateMessageLog()
        {
            while (ListViewAppender.nrNewMessages > 0)
            {
                string message = ListViewAppender.GetMessage();
                if(message.Length > 0)
                {
                    this.textBoxLogMessages.AppendText(message + "\r\n");
                }
                               
            }
        }

        /// <summary>
        /// Stores the chosen id in the ini singleton and resets firmware and telemetry labels. The
        /// new id is sent to the interface only when one exists.
        /// </summary>
        private void comboBoxCANIDSelectedIndexChanged(object sender, EventArgs e)
        {
            int index;
            int idx = 0;

            index= comboBoxCANID1.SelectedIndex;
            // Same "0x" plus two hex digits parsing as in the constructor.
            idx = Convert.ToInt32(comboBoxCANID1.Items[index].ToString().Substring(2, 2), 16);

            IniFileSingleton.Instance.CanID = idx;

			//default text for firmware version and module status
			labelRebelencoderFirmwareVersion.Text = "no Version";
			FWVersionLabel.Text = "no Version";
			labelTempMotor.Text = "n/a";
			labelTempBoard.Text = "n/a";
			labelVoltage.Text = "n/a";

			itf?.ChangeCANID(0, (byte)idx);  
        }

        /// <summary>
        /// Runs the leave handler so a programmatic change is parsed and saved the same way as a
        /// typed one.
        /// </summary>
        private void setGearScale(String gearScale)
        {
            textBoxGearScale.Text = gearScale;
            textBoxGearScale_Leave(this, EventArgs.Empty);
        }

        private void textBoxGearScale_Leave(object sender, EventArgs e)
        {
            double gearScale = 0;
            try
            {
                String text = textBoxGearScale.Text;

                // A comma is turned into a point before parsing, so "1,5" becomes "1.5" and parses
                // as 1.5. The cleaned text is written back to the box.
                text = text.Replace(",", ".");  // we always use decimal point

                textBoxGearScale.Text = text;
                // On a parse failure the exception is only logged, and the stored gear scale stays
                // unchanged.
                gearScale = Double.Parse(text, new System.Globalization.CultureInfo("en-US"));
                IniFileSingleton.Instance.gearScale = gearScale;
                log.InfoFormat("Changed GearScale to {0}", gearScale);
                IniFileSingleton.Instance.WriteFile();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error in Changing GearScale: {0}", ex.Message);
            }
        }

        private void setGearReduction(String gearReduction)
        {
            textBoxGearReduction.Text = gearReduction;
            textBoxGearReduction_Leave(this, EventArgs.Empty);
        }

        private void textBoxGearReduction_Leave(object sender, EventArgs e)
        {
            double gearReduction = 0;
            try
            {
                // The text is parsed with the en-US culture and saved at once. A failure is only
                // logged.
                gearReduction = Double.Parse(textBoxGearReduction.Text, new System.Globalization.CultureInfo("en-US"));
                IniFileSingleton.Instance.gearReduction = gearReduction;
                log.InfoFormat("Changed GearReduction to {0}", gearReduction);
                IniFileSingleton.Instance.WriteFile();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error in Changing GearScale: {0}", ex.Message);
            }
        }

		/// <summary>
		/// Toggles the link: it disconnects when connected and otherwise starts a CAN connect.
		/// </summary>
		private void buttonConnect_Click(object sender, EventArgs e)
		{
            if (itf?.GetConnectionStatus() == true)
            {
                Disconnect();
            
            }
            else
            {
                
                ConnectCAN();

            }
       
		}

        /// <summary>
        /// Same toggle, but it starts the Ethernet connect path.
        /// </summary>
        private void buttonConnectEthernet_Click(object sender, EventArgs e)
        {
            if (itf?.GetConnectionStatus() == true)
            {
                Disconnect();

            }
            else
            {

                ConnectEthernet();

            }
        }

        /// <summary>
        /// `DispatcherUI.Invoke` runs the change on the form's own thread and waits for it, so a
        /// worker task can call this.
        /// </summary>
        public void LockConnectButtons()
        {
            //Make other Thread Trigger UI
            DispatcherUI.Invoke(() =>
            {
                // Lock Connect Buttons
                buttonConnect.Enabled = false;
                buttonConnectCRI.Enabled = false;
            });
        }

        public void UnlockConnectButtons()
        {
            //Make other Thread Trigger UI
            DispatcherUI.Invoke(() =>
            {
                // Unlock Connect Buttons
                buttonConnect.Enabled = true;
                buttonConnectCRI.Enabled = true;
            });
        }
        /// <summary>
        /// Returns immediately when already connected. Otherwise a task builds the protocol from
        /// the XML file, selects the CRI interface and applies the IP from the text box. It then
        /// connects and sets the CAN id. Errors are logged, and the buttons are unlocked and
        /// refreshed in every case.
        /// </summary>
        public void ConnectEthernet()
        {

            // Check if the interface is already connected and return if so
            if (itf?.GetConnectionStatus() == true)
            {
                // if the interface is already connected, we can return
                return;
            }
            // Run the connection function in a separate thread to not block the UI
            var task = Task.Run(() =>
            {
                try
                {
                    // Lock the Connect Buttons to prevent multiple connection attempts
                    LockConnectButtons();

                    // Hardcoded path to the initialization XML file
                    // This can be changed to a configurable path if needed 
                    string xmlName = @"..\..\..\BELBEFENSingleModuleInitialization.xml";

                    // Initialize the communication interface
                    var protocol = new Hardware.HardwareProtocolCANV2();
                    protocol.Init("SingleModule", "SixAxisStandard", xmlName);
                    // `itf` is set before `Connect`, so both timers start using the new interface
                    // from this point on.
                    this.itf = protocol;
                    

                    // Configure the Interface to use CRI
                    itf.SetInterfaceCRI();
                    // overwrite IP address from text box

                    ((Hardware.HardwareInterfaceCRI)Hardware.HardwareProtocolCANV2.hwInterface).IpAddress = this.tbIPAddress.Text;


                    // Register the the changed Event
                    itf.ConnectionStatusChanged += OnConnectionStatusChanged;

                    log.Info("Connecting...");

                    // Call the connect Method of COmmunication Interface - Blocking until a Connection Status Changed EVent occurs
                    itf.Connect();

                    // Set the CAN ID for the Communication Interface
                    this.itf.ChangeCANID(0, (byte)IniFileSingleton.Instance.CanID);
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Error while connecting: {0}", ex.Message);
                }
                finally
                {
                    // Unlock the Connect Buttons to allow further connection attempts
                    UnlockConnectButtons();

                    UpdateConnectButtons();
                }
            });



        }

        /// <summary>
        /// Same flow as `ConnectEthernet`, without the CRI selection and IP override.
        /// </summary>
        public void ConnectCAN()
        {
            // Check if the interface is already connected and return if so
            if (itf?.GetConnectionStatus() == true)
            {
                // if the interface is already connected, we can return
                return;
            }
            // Run the connection function in a separate thread to not block the UI
            var task = Task.Run(() =>
            {
                try
                {
                    // Lock the Connect Buttons to prevent multiple connection attempts
                    LockConnectButtons();

                    // Hardcoded path to the initialization XML file
                    // This can be changed to a configurable path if needed 
                    string xmlName = @"..\..\..\BELBEFENSingleModuleInitialization.xml";

                    // Initialize the communication interface
                    var protocol = new Hardware.HardwareProtocolCANV2();
                    protocol.Init("SingleModule", "SixAxisStandard", xmlName);
                    this.itf = protocol;

                    // Register the the changed Event
                    itf.ConnectionStatusChanged += OnConnectionStatusChanged;

                    log.Info("CAN Connecting...");

                    // Call the connect Method of COmmunication Interface - Blocking until a Connection Status Changed EVent occurs
                    itf.Connect();

                    // Set the CAN ID for the Communication Interface
                    this.itf.ChangeCANID(0, (byte)IniFileSingleton.Instance.CanID);
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Error while connecting: {0}", ex.Message);
                }
                finally
                {
                    // Unlock the Connect Buttons to allow further connection attempts
                    UnlockConnectButtons();

                    UpdateConnectButtons();
                }
            });



        }

        /// <summary>
        /// Acts only on a connected interface. Burst control is told first, then the link is closed
        /// and the handler removed before `itf` is cleared. Button state is refreshed even on
        /// failure.
        /// </summary>
        public void Disconnect()
		{
			try
			{
				if (itf?.GetConnectionStatus() == true)  // new logic: disconnect often called to be sure connection is closed
				{

                    // Notify Burstmode Control
                    m_BurstModeControl.NotifyDisconnect();

                    itf.Disconnect();

                    // The handler is removed before `itf` is cleared, so the old interface keeps
                    // no reference to this form.
                    itf.ConnectionStatusChanged -= OnConnectionStatusChanged;
                    itf = null;

                    labelRebelencoderFirmwareVersion.Text = "no Version";
                    FWVersionLabel.Text = "no Version";


                }
            }
			catch (Exception ex)
			{
				log.ErrorFormat("Error while connecting: {0}", ex.Message);
			}
			finally
			{
				UpdateConnectButtons();
			}
		}

		/// <summary>
		/// After an error reset and a 100 ms pause on the UI thread, the axis is zeroed. The
		/// setpoint and knob are centred so the next motion tick does not send the old position.
		/// </summary>
		private void buttonZeroPosition_Click(object sender, EventArgs e)
		{
			if (itf == null)
			{
				log.Error("CAN Interface not connected - abort!");
				return;
			}

            itf.ResetError();
            System.Threading.Thread.Sleep(100);
            itf.SetToZeroPos(0);
			positionSoll = 0;
            PositionKnob.Value = PositionKnob.MaxValue / 2;
		}

		private void buttonReferencing_Click(object sender, EventArgs e)
		{
			if (itf == null)
			{
				log.Error("CAN Interface not connected - abort!");
				return;
			}

			// Referencing requires position mode and an error value of 0. Otherwise it only logs.
			if (!flagPositionControl)
			{
				log.Error("Axis not in positionning mode - abort!");
				return;
			}

			if (itf.GetErrorValue() != 0)
			{
				log.Error("Axis not enabled - abort!");
				return;
			}

			itf.StartReferencing(0);
			positionSoll = 0;
			PositionKnob.Value = PositionKnob.MaxValue / 2;
		}

        private void buttonAlignRotor_Click(object sender, EventArgs e)
        {
            if (itf == null)
            {
                log.Error("CAN Interface not connected - abort!");
                return;
            }
            // The setpoint and knob are reset to zero, as after zeroing.
            itf.AlignRotor(0);
            positionSoll = 0;
            PositionKnob.Value = PositionKnob.MaxValue / 2;
        }

        private void buttonReset_Click(object sender, EventArgs e)
        {
            ResetErrors();

            // On the encoder tab, the reset also sends the encoder configuration-mode frame.
            if (tabcontrol.SelectedTab == RebelEncoder)
            {
                this.setRebelEncToConfigMode();
            }
        }
		/// <summary>
		/// Reads the actual position before clearing the error so the setpoint equals it and the
		/// axis does not jump. In position mode the knob shows that position. In the other modes
		/// the knob is centred, meaning zero.
		/// </summary>
		public void ResetErrors()
        {
			if (itf == null)
			{
				log.Error("CAN Interface not connected - abort!");
				return;
			}


			double[] positionIstArray = new double[6];
			itf.GetJoints(ref positionIstArray);
			positionIst = positionIstArray[0];
			positionIstTime = System.DateTime.Now;

			itf.ResetError();

            if (flagPositionControl)
			{
				positionSoll = positionIst;
				// A position of 30 with `MaxValue` 200 puts the knob at 130.
				PositionKnob.Value = (float)(((double)PositionKnob.MaxValue / 2.0) + (double)(positionSoll * 1.0));
			}
			else if (flagVelocityControl || flagTorqueControl ||  flagPWMControl)
			{
				positionSoll = positionIst;
				PositionKnob.Value = (float)((double)PositionKnob.MaxValue / 2.0);
			}

        }

		private void buttonEnable_Click(object sender, EventArgs e)
		{
            EnableMotors();
        }

        public void EnableMotors()
        {
            if (itf == null)
            {
                log.Error("CAN Interface not connected - abort!");
                return;
            }
            itf.EnableMotor(true);
            // The LED is only set to blink here and does not read back the enable state.
            lbLed1.State = LBLed.LedState.Blink;  // simulation
        }
        #region getters/setters

        /// <summary>
        /// Read-only access to the current interface, which is null while disconnected.
        /// </summary>
        internal Hardware.HardwareProtocol ITF { get { return itf; } }

   
		#endregion

	}
}
