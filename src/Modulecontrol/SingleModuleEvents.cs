/*
 * Event handlers and status helpers for the single-module form: user actions are turned into calls
 * on the hardware interface `itf`, and hardware state is read back into LEDs, labels and text
 * boxes. Four control-mode checkboxes (position, velocity, torque, PWM) are kept mutually
 * exclusive through the shared `flag*Control` fields and `lastCtrlMode`, and each mode change
 * repositions `PositionKnob`. Most hardware actions check `itf` for null first, so they do nothing
 * or only log while disconnected. The stand-alone motion handlers parse set points from text
 * boxes, scale them by the gear scale and exchange them with the module, either through `itf`
 * calls or raw CAN messages. Tab pages can be hidden and shown again, and `BlockUI` locks
 * connection buttons and tab switching while a long operation runs.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using LBSoft.IndustrialCtrls.Leds;
using log4net.Core;
using log4net.Repository.Hierarchy;
using log4net;
using Hardware;
using ModuleControl.PkgBELBEFENProduction.UI;
using System.Collections.Generic;
using System.Globalization;
using ModuleControl.PkgBELBEFENProduction;
using ModuleControl.PkgHardware;

namespace ModuleControl
{
    public partial class SingleModule : Form
    {
        #region state_machine_gui

        /// <summary>
        /// Makes position control the only active mode (`lastCtrlMode` 1). Unchecking the other
        /// boxes raises their own CheckedChanged handlers, whose else branches clear only their own
        /// flag, so the flags set here stay as they are. Setting a box to the value it already has
        /// raises no event, so the re-check of this box and its Rebel twin does not loop.
        /// </summary>
        private void checkBoxPositionControl_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxPositionControl.Checked)
            {
                flagPositionControl = true;
                flagVelocityControl = false;
                flagTorqueControl = false;
                flagPWMControl = false;
                lastCtrlMode = 1;
                checkBoxVelControl.Checked = false;
                checkBoxVelControlRebel.Checked = false;
                checkBoxTorqueControl.Checked = false;
                checkBoxPWMControl.Checked = false;
                checkBoxPositionControl.Checked = true;
                checkBoxPositionControlRebel.Checked = true;
                groupBox1.Text = "Position Set Point [°]";
                log.InfoFormat("Position Control enabled");

                // The knob is centred on zero, so the current actual position is added to half the
                // scale. For example, with a MaxValue of 360 and positionIst of 30 the knob is set
                // to 210, and the set point starts where the axis already is.
                if (flagPositionControl)
                {
                    positionSoll = positionIst;
                    PositionKnob.Value = ((PositionKnob.MaxValue / 2.0f) + (float)positionSoll * 1.0f);
                }
            }
            else
            {
                // Clears only this mode's flag. Whatever triggered the uncheck is responsible for
                // setting the new mode's flag.
                flagPositionControl = false;
                checkBoxPositionControl.Checked = false;
                checkBoxPositionControlRebel.Checked = false;
                log.InfoFormat("Position Control disabled");
            }
        }

        /// <summary>
        /// Checking either box runs the matching CheckedChanged handler, which does the actual mode
        /// switch. Velocity and position also have Rebel-tab twins, which are checked here too.
        /// </summary>
        internal void EnableVelocityMode()
        {
            checkBoxVelControl.Checked = true;
            checkBoxVelControlRebel.Checked = true;
        }

        internal void EnableTorqueMode()
        {
            checkBoxTorqueControl.Checked = true;
        }

        internal void EnablePWMMode()
        {
            checkBoxPWMControl.Checked = true;
        }

        internal void EnablePositionMode()
        {
            checkBoxPositionControl.Checked = true;
            checkBoxPositionControlRebel.Checked = true;
        }

        /// <summary>
        /// Makes velocity control active (`lastCtrlMode` 2) and unchecks the other mode boxes, with
        /// the same event chaining as the position handler.
        /// </summary>
        private void checkBoxVelControl_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxVelControl.Checked)
            {
                flagPositionControl = false;
                flagVelocityControl = true;
                flagTorqueControl = false;
                flagPWMControl = false;
                lastCtrlMode = 2;
                groupBox1.Text = "Velocity Set Point [°/s]";

                checkBoxPositionControl.Checked = false;
                checkBoxPositionControlRebel.Checked = false;
                checkBoxTorqueControl.Checked = false;
                checkBoxPWMControl.Checked = false;
                checkBoxVelControl.Checked = true;
                checkBoxVelControlRebel.Checked = true;
                log.InfoFormat("Velocitiy Control enabled");

                // Copies the actual position into the set point and moves the knob to its
                // midpoint, the zero point of the scale, so the new mode starts from a zero set
                // point.
                if (flagVelocityControl || flagTorqueControl || flagPWMControl)
                {
                    positionSoll = positionIst;
                    PositionKnob.Value = (PositionKnob.MaxValue / 2.0f);
                }
            }
            else
            {
                flagVelocityControl = false;
                checkBoxVelControl.Checked = false;
                checkBoxVelControlRebel.Checked = false;
                log.InfoFormat("Velocity Control disabled");
            }
        }

        /// <summary>
        /// Makes torque control active (`lastCtrlMode` 3); the group box caption shows that the
        /// knob now sets a current in mA.
        /// </summary>
        private void checkBoxTorqueControl_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxTorqueControl.Checked)
            {
                flagPositionControl = false;
                flagVelocityControl = false;
                flagTorqueControl = true;
                flagPWMControl = false;
                lastCtrlMode = 3;
                groupBox1.Text = "Torque Set Point [mA]";
                checkBoxPositionControl.Checked = false;
                checkBoxVelControl.Checked = false;
                checkBoxVelControlRebel.Checked = false;
                checkBoxPWMControl.Checked = false;
                log.InfoFormat("Torque Control enabled");

                // Same reset as in velocity mode: the knob goes to its midpoint and the position
                // set point follows the actual position.
                if (flagVelocityControl || flagTorqueControl || flagPWMControl)
                {
                    positionSoll = positionIst;
                    PositionKnob.Value = PositionKnob.MaxValue / 2.0f;
                }
            }
            else
            {
                flagTorqueControl = false;
                checkBoxTorqueControl.Checked = false;
                log.InfoFormat("Torque Control disabled");
            }
        }

        /// <summary>
        /// Makes PWM control active (`lastCtrlMode` 4) and unchecks every other mode box, including
        /// both Rebel twins.
        /// </summary>
        private void checkBoxPWMControl_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxPWMControl.Checked)
            {
                flagPositionControl = false;
                flagVelocityControl = false;
                flagTorqueControl = false;
                flagPWMControl = true;
                lastCtrlMode = 4;
                groupBox1.Text = "PWM Set Point";
                checkBoxPositionControl.Checked = false;
                checkBoxPositionControlRebel.Checked = false;
                checkBoxVelControl.Checked = false;
                checkBoxVelControlRebel.Checked = false;
                checkBoxTorqueControl.Checked = false;    
                log.InfoFormat("PWM Control enabled");

                if (flagVelocityControl || flagTorqueControl || flagPWMControl)
                {
                    positionSoll = positionIst;
                    PositionKnob.Value = (PositionKnob.MaxValue / 2.0f);
                }
            }
            else
            {
                flagPWMControl = false;
                checkBoxPWMControl.Checked = false;
                log.InfoFormat("PWM Control disabled");
            }
        }

        #endregion

        #region RestartDevice
        /// <summary>
        /// Sends a restart to the first joint's message ID. Both firmware-version labels are then
        /// reset, because the displayed versions are no longer confirmed after the restart. Without
        /// a connection it only logs an error.
        /// </summary>
        public void RestartDevice()
        {
            if (itf != null)
            {
                int jointID = itf.joints[0].messageID;

                log.Info("INFO - Restarting Device");
                itf.RestartDevice(jointID, HardwareProtocolCANV2.RESTART_STATE.RESTART_COMPLETED_BOOTLOADER);
                labelRebelencoderFirmwareVersion.Text = "no Version";
                FWVersionLabel.Text = "no Version";
            }
            else
                log.Error("ERROR - please connect first!");
        }

        /// <summary>
        /// ///////////////////////////////StandAloneMode///////////////////////////////
        /// </summary>
        private void buttonStandAloneStop_Click(object sender, EventArgs e)
        {
            if (itf != null)
            {
                // The motor is disabled before the stand-alone motion is stopped.
                itf.EnableMotor(false);
                itf.StopStandAloneMotion();
            }
        }
        #endregion

        #region ParameterTabelle
        /// <summary>
        /// These parameter-table buttons delegate entirely to `tpFirmwareParameterV2`. The two save
        /// handlers differ only in the flag they pass to `SaveChangesOnBoard` (true for "save
        /// changes", false for "save all").
        /// </summary>
        private void ReadFromBoardV2_Click(object sender, EventArgs e)
        {
            tpFirmwareParameterV2.LoadFromBoard();
        }

        private void buttonSaveChangesV2_click(object sender, EventArgs e)
        {
            tpFirmwareParameterV2.SaveChangesOnBoard(true);
        }

        private void button_SaveAllV2_click(object sender, EventArgs e)
        {
            tpFirmwareParameterV2.SaveChangesOnBoard(false);
        }

        private void button_OpenFileV2_click(object sender, EventArgs e)
        {
            tpFirmwareParameterV2.LoadFile();
        }
        #endregion

        #region Digital IO
        /// <summary>
        /// Each output checkbox maps to one output number, given as the second argument of `SetIO`.
        /// The first argument is 0 for all four outputs, and nothing is sent while disconnected.
        /// </summary>
        private void chkBox_Out2_CheckedChanged(object sender, EventArgs e)
        {
            if (itf != null)
                itf.SetIO(0, 2, chkBox_Out2.Checked);
        }
        private void chkBox_Out0_CheckedChanged(object sender, EventArgs e)
        {
            if (itf != null)
                itf.SetIO(0, 0, chkBox_Out0.Checked);
        }
        private void chkBox_Out1_CheckedChanged(object sender, EventArgs e)
        {
            if (itf != null)
                itf.SetIO(0, 1, chkBox_Out1.Checked);
        }
        private void chkBox_Out3_CheckedChanged(object sender, EventArgs e)
        {
            if (itf != null)
                itf.SetIO(0, 3, chkBox_Out3.Checked);
        }
        #endregion

        #region Firmware
        private void checkFWVersion_Click(object sender, EventArgs e)
        {
            if (itf != null)
            {
                try
                {
                    int jointID = itf.joints[0].messageID;
                    var FWVersion = itf.GetFWVersion(jointID);
                    // Each version part is padded to two digits, so a reply of (3, 9, 1) is shown
                    // as "v03.09.01".
                    string FWVersion_string = "v" + FWVersion.Item1.ToString("D2") + "." + FWVersion.Item2.ToString("D2") + "." + FWVersion.Item3.ToString("D2");
                    FWVersionLabel.Text = FWVersion_string;
                }
                catch (Exception exc)
                {
                    // Read failures are only logged, so the label keeps its previous text.
                    log.Error(exc.Message);
                }
            }
            else
                FWVersionLabel.Text = "not Connected";
        }
        #endregion

        #region Graph
        private void button_OpenChart_Click(object sender, EventArgs e)
        {
            // A new chart window is created on each click, and `DBGChart` is re-bound to that
            // window's chart handler before the window is shown.
            ChartForm = new ModuleControl.ChartWindow();
            //init new chart
            DBGChart.Reinit(ChartForm.getChartHandler());
            ChartForm.Show();
        }
        #endregion

        #region ParameterTabelle
        private void button_SaveFileV2_click(object sender, EventArgs e)
        {
            tpFirmwareParameterV2.SaveFile();
        }

        private void DataGridViewFWParameterV2_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            // Passes the grid coordinates of the cell being edited to the parameter table before
            // the edit starts.
            tpFirmwareParameterV2.CellStartEditing(e.RowIndex, e.ColumnIndex);
        }
        #endregion

        #region StandAloneMode
        private void buttonStandAloneStart_Click(object sender, EventArgs e)
        {
            // Starts as (0, 0, 0), so if the version read throws, the check below rejects the
            // firmware and no motion is started.
            var FWVersion = (0U, 0U, 0U);
            if (itf != null)
            {
                try
                {
                    int jointID = itf.joints[0].messageID;
                    FWVersion = itf.GetFWVersion(jointID);
                }
                catch (Exception exc)
                {
                    log.Error(exc.Message);
                }

                // Requires firmware 3.9 or newer. For example, 3.8 is rejected, while 3.9 and 4.0
                // pass because the minor part is only checked when the major part is 3.
                if ((FWVersion.Item1 < 3) || (FWVersion.Item1 == 3 && FWVersion.Item2 < 9))
                {
                    log.Error("Firmwareversion incompatible! Update Firmware!");
                    return;
                }

                //read and set parameters for standalone mode from GUI
                //gear scale needed for conversion
                double pos1 = 0;
                double pos2 = 0;
                double speed = 0;
                double acc = 0;
                double delay = 0;

                try
                {
                    // The gear scale is parsed with en-US formatting, so it always uses a decimal
                    // point. The set-point fields below are parsed with the current culture.
                    double gearScale = Double.Parse(textBoxGearScale.Text, new CultureInfo("en-US"));

                    pos1 = Double.Parse(textBoxPos1.Text);
                    // The value the user typed, before gear scaling, is stored in the INI
                    // settings. Only the copy sent to the module is multiplied by the gear scale.
                    IniFileSingleton.Instance.StandaloneModePos1 = pos1;
                    pos1 = pos1 * gearScale;

                    pos2 = Double.Parse(textBoxPos2.Text);
                    IniFileSingleton.Instance.StandaloneModePos2 = pos2;
                    pos2 = pos2 * gearScale;

                    speed = Double.Parse(textBoxSpeed.Text);
                    IniFileSingleton.Instance.StandaloneModeSpeed = speed;
                    speed = speed * gearScale;

                    acc = Double.Parse(textBoxAcc.Text);
                    IniFileSingleton.Instance.StandaloneModeAcc = acc;
                    acc = acc * gearScale;

                    delay = Double.Parse(textBoxDelay.Text); // in seconds
                    // The delay is rounded to 0.1 s and clamped to 0–10 s, and the text box is
                    // corrected when clamping happens. For example, an input of 2.5 is stored as
                    // 2.5 and sent as 25.
                    delay = Math.Round(delay, 1);
                    if (delay > 10)
                    {
                        delay = 10;
                        textBoxDelay.Text = "10";
                    }
                    else if (delay < 0)
                    {
                        delay = 0;
                        textBoxDelay.Text = "0";
                    }
                    IniFileSingleton.Instance.StandaloneModeDelay = delay; // write it back in seconds
                    delay = delay * 10.0; // convert to units of 100ms

                    // The INI file is only written once every field has parsed. If a later field
                    // fails, the values already assigned to the singleton stay changed in memory
                    // but are not saved.
                    IniFileSingleton.Instance.WriteFile();
                }
                catch (Exception)
                {
                    // Any parse error aborts before the motor is touched.
                    log.ErrorFormat("ERROR in startin StandAlone: Cannot read parameter!");
                    return;
                }


                if (itf != null)
                {
                    // Errors are reset and the motor enabled before the motion command is sent,
                    // with the gear-scaled values.
                    itf.ResetError();
                    itf.EnableMotor(true);
                    itf.StartStandAloneMotion(pos1, pos2, speed, acc, delay);
                }
            }
        }

        #endregion

        #region Rebelencoder
        private void buttonStartRebelCalibration_Click(object sender, EventArgs e)
        {
            startRebelCalibration();
        }

        private void buttonStopRebelCalibration_Click(object sender, EventArgs e)
        {
            // Rebel encoder control is switched off before the calibration thread is asked to
            // stop.
            DeactivateRebelEncoderControl();
            requestCalibrationThreadAbort();
            log.ErrorFormat("ERROR Rebelencoder calibration termination requested!");
        }

        private void buttonReadRebelCalibration_Click(object sender, EventArgs e)
        {
            startRebelCalibrationReading();
        }
        private void buttonRebelencoderGetFirmwareVersion_Click(object sender, EventArgs e)
        {
            ReadRebelFWVersionAsync();
        }
        private void buttonRebelencoderOffsetWrite_Click(object sender, EventArgs e)
        {
            writeRebelOffset();
        }
        private void buttonRebelencoderOffsetRead_Click(object sender, EventArgs e)
        {
            startThreadReadRebelOffset();
        }
        #endregion

        /// <summary>
        /// Connection status changes only trigger a refresh of the connect-related controls.
        /// </summary>
        private void OnConnectionStatusChanged(bool connected)
        {
            UpdateConnectButtons();
        }

        private void UpdateConnectButtons()
        {
            // The controls are changed inside `DispatcherUI.Invoke`. While connected, the gear
            // scale, gear reduction and gearbox selector are locked; the gearbox selector handler
            // relies on `textBoxGearScale.Enabled` to tell whether a connection is open. The
            // button captions change to "Disconnect".
            DispatcherUI.Invoke(() =>
            {
                if(itf!=null && itf.GetConnectionStatus())
                {
                    textBoxGearScale.Enabled = false;
                    cbRebelCalibrationGearboxSelector.Enabled = false;
                    buttonConnect.Text = "Disconnect";
                    buttonConnectCRI.Text = "Disconnect";
                }
                else
                {
                    textBoxGearScale.Enabled = true;
                    cbRebelCalibrationGearboxSelector.Enabled = true;
                    buttonConnect.Text = "Connect CAN";
                    buttonConnectCRI.Text = "Connect Ethernet";
                }
                textBoxGearReduction.Enabled = textBoxGearScale.Enabled;
            });
        }

        /// <summary>
        /// Stores a Rebel position set point, and the two methods below toggle
        /// `flagRebelEncoderControl`. None of them talks to the hardware directly.
        /// </summary>
        public void SetAxisPosition(double Position)
        {
            positionSollRebel = Position;
        }

        public void ActivateRebelEncoderControl()
        {
            flagRebelEncoderControl = true;
        }
        public void DeactivateRebelEncoderControl()
        {
            flagRebelEncoderControl = false;
        }

        private void button_Rebel_Pos_Plus_Click(object sender, EventArgs e)
        {
            // The knob moves by 0.1 only when connected, in position control, and when the module
            // reports an error value of 0.
            if ((itf != null) && (flagPositionControl == true) && (itf.GetErrorValue() == 0))
            {
                PositionKnob.Value += 0.1f;
            }
        }

        private void button_Rebel_Pos_Minus_Click(object sender, EventArgs e)
        {
            if ((itf != null) && (flagPositionControl == true) && (itf.GetErrorValue() == 0))
            {
                PositionKnob.Value -= 0.1f;
            }
        }

        /// <summary>
        /// These four mouse handlers only record whether the plus or minus button is held down, in
        /// `buttonPositionPlusPressed` and `buttonPositionMinusPressed`.
        /// </summary>
        private void button_Rebel_Pos_Minus_Mouse_Down(object sender, MouseEventArgs e)
        {
            buttonPositionMinusPressed = true;
        }

        private void button_Rebel_Pos_Minus_Mouse_Up(object sender, MouseEventArgs e)
        {
            buttonPositionMinusPressed = false;
        }

        private void button_Rebel_Pos_Plus_Mouse_Down(object sender, MouseEventArgs e)
        {
            buttonPositionPlusPressed = true;
        }

        private void button_Rebel_Pos_Plus_Mouse_Up(object sender, MouseEventArgs e)
        {
            buttonPositionPlusPressed = false;
        }

        private void tabControl_Selecting(object sender, TabControlCancelEventArgs e)
        {
            // While `BlockUI(true)` is in effect, every attempt to select another tab is
            // cancelled.
            if (UiBlocked && e.Action == TabControlAction.Selecting)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Blocks relevant UI elements
        /// </summary>
        /// <param name="blocked">Set to block</param>
        public void BlockUI(bool blocked)
        {
            // Runs through `DispatcherUI.Invoke`, so the buttons and the `UiBlocked` flag read by
            // `tabControl_Selecting` are updated together.
            DispatcherUI.Invoke(() =>
            {
                buttonConnect.Enabled = !blocked;
                buttonConnectCRI.Enabled = !blocked;
                buttonReset.Enabled = !blocked;
                buttonEnable.Enabled = !blocked;
                UiBlocked = blocked;
            });
        }
        #region Modul
        private void buttonRestartParameter_Click(object sender, EventArgs e)
        {
            try
            {
                // Exceptions from the restart are caught and only logged.
                RestartDevice();
            }
            catch
            {
                log.Error("Could not Restart");
            }
        }

        private void UI_KeyUp(object sender, KeyEventArgs e)
        {
            // Every released key is fed to `Konami`. Once it reports that the sequence is
            // complete, firmware expert mode is switched on and the burst-mode and internal tabs
            // are shown.
            if (Konami.IsCompletedBy(e.KeyCode))
            {
                firmwareUpdateTab.activateExpertMode();
                changeVisibilityTabPage(m_BurstModeTabPage, true);
                changeVisibilityTabPage(tabPageInternal, true);
            }

            handleKeyEvents(e.KeyCode);
        }
        private void handleKeyEvents(Keys KeyCode)
        {
            // Space moves the knob back to its midpoint, the same zero point the mode handlers
            // use, but only outside position control.
            if (KeyCode == Keys.Space && !flagPositionControl)
            {
                PositionKnob.Value = PositionKnob.MaxValue / 2.0f;
            }
        }
        #endregion
        
        /// <summary>
        /// Sets the level on the log4net root logger, which applies to every logger that has no
        /// level of its own.
        /// </summary>
        private void setLogLevel(Level lvl)
        {
            ((Hierarchy)LogManager.GetRepository()).Root.Level = lvl;
        }

        private void groupBox7_Enter(object sender, EventArgs e)
        {

        }

        private void textBoxPos2_TextChanged(object sender, EventArgs e)
        {

        }

        private void textBoxPos1_TextChanged(object sender, EventArgs e)
        {

        }

        private void buttonRebelencoderSerialnumberRead_Click(object sender, EventArgs e)
        {
            startThreadReadRebelEncoderSerial();
        }

        private void buttonClearRebelLog_Click(object sender, EventArgs e)
        {
            clearRebelLog();
        }

        /// <summary>
        /// Reads four extended error bytes from the first joint and shows each bit on its own LED.
        /// The bit positions used are 0 for ADC, 0–2 for motor, and 0–3 for the Rebel encoder and
        /// the controller.
        /// </summary>
        private void setExtendedErrorLEDs()
        {
            if (itf != null)
            {
                byte adc_error = itf.joints[0].ADC_Ext_Error;
                byte motor_error = itf.joints[0].Motor_Ext_Error;
                byte rebelenc_error = itf.joints[0].REBELENC_Ext_Error;
                byte controller_error = itf.joints[0].CONTROLLER_Ext_Error;

                setStatusLED(adc_error, 0, LED_ADC_Offset);

                setStatusLED(motor_error, 0, LED_Motor_NC);
                setStatusLED(motor_error, 1, LED_OC_RMS);
                setStatusLED(motor_error, 2, LED_OC_Single);

                setStatusLED(rebelenc_error, 0, LED_GEARENC_COMError);
                setStatusLED(rebelenc_error, 1, LED_GEARENC_OOR);
                setStatusLED(rebelenc_error, 2, LED_GEARENC_CalibError);
                setStatusLED(rebelenc_error, 3, LED_GEARENC_CalibCorrupt);

                setStatusLED(controller_error, 0, LED_VEL_High);
                setStatusLED(controller_error, 1, LED_Allign_Current_Low);
                setStatusLED(controller_error, 2, LED_PARAMETER_FAULT);
                setStatusLED(controller_error, 3, LED_NO_FREEROTATION);
            }

        }
        private void setStatusLED(byte errorByte, byte position, LBLed led)
        {
            // `<<` binds tighter than `&`, so this tests a single bit. For example, an errorByte
            // of 0x05 with position 2 gives 0x05 & 0x04 = 4, and the LED turns on.
            if ((errorByte & 1 << position) > 0)
            {
                led.State = LBLed.LedState.On;
            }
            else
            {
                led.State = LBLed.LedState.Off;
            }
        }

        private void setDIN()
        {
            if (itf != null)
            {
                // `DigitalIn` is filled by reference. Bits 0x01–0x08 drive the four input LEDs,
                // and 0x10, 0x40 and 0x80 drive the status LEDs below.
                itf.GetDigitalIO(0, ref DigitalIn);
                if ((DigitalIn & 0x01) > 0)
                {
                    LED_In0.State = LBLed.LedState.On;
                }
                else
                {
                    LED_In0.State = LBLed.LedState.Off;
                }

                if ((DigitalIn & 0x02) > 0)
                {
                    LED_In1.State = LBLed.LedState.On;
                }
                else
                {
                    LED_In1.State = LBLed.LedState.Off;
                }

                if ((DigitalIn & 0x04) > 0)
                {
                    LED_In2.State = LBLed.LedState.On;
                }
                else
                {
                    LED_In2.State = LBLed.LedState.Off;
                }

                if ((DigitalIn & 0x08) > 0)
                {
                    LED_In3.State = LBLed.LedState.On;
                }
                else
                {
                    LED_In3.State = LBLed.LedState.Off;
                }

                if ((DigitalIn & 0x10) > 0)
                {
                    LED_Positioning_Ready_Flag.State = LBLed.LedState.On;
                }
                else
                {
                    LED_Positioning_Ready_Flag.State = LBLed.LedState.Off;
                }

                if ((DigitalIn & 0x40) > 0)
                {
                    LED_RotorAllign.State = LBLed.LedState.On;
                }
                else
                {
                    LED_RotorAllign.State = LBLed.LedState.Off;
                }

                if ((DigitalIn & 0x80) > 0)
                {
                    LED_Referenced.State = LBLed.LedState.On;
                }
                else
                {
                    LED_Referenced.State = LBLed.LedState.Off;
                }
            }
        }

        /// <summary>
        /// Dereferences `itf` without a null check, so callers must only use it while connected.
        /// </summary>
        private void setErrorToStatusPage()
        {
            byte ErrorByte = (byte)itf.GetErrorValue();

            //Update Errorstring only when enabled
            if (flagPositionControl || flagVelocityControl || flagTorqueControl || flagPWMControl)
            {
                // The error text is only refreshed while a control mode is active. A fixed-length
                // prefix is then cut off: 11 characters when the error byte is nonzero, otherwise
                // 8. A shorter string would make Substring throw.
                ModuleError = itf.GetError();

                if (ErrorByte != 0)
                    ModuleError = ModuleError.Substring(11);
                else
                    ModuleError = ModuleError.Substring(8);

                //convert error string into printable format
                String errString = "";
                // Each '-'-separated part goes on its own line. TrimStart with an empty array
                // trims leading whitespace, so "A - B" becomes "A " and "B" on separate lines.
                foreach (var x in ModuleError.Split('-'))
                    errString += x.TrimStart(new char[] { }) + System.Environment.NewLine;

                labelErrorCode.Text = errString;
            }
            else
            {
                // With no mode active, the bootloader status is shown if there is one, otherwise a
                // fixed "motion disabled" message.
                labelErrorCode.Text = bootloader_status == null || bootloader_status == "" ? "Connected, motion disabled: " + System.Environment.NewLine + "no status info available" : bootloader_status;
            }
            if (ErrorByte == 0)
            {
                // `lbLed1` lights up when the error byte is 0, the opposite of the per-bit error
                // LEDs below.
                lbLed1.State = LBLed.LedState.On;
            }
            else
            {
                lbLed1.State = LBLed.LedState.Off;
            }
            // Bits 0–7 of the error byte each map to one error LED.
            setStatusLED(ErrorByte, 0, LED_TmpError);
            setStatusLED(ErrorByte, 1, LED_EStop);
            setStatusLED(ErrorByte, 2, LED_MNE);
            setStatusLED(ErrorByte, 3, LED_ComWDT);
            setStatusLED(ErrorByte, 4, LED_PosLag);
            setStatusLED(ErrorByte, 5, LED_EncError);
            setStatusLED(ErrorByte, 6, LED_OverCur);
            setStatusLED(ErrorByte, 7, LED_DriverError);

            // Error color for the Outer status display
            if (ErrorByte == 0)
            {
                PositionKnob.ScaleColor = System.Drawing.Color.DarkGreen;
            }
            else
            {
                PositionKnob.ScaleColor = System.Drawing.Color.DarkRed;
            }
        }

        /// <summary>
        /// Calls to this method are removed at compile time unless DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        private void DebugMode()
        {
            firmwareUpdateTab.activateExpertMode();
        }

        private void changeVisibilityTabPage(TabPage page, bool enable)
        {
            if (enable)
            {
                // A page is only re-added if it was hidden through this method. TabPages.Add
                // appends it, so it appears after the visible tabs.
                if (hiddenPages.Contains(page))
                {
                    tabcontrol.TabPages.Add(page);
                    hiddenPages.Remove(page);
                }
            }
            else
            {
                // The page is removed from the tab control but kept in `hiddenPages` so it can be
                // shown again.
                tabcontrol.TabPages.Remove(page);
                hiddenPages.Add(page);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Dispose of hidden pages to safely close the GUI
            foreach (var page in hiddenPages)
            {
                // Pages that are removed from the tab control are no longer children of the form,
                // so they are disposed here explicitly.
                page.Dispose();
            }
            base.OnFormClosed(e);
        }

        private void checkBoxVelControlRebel_CheckedChanged(object sender, EventArgs e)
        {
            // Mirrors the Rebel-tab checkbox onto the main one, whose handler does the mode
            // switch. The mirroring stops because assigning an unchanged Checked value raises no
            // event.
            checkBoxVelControl.Checked = checkBoxVelControlRebel.Checked;
        }

        private void checkBoxPositionControlRebel_CheckedChanged(object sender, EventArgs e)
        {
            checkBoxPositionControl.Checked = checkBoxPositionControlRebel.Checked;
        }

        private void ButtonRebel_60degree_Click(object sender, EventArgs e)
        {
            // Only stores a velocity set point of 60; nothing is sent here.
            velocitySoll = 60;
        }

        private void buttonStandAloneRead_Click(object sender, EventArgs e)
        {
            // Sends four 8-byte requests to the configured CAN ID and collects the replies that
            // arrive on CAN ID + 2. Each reply is matched by its bytes 0, 2 and 3, and its data is
            // taken from bytes 4–7.
            int canIDSelected = IniFileSingleton.Instance.CanID;
            int pos1 = 0;
            bool pos1Received = false;
            int pos2 = 0;
            bool pos2Received = false;
            uint speed = 0;
            bool speedReceived = false;
            uint acc = 0;
            bool accReceived = false;

            byte[] canDataPos1 = { 0x01, 0x21, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] canDataPos2 = { 0x01, 0x22, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] canDataSPeed = { 0x01, 0x23, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] canDataAcc = { 0x01, 0x24, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00 };

            if (itf == null)
            {
                log.Error("CAN not connected");
                return;
            }

            //prep, install call back
            HardwareInterface.ReceiveCallbackHandler gscbHandler = delegate (int canMsgId,int can_msg_length, byte[] can_data, long time)
            {
                if (canMsgId == canIDSelected + 2)
                {
                    if ((can_data[0] == 0x06) && ( can_data[2]==0x01) && ( can_data[3]==0x21))
                    { // ack with pos1 data
                        pos1 = can_data[4];
                        pos1 = pos1 << 8;
                        pos1 = pos1 + can_data[5];
                        pos1 = pos1 << 8;
                        pos1 = pos1 + can_data[6];
                        pos1 = pos1 << 8;
                        pos1 = pos1 + can_data[7];
                        pos1Received = true;
                    } else if ((can_data[0] == 0x06) && (can_data[2] == 0x01) && (can_data[3] == 0x22))
                    { // ack with pos2 data
                        pos2 = can_data[4];
                        pos2 = pos2 << 8;
                        pos2 = pos2 + can_data[5];
                        pos2 = pos2 << 8;
                        pos2 = pos2 + can_data[6];
                        pos2 = pos2 << 8;
                        pos2 = pos2 + can_data[7];
                        pos2Received = true;
                    } else if ((can_data[0] == 0x06) && (can_data[2] == 0x01) && (can_data[3] == 0x23))
                    { // ack with speed data
                        speed = can_data[4];
                        speed = speed << 8;
                        speed = speed + can_data[5];
                        speed = speed << 8;
                        speed = speed + can_data[6];
                        speed = speed << 8;
                        speed = speed + can_data[7];
                        speedReceived = true;
                    } else if ((can_data[0] == 0x06) && (can_data[2] == 0x01) && (can_data[3] == 0x24))
                    { // ack with acc data
                        acc = can_data[4];
                        acc = acc << 8;
                        acc = acc + can_data[5];
                        acc = acc << 8;
                        acc = acc + can_data[6];
                        acc = acc << 8;
                        acc = acc + can_data[7];
                        accReceived = true;
                     }
                }
            };
            // The handler is installed before any request is sent, so fast replies are not missed.
            // It is removed again once waiting ends.
            itf.InstallCanMessageHandler(gscbHandler);

            itf.SendCANMessage(canIDSelected, canDataPos1, canDataPos1.Length);
            itf.SendCANMessage(canIDSelected, canDataPos2, canDataPos2.Length);
            itf.SendCANMessage(canIDSelected, canDataSPeed, canDataSPeed.Length);
            itf.SendCANMessage(canIDSelected, canDataAcc, canDataAcc.Length);

            // Blocks the UI thread for 100 ms, then polls every 10 ms until all four values have
            // arrived or 2 s have passed since polling began.
            Thread.Sleep(100);
            var dt = DateTime.Now;
            bool allReceived;
            do // wait until ChARM has replied or timeout occured in case module is not connected
            {
                Thread.Sleep(10);
                allReceived = pos1Received && pos2Received && accReceived && speedReceived;
            } while ((!allReceived) && ((DateTime.Now - dt) < TimeSpan.FromSeconds(2)));

            itf.RemoveCanMessageHandler(gscbHandler);

            // On a timeout the text boxes keep their old values and nothing is logged.
            if (allReceived)
            {
                // Converts back from module units by dividing by the gear scale and rounding to
                // 0.1. For example, a pos1 of 143333 with a gear scale of 1433.33 is shown as 100.
                double gearScale = Double.Parse(textBoxGearScale.Text, new CultureInfo("en-US"));

                double tmp = pos1;
                tmp = tmp / gearScale;
                textBoxPos1.Text = Math.Round(tmp, 1).ToString();

                tmp = pos2;
                tmp = tmp / gearScale;
                textBoxPos2.Text = Math.Round(tmp, 1).ToString();

                tmp = speed;
                tmp = tmp / gearScale;
                textBoxSpeed.Text = Math.Round(tmp, 1).ToString();

                tmp = acc;
                tmp = tmp / gearScale;
                textBoxAcc.Text = Math.Round(tmp, 1).ToString();
            }
        }
        private void bGenerateSQTP_Click(object sender, EventArgs e)
        {
            // Errors from generation are logged and not rethrown; on success the created file path
            // is logged.
            SQTPGenerator sg = new SQTPGenerator(600);
            try
            {
                String sqtpfile = sg.Generate();
                log.Info("SQTP-Gen: SQTP File created under: " + sqtpfile);
            }
            catch (Exception exc)
            {

                log.Error("SQTP-Gen: " + exc.Message);
            }
        }

        private void bStartProductionMode_Click(object sender, EventArgs e)
        {
            if (itf == null)
            {
                log.Error("Interface not connected could not start production!");
                return;
            }

            // The existing test window is reused unless it is null or no longer loaded. Fixed gear
            // reduction and gear scale values are applied before it is shown.
            if ((TestMotorcontrollerWindow == null) || (!TestMotorcontrollerWindow.IsLoaded))
            {
                TestMotorcontrollerWindow = new TestMotorController(itf);
            }
            setGearReduction("70");
            setGearScale("1433.33");
            TestMotorcontrollerWindow.Show();
        }

        private void b_StartEncoderCalibration_Click(object sender, EventArgs e)
        {
            if (itf != null)
            {
                // The calibrator is created on the first run and reset on later runs, then the
                // encoder calibration command is sent. Export only works after a calibration has
                // been started, because `EncCalibrator` is null until then.
                if (EncCalibrator == null)
                {
                    EncCalibrator = new EncoderCalibrator();
                }
                else
                {
                    EncCalibrator.reset();
                }
                itf.CalibrateEncoder(0);
            }
        }

        private void b_PrintEncoderCalibration_Click(object sender, EventArgs e)
        {
            if (EncCalibrator != null)
            {
                EncCalibrator.ExportToCSV();
            }
        }

        private void cbRebelCalibrationGearboxSelector_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A disabled gear-scale box means a connection is open, so the selection is undone and
            // an error logged.
            if (!textBoxGearScale.Enabled)
            {
                cbRebelCalibrationGearboxSelector.ResetText();
                log.Error("Interface Connected disconnect first!");
                return;
            }

            // Index 0 is skipped. Any other gearbox name is looked up and written to the
            // gear-scale box, then `textBoxGearScale_Leave` is called so the value goes through
            // the same path as a manual edit.
            if (cbRebelCalibrationGearboxSelector.SelectedIndex != 0)
            {
                GearScaleDictionary gsd = new GearScaleDictionary();
                double GearScale = gsd.getGearScale(cbRebelCalibrationGearboxSelector.Text);
                textBoxGearScale.Text = GearScale.ToString();
                textBoxGearScale_Leave(this, null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer's component container before the base form releases its own
            // resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
