/*
 * Drives one motor joint over a CAN interface from a Windows Forms window. It also adds gamepad
 * input and a calibration and read-back routine for the Rebel encoder. Gamepad snapshots are
 * compared poll to poll and turned into changes on PositionKnob, the CAN ID list and the mode
 * checkboxes. The calibration thread steps the axis through 36 points with Interpolator and sends
 * one store command per point, polling itf.joints[0].RebelEncoderMSGReceived for each reply. It
 * then starts a read-back thread that fetches the stored track pairs, checks them with
 * checkLiveCalibrationData and reports through Invoke-marshalled log helpers. The two
 * _ThreadRebel…Running flags serve as start guards, and the calibration one also acts as the abort
 * signal.
 */
using LBSoft.IndustrialCtrls.Meters;
using ModuleControl.PkgBurstMode;
using ModuleControl.PkgBELBEFENProduction.UI;
using ModuleControl.PkgUserInterface;
using Multimedia;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Media;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using LBSoft.IndustrialCtrls.Leds;
using System.IO;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml.Linq;
using Timer = Multimedia.Timer;

namespace ModuleControl
{
    public partial class SingleModule : Form
    {
        private int TimerUICnt = 0;

        /// <summary>
        /// Latest gamepad snapshot. handleGamingController moves the previous one into lastState
        /// before reading, so handlers act only on the poll where a button first appears.
        /// </summary>
        private SharpDX.XInput.Gamepad actState = new SharpDX.XInput.Gamepad();
        private SharpDX.XInput.Gamepad lastState = new SharpDX.XInput.Gamepad();


        /// <summary>
        /// Set by threadCalibrateEncoder once its checks pass and cleared when it ends. Clearing it
        /// from outside makes Interpolator and the point loop stop early. startRebelCalibration
        /// checks it before starting a thread.
        /// </summary>
        private bool _ThreadRebelCalibrationRunning = false;
        /// <summary>
        /// Guard checked by startRebelCalibrationReading. It is cleared by
        /// threadReadRebelEncoderCalibration on every exit path, and also by ReadRebelFWVersion
        /// when its wait times out.
        /// </summary>
        private bool _ThreadRebelReadCalibrationRunning = false;

        /// <summary>
        /// Largest position step Interpolator sends per 20 ms cycle during calibration. With 0.5
        /// that is at most 25 position units per second.
        /// </summary>
        private const double CalibVelocity = 0.5;
        /// <summary>
        /// Progress in percent, 0 to 100, written by the calibration and read-back threads as index
        /// * 100 / 35.
        /// </summary>
        public int RebelProgress = 0;

        /// <summary>
        /// Mode flags. The gamepad handlers read them together with flagPositionControl to decide
        /// how the knob and setpoint react.
        /// </summary>
        private bool flagVelocityControl = false;
        private bool flagTorqueControl = false;
        private bool flagPWMControl = false;

        /// <summary>
        /// Held state of the on-screen plus and minus buttons, polled by cyclicRebelExecution to
        /// nudge the knob while held.
        /// </summary>
        private bool buttonPositionMinusPressed = false;
        private bool buttonPositionPlusPressed = false;

        private double positionSoll = 0;
        private double positionSollRebel = 0;
        private double positionIst = 0;
        private double positionLastIst = 0;
        private double velocitySoll = 0;
        private double velocityIst = 0;
        private double torqueSoll = 0;
        private double pwmSoll = 0;
        private double currentIst = 0;
        private int DigitalIn = 0;

        private bool flagRebelEncoderControl = false;
        private double avgCurrent = 0;
        private double avgCurrent10sec = 0;

        public Hardware.HardwareProtocolCANV2 itf = null;
        private double lastPositionForSpeed = 0;

        private readonly TabPageFirmwareParameterV2 tpFirmwareParameterV2;

        /// <summary>
        /// Last nonzero reading per track, plus the marker of the last track seen (0 none yet, 10
        /// for A, 11 for B). These persist between calls of checkLiveCalibrationData. The read-back
        /// thread resets only the switch count and the marker before each run.
        /// </summary>
        private int lastTrackA = 0;
        private int lastTrackB = 0;
        private int CalibrationTrackSwitches = 0;
        private int lastWrittenTrack = 0;

        private ModuleControl.PkgBELBEFENProduction.EncoderCalibrator EncCalibrator = null;

        private bool UiBlocked = false;
        private TestMotorController TestMotorcontrollerWindow;

        /// <summary>
        /// Static, so one chart instance is shared by every SingleModule window.
        /// </summary>
        private static TabPageDebuggingChart dBGChart;
        private System.Windows.Forms.Timer TimerUI;
        /// <summary>
        /// Resolves to Multimedia.Timer through the using alias, not to the Forms timer declared
        /// above it.
        /// </summary>
        private Timer TimerMotion;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.TextBox textBoxLogMessages;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.TextBox textBox3;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.TextBox textBox4;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.TextBox textBox5;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.Button button5;
        private System.Windows.Forms.TabPage tabPageStart;
        private System.Windows.Forms.Button buttonAlignRotor;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox textBoxGearScale;
        private System.Windows.Forms.Label label47;
        private System.Windows.Forms.Label labelTempMotor;
        private System.Windows.Forms.Label label45;
        private System.Windows.Forms.Label labelTempBoard;
        private System.Windows.Forms.CheckBox checkBoxTorqueControl;
        private System.Windows.Forms.Button buttonReferencing;
        private System.Windows.Forms.Button buttonReset;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label labelVoltage;
        private System.Windows.Forms.Button buttonZeroPosition;
        private System.Windows.Forms.Button buttonConnect;
        private System.Windows.Forms.GroupBox groupBoxCurrent;
        private System.Windows.Forms.ProgressBar progressBarCurrent;
        private System.Windows.Forms.GroupBox groupBox1;
        private LBSoft.IndustrialCtrls.Meters.LBDigitalMeter lbDigitalMeterSetPointPos1;
        private System.Windows.Forms.GroupBox groupBox2;
        private LBSoft.IndustrialCtrls.Meters.LBDigitalMeter lbDigitalMeterCurrentPos1;
        private LBSoft.IndustrialCtrls.Knobs.LBKnob PositionKnob;
        private System.Windows.Forms.CheckBox checkBoxVelControl;
        private System.Windows.Forms.CheckBox checkBoxPositionControl;
        private System.Windows.Forms.TabControl tabcontrol;
        private System.Windows.Forms.TabPage tabPageFWUpdate;
        private System.Windows.Forms.CheckBox checkBoxPWMControl;
        private System.Windows.Forms.TabPage tabPageStandAlone;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelSpeed;
        private System.Windows.Forms.TextBox textBoxPos2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox textBoxPos1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button buttonStartStandAlone;
        private System.Windows.Forms.TextBox textBoxAcc;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox textBoxSpeed;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Button buttonStandAloneStop;
        private System.Windows.Forms.TabPage tabPageFWParameterV2;
        private System.Windows.Forms.Button SaveFileV2;
        private System.Windows.Forms.Button OpenFileV2;
        private System.Windows.Forms.Button SaveAllV2;
        private System.Windows.Forms.Button SaveChangesV2;
        private System.Windows.Forms.Button ReadFromBoardV2;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox tbIPAddress;
        private System.Windows.Forms.Button buttonConnectCRI;
        private System.Windows.Forms.TabPage Status;
        private System.Windows.Forms.GroupBox grpBox_Inputs;
        private System.IO.FileSystemWatcher fileSystemWatcher1;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_In3;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_In2;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_In1;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_In0;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.CheckBox chkBox_Out3;
        private System.Windows.Forms.CheckBox chkBox_Out2;
        private System.Windows.Forms.CheckBox chkBox_Out1;
        private System.Windows.Forms.CheckBox chkBox_Out0;
        private System.Windows.Forms.GroupBox grpBox_Error;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_EStop;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_TmpError;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_DriverError;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_EncError;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_OverCur;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_PosLag;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_ComWDT;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_MNE;
        private System.Windows.Forms.GroupBox grpBox_Ref;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_RotorAllign;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_Referenced;
        private System.Windows.Forms.Button checkFWVersion;
        private System.Windows.Forms.GroupBox BoxFirmwareVersion;
        private System.Windows.Forms.Label FWVersionLabel;
        private System.Windows.Forms.GroupBox groupBox9;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_OC_Single;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_OC_RMS;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_Motor_NC;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_ADC_Offset;
        private System.Windows.Forms.Button button_OpenChart;
        private System.Windows.Forms.TabPage RebelEncoder;
        private System.Windows.Forms.GroupBox groupBox11;
        private LBSoft.IndustrialCtrls.Meters.LBDigitalMeter lbDigitalMeterSetPointPos2;
        private System.Windows.Forms.GroupBox groupBox12;
        private LBSoft.IndustrialCtrls.Meters.LBDigitalMeter lbDigitalMeterCurrentPos2;
        private System.Windows.Forms.Button buttonStartRebelCalibration;
        private System.Windows.Forms.Button buttonStopRebelCalibration;
        private System.Windows.Forms.Button buttonReadRebelCalibration;
        private System.Windows.Forms.TextBox textBoxRebelKalibrierung;
        private System.Windows.Forms.ProgressBar progressRebelEncoder;
        private System.Windows.Forms.GroupBox groupBox14;
        private System.Windows.Forms.Label labelRebelencoderFirmwareVersion;
        private System.Windows.Forms.Button buttonRebelencoderGetFirmwareVersion;
        private System.Windows.Forms.GroupBox groupBox13;
        private System.Windows.Forms.GroupBox groupBox15;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Button buttonRebelencoderOffsetRead;
        private System.Windows.Forms.Button buttonRebelencoderOffsetWrite;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox textBoxRebelencoderOffset;
        private System.Windows.Forms.GroupBox groupBox16;
        private LBSoft.IndustrialCtrls.Meters.LBDigitalMeter lbDigitalMeterCurrentRebelencPos;
        private System.Windows.Forms.TextBox textBoxGearReduction;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.GroupBox groupBox17;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_GEARENC_OOR;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_GEARENC_COMError;
        private System.Windows.Forms.Button buttonGamingControllerConnect;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_VEL_High;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_Allign_Current_Low;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.GroupBox groupBox18;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_Rebel_Heartbeat;
        private System.Windows.Forms.Button button_Rebel_Pos_Minus;
        private System.Windows.Forms.Button button_Rebel_Pos_Plus;
        private System.Windows.Forms.Label label13;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_PARAMETER_FAULT;
        private System.Windows.Forms.GroupBox groupBox20;
        private System.Windows.Forms.GroupBox groupBox19;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_OT_Motor;
        private System.Windows.Forms.TextBox textBoxDelay;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Integration.ElementHost elhFirmwareUpdate;
        private System.Windows.Forms.GroupBox groupBox6;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_Positioning_Ready_Flag;
        private System.Windows.Forms.Button buttonRestartParameter;
        private FirmwareUpdateTab firmwareUpdateTab;
        private System.Windows.Forms.DataGridView DataGridViewV2;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_NO_FREEROTATION;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label labelAvgCurrent10sec;
        private System.Windows.Forms.Button buttonEnable;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Label labelErrorCode;
        private LBSoft.IndustrialCtrls.Leds.LBLed lbLed1;
        private System.Windows.Forms.ComboBox comboBoxCANID1;
        private System.Windows.Forms.GroupBox singleCanIdForm;
        private System.Windows.Forms.TableLayoutPanel m_LayoutPanel;
        private System.Windows.Forms.TabPage m_BurstModeTabPage;
        private ModuleControl.PkgBurstMode.BurstModeControl m_BurstModeControl;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.Label labelRebelencoderSerialnumber;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Button buttonRebelencoderSerialnumberRead;
        private System.Windows.Forms.Button buttonClearRebelLog;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_GEARENC_ADCTrackB;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_GEARENC_ADCTrackA;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_GEARENC_CalibCorrupt;
        private LBSoft.IndustrialCtrls.Leds.LBLed LED_GEARENC_CalibError;
        private System.Windows.Forms.CheckBox checkBoxPositionControlRebel;
        private System.Windows.Forms.CheckBox checkBoxVelControlRebel;
        private System.Windows.Forms.Button buttonStandAloneRead;
        private System.Windows.Forms.TabPage tabPageInternal;
        private System.Windows.Forms.Button b_StartEncoderCalibration;
        private System.Windows.Forms.Button b_PrintEncoderCalibration;
        private System.Windows.Forms.Label labelRebelencoderGearbox;
        private System.Windows.Forms.ComboBox cbRebelCalibrationGearboxSelector;
        private System.Windows.Forms.GroupBox groupBox8;
        private System.Windows.Forms.Button bStartProduction;
        private System.Windows.Forms.Button bGenerateSQTP;

        /// <summary>
        /// Polls the pad only while it is connected. Shifting actState into lastState first lets
        /// each handler compare the two snapshots and act once per press rather than on every poll
        /// while the button is held.
        /// </summary>
        private void handleGamingController()
        {
            if (Gamepad.isConnected())
            {
                lastState = actState;
                actState = Gamepad.GetGamepadData();

                handleLeftThumbStick();
                handleLB_RB();
                handleABXY();
                handleDPad();
            }
        }

        /// <summary>
        /// Toggles the pad connection and keeps the button caption in step. The caption changes to
        /// Controller Disconnect only after connect reports success.
        /// </summary>
        public void ButtonConnectGamingController(object sender, EventArgs e)
        {
            if (Gamepad.isConnected())
            {
                buttonGamingControllerConnect.Text = "Controller Connect";
                Gamepad.disconnect();
            }
            else
            {
                if (Gamepad.connect())
                    buttonGamingControllerConnect.Text = "Controller Disconnect";
            }
        }

        /// <summary>
        /// Maps the left stick's X axis onto PositionKnob in position or velocity mode, and only
        /// while the drive reports no error.
        /// </summary>
        private void handleLeftThumbStick()
        {
            float x = actState.LeftThumbX;

            // remove dead zone
            if (x <= 7849 && x >= -7849)
                x = 0;

            if (itf != null)
            {
                if (flagPositionControl)
                {
                    if (itf.GetErrorValue() == 0)
                    {
                        // Full deflection (32767) adds about 1 to the knob per poll, half
                        // deflection about 0.5. Readings within ±7849 were zeroed above, so a
                        // resting stick does not drift the knob.
                        PositionKnob.Value = PositionKnob.Value + x / 32767.0f;
                    }
                }
                if (flagVelocityControl)
                {
                    if (itf.GetErrorValue() == 0)
                    {
                        // Buttons is compared with ==, so the recenter fires only when the stick
                        // click is the sole button held and was not held on the previous poll.
                        // Zeroing x then keeps the stick from moving the knob off the midpoint in
                        // the same poll.
                        if (actState.Buttons == SharpDX.XInput.GamepadButtonFlags.LeftThumb && lastState.Buttons != SharpDX.XInput.GamepadButtonFlags.LeftThumb)
                        {
                            x = 0;
                            PositionKnob.Value = PositionKnob.MaxValue / 2;
                        }
                        PositionKnob.Value = PositionKnob.Value + x / 32767.0f;
                    }
                }
            }
        }

        /// <summary>
        /// LeftShoulder steps the CAN ID selection forward and RightShoulder steps it back, each
        /// clamped to the list bounds. As elsewhere, the == comparison means no other button may be
        /// held at the same time.
        /// </summary>
        private void handleLB_RB()
        {
            if (actState.Buttons == SharpDX.XInput.GamepadButtonFlags.LeftShoulder && lastState.Buttons != SharpDX.XInput.GamepadButtonFlags.LeftShoulder && comboBoxCANID1.SelectedIndex < comboBoxCANID1.Items.Count - 1)
            {
                comboBoxCANID1.SelectedIndex += 1;
                log.DebugFormat("LeftShoulder pressed");
            }

            if (actState.Buttons == SharpDX.XInput.GamepadButtonFlags.RightShoulder && lastState.Buttons != SharpDX.XInput.GamepadButtonFlags.RightShoulder && comboBoxCANID1.SelectedIndex > 0)
            {
                comboBoxCANID1.SelectedIndex -= 1;
                log.DebugFormat("RightShoulder pressed");
            }
        }

        /// <summary>
        /// X clears drive errors and pulls the setpoint onto the measured position, so a later run
        /// starts from where the axis is. Y enables the motor and sets lbLed1 blinking. A missing
        /// interface returns from the whole method, so the other button is not checked on that
        /// poll.
        /// </summary>
        private void handleABXY()
        {
            // X - Button
            if (actState.Buttons == SharpDX.XInput.GamepadButtonFlags.X && lastState.Buttons != SharpDX.XInput.GamepadButtonFlags.X)
            {
                if (itf == null)
                {
                    log.Error("CAN Interface not connected - abort!");
                    return;
                }
                itf.ResetError();
                if (flagPositionControl)
                {
                    positionSoll = positionIst;
                    // In position mode the knob's midpoint stands for position zero, so the knob
                    // goes to midpoint plus the measured position. In the other modes the bare
                    // midpoint is used as the neutral setting.
                    PositionKnob.Value = PositionKnob.MaxValue / 2 + (float)positionSoll;
                }
                else if(flagVelocityControl || flagTorqueControl || flagPWMControl)
                {
                    positionSoll = positionIst;
                    PositionKnob.Value = PositionKnob.MaxValue / 2;
                }
            }

            // Y - Button
            if (actState.Buttons == SharpDX.XInput.GamepadButtonFlags.Y && lastState.Buttons != SharpDX.XInput.GamepadButtonFlags.Y)
            {
                if (itf == null)
                {
                    log.Error("CAN Interface not connected - abort!");
                    return;
                }
                itf.EnableMotor(true);
                lbLed1.State = LBSoft.IndustrialCtrls.Leds.LBLed.LedState.Blink;
            }
        }

        /// <summary>
        /// DPad up and right tick the same checkboxes a user would, so any mode change follows the
        /// same path as a click.
        /// </summary>
        private void handleDPad()
        {
            // DPad up
            if (actState.Buttons == SharpDX.XInput.GamepadButtonFlags.DPadUp && lastState.Buttons != SharpDX.XInput.GamepadButtonFlags.DPadUp)
            {
                checkBoxPositionControl.CheckState = System.Windows.Forms.CheckState.Checked;
            }

            // DPad right
            if (actState.Buttons == SharpDX.XInput.GamepadButtonFlags.DPadRight && lastState.Buttons != SharpDX.XInput.GamepadButtonFlags.DPadRight)
            {
                checkBoxVelControl.CheckState = System.Windows.Forms.CheckState.Checked;
            }
        }

        /// <summary>
        /// While the plus or minus flag is set, moves the knob by 0.5 per call in position mode,
        /// with plus taking precedence if both are set. Nothing moves while the drive reports an
        /// error.
        /// </summary>
        private void cyclicRebelExecution()
        {
            if (itf == null)
                return;

            if (flagPositionControl && itf.GetErrorValue() == 0)
            {
                if (buttonPositionPlusPressed == true)
                {
                    PositionKnob.Value = PositionKnob.Value + 0.5f;
                }
                else if (buttonPositionMinusPressed == true)
                {
                    PositionKnob.Value = PositionKnob.Value - 0.5f;
                }
            }
        }

        /// <summary>
        /// Starts the calibration on its own above-normal-priority thread unless the running flag
        /// is set. That flag is set only inside the thread, after its precondition checks.
        /// </summary>
        public void startRebelCalibration()
        {
            if (!_ThreadRebelCalibrationRunning)
            {
                Thread thr = new Thread(threadCalibrateEncoder);
                thr.Priority = ThreadPriority.AboveNormal;
                thr.Name = "CalibrateEncoderThread";
                thr.Start();
            }
        }

        /// <summary>
        /// Runs on a worker thread and blocks with sleeps throughout. It requires position mode and
        /// an interface, then zeroes the axis, switches the encoder to config mode and encoder
        /// control, enables the motor, and visits 36 points with one store command per point. Every
        /// exit path clears _ThreadRebelCalibrationRunning. The successful path starts the
        /// read-back check before clearing it.
        /// </summary>
        public void threadCalibrateEncoder()
        {
            if (!flagPositionControl)
            {
                log.Error("Not in Positionmode - abort!");
                _ThreadRebelCalibrationRunning = false;
                return;
            }

            if (itf == null)
            {
                log.Error("CAN Interface not connected - abort!");
                _ThreadRebelCalibrationRunning = false;
                return;
            }
            // Set only after both checks pass, so an early abort leaves it false. From here on,
            // clearing it from outside stops Interpolator and the loop below.
            _ThreadRebelCalibrationRunning = true;

            log.Info("Starting Rebelencoder calibration!");

            // wait for controller to respond
            Thread.Sleep(6000);

            // Step indexes the calibration point and travels in byte 6 of the command. Bytes 0 to
            // 2 stay fixed for every point.
            byte Step = 0;
            byte[] calibData = new byte[8];
            calibData[0] = 0x1;
            calibData[1] = 174;
            calibData[2] = 240;
            calibData[3] = 0;
            calibData[4] = 0;
            calibData[5] = 0;
            // Errors are reset and the current position is declared zero before encoder control
            // starts, so the sweep below is measured from here. The setpoint is also set to 0 so
            // it matches the new zero.
            itf.ResetError();
            Thread.Sleep(100);
            itf.SetToZeroPos(0);
            SetAxisPosition(0.0);

            setRebelEncToConfigMode();

            Thread.Sleep(20);

            ActivateRebelEncoderControl();

            Thread.Sleep(100);

            // Reset errors
            itf.ResetError();

            setRebelEncToConfigMode();

            Thread.Sleep(100);

            // Enable motor
            itf.EnableMotor(true);

            // Wait to allign rotor
            Thread.Sleep(4000);

            //Move Axis to start pos
            Interpolator(CalibVelocity, -185.0d);
            // Going to -185 first and then up to -180 means every point, including the first, is
            // reached while moving in the positive direction.
            Thread.Sleep(1000);
            Interpolator(CalibVelocity, -180.0d);

            // Visits -180, -170, … 170, which is 36 points with Step 0 to 35. The loop variable
            // adds exact whole tens, so rounding skips no point.
            for (double pos = -180.0; pos <= 170.0; pos += 10.0d)
            {
                // On a user abort, Interpolator has already returned early because of the cleared
                // flag, so the axis stays where it stopped.
                if (_ThreadRebelCalibrationRunning == false)
                {
                    itf.ResetError();
                    log.ErrorFormat("Rebelencoder calibration terminated! - by user");
                    return;
                }
                // A drive error ends the run, and the thread clears the flag itself here.
                if (itf.GetErrorValue() != 0)
                {
                    itf.ResetError();
                    log.ErrorFormat("Rebelencoder calibration terminated! - axis fault");
                    _ThreadRebelCalibrationRunning = false;
                    return;
                }

                // Step is a byte but the arithmetic is int: Step 7 gives 700 / 35 = 20, and Step
                // 35 gives 100.
                RebelProgress = (Step * 100 / 35);

                //Move Axis async
                Interpolator(CalibVelocity, pos);

                //Wait a time Tier to stand still
                Thread.Sleep(3000);

                // The EEPROM unlock comes before each store command. The reply flag is cleared
                // before sending, so the wait below ends only after a reply arrives following this
                // command.
                unlockRebelEncoderEEPROM();
                // The logged angle is Step * 10 counted from the start point. Step 3 is logged as
                // 30 while the axis is at -150.
                log.InfoFormat("Encoderpoint {0} - {1} set", Step, Step * 10);
                calibData[6] = Step;
                itf.joints[0].RebelEncoderMSGReceived = false;
                itf.SendCANMessageByIndex(0, calibData, 7);
                Step++;

                Thread.Sleep(500);

                // Polls about once per millisecond, so 2000 polls means at least roughly two
                // seconds before giving up. On timeout the axis is driven back to 0 while the flag
                // is still set; otherwise Interpolator would return at once.
                int Cnt = 0;
                while (itf.joints[0].RebelEncoderMSGReceived != true)
                {
                    Cnt++;
                    if (Cnt > 2000)
                    {
                        log.ErrorFormat("Rebelencoder no response!");
                        Interpolator(CalibVelocity, 0.0d);
                        itf.ResetError();
                        DeactivateRebelEncoderControl();
                        _ThreadRebelCalibrationRunning = false;
                        return;
                    }
                    Thread.Sleep(1);
                }

                itf.joints[0].RebelEncoderMSGReceived = false;
            }

            // Returns to 0, deactivates encoder control and starts the read-back check, clearing
            // the flag only at the end.
            Interpolator(CalibVelocity, 0.0d);
            Thread.Sleep(2000);

            // Reset errors
            itf.ResetError();

            DeactivateRebelEncoderControl();

            startRebelCalibrationReading();
            _ThreadRebelCalibrationRunning = false;
            log.Info("Rebelencoder calibrated!");
        }

        /// <summary>
        /// Only clears the flag. The thread notices at its next check in Interpolator or at the
        /// next point, so the stop is not immediate.
        /// </summary>
        public void requestCalibrationThreadAbort()
        {
            _ThreadRebelCalibrationRunning = false;
        }

        /// <summary>
        /// Ramps joint 0 from its current position to targetPosition by sending SetAxisPosition
        /// every 20 ms, blocking the caller until done. Because it returns as soon as
        /// _ThreadRebelCalibrationRunning is false, it moves nothing unless that flag is set. The
        /// step starts at TargetVelocity / 30 and grows by that amount per cycle up to
        /// TargetVelocity. With 0.5 the steps run 0.0167, 0.0333, … 0.5 over about 30 cycles. When
        /// the next step would pass the target, the exact target is sent instead.
        /// </summary>
        private void Interpolator(double TargetVelocity, double targetPosition)
        {
            //Accelleration has to be 1/30 of CalibVelocity to cage the maximum peak current 

            double Accelleration = TargetVelocity / 30.0;
            // Reads all joints into a six-element array; only joint 0 is ramped.
            double[] ActualJoints = new double[6];
            itf.GetJoints(ref ActualJoints);
            double ActualJoint = ActualJoints[0];
            double originalPosition = 0.0f;

            if (ActualJoint < targetPosition)
            {
                for (originalPosition = ActualJoint; originalPosition < targetPosition; originalPosition += Accelleration)
                {
                    if (_ThreadRebelCalibrationRunning == false)
                        return;

                    SetAxisPosition(originalPosition);

                    // The step grows before the loop adds it, so the first move after the start
                    // position is already two increments long.
                    if (Accelleration < TargetVelocity)
                        Accelleration += (TargetVelocity / 30.0d);

                    //do we reached the target position 
                    if ((originalPosition + Accelleration) >= targetPosition)
                    {
                        Thread.Sleep(20);
                        SetAxisPosition(targetPosition);
                        return;
                    }
                    Thread.Sleep(20);
                }
                return;
            }

            else
            {
                // Mirror of the branch above, for targets below the current position. A target
                // equal to it skips the loop and sends nothing.
                for (originalPosition = ActualJoint; originalPosition > targetPosition; originalPosition -= Accelleration)
                {
                    if (_ThreadRebelCalibrationRunning == false)
                        return;

                    SetAxisPosition(originalPosition);

                    if (Accelleration < TargetVelocity)
                        Accelleration += (TargetVelocity / 30.0d);

                    //do we reached the target position 
                    if ((originalPosition - Accelleration) <= targetPosition)
                    {
                        Thread.Sleep(20);
                        SetAxisPosition(targetPosition);
                        return;
                    }
                    Thread.Sleep(20);
                }
            }
        }

        /// <summary>
        /// Requests the 36 stored calibration points one at a time, logs each pair of track values
        /// and checks it. The log then turns white on success, or red with a sound and an error
        /// message box on failure. Each request waits for the reply flag with the same 2000-poll
        /// limit as the calibration. A timeout writes ERROR and ends without a verdict.
        /// </summary>
        private void threadReadRebelEncoderCalibration()
        {
            bool CalibrationOK = true;
            int Counter = 0;

            if (itf == null)
            {
                log.Error("CAN Interface not connected - abort!");
                _ThreadRebelReadCalibrationRunning = false;
                return;
            }

            log.Info("Reading Rebelencoder calibration!");

            // Read requests carry the entry number Step + i, that is 32 to 67, in byte 2. The
            // store command carries the point in byte 6 instead.
            byte Step = 32;
            byte[] calibData = new byte[8];
            calibData[0] = 0x1;
            calibData[1] = 174;
            calibData[2] = 0;
            calibData[3] = 0;
            calibData[4] = 0;
            calibData[5] = 0;

            // debug log
            string logLine = string.Format("Reading calibration from CAN ID 0x{0:X2}\n", itf.joints[0].messageID ) + DateTime.Now.ToString();
            writeToRebelLog(logLine);

            CalibData.clear();
            // Resets the switch count and track marker that checkLiveCalibrationData carries from
            // point to point.
            CalibrationTrackSwitches = 0;
            lastWrittenTrack = 0;

            for (byte i = 0; i <= 35; i++)
            {
                RebelProgress = (i * 100 / 35);

                int Cnt = 0;
                calibData[2] = (byte)(Step + i);
                itf.joints[0].RebelEncoderMSGReceived = false;
                itf.SendCANMessageByIndex(0, calibData, 7);
                while(itf.joints[0].RebelEncoderMSGReceived != true)
                {
                    Cnt++;
                    if (Cnt > 2000)
                    {
                        log.ErrorFormat("Rebelencoder no response!");
                        writeToRebelLog("ERROR\r\n");
                        _ThreadRebelReadCalibrationRunning = false;
                        return;
                    }
                    Thread.Sleep(1);
                }
                // Each track is a big-endian 16-bit value: bytes 0x07 and 0xD0 give 2000.
                int gelA = (itf.joints[0].Rebeldata[3] << 8) + (itf.joints[0].Rebeldata[4]);
                int gelB = (itf.joints[0].Rebeldata[5] << 8) + (itf.joints[0].Rebeldata[6]);
                // Angles are logged as i * 10 padded to three digits (for example 050°), and
                // values as four hex digits.
                logLine = "Pos: " + (i * 10).ToString("D3") + "° A: " + gelA.ToString("X4") + " B: " + gelB.ToString("X4");
                writeToRebelLog(logLine);

                // Counter rises for each point with a value on track A and falls for each point on
                // track B. With all 36 points on A it ends at 36; with 20 on A and 16 on B it ends
                // at 4.
                if (gelA != 0)
                {
                    Counter++;
                }
                if (gelB != 0)
                {
                    Counter--;
                }

                // A failing point does not stop the loop, so every point is still logged and
                // checked.
                if (checkLiveCalibrationData(gelA, gelB) == false)
                {
                    CalibrationOK = false;
                }

                Thread.Sleep(10);

            }

            // An imbalance of more than 5 points between the tracks fails the whole run, even when
            // every point passed on its own.
            if (Math.Abs(Counter) > 5)
            {
                CalibrationOK = false;
                writeToRebelLog(string.Format("Error: Only one Track used. Diff exceeded {0}", 5));
            }

            if (CalibrationOK)
            {
                writeToRebelLog("Data check passed");
                setColorRebelLog(System.Drawing.Color.White);
            }
            else
            {
                writeToRebelLog("Data check failed");
                setColorRebelLog(System.Drawing.Color.Red);

                System.Media.SystemSounds.Hand.Play();

                string message = "Data check for Rebelencoder failed!\nPlease calibrate again or contact talsania support for further help.\nTel.: +00 0000 0000 0000";
                string caption = "Calibration error";
                System.Windows.Forms.MessageBox.Show(message, caption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            writeToRebelLog("");

            _ThreadRebelReadCalibrationRunning = false;
        }

        /// <summary>
        /// check the received values for parameter
        /// 
        /// at least on track has to be 0,
        /// no track has to be the same as the last on
        /// values between 500 and 8000
        /// track has only be changed twice
        /// difference of 2 tracks 500 or more 
        /// </summary>
        /// <param name="TrackA"></param>
        /// <param name="TrackB"></param>
        /// <returns>true if check passed otherwise false</returns>
        public bool checkLiveCalibrationData(int TrackA, int TrackB)
        {
            // Exactly one track may be nonzero: both nonzero fails the first test, and both zero
            // fails the A-equals-B test. The check also updates the per-track history and the
            // switch count, so it must be called once per point and in order.
            var switchedTracks = false;
            int lastValue, currentValue;
            lastValue = currentValue = 0;

            if ((TrackA != 0) && (TrackB != 0))
            {
                writeToRebelLog("Error both tracks have values");
                return false;
            }

            if (TrackA == TrackB)
            {
                writeToRebelLog("Error A equals B");
                return false;
            }

            if (TrackA != 0)
            {
                // A marker of 0 means no point yet, so the first point never counts as a switch.
                if ((lastWrittenTrack != 0) && (lastWrittenTrack != 10))
                {
                    CalibrationTrackSwitches++;
                    // track switched
                    switchedTracks = true;
                }
                // History is updated before the range test, so a rejected value still becomes the
                // comparison base for the next point on this track.
                lastWrittenTrack = 10;

                lastValue = lastTrackA;
                currentValue = TrackA;
                lastTrackA = TrackA;
                if (TrackA < 500)
                {
                    // The limits are printed with X4, so the log shows them in hex (01F4 and
                    // 1F40), while the comparisons use decimal 500 and 8000.
                    writeToRebelLog(string.Format("Error Track A < {0:X4}", 500));
                    return false;
                }
                if (TrackA > 8000)
                {
                    writeToRebelLog(string.Format("Error Track A > {0:X4}", 8000));
                    return false;
                }
            }
            else
            {
                if (TrackB != 0)
                {
                    if ((lastWrittenTrack != 0) && (lastWrittenTrack != 11))
                    {
                        CalibrationTrackSwitches++;
                        // track switched
                        switchedTracks = true;
                    }
                    lastWrittenTrack = 11;

                    lastValue = lastTrackB;
                    currentValue = TrackB;
                    lastTrackB = TrackB;
                    if (TrackB < 500)
                    {
                        writeToRebelLog(string.Format("Error Track B < {0:X4}", 500));
                        return false;
                    }
                    if (TrackB > 8000)
                    {
                        writeToRebelLog(string.Format("Error Track B > {0:X4}", 8000));
                        return false;
                    }
                    // The switch limit is checked only in the track B branch, and only when this
                    // point itself switched and more than two switches have been counted. For
                    // example, A, B, A, B counts three switches and fails at the last B.
                    if ((CalibrationTrackSwitches > 2) & (switchedTracks != false))
                    {
                        writeToRebelLog("Error Track switched to often");
                        return false;
                    }
                }

            }

            // Compares this value with the previous one on the same track and fails when they are
            // 100 or less apart. Last A 0x0780 and current A 0x0800 differ by 128 and pass. Before
            // any reading the stored value is 0, so a first in-range reading passes.
            if (Math.Abs(lastValue - currentValue) <= 100)
            {
                writeToRebelLog("Error check Value distance");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts the read-back check on a normal-priority worker thread with de-DE culture, unless
        /// _ThreadRebelReadCalibrationRunning is set.
        /// </summary>
        public void startRebelCalibrationReading()
        {
            if (!_ThreadRebelReadCalibrationRunning)
            {
                CultureInfo ci = new CultureInfo("de-DE");
                Thread thr = new Thread(threadReadRebelEncoderCalibration);
                thr.Priority = ThreadPriority.Normal;
                thr.Name = "ReadEncoderCalibrationThread";
                thr.CurrentCulture = ci;

                thr.Start();
            }
        }

        /// <summary>
        /// Can be called from worker threads. Off the UI thread it re-enters itself through a
        /// synchronous Invoke, so the caller waits until the line is appended. It always returns
        /// true.
        /// </summary>
        public bool writeToRebelLog(string msg)
        {
            if (this.InvokeRequired)
            {
                return (bool)this.Invoke(new Func<string, bool>(writeToRebelLog), new object[] { msg });
            }
            else
            {
                textBoxRebelKalibrierung.AppendText(msg + "\r\n");
            }
            return true;
        }

        /// <summary>
        /// Same marshalling pattern as writeToRebelLog, applied to the log's background colour.
        /// </summary>
        public bool setColorRebelLog(System.Drawing.Color color)
        {
            if (this.InvokeRequired)
            {
                return (bool)this.Invoke(new Func<System.Drawing.Color, bool>(setColorRebelLog), new object[] { color });
            }
            else
            {
                textBoxRebelKalibrierung.BackColor = color;
            }
            return true;
        }

        /// <summary>
        /// Sends the version request with byte 2 set to 2 and blocks polling for the reply. It then
        /// takes major and minor from bytes 5 and 6 and hands them to the UI. Because it can block
        /// for about two seconds, ReadRebelFWVersionAsync runs it off the UI thread.
        /// </summary>
        public void ReadRebelFWVersion()
        {
            /*
             Read Rebel Firmware 
             */

            int Cnt = 0;

            if (itf == null)
            {
                log.Error("CAN Interface not connected - abort!");
                return;
            }

            byte[] calibCData = new byte[8];
            calibCData[0] = 0x1;
            calibCData[1] = 174;
            calibCData[2] = 2;
            calibCData[3] = 0;
            calibCData[4] = 0;
            calibCData[5] = 0;
            calibCData[6] = 0;

            itf.joints[0].RebelEncoderMSGReceived = false;
            itf.SendCANMessageByIndex(0, calibCData, 7);
            while (itf.joints[0].RebelEncoderMSGReceived != true)
            {
                Cnt++;
                if (Cnt > 2000)
                {
                    log.ErrorFormat("Rebelencoder no response!");
                    _ThreadRebelReadCalibrationRunning = false;
                    return;
                }
                itf.joints[0].RebelEncoderMSGReceived = false;
                Thread.Sleep(1);
            }
            int Rebelmajor = (itf.joints[0].Rebeldata[5]);
            int Rebelminor = (itf.joints[0].Rebeldata[6]);

            SetFWVersionUI(Rebelmajor, Rebelminor);
        }

        /// <summary>
        /// Runs the blocking read as a thread-pool task. The label update inside marshals back to
        /// the UI thread.
        /// </summary>
        public Task ReadRebelFWVersionAsync()
        {
            return Task.Factory.StartNew(() => ReadRebelFWVersion());
        }

        /// <summary>
        /// Formats as v, major, a space, a dot and minor: major 1 and minor 4 show as v1 .4.
        /// </summary>
        public bool SetFWVersionUI(int major, int minor)
        {
            if (this.InvokeRequired)
            {
                return (bool)this.Invoke(new Func<int, int, bool>(SetFWVersionUI), new object[] { major, minor });
            }
            else
            {
                labelRebelencoderFirmwareVersion.Text = (string.Format("v{0} .{1}", major, minor));
            }
            return true;
        }

        /// <summary>
        /// Parses the offset with the current culture, clamps it to -180..180 and logs an error but
        /// carries on with the clamped value. It then scales by 100 and, after unlocking the
        /// EEPROM, sends it as a signed 32-bit big-endian integer in bytes 3 to 6.
        /// </summary>
        public void writeRebelOffset()
        {

            if (itf == null)
            {
                log.Error("CAN Interface not connected - abort!");
                return;
            }

            if (!double.TryParse(textBoxRebelencoderOffset.Text, out double value))
            {
                log.ErrorFormat("Rebelencoder offset is not a number!");
                return;
            }
            if (value > 180)
            {
                log.ErrorFormat("Rebelencoder offset to big [-180.0 180.0]!");
                value = 180;
            }
            else if (value < -180)
            {
                log.ErrorFormat("Rebelencoder offset to small [-180.0 180.0]!");
                value = -180;
            }
            writeToRebelOffsetLabel(value);
            byte[] calibData = new byte[8];

            // The cast truncates toward zero. 12.345 becomes 1234, sent as 00 00 04 D2. -12.345
            // becomes -1234, sent in two's complement as FF FF FB 2E.
            value *= 100;
            int wert = (int)value;
            calibData[0] = 0x1;
            calibData[1] = 174;
            calibData[2] = 241;
            calibData[3] = (byte)((wert >> 24) & 0xff);
            calibData[4] = (byte)((wert >> 16) & 0xff);
            calibData[5] = (byte)((wert >> 8) & 0xff);
            calibData[6] = (byte)(wert & 0xff);
            unlockRebelEncoderEEPROM();
            itf.SendCANMessageByIndex(0, calibData, 7);
        }
    }
}
