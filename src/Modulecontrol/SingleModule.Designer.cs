namespace ModuleControl
{
    partial class SingleModule
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Creates and places the controls of the main window and wires their handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.firmwareUpdateTab = new ModuleControl.PkgUserInterface.FirmwareUpdateTab();
            this.buttonConnect = new System.Windows.Forms.Button();
            this.buttonConnectCRI = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.tbIPAddress = new System.Windows.Forms.TextBox();
            this.singleCanIdForm = new System.Windows.Forms.GroupBox();
            this.comboBoxCANID1 = new System.Windows.Forms.ComboBox();
            this.buttonEnable = new System.Windows.Forms.Button();
            this.buttonReset = new System.Windows.Forms.Button();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.lbLed1 = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.labelErrorCode = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.textBoxGearScale = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.textBoxGearReduction = new System.Windows.Forms.TextBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.textBoxLogMessages = new System.Windows.Forms.TextBox();
            this.tabcontrol = new System.Windows.Forms.TabControl();
            this.tabPageStart = new System.Windows.Forms.TabPage();
            this.checkBoxPositionControl = new System.Windows.Forms.CheckBox();
            this.checkBoxVelControl = new System.Windows.Forms.CheckBox();
            this.checkBoxTorqueControl = new System.Windows.Forms.CheckBox();
            this.checkBoxPWMControl = new System.Windows.Forms.CheckBox();
            this.PositionKnob = new LBSoft.IndustrialCtrls.Knobs.LBKnob();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lbDigitalMeterSetPointPos1 = new LBSoft.IndustrialCtrls.Meters.LBDigitalMeter();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lbDigitalMeterCurrentPos1 = new LBSoft.IndustrialCtrls.Meters.LBDigitalMeter();
            this.groupBoxCurrent = new System.Windows.Forms.GroupBox();
            this.progressBarCurrent = new System.Windows.Forms.ProgressBar();
            this.label15 = new System.Windows.Forms.Label();
            this.labelAvgCurrent10sec = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.labelSpeed = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.labelVoltage = new System.Windows.Forms.Label();
            this.label47 = new System.Windows.Forms.Label();
            this.labelTempMotor = new System.Windows.Forms.Label();
            this.label45 = new System.Windows.Forms.Label();
            this.labelTempBoard = new System.Windows.Forms.Label();
            this.buttonZeroPosition = new System.Windows.Forms.Button();
            this.buttonReferencing = new System.Windows.Forms.Button();
            this.buttonAlignRotor = new System.Windows.Forms.Button();
            this.button_OpenChart = new System.Windows.Forms.Button();
            this.buttonGamingControllerConnect = new System.Windows.Forms.Button();
            this.Status = new System.Windows.Forms.TabPage();
            this.grpBox_Inputs = new System.Windows.Forms.GroupBox();
            this.LED_In0 = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.LED_In1 = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.LED_In2 = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.LED_In3 = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.chkBox_Out0 = new System.Windows.Forms.CheckBox();
            this.chkBox_Out1 = new System.Windows.Forms.CheckBox();
            this.chkBox_Out2 = new System.Windows.Forms.CheckBox();
            this.chkBox_Out3 = new System.Windows.Forms.CheckBox();
            this.grpBox_Ref = new System.Windows.Forms.GroupBox();
            this.LED_RotorAllign = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.LED_Referenced = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.LED_Positioning_Ready_Flag = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.grpBox_Error = new System.Windows.Forms.GroupBox();
            this.LED_TmpError = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.LED_EStop = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.LED_MNE = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.LED_ComWDT = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.LED_PosLag = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.LED_EncError = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.LED_OverCur = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.LED_DriverError = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.LED_Motor_NC = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.LED_OC_RMS = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.LED_OC_Single = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.LED_ADC_Offset = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.groupBox17 = new System.Windows.Forms.GroupBox();
            this.LED_GEARENC_COMError = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.LED_GEARENC_OOR = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.LED_GEARENC_CalibError = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.LED_GEARENC_CalibCorrupt = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.LED_GEARENC_ADCTrackA = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.LED_GEARENC_ADCTrackB = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.groupBox19 = new System.Windows.Forms.GroupBox();
            this.LED_VEL_High = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.LED_Allign_Current_Low = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.LED_PARAMETER_FAULT = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.LED_NO_FREEROTATION = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.groupBox20 = new System.Windows.Forms.GroupBox();
            this.LED_OT_Motor = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.BoxFirmwareVersion = new System.Windows.Forms.GroupBox();
            this.checkFWVersion = new System.Windows.Forms.Button();
            this.FWVersionLabel = new System.Windows.Forms.Label();
            this.tabPageStandAlone = new System.Windows.Forms.TabPage();
            this.label3 = new System.Windows.Forms.Label();
            this.textBoxPos1 = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.textBoxPos2 = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.textBoxSpeed = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.textBoxAcc = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.textBoxDelay = new System.Windows.Forms.TextBox();
            this.buttonStartStandAlone = new System.Windows.Forms.Button();
            this.buttonStandAloneStop = new System.Windows.Forms.Button();
            this.buttonStandAloneRead = new System.Windows.Forms.Button();
            this.tabPageFWParameterV2 = new System.Windows.Forms.TabPage();
            this.ReadFromBoardV2 = new System.Windows.Forms.Button();
            this.SaveChangesV2 = new System.Windows.Forms.Button();
            this.SaveAllV2 = new System.Windows.Forms.Button();
            this.OpenFileV2 = new System.Windows.Forms.Button();
            this.SaveFileV2 = new System.Windows.Forms.Button();
            this.buttonRestartParameter = new System.Windows.Forms.Button();
            this.DataGridViewV2 = new System.Windows.Forms.DataGridView();
            this.tabPageFWUpdate = new System.Windows.Forms.TabPage();
            this.elhFirmwareUpdate = new System.Windows.Forms.Integration.ElementHost();
            this.RebelEncoder = new System.Windows.Forms.TabPage();
            this.checkBoxPositionControlRebel = new System.Windows.Forms.CheckBox();
            this.checkBoxVelControlRebel = new System.Windows.Forms.CheckBox();
            this.groupBox18 = new System.Windows.Forms.GroupBox();
            this.LED_Rebel_Heartbeat = new LBSoft.IndustrialCtrls.Leds.LBLed();
            this.label13 = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBox11 = new System.Windows.Forms.GroupBox();
            this.lbDigitalMeterSetPointPos2 = new LBSoft.IndustrialCtrls.Meters.LBDigitalMeter();
            this.groupBox12 = new System.Windows.Forms.GroupBox();
            this.lbDigitalMeterCurrentPos2 = new LBSoft.IndustrialCtrls.Meters.LBDigitalMeter();
            this.groupBox16 = new System.Windows.Forms.GroupBox();
            this.lbDigitalMeterCurrentRebelencPos = new LBSoft.IndustrialCtrls.Meters.LBDigitalMeter();
            this.groupBox13 = new System.Windows.Forms.GroupBox();
            this.labelRebelencoderGearbox = new System.Windows.Forms.Label();
            this.cbRebelCalibrationGearboxSelector = new System.Windows.Forms.ComboBox();
            this.buttonStartRebelCalibration = new System.Windows.Forms.Button();
            this.buttonStopRebelCalibration = new System.Windows.Forms.Button();
            this.buttonReadRebelCalibration = new System.Windows.Forms.Button();
            this.buttonClearRebelLog = new System.Windows.Forms.Button();
            this.progressRebelEncoder = new System.Windows.Forms.ProgressBar();
            this.textBoxRebelKalibrierung = new System.Windows.Forms.TextBox();
            this.groupBox14 = new System.Windows.Forms.GroupBox();
            this.labelRebelencoderFirmwareVersion = new System.Windows.Forms.Label();
            this.buttonRebelencoderGetFirmwareVersion = new System.Windows.Forms.Button();
            this.groupBox15 = new System.Windows.Forms.GroupBox();
            this.label10 = new System.Windows.Forms.Label();
            this.textBoxRebelencoderOffset = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.buttonRebelencoderOffsetRead = new System.Windows.Forms.Button();
            this.buttonRebelencoderOffsetWrite = new System.Windows.Forms.Button();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.label16 = new System.Windows.Forms.Label();
            this.labelRebelencoderSerialnumber = new System.Windows.Forms.Label();
            this.buttonRebelencoderSerialnumberRead = new System.Windows.Forms.Button();
            this.m_BurstModeTabPage = new System.Windows.Forms.TabPage();
            this.m_LayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_BurstModeControl = new ModuleControl.PkgBurstMode.BurstModeControl();
            this.tabPageInternal = new System.Windows.Forms.TabPage();
            this.b_StartEncoderCalibration = new System.Windows.Forms.Button();
            this.b_PrintEncoderCalibration = new System.Windows.Forms.Button();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.bStartProduction = new System.Windows.Forms.Button();
            this.bGenerateSQTP = new System.Windows.Forms.Button();
            this.button_Rebel_Pos_Minus = new System.Windows.Forms.Button();
            this.button_Rebel_Pos_Plus = new System.Windows.Forms.Button();
            this.singleCanIdForm.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.tabcontrol.SuspendLayout();
            this.tabPageStart.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBoxCurrent.SuspendLayout();
            this.Status.SuspendLayout();
            this.grpBox_Inputs.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.grpBox_Ref.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.grpBox_Error.SuspendLayout();
            this.groupBox9.SuspendLayout();
            this.groupBox17.SuspendLayout();
            this.groupBox19.SuspendLayout();
            this.groupBox20.SuspendLayout();
            this.BoxFirmwareVersion.SuspendLayout();
            this.tabPageStandAlone.SuspendLayout();
            this.tabPageFWParameterV2.SuspendLayout();
            this.tabPageFWUpdate.SuspendLayout();
            this.RebelEncoder.SuspendLayout();
            this.groupBox18.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.groupBox11.SuspendLayout();
            this.groupBox12.SuspendLayout();
            this.groupBox16.SuspendLayout();
            this.groupBox13.SuspendLayout();
            this.groupBox14.SuspendLayout();
            this.groupBox15.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.m_BurstModeTabPage.SuspendLayout();
            this.m_LayoutPanel.SuspendLayout();
            this.tabPageInternal.SuspendLayout();
            this.groupBox8.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridViewV2)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonConnect
            // 
            this.buttonConnect.Location = new System.Drawing.Point(8, 8);
            this.buttonConnect.Size = new System.Drawing.Size(110, 28);
            this.buttonConnect.Text = "Connect CAN";
            this.buttonConnect.UseVisualStyleBackColor = true;
            this.buttonConnect.Name = "buttonConnect";
            this.buttonConnect.Click += new System.EventHandler(this.buttonConnect_Click);
            // 
            // buttonConnectCRI
            // 
            this.buttonConnectCRI.Location = new System.Drawing.Point(122, 8);
            this.buttonConnectCRI.Size = new System.Drawing.Size(110, 28);
            this.buttonConnectCRI.Text = "Connect Ethernet";
            this.buttonConnectCRI.UseVisualStyleBackColor = true;
            this.buttonConnectCRI.Name = "buttonConnectCRI";
            this.buttonConnectCRI.Click += new System.EventHandler(this.buttonConnectEthernet_Click);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(8, 44);
            this.label6.Text = "IP address:";
            this.label6.Name = "label6";
            // 
            // tbIPAddress
            // 
            this.tbIPAddress.Location = new System.Drawing.Point(90, 41);
            this.tbIPAddress.Size = new System.Drawing.Size(142, 20);
            this.tbIPAddress.Text = "192.168.3.11";
            this.tbIPAddress.Name = "tbIPAddress";
            // 
            // singleCanIdForm
            // 
            this.singleCanIdForm.Controls.Add(this.comboBoxCANID1);
            this.singleCanIdForm.Location = new System.Drawing.Point(8, 68);
            this.singleCanIdForm.Size = new System.Drawing.Size(224, 50);
            this.singleCanIdForm.Text = "CAN ID";
            this.singleCanIdForm.Name = "singleCanIdForm";
            // 
            // comboBoxCANID1
            // 
            this.comboBoxCANID1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCANID1.Location = new System.Drawing.Point(8, 20);
            this.comboBoxCANID1.Size = new System.Drawing.Size(120, 21);
            this.comboBoxCANID1.Items.AddRange(new object[] {
            "0x10",
            "0x18",
            "0x20",
            "0x28",
            "0x30",
            "0x38",
            "0x40",
            "0x48",
            "0x50",
            "0x58",
            "0x60"});
            this.comboBoxCANID1.Name = "comboBoxCANID1";
            this.comboBoxCANID1.SelectedIndexChanged += new System.EventHandler(this.comboBoxCANIDSelectedIndexChanged);
            // 
            // buttonEnable
            // 
            this.buttonEnable.Location = new System.Drawing.Point(8, 124);
            this.buttonEnable.Size = new System.Drawing.Size(110, 28);
            this.buttonEnable.Text = "Enable";
            this.buttonEnable.UseVisualStyleBackColor = true;
            this.buttonEnable.Name = "buttonEnable";
            this.buttonEnable.Click += new System.EventHandler(this.buttonEnable_Click);
            // 
            // buttonReset
            // 
            this.buttonReset.Location = new System.Drawing.Point(122, 124);
            this.buttonReset.Size = new System.Drawing.Size(110, 28);
            this.buttonReset.Text = "Reset";
            this.buttonReset.UseVisualStyleBackColor = true;
            this.buttonReset.Name = "buttonReset";
            this.buttonReset.Click += new System.EventHandler(this.buttonReset_Click);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.lbLed1);
            this.groupBox4.Controls.Add(this.labelErrorCode);
            this.groupBox4.Location = new System.Drawing.Point(8, 158);
            this.groupBox4.Size = new System.Drawing.Size(224, 150);
            this.groupBox4.Text = "Status";
            this.groupBox4.Name = "groupBox4";
            // 
            // lbLed1
            // 
            this.lbLed1.Location = new System.Drawing.Point(8, 20);
            this.lbLed1.Size = new System.Drawing.Size(20, 20);
            this.lbLed1.Text = "";
            this.lbLed1.Name = "lbLed1";
            // 
            // labelErrorCode
            // 
            this.labelErrorCode.Location = new System.Drawing.Point(8, 44);
            this.labelErrorCode.Size = new System.Drawing.Size(208, 100);
            this.labelErrorCode.Text = "not connected";
            this.labelErrorCode.Name = "labelErrorCode";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(8, 318);
            this.label8.Text = "Gear scale";
            this.label8.Name = "label8";
            // 
            // textBoxGearScale
            // 
            this.textBoxGearScale.Location = new System.Drawing.Point(110, 315);
            this.textBoxGearScale.Size = new System.Drawing.Size(122, 20);
            this.textBoxGearScale.Name = "textBoxGearScale";
            this.textBoxGearScale.Leave += new System.EventHandler(this.textBoxGearScale_Leave);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(8, 344);
            this.label12.Text = "Gear reduction";
            this.label12.Name = "label12";
            // 
            // textBoxGearReduction
            // 
            this.textBoxGearReduction.Location = new System.Drawing.Point(110, 341);
            this.textBoxGearReduction.Size = new System.Drawing.Size(122, 20);
            this.textBoxGearReduction.Name = "textBoxGearReduction";
            this.textBoxGearReduction.Leave += new System.EventHandler(this.textBoxGearReduction_Leave);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.textBoxLogMessages);
            this.groupBox3.Location = new System.Drawing.Point(240, 575);
            this.groupBox3.Size = new System.Drawing.Size(850, 175);
            this.groupBox3.Text = "Log";
            this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox3.Name = "groupBox3";
            // 
            // textBoxLogMessages
            // 
            this.textBoxLogMessages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxLogMessages.Multiline = true;
            this.textBoxLogMessages.ReadOnly = true;
            this.textBoxLogMessages.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxLogMessages.Name = "textBoxLogMessages";
            // 
            // tabcontrol
            // 
            this.tabcontrol.Controls.Add(this.tabPageStart);
            this.tabcontrol.Controls.Add(this.Status);
            this.tabcontrol.Controls.Add(this.tabPageStandAlone);
            this.tabcontrol.Controls.Add(this.tabPageFWParameterV2);
            this.tabcontrol.Controls.Add(this.tabPageFWUpdate);
            this.tabcontrol.Controls.Add(this.RebelEncoder);
            this.tabcontrol.Controls.Add(this.m_BurstModeTabPage);
            this.tabcontrol.Controls.Add(this.tabPageInternal);
            this.tabcontrol.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tabcontrol.Location = new System.Drawing.Point(240, 8);
            this.tabcontrol.Size = new System.Drawing.Size(850, 560);
            this.tabcontrol.SelectedIndex = 0;
            this.tabcontrol.Name = "tabcontrol";
            this.tabcontrol.SelectedIndexChanged += new System.EventHandler(this.tabSelectedIndexChanged);
            this.tabcontrol.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.tabControl_Selecting);
            // 
            // tabPageStart
            // 
            this.tabPageStart.Controls.Add(this.checkBoxPositionControl);
            this.tabPageStart.Controls.Add(this.checkBoxVelControl);
            this.tabPageStart.Controls.Add(this.checkBoxTorqueControl);
            this.tabPageStart.Controls.Add(this.checkBoxPWMControl);
            this.tabPageStart.Controls.Add(this.PositionKnob);
            this.tabPageStart.Controls.Add(this.groupBox1);
            this.tabPageStart.Controls.Add(this.groupBox2);
            this.tabPageStart.Controls.Add(this.groupBoxCurrent);
            this.tabPageStart.Controls.Add(this.label15);
            this.tabPageStart.Controls.Add(this.labelAvgCurrent10sec);
            this.tabPageStart.Controls.Add(this.label1);
            this.tabPageStart.Controls.Add(this.labelSpeed);
            this.tabPageStart.Controls.Add(this.label7);
            this.tabPageStart.Controls.Add(this.labelVoltage);
            this.tabPageStart.Controls.Add(this.label47);
            this.tabPageStart.Controls.Add(this.labelTempMotor);
            this.tabPageStart.Controls.Add(this.label45);
            this.tabPageStart.Controls.Add(this.labelTempBoard);
            this.tabPageStart.Controls.Add(this.buttonZeroPosition);
            this.tabPageStart.Controls.Add(this.buttonReferencing);
            this.tabPageStart.Controls.Add(this.buttonAlignRotor);
            this.tabPageStart.Controls.Add(this.button_OpenChart);
            this.tabPageStart.Controls.Add(this.buttonGamingControllerConnect);
            this.tabPageStart.Name = "tabPageStart";
            this.tabPageStart.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageStart.Location = new System.Drawing.Point(4, 22);
            this.tabPageStart.Size = new System.Drawing.Size(842, 534);
            this.tabPageStart.Text = "Start";
            this.tabPageStart.UseVisualStyleBackColor = true;
            // 
            // checkBoxPositionControl
            // 
            this.checkBoxPositionControl.AutoSize = true;
            this.checkBoxPositionControl.Location = new System.Drawing.Point(12, 12);
            this.checkBoxPositionControl.Text = "Position";
            this.checkBoxPositionControl.UseVisualStyleBackColor = true;
            this.checkBoxPositionControl.Checked = true;
            this.checkBoxPositionControl.Name = "checkBoxPositionControl";
            this.checkBoxPositionControl.CheckedChanged += new System.EventHandler(this.checkBoxPositionControl_CheckedChanged);
            // 
            // checkBoxVelControl
            // 
            this.checkBoxVelControl.AutoSize = true;
            this.checkBoxVelControl.Location = new System.Drawing.Point(12, 36);
            this.checkBoxVelControl.Text = "Velocity";
            this.checkBoxVelControl.UseVisualStyleBackColor = true;
            this.checkBoxVelControl.Name = "checkBoxVelControl";
            this.checkBoxVelControl.CheckedChanged += new System.EventHandler(this.checkBoxVelControl_CheckedChanged);
            // 
            // checkBoxTorqueControl
            // 
            this.checkBoxTorqueControl.AutoSize = true;
            this.checkBoxTorqueControl.Location = new System.Drawing.Point(12, 60);
            this.checkBoxTorqueControl.Text = "Torque";
            this.checkBoxTorqueControl.UseVisualStyleBackColor = true;
            this.checkBoxTorqueControl.Name = "checkBoxTorqueControl";
            this.checkBoxTorqueControl.CheckedChanged += new System.EventHandler(this.checkBoxTorqueControl_CheckedChanged);
            // 
            // checkBoxPWMControl
            // 
            this.checkBoxPWMControl.AutoSize = true;
            this.checkBoxPWMControl.Location = new System.Drawing.Point(12, 84);
            this.checkBoxPWMControl.Text = "PWM";
            this.checkBoxPWMControl.UseVisualStyleBackColor = true;
            this.checkBoxPWMControl.Name = "checkBoxPWMControl";
            this.checkBoxPWMControl.CheckedChanged += new System.EventHandler(this.checkBoxPWMControl_CheckedChanged);
            // 
            // PositionKnob
            // 
            this.PositionKnob.Location = new System.Drawing.Point(110, 12);
            this.PositionKnob.Size = new System.Drawing.Size(230, 230);
            this.PositionKnob.MaxValue = 400F;
            this.PositionKnob.Value = 200F;
            this.PositionKnob.Name = "PositionKnob";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lbDigitalMeterSetPointPos1);
            this.groupBox1.Location = new System.Drawing.Point(360, 12);
            this.groupBox1.Size = new System.Drawing.Size(220, 70);
            this.groupBox1.Text = "Position Set Point [°]";
            this.groupBox1.Name = "groupBox1";
            // 
            // lbDigitalMeterSetPointPos1
            // 
            this.lbDigitalMeterSetPointPos1.Location = new System.Drawing.Point(8, 20);
            this.lbDigitalMeterSetPointPos1.Size = new System.Drawing.Size(204, 42);
            this.lbDigitalMeterSetPointPos1.Name = "lbDigitalMeterSetPointPos1";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lbDigitalMeterCurrentPos1);
            this.groupBox2.Location = new System.Drawing.Point(360, 90);
            this.groupBox2.Size = new System.Drawing.Size(220, 70);
            this.groupBox2.Text = "Actual Position [°]";
            this.groupBox2.Name = "groupBox2";
            // 
            // lbDigitalMeterCurrentPos1
            // 
            this.lbDigitalMeterCurrentPos1.Location = new System.Drawing.Point(8, 20);
            this.lbDigitalMeterCurrentPos1.Size = new System.Drawing.Size(204, 42);
            this.lbDigitalMeterCurrentPos1.Name = "lbDigitalMeterCurrentPos1";
            // 
            // groupBoxCurrent
            // 
            this.groupBoxCurrent.Controls.Add(this.progressBarCurrent);
            this.groupBoxCurrent.Location = new System.Drawing.Point(360, 168);
            this.groupBoxCurrent.Size = new System.Drawing.Size(220, 56);
            this.groupBoxCurrent.Text = "Current";
            this.groupBoxCurrent.Name = "groupBoxCurrent";
            // 
            // progressBarCurrent
            // 
            this.progressBarCurrent.Location = new System.Drawing.Point(8, 22);
            this.progressBarCurrent.Maximum = 8000;
            this.progressBarCurrent.Size = new System.Drawing.Size(204, 22);
            this.progressBarCurrent.Name = "progressBarCurrent";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(600, 12);
            this.label15.Text = "Avg. current 10 s:";
            this.label15.Name = "label15";
            // 
            // labelAvgCurrent10sec
            // 
            this.labelAvgCurrent10sec.AutoSize = true;
            this.labelAvgCurrent10sec.Location = new System.Drawing.Point(720, 12);
            this.labelAvgCurrent10sec.Text = "n/a";
            this.labelAvgCurrent10sec.Name = "labelAvgCurrent10sec";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(600, 36);
            this.label1.Text = "Speed:";
            this.label1.Name = "label1";
            // 
            // labelSpeed
            // 
            this.labelSpeed.AutoSize = true;
            this.labelSpeed.Location = new System.Drawing.Point(720, 36);
            this.labelSpeed.Text = "n/a";
            this.labelSpeed.Name = "labelSpeed";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(600, 60);
            this.label7.Text = "Voltage:";
            this.label7.Name = "label7";
            // 
            // labelVoltage
            // 
            this.labelVoltage.AutoSize = true;
            this.labelVoltage.Location = new System.Drawing.Point(720, 60);
            this.labelVoltage.Text = "n/a";
            this.labelVoltage.Name = "labelVoltage";
            // 
            // label47
            // 
            this.label47.AutoSize = true;
            this.label47.Location = new System.Drawing.Point(600, 84);
            this.label47.Text = "Motor temperature:";
            this.label47.Name = "label47";
            // 
            // labelTempMotor
            // 
            this.labelTempMotor.AutoSize = true;
            this.labelTempMotor.Location = new System.Drawing.Point(720, 84);
            this.labelTempMotor.Text = "n/a";
            this.labelTempMotor.Name = "labelTempMotor";
            // 
            // label45
            // 
            this.label45.AutoSize = true;
            this.label45.Location = new System.Drawing.Point(600, 108);
            this.label45.Text = "Board temperature:";
            this.label45.Name = "label45";
            // 
            // labelTempBoard
            // 
            this.labelTempBoard.AutoSize = true;
            this.labelTempBoard.Location = new System.Drawing.Point(720, 108);
            this.labelTempBoard.Text = "n/a";
            this.labelTempBoard.Name = "labelTempBoard";
            // 
            // buttonZeroPosition
            // 
            this.buttonZeroPosition.Location = new System.Drawing.Point(12, 260);
            this.buttonZeroPosition.Size = new System.Drawing.Size(110, 28);
            this.buttonZeroPosition.Text = "Set zero";
            this.buttonZeroPosition.UseVisualStyleBackColor = true;
            this.buttonZeroPosition.Name = "buttonZeroPosition";
            this.buttonZeroPosition.Click += new System.EventHandler(this.buttonZeroPosition_Click);
            // 
            // buttonReferencing
            // 
            this.buttonReferencing.Location = new System.Drawing.Point(132, 260);
            this.buttonReferencing.Size = new System.Drawing.Size(110, 28);
            this.buttonReferencing.Text = "Referencing";
            this.buttonReferencing.UseVisualStyleBackColor = true;
            this.buttonReferencing.Name = "buttonReferencing";
            this.buttonReferencing.Click += new System.EventHandler(this.buttonReferencing_Click);
            // 
            // buttonAlignRotor
            // 
            this.buttonAlignRotor.Location = new System.Drawing.Point(252, 260);
            this.buttonAlignRotor.Size = new System.Drawing.Size(110, 28);
            this.buttonAlignRotor.Text = "Align rotor";
            this.buttonAlignRotor.UseVisualStyleBackColor = true;
            this.buttonAlignRotor.Name = "buttonAlignRotor";
            this.buttonAlignRotor.Click += new System.EventHandler(this.buttonAlignRotor_Click);
            // 
            // button_OpenChart
            // 
            this.button_OpenChart.Location = new System.Drawing.Point(372, 260);
            this.button_OpenChart.Size = new System.Drawing.Size(110, 28);
            this.button_OpenChart.Text = "Chart";
            this.button_OpenChart.UseVisualStyleBackColor = true;
            this.button_OpenChart.Name = "button_OpenChart";
            this.button_OpenChart.Click += new System.EventHandler(this.button_OpenChart_Click);
            // 
            // buttonGamingControllerConnect
            // 
            this.buttonGamingControllerConnect.Location = new System.Drawing.Point(492, 260);
            this.buttonGamingControllerConnect.Size = new System.Drawing.Size(140, 28);
            this.buttonGamingControllerConnect.Text = "Controller Connect";
            this.buttonGamingControllerConnect.UseVisualStyleBackColor = true;
            this.buttonGamingControllerConnect.Name = "buttonGamingControllerConnect";
            this.buttonGamingControllerConnect.Click += new System.EventHandler(this.ButtonConnectGamingController);
            // 
            // Status
            // 
            this.Status.Controls.Add(this.grpBox_Inputs);
            this.Status.Controls.Add(this.groupBox5);
            this.Status.Controls.Add(this.grpBox_Ref);
            this.Status.Controls.Add(this.groupBox6);
            this.Status.Controls.Add(this.grpBox_Error);
            this.Status.Controls.Add(this.groupBox9);
            this.Status.Controls.Add(this.groupBox17);
            this.Status.Controls.Add(this.groupBox19);
            this.Status.Controls.Add(this.groupBox20);
            this.Status.Controls.Add(this.BoxFirmwareVersion);
            this.Status.Name = "Status";
            this.Status.Padding = new System.Windows.Forms.Padding(3);
            this.Status.Location = new System.Drawing.Point(4, 22);
            this.Status.Size = new System.Drawing.Size(842, 534);
            this.Status.Text = "Status";
            this.Status.UseVisualStyleBackColor = true;
            // 
            // grpBox_Inputs
            // 
            this.grpBox_Inputs.Controls.Add(this.LED_In0);
            this.grpBox_Inputs.Controls.Add(this.LED_In1);
            this.grpBox_Inputs.Controls.Add(this.LED_In2);
            this.grpBox_Inputs.Controls.Add(this.LED_In3);
            this.grpBox_Inputs.Location = new System.Drawing.Point(12, 12);
            this.grpBox_Inputs.Size = new System.Drawing.Size(160, 130);
            this.grpBox_Inputs.Text = "Inputs";
            this.grpBox_Inputs.Name = "grpBox_Inputs";
            // 
            // LED_In0
            // 
            this.LED_In0.Location = new System.Drawing.Point(8, 20);
            this.LED_In0.Size = new System.Drawing.Size(140, 20);
            this.LED_In0.Text = "In 0";
            this.LED_In0.Name = "LED_In0";
            // 
            // LED_In1
            // 
            this.LED_In1.Location = new System.Drawing.Point(8, 44);
            this.LED_In1.Size = new System.Drawing.Size(140, 20);
            this.LED_In1.Text = "In 1";
            this.LED_In1.Name = "LED_In1";
            // 
            // LED_In2
            // 
            this.LED_In2.Location = new System.Drawing.Point(8, 68);
            this.LED_In2.Size = new System.Drawing.Size(140, 20);
            this.LED_In2.Text = "In 2";
            this.LED_In2.Name = "LED_In2";
            // 
            // LED_In3
            // 
            this.LED_In3.Location = new System.Drawing.Point(8, 92);
            this.LED_In3.Size = new System.Drawing.Size(140, 20);
            this.LED_In3.Text = "In 3";
            this.LED_In3.Name = "LED_In3";
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.chkBox_Out0);
            this.groupBox5.Controls.Add(this.chkBox_Out1);
            this.groupBox5.Controls.Add(this.chkBox_Out2);
            this.groupBox5.Controls.Add(this.chkBox_Out3);
            this.groupBox5.Location = new System.Drawing.Point(180, 12);
            this.groupBox5.Size = new System.Drawing.Size(160, 130);
            this.groupBox5.Text = "Outputs";
            this.groupBox5.Name = "groupBox5";
            // 
            // chkBox_Out0
            // 
            this.chkBox_Out0.AutoSize = true;
            this.chkBox_Out0.Location = new System.Drawing.Point(8, 20);
            this.chkBox_Out0.Text = "Out 0";
            this.chkBox_Out0.UseVisualStyleBackColor = true;
            this.chkBox_Out0.Name = "chkBox_Out0";
            this.chkBox_Out0.CheckedChanged += new System.EventHandler(this.chkBox_Out0_CheckedChanged);
            // 
            // chkBox_Out1
            // 
            this.chkBox_Out1.AutoSize = true;
            this.chkBox_Out1.Location = new System.Drawing.Point(8, 44);
            this.chkBox_Out1.Text = "Out 1";
            this.chkBox_Out1.UseVisualStyleBackColor = true;
            this.chkBox_Out1.Name = "chkBox_Out1";
            this.chkBox_Out1.CheckedChanged += new System.EventHandler(this.chkBox_Out1_CheckedChanged);
            // 
            // chkBox_Out2
            // 
            this.chkBox_Out2.AutoSize = true;
            this.chkBox_Out2.Location = new System.Drawing.Point(8, 68);
            this.chkBox_Out2.Text = "Out 2";
            this.chkBox_Out2.UseVisualStyleBackColor = true;
            this.chkBox_Out2.Name = "chkBox_Out2";
            this.chkBox_Out2.CheckedChanged += new System.EventHandler(this.chkBox_Out2_CheckedChanged);
            // 
            // chkBox_Out3
            // 
            this.chkBox_Out3.AutoSize = true;
            this.chkBox_Out3.Location = new System.Drawing.Point(8, 92);
            this.chkBox_Out3.Text = "Out 3";
            this.chkBox_Out3.UseVisualStyleBackColor = true;
            this.chkBox_Out3.Name = "chkBox_Out3";
            this.chkBox_Out3.CheckedChanged += new System.EventHandler(this.chkBox_Out3_CheckedChanged);
            // 
            // grpBox_Ref
            // 
            this.grpBox_Ref.Controls.Add(this.LED_RotorAllign);
            this.grpBox_Ref.Controls.Add(this.LED_Referenced);
            this.grpBox_Ref.Location = new System.Drawing.Point(348, 12);
            this.grpBox_Ref.Size = new System.Drawing.Size(200, 130);
            this.grpBox_Ref.Text = "Reference";
            this.grpBox_Ref.Name = "grpBox_Ref";
            // 
            // LED_RotorAllign
            // 
            this.LED_RotorAllign.Location = new System.Drawing.Point(8, 20);
            this.LED_RotorAllign.Size = new System.Drawing.Size(180, 20);
            this.LED_RotorAllign.Text = "Rotor aligned";
            this.LED_RotorAllign.Name = "LED_RotorAllign";
            // 
            // LED_Referenced
            // 
            this.LED_Referenced.Location = new System.Drawing.Point(8, 44);
            this.LED_Referenced.Size = new System.Drawing.Size(180, 20);
            this.LED_Referenced.Text = "Referenced";
            this.LED_Referenced.Name = "LED_Referenced";
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.LED_Positioning_Ready_Flag);
            this.groupBox6.Location = new System.Drawing.Point(556, 12);
            this.groupBox6.Size = new System.Drawing.Size(200, 130);
            this.groupBox6.Text = "Positioning";
            this.groupBox6.Name = "groupBox6";
            // 
            // LED_Positioning_Ready_Flag
            // 
            this.LED_Positioning_Ready_Flag.Location = new System.Drawing.Point(8, 20);
            this.LED_Positioning_Ready_Flag.Size = new System.Drawing.Size(180, 20);
            this.LED_Positioning_Ready_Flag.Text = "Positioning ready";
            this.LED_Positioning_Ready_Flag.Name = "LED_Positioning_Ready_Flag";
            // 
            // grpBox_Error
            // 
            this.grpBox_Error.Controls.Add(this.LED_TmpError);
            this.grpBox_Error.Controls.Add(this.LED_EStop);
            this.grpBox_Error.Controls.Add(this.LED_MNE);
            this.grpBox_Error.Controls.Add(this.LED_ComWDT);
            this.grpBox_Error.Controls.Add(this.LED_PosLag);
            this.grpBox_Error.Controls.Add(this.LED_EncError);
            this.grpBox_Error.Controls.Add(this.LED_OverCur);
            this.grpBox_Error.Controls.Add(this.LED_DriverError);
            this.grpBox_Error.Location = new System.Drawing.Point(12, 150);
            this.grpBox_Error.Size = new System.Drawing.Size(200, 220);
            this.grpBox_Error.Text = "Errors";
            this.grpBox_Error.Name = "grpBox_Error";
            // 
            // LED_TmpError
            // 
            this.LED_TmpError.Location = new System.Drawing.Point(8, 20);
            this.LED_TmpError.Size = new System.Drawing.Size(180, 20);
            this.LED_TmpError.Text = "Over temperature";
            this.LED_TmpError.Name = "LED_TmpError";
            // 
            // LED_EStop
            // 
            this.LED_EStop.Location = new System.Drawing.Point(8, 44);
            this.LED_EStop.Size = new System.Drawing.Size(180, 20);
            this.LED_EStop.Text = "EStop / low voltage";
            this.LED_EStop.Name = "LED_EStop";
            // 
            // LED_MNE
            // 
            this.LED_MNE.Location = new System.Drawing.Point(8, 68);
            this.LED_MNE.Size = new System.Drawing.Size(180, 20);
            this.LED_MNE.Text = "Motor not enabled";
            this.LED_MNE.Name = "LED_MNE";
            // 
            // LED_ComWDT
            // 
            this.LED_ComWDT.Location = new System.Drawing.Point(8, 92);
            this.LED_ComWDT.Size = new System.Drawing.Size(180, 20);
            this.LED_ComWDT.Text = "Comm. watchdog";
            this.LED_ComWDT.Name = "LED_ComWDT";
            // 
            // LED_PosLag
            // 
            this.LED_PosLag.Location = new System.Drawing.Point(8, 116);
            this.LED_PosLag.Size = new System.Drawing.Size(180, 20);
            this.LED_PosLag.Text = "Position lag";
            this.LED_PosLag.Name = "LED_PosLag";
            // 
            // LED_EncError
            // 
            this.LED_EncError.Location = new System.Drawing.Point(8, 140);
            this.LED_EncError.Size = new System.Drawing.Size(180, 20);
            this.LED_EncError.Text = "Encoder error";
            this.LED_EncError.Name = "LED_EncError";
            // 
            // LED_OverCur
            // 
            this.LED_OverCur.Location = new System.Drawing.Point(8, 164);
            this.LED_OverCur.Size = new System.Drawing.Size(180, 20);
            this.LED_OverCur.Text = "Over current";
            this.LED_OverCur.Name = "LED_OverCur";
            // 
            // LED_DriverError
            // 
            this.LED_DriverError.Location = new System.Drawing.Point(8, 188);
            this.LED_DriverError.Size = new System.Drawing.Size(180, 20);
            this.LED_DriverError.Text = "Driver error";
            this.LED_DriverError.Name = "LED_DriverError";
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.LED_Motor_NC);
            this.groupBox9.Controls.Add(this.LED_OC_RMS);
            this.groupBox9.Controls.Add(this.LED_OC_Single);
            this.groupBox9.Controls.Add(this.LED_ADC_Offset);
            this.groupBox9.Location = new System.Drawing.Point(220, 150);
            this.groupBox9.Size = new System.Drawing.Size(190, 220);
            this.groupBox9.Text = "Motor";
            this.groupBox9.Name = "groupBox9";
            // 
            // LED_Motor_NC
            // 
            this.LED_Motor_NC.Location = new System.Drawing.Point(8, 20);
            this.LED_Motor_NC.Size = new System.Drawing.Size(170, 20);
            this.LED_Motor_NC.Text = "Motor not connected";
            this.LED_Motor_NC.Name = "LED_Motor_NC";
            // 
            // LED_OC_RMS
            // 
            this.LED_OC_RMS.Location = new System.Drawing.Point(8, 44);
            this.LED_OC_RMS.Size = new System.Drawing.Size(170, 20);
            this.LED_OC_RMS.Text = "Over current RMS";
            this.LED_OC_RMS.Name = "LED_OC_RMS";
            // 
            // LED_OC_Single
            // 
            this.LED_OC_Single.Location = new System.Drawing.Point(8, 68);
            this.LED_OC_Single.Size = new System.Drawing.Size(170, 20);
            this.LED_OC_Single.Text = "Over current peak";
            this.LED_OC_Single.Name = "LED_OC_Single";
            // 
            // LED_ADC_Offset
            // 
            this.LED_ADC_Offset.Location = new System.Drawing.Point(8, 92);
            this.LED_ADC_Offset.Size = new System.Drawing.Size(170, 20);
            this.LED_ADC_Offset.Text = "ADC offset";
            this.LED_ADC_Offset.Name = "LED_ADC_Offset";
            // 
            // groupBox17
            // 
            this.groupBox17.Controls.Add(this.LED_GEARENC_COMError);
            this.groupBox17.Controls.Add(this.LED_GEARENC_OOR);
            this.groupBox17.Controls.Add(this.LED_GEARENC_CalibError);
            this.groupBox17.Controls.Add(this.LED_GEARENC_CalibCorrupt);
            this.groupBox17.Controls.Add(this.LED_GEARENC_ADCTrackA);
            this.groupBox17.Controls.Add(this.LED_GEARENC_ADCTrackB);
            this.groupBox17.Location = new System.Drawing.Point(418, 150);
            this.groupBox17.Size = new System.Drawing.Size(200, 220);
            this.groupBox17.Text = "Gear encoder";
            this.groupBox17.Name = "groupBox17";
            // 
            // LED_GEARENC_COMError
            // 
            this.LED_GEARENC_COMError.Location = new System.Drawing.Point(8, 20);
            this.LED_GEARENC_COMError.Size = new System.Drawing.Size(180, 20);
            this.LED_GEARENC_COMError.Text = "Communication error";
            this.LED_GEARENC_COMError.Name = "LED_GEARENC_COMError";
            // 
            // LED_GEARENC_OOR
            // 
            this.LED_GEARENC_OOR.Location = new System.Drawing.Point(8, 44);
            this.LED_GEARENC_OOR.Size = new System.Drawing.Size(180, 20);
            this.LED_GEARENC_OOR.Text = "Out of range";
            this.LED_GEARENC_OOR.Name = "LED_GEARENC_OOR";
            // 
            // LED_GEARENC_CalibError
            // 
            this.LED_GEARENC_CalibError.Location = new System.Drawing.Point(8, 68);
            this.LED_GEARENC_CalibError.Size = new System.Drawing.Size(180, 20);
            this.LED_GEARENC_CalibError.Text = "Calibration error";
            this.LED_GEARENC_CalibError.Name = "LED_GEARENC_CalibError";
            // 
            // LED_GEARENC_CalibCorrupt
            // 
            this.LED_GEARENC_CalibCorrupt.Location = new System.Drawing.Point(8, 92);
            this.LED_GEARENC_CalibCorrupt.Size = new System.Drawing.Size(180, 20);
            this.LED_GEARENC_CalibCorrupt.Text = "Calibration corrupt";
            this.LED_GEARENC_CalibCorrupt.Name = "LED_GEARENC_CalibCorrupt";
            // 
            // LED_GEARENC_ADCTrackA
            // 
            this.LED_GEARENC_ADCTrackA.Location = new System.Drawing.Point(8, 116);
            this.LED_GEARENC_ADCTrackA.Size = new System.Drawing.Size(180, 20);
            this.LED_GEARENC_ADCTrackA.Text = "ADC track A";
            this.LED_GEARENC_ADCTrackA.Name = "LED_GEARENC_ADCTrackA";
            // 
            // LED_GEARENC_ADCTrackB
            // 
            this.LED_GEARENC_ADCTrackB.Location = new System.Drawing.Point(8, 140);
            this.LED_GEARENC_ADCTrackB.Size = new System.Drawing.Size(180, 20);
            this.LED_GEARENC_ADCTrackB.Text = "ADC track B";
            this.LED_GEARENC_ADCTrackB.Name = "LED_GEARENC_ADCTrackB";
            // 
            // groupBox19
            // 
            this.groupBox19.Controls.Add(this.LED_VEL_High);
            this.groupBox19.Controls.Add(this.LED_Allign_Current_Low);
            this.groupBox19.Controls.Add(this.LED_PARAMETER_FAULT);
            this.groupBox19.Controls.Add(this.LED_NO_FREEROTATION);
            this.groupBox19.Location = new System.Drawing.Point(626, 150);
            this.groupBox19.Size = new System.Drawing.Size(200, 130);
            this.groupBox19.Text = "Controller";
            this.groupBox19.Name = "groupBox19";
            // 
            // LED_VEL_High
            // 
            this.LED_VEL_High.Location = new System.Drawing.Point(8, 20);
            this.LED_VEL_High.Size = new System.Drawing.Size(180, 20);
            this.LED_VEL_High.Text = "Velocity too high";
            this.LED_VEL_High.Name = "LED_VEL_High";
            // 
            // LED_Allign_Current_Low
            // 
            this.LED_Allign_Current_Low.Location = new System.Drawing.Point(8, 44);
            this.LED_Allign_Current_Low.Size = new System.Drawing.Size(180, 20);
            this.LED_Allign_Current_Low.Text = "Align current low";
            this.LED_Allign_Current_Low.Name = "LED_Allign_Current_Low";
            // 
            // LED_PARAMETER_FAULT
            // 
            this.LED_PARAMETER_FAULT.Location = new System.Drawing.Point(8, 68);
            this.LED_PARAMETER_FAULT.Size = new System.Drawing.Size(180, 20);
            this.LED_PARAMETER_FAULT.Text = "Parameter fault";
            this.LED_PARAMETER_FAULT.Name = "LED_PARAMETER_FAULT";
            // 
            // LED_NO_FREEROTATION
            // 
            this.LED_NO_FREEROTATION.Location = new System.Drawing.Point(8, 92);
            this.LED_NO_FREEROTATION.Size = new System.Drawing.Size(180, 20);
            this.LED_NO_FREEROTATION.Text = "No free rotation";
            this.LED_NO_FREEROTATION.Name = "LED_NO_FREEROTATION";
            // 
            // groupBox20
            // 
            this.groupBox20.Controls.Add(this.LED_OT_Motor);
            this.groupBox20.Location = new System.Drawing.Point(626, 290);
            this.groupBox20.Size = new System.Drawing.Size(200, 80);
            this.groupBox20.Text = "Motor temperature";
            this.groupBox20.Name = "groupBox20";
            // 
            // LED_OT_Motor
            // 
            this.LED_OT_Motor.Location = new System.Drawing.Point(8, 20);
            this.LED_OT_Motor.Size = new System.Drawing.Size(180, 20);
            this.LED_OT_Motor.Text = "Motor over temperature";
            this.LED_OT_Motor.Name = "LED_OT_Motor";
            // 
            // BoxFirmwareVersion
            // 
            this.BoxFirmwareVersion.Controls.Add(this.checkFWVersion);
            this.BoxFirmwareVersion.Controls.Add(this.FWVersionLabel);
            this.BoxFirmwareVersion.Location = new System.Drawing.Point(12, 378);
            this.BoxFirmwareVersion.Size = new System.Drawing.Size(300, 56);
            this.BoxFirmwareVersion.Text = "Firmware";
            this.BoxFirmwareVersion.Name = "BoxFirmwareVersion";
            // 
            // checkFWVersion
            // 
            this.checkFWVersion.Location = new System.Drawing.Point(8, 18);
            this.checkFWVersion.Size = new System.Drawing.Size(100, 26);
            this.checkFWVersion.Text = "Read version";
            this.checkFWVersion.UseVisualStyleBackColor = true;
            this.checkFWVersion.Name = "checkFWVersion";
            this.checkFWVersion.Click += new System.EventHandler(this.checkFWVersion_Click);
            // 
            // FWVersionLabel
            // 
            this.FWVersionLabel.AutoSize = true;
            this.FWVersionLabel.Location = new System.Drawing.Point(120, 25);
            this.FWVersionLabel.Text = "no Version";
            this.FWVersionLabel.Name = "FWVersionLabel";
            // 
            // tabPageStandAlone
            // 
            this.tabPageStandAlone.Controls.Add(this.label3);
            this.tabPageStandAlone.Controls.Add(this.textBoxPos1);
            this.tabPageStandAlone.Controls.Add(this.label4);
            this.tabPageStandAlone.Controls.Add(this.textBoxPos2);
            this.tabPageStandAlone.Controls.Add(this.label9);
            this.tabPageStandAlone.Controls.Add(this.textBoxSpeed);
            this.tabPageStandAlone.Controls.Add(this.label5);
            this.tabPageStandAlone.Controls.Add(this.textBoxAcc);
            this.tabPageStandAlone.Controls.Add(this.label14);
            this.tabPageStandAlone.Controls.Add(this.textBoxDelay);
            this.tabPageStandAlone.Controls.Add(this.buttonStartStandAlone);
            this.tabPageStandAlone.Controls.Add(this.buttonStandAloneStop);
            this.tabPageStandAlone.Controls.Add(this.buttonStandAloneRead);
            this.tabPageStandAlone.Name = "tabPageStandAlone";
            this.tabPageStandAlone.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageStandAlone.Location = new System.Drawing.Point(4, 22);
            this.tabPageStandAlone.Size = new System.Drawing.Size(842, 534);
            this.tabPageStandAlone.Text = "Stand alone";
            this.tabPageStandAlone.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 15);
            this.label3.Text = "Position 1 [°]";
            this.label3.Name = "label3";
            // 
            // textBoxPos1
            // 
            this.textBoxPos1.Location = new System.Drawing.Point(140, 12);
            this.textBoxPos1.Size = new System.Drawing.Size(100, 20);
            this.textBoxPos1.Name = "textBoxPos1";
            this.textBoxPos1.TextChanged += new System.EventHandler(this.textBoxPos1_TextChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 43);
            this.label4.Text = "Position 2 [°]";
            this.label4.Name = "label4";
            // 
            // textBoxPos2
            // 
            this.textBoxPos2.Location = new System.Drawing.Point(140, 40);
            this.textBoxPos2.Size = new System.Drawing.Size(100, 20);
            this.textBoxPos2.Name = "textBoxPos2";
            this.textBoxPos2.TextChanged += new System.EventHandler(this.textBoxPos2_TextChanged);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(12, 71);
            this.label9.Text = "Speed [°/s]";
            this.label9.Name = "label9";
            // 
            // textBoxSpeed
            // 
            this.textBoxSpeed.Location = new System.Drawing.Point(140, 68);
            this.textBoxSpeed.Size = new System.Drawing.Size(100, 20);
            this.textBoxSpeed.Name = "textBoxSpeed";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 99);
            this.label5.Text = "Acceleration [°/s²]";
            this.label5.Name = "label5";
            // 
            // textBoxAcc
            // 
            this.textBoxAcc.Location = new System.Drawing.Point(140, 96);
            this.textBoxAcc.Size = new System.Drawing.Size(100, 20);
            this.textBoxAcc.Name = "textBoxAcc";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(12, 127);
            this.label14.Text = "Delay [s]";
            this.label14.Name = "label14";
            // 
            // textBoxDelay
            // 
            this.textBoxDelay.Location = new System.Drawing.Point(140, 124);
            this.textBoxDelay.Size = new System.Drawing.Size(100, 20);
            this.textBoxDelay.Name = "textBoxDelay";
            // 
            // buttonStartStandAlone
            // 
            this.buttonStartStandAlone.Location = new System.Drawing.Point(12, 160);
            this.buttonStartStandAlone.Size = new System.Drawing.Size(110, 28);
            this.buttonStartStandAlone.Text = "Start";
            this.buttonStartStandAlone.UseVisualStyleBackColor = true;
            this.buttonStartStandAlone.Name = "buttonStartStandAlone";
            this.buttonStartStandAlone.Click += new System.EventHandler(this.buttonStandAloneStart_Click);
            // 
            // buttonStandAloneStop
            // 
            this.buttonStandAloneStop.Location = new System.Drawing.Point(132, 160);
            this.buttonStandAloneStop.Size = new System.Drawing.Size(110, 28);
            this.buttonStandAloneStop.Text = "Stop";
            this.buttonStandAloneStop.UseVisualStyleBackColor = true;
            this.buttonStandAloneStop.Name = "buttonStandAloneStop";
            this.buttonStandAloneStop.Click += new System.EventHandler(this.buttonStandAloneStop_Click);
            // 
            // buttonStandAloneRead
            // 
            this.buttonStandAloneRead.Location = new System.Drawing.Point(252, 160);
            this.buttonStandAloneRead.Size = new System.Drawing.Size(110, 28);
            this.buttonStandAloneRead.Text = "Read";
            this.buttonStandAloneRead.UseVisualStyleBackColor = true;
            this.buttonStandAloneRead.Name = "buttonStandAloneRead";
            this.buttonStandAloneRead.Click += new System.EventHandler(this.buttonStandAloneRead_Click);
            // 
            // tabPageFWParameterV2
            // 
            this.tabPageFWParameterV2.Controls.Add(this.ReadFromBoardV2);
            this.tabPageFWParameterV2.Controls.Add(this.SaveChangesV2);
            this.tabPageFWParameterV2.Controls.Add(this.SaveAllV2);
            this.tabPageFWParameterV2.Controls.Add(this.OpenFileV2);
            this.tabPageFWParameterV2.Controls.Add(this.SaveFileV2);
            this.tabPageFWParameterV2.Controls.Add(this.buttonRestartParameter);
            this.tabPageFWParameterV2.Controls.Add(this.DataGridViewV2);
            this.tabPageFWParameterV2.Name = "tabPageFWParameterV2";
            this.tabPageFWParameterV2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageFWParameterV2.Location = new System.Drawing.Point(4, 22);
            this.tabPageFWParameterV2.Size = new System.Drawing.Size(842, 534);
            this.tabPageFWParameterV2.Text = "FW Parameter";
            this.tabPageFWParameterV2.UseVisualStyleBackColor = true;
            // 
            // ReadFromBoardV2
            // 
            this.ReadFromBoardV2.Location = new System.Drawing.Point(8, 8);
            this.ReadFromBoardV2.Size = new System.Drawing.Size(110, 28);
            this.ReadFromBoardV2.Text = "Read from board";
            this.ReadFromBoardV2.UseVisualStyleBackColor = true;
            this.ReadFromBoardV2.Name = "ReadFromBoardV2";
            this.ReadFromBoardV2.Click += new System.EventHandler(this.ReadFromBoardV2_Click);
            // 
            // SaveChangesV2
            // 
            this.SaveChangesV2.Location = new System.Drawing.Point(128, 8);
            this.SaveChangesV2.Size = new System.Drawing.Size(110, 28);
            this.SaveChangesV2.Text = "Write changes";
            this.SaveChangesV2.UseVisualStyleBackColor = true;
            this.SaveChangesV2.Name = "SaveChangesV2";
            this.SaveChangesV2.Click += new System.EventHandler(this.buttonSaveChangesV2_click);
            // 
            // SaveAllV2
            // 
            this.SaveAllV2.Location = new System.Drawing.Point(248, 8);
            this.SaveAllV2.Size = new System.Drawing.Size(110, 28);
            this.SaveAllV2.Text = "Write all";
            this.SaveAllV2.UseVisualStyleBackColor = true;
            this.SaveAllV2.Name = "SaveAllV2";
            this.SaveAllV2.Click += new System.EventHandler(this.button_SaveAllV2_click);
            // 
            // OpenFileV2
            // 
            this.OpenFileV2.Location = new System.Drawing.Point(368, 8);
            this.OpenFileV2.Size = new System.Drawing.Size(110, 28);
            this.OpenFileV2.Text = "Open file";
            this.OpenFileV2.UseVisualStyleBackColor = true;
            this.OpenFileV2.Name = "OpenFileV2";
            this.OpenFileV2.Click += new System.EventHandler(this.button_OpenFileV2_click);
            // 
            // SaveFileV2
            // 
            this.SaveFileV2.Location = new System.Drawing.Point(488, 8);
            this.SaveFileV2.Size = new System.Drawing.Size(110, 28);
            this.SaveFileV2.Text = "Save file";
            this.SaveFileV2.UseVisualStyleBackColor = true;
            this.SaveFileV2.Name = "SaveFileV2";
            this.SaveFileV2.Click += new System.EventHandler(this.button_SaveFileV2_click);
            // 
            // buttonRestartParameter
            // 
            this.buttonRestartParameter.Location = new System.Drawing.Point(608, 8);
            this.buttonRestartParameter.Size = new System.Drawing.Size(110, 28);
            this.buttonRestartParameter.Text = "Restart module";
            this.buttonRestartParameter.UseVisualStyleBackColor = true;
            this.buttonRestartParameter.Name = "buttonRestartParameter";
            this.buttonRestartParameter.Click += new System.EventHandler(this.buttonRestartParameter_Click);
            // 
            // DataGridViewV2
            // 
            this.DataGridViewV2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.DataGridViewV2.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DataGridViewV2.Location = new System.Drawing.Point(8, 44);
            this.DataGridViewV2.Size = new System.Drawing.Size(826, 480);
            this.DataGridViewV2.Name = "DataGridViewV2";
            this.DataGridViewV2.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.DataGridViewFWParameterV2_CellBeginEdit);
            // 
            // tabPageFWUpdate
            // 
            this.tabPageFWUpdate.Controls.Add(this.elhFirmwareUpdate);
            this.tabPageFWUpdate.Name = "tabPageFWUpdate";
            this.tabPageFWUpdate.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageFWUpdate.Location = new System.Drawing.Point(4, 22);
            this.tabPageFWUpdate.Size = new System.Drawing.Size(842, 534);
            this.tabPageFWUpdate.Text = "Firmware update";
            this.tabPageFWUpdate.UseVisualStyleBackColor = true;
            // 
            // elhFirmwareUpdate
            // 
            this.elhFirmwareUpdate.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elhFirmwareUpdate.Child = this.firmwareUpdateTab;
            this.elhFirmwareUpdate.Name = "elhFirmwareUpdate";
            // 
            // RebelEncoder
            // 
            this.RebelEncoder.Controls.Add(this.checkBoxPositionControlRebel);
            this.RebelEncoder.Controls.Add(this.checkBoxVelControlRebel);
            this.RebelEncoder.Controls.Add(this.groupBox18);
            this.RebelEncoder.Controls.Add(this.label13);
            this.RebelEncoder.Controls.Add(this.tableLayoutPanel1);
            this.RebelEncoder.Controls.Add(this.groupBox11);
            this.RebelEncoder.Controls.Add(this.groupBox12);
            this.RebelEncoder.Controls.Add(this.groupBox16);
            this.RebelEncoder.Controls.Add(this.groupBox13);
            this.RebelEncoder.Controls.Add(this.groupBox14);
            this.RebelEncoder.Controls.Add(this.groupBox15);
            this.RebelEncoder.Controls.Add(this.groupBox7);
            this.RebelEncoder.Name = "RebelEncoder";
            this.RebelEncoder.Padding = new System.Windows.Forms.Padding(3);
            this.RebelEncoder.Location = new System.Drawing.Point(4, 22);
            this.RebelEncoder.Size = new System.Drawing.Size(842, 534);
            this.RebelEncoder.Text = "Rebel encoder";
            this.RebelEncoder.UseVisualStyleBackColor = true;
            // 
            // checkBoxPositionControlRebel
            // 
            this.checkBoxPositionControlRebel.AutoSize = true;
            this.checkBoxPositionControlRebel.Location = new System.Drawing.Point(12, 12);
            this.checkBoxPositionControlRebel.Text = "Position";
            this.checkBoxPositionControlRebel.UseVisualStyleBackColor = true;
            this.checkBoxPositionControlRebel.Checked = true;
            this.checkBoxPositionControlRebel.Name = "checkBoxPositionControlRebel";
            this.checkBoxPositionControlRebel.CheckedChanged += new System.EventHandler(this.checkBoxPositionControlRebel_CheckedChanged);
            // 
            // checkBoxVelControlRebel
            // 
            this.checkBoxVelControlRebel.AutoSize = true;
            this.checkBoxVelControlRebel.Location = new System.Drawing.Point(12, 36);
            this.checkBoxVelControlRebel.Text = "Velocity";
            this.checkBoxVelControlRebel.UseVisualStyleBackColor = true;
            this.checkBoxVelControlRebel.Name = "checkBoxVelControlRebel";
            this.checkBoxVelControlRebel.CheckedChanged += new System.EventHandler(this.checkBoxVelControlRebel_CheckedChanged);
            // 
            // groupBox18
            // 
            this.groupBox18.Controls.Add(this.LED_Rebel_Heartbeat);
            this.groupBox18.Location = new System.Drawing.Point(12, 64);
            this.groupBox18.Size = new System.Drawing.Size(100, 50);
            this.groupBox18.Text = "Heartbeat";
            this.groupBox18.Name = "groupBox18";
            // 
            // LED_Rebel_Heartbeat
            // 
            this.LED_Rebel_Heartbeat.Location = new System.Drawing.Point(8, 20);
            this.LED_Rebel_Heartbeat.Size = new System.Drawing.Size(20, 20);
            this.LED_Rebel_Heartbeat.Text = "";
            this.LED_Rebel_Heartbeat.Name = "LED_Rebel_Heartbeat";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(12, 124);
            this.label13.Text = "Jog";
            this.label13.Name = "label13";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Controls.Add(this.button_Rebel_Pos_Minus, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.button_Rebel_Pos_Plus, 1, 0);
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(12, 142);
            this.tableLayoutPanel1.Size = new System.Drawing.Size(100, 34);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // groupBox11
            // 
            this.groupBox11.Controls.Add(this.lbDigitalMeterSetPointPos2);
            this.groupBox11.Location = new System.Drawing.Point(120, 12);
            this.groupBox11.Size = new System.Drawing.Size(220, 70);
            this.groupBox11.Text = "Set point [°]";
            this.groupBox11.Name = "groupBox11";
            // 
            // lbDigitalMeterSetPointPos2
            // 
            this.lbDigitalMeterSetPointPos2.Location = new System.Drawing.Point(8, 20);
            this.lbDigitalMeterSetPointPos2.Size = new System.Drawing.Size(204, 42);
            this.lbDigitalMeterSetPointPos2.Name = "lbDigitalMeterSetPointPos2";
            // 
            // groupBox12
            // 
            this.groupBox12.Controls.Add(this.lbDigitalMeterCurrentPos2);
            this.groupBox12.Location = new System.Drawing.Point(120, 90);
            this.groupBox12.Size = new System.Drawing.Size(220, 70);
            this.groupBox12.Text = "Actual position [°]";
            this.groupBox12.Name = "groupBox12";
            // 
            // lbDigitalMeterCurrentPos2
            // 
            this.lbDigitalMeterCurrentPos2.Location = new System.Drawing.Point(8, 20);
            this.lbDigitalMeterCurrentPos2.Size = new System.Drawing.Size(204, 42);
            this.lbDigitalMeterCurrentPos2.Name = "lbDigitalMeterCurrentPos2";
            // 
            // groupBox16
            // 
            this.groupBox16.Controls.Add(this.lbDigitalMeterCurrentRebelencPos);
            this.groupBox16.Location = new System.Drawing.Point(120, 168);
            this.groupBox16.Size = new System.Drawing.Size(220, 70);
            this.groupBox16.Text = "Rebel encoder [°]";
            this.groupBox16.Name = "groupBox16";
            // 
            // lbDigitalMeterCurrentRebelencPos
            // 
            this.lbDigitalMeterCurrentRebelencPos.Location = new System.Drawing.Point(8, 20);
            this.lbDigitalMeterCurrentRebelencPos.Size = new System.Drawing.Size(204, 42);
            this.lbDigitalMeterCurrentRebelencPos.Name = "lbDigitalMeterCurrentRebelencPos";
            // 
            // groupBox13
            // 
            this.groupBox13.Controls.Add(this.labelRebelencoderGearbox);
            this.groupBox13.Controls.Add(this.cbRebelCalibrationGearboxSelector);
            this.groupBox13.Controls.Add(this.buttonStartRebelCalibration);
            this.groupBox13.Controls.Add(this.buttonStopRebelCalibration);
            this.groupBox13.Controls.Add(this.buttonReadRebelCalibration);
            this.groupBox13.Controls.Add(this.buttonClearRebelLog);
            this.groupBox13.Controls.Add(this.progressRebelEncoder);
            this.groupBox13.Controls.Add(this.textBoxRebelKalibrierung);
            this.groupBox13.Location = new System.Drawing.Point(346, 12);
            this.groupBox13.Size = new System.Drawing.Size(484, 300);
            this.groupBox13.Text = "Calibration";
            this.groupBox13.Name = "groupBox13";
            // 
            // labelRebelencoderGearbox
            // 
            this.labelRebelencoderGearbox.AutoSize = true;
            this.labelRebelencoderGearbox.Location = new System.Drawing.Point(8, 22);
            this.labelRebelencoderGearbox.Text = "Gearbox";
            this.labelRebelencoderGearbox.Name = "labelRebelencoderGearbox";
            // 
            // cbRebelCalibrationGearboxSelector
            // 
            this.cbRebelCalibrationGearboxSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRebelCalibrationGearboxSelector.Location = new System.Drawing.Point(70, 19);
            this.cbRebelCalibrationGearboxSelector.Size = new System.Drawing.Size(120, 21);
            this.cbRebelCalibrationGearboxSelector.Name = "cbRebelCalibrationGearboxSelector";
            this.cbRebelCalibrationGearboxSelector.SelectedIndexChanged += new System.EventHandler(this.cbRebelCalibrationGearboxSelector_SelectedIndexChanged);
            // 
            // buttonStartRebelCalibration
            // 
            this.buttonStartRebelCalibration.Location = new System.Drawing.Point(8, 48);
            this.buttonStartRebelCalibration.Size = new System.Drawing.Size(84, 28);
            this.buttonStartRebelCalibration.Text = "Start";
            this.buttonStartRebelCalibration.UseVisualStyleBackColor = true;
            this.buttonStartRebelCalibration.Name = "buttonStartRebelCalibration";
            this.buttonStartRebelCalibration.Click += new System.EventHandler(this.buttonStartRebelCalibration_Click);
            // 
            // buttonStopRebelCalibration
            // 
            this.buttonStopRebelCalibration.Location = new System.Drawing.Point(98, 48);
            this.buttonStopRebelCalibration.Size = new System.Drawing.Size(84, 28);
            this.buttonStopRebelCalibration.Text = "Stop";
            this.buttonStopRebelCalibration.UseVisualStyleBackColor = true;
            this.buttonStopRebelCalibration.Name = "buttonStopRebelCalibration";
            this.buttonStopRebelCalibration.Click += new System.EventHandler(this.buttonStopRebelCalibration_Click);
            // 
            // buttonReadRebelCalibration
            // 
            this.buttonReadRebelCalibration.Location = new System.Drawing.Point(188, 48);
            this.buttonReadRebelCalibration.Size = new System.Drawing.Size(84, 28);
            this.buttonReadRebelCalibration.Text = "Read";
            this.buttonReadRebelCalibration.UseVisualStyleBackColor = true;
            this.buttonReadRebelCalibration.Name = "buttonReadRebelCalibration";
            this.buttonReadRebelCalibration.Click += new System.EventHandler(this.buttonReadRebelCalibration_Click);
            // 
            // buttonClearRebelLog
            // 
            this.buttonClearRebelLog.Location = new System.Drawing.Point(278, 48);
            this.buttonClearRebelLog.Size = new System.Drawing.Size(84, 28);
            this.buttonClearRebelLog.Text = "Clear log";
            this.buttonClearRebelLog.UseVisualStyleBackColor = true;
            this.buttonClearRebelLog.Name = "buttonClearRebelLog";
            this.buttonClearRebelLog.Click += new System.EventHandler(this.buttonClearRebelLog_Click);
            // 
            // progressRebelEncoder
            // 
            this.progressRebelEncoder.Location = new System.Drawing.Point(8, 82);
            this.progressRebelEncoder.Size = new System.Drawing.Size(468, 20);
            this.progressRebelEncoder.Name = "progressRebelEncoder";
            // 
            // textBoxRebelKalibrierung
            // 
            this.textBoxRebelKalibrierung.Location = new System.Drawing.Point(8, 108);
            this.textBoxRebelKalibrierung.Multiline = true;
            this.textBoxRebelKalibrierung.ReadOnly = true;
            this.textBoxRebelKalibrierung.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxRebelKalibrierung.Size = new System.Drawing.Size(468, 184);
            this.textBoxRebelKalibrierung.Name = "textBoxRebelKalibrierung";
            // 
            // groupBox14
            // 
            this.groupBox14.Controls.Add(this.labelRebelencoderFirmwareVersion);
            this.groupBox14.Controls.Add(this.buttonRebelencoderGetFirmwareVersion);
            this.groupBox14.Location = new System.Drawing.Point(12, 320);
            this.groupBox14.Size = new System.Drawing.Size(200, 80);
            this.groupBox14.Text = "Firmware";
            this.groupBox14.Name = "groupBox14";
            // 
            // labelRebelencoderFirmwareVersion
            // 
            this.labelRebelencoderFirmwareVersion.AutoSize = true;
            this.labelRebelencoderFirmwareVersion.Location = new System.Drawing.Point(8, 22);
            this.labelRebelencoderFirmwareVersion.Text = "no Version";
            this.labelRebelencoderFirmwareVersion.Name = "labelRebelencoderFirmwareVersion";
            // 
            // buttonRebelencoderGetFirmwareVersion
            // 
            this.buttonRebelencoderGetFirmwareVersion.Location = new System.Drawing.Point(8, 44);
            this.buttonRebelencoderGetFirmwareVersion.Size = new System.Drawing.Size(84, 26);
            this.buttonRebelencoderGetFirmwareVersion.Text = "Read";
            this.buttonRebelencoderGetFirmwareVersion.UseVisualStyleBackColor = true;
            this.buttonRebelencoderGetFirmwareVersion.Name = "buttonRebelencoderGetFirmwareVersion";
            this.buttonRebelencoderGetFirmwareVersion.Click += new System.EventHandler(this.buttonRebelencoderGetFirmwareVersion_Click);
            // 
            // groupBox15
            // 
            this.groupBox15.Controls.Add(this.label10);
            this.groupBox15.Controls.Add(this.textBoxRebelencoderOffset);
            this.groupBox15.Controls.Add(this.label11);
            this.groupBox15.Controls.Add(this.buttonRebelencoderOffsetRead);
            this.groupBox15.Controls.Add(this.buttonRebelencoderOffsetWrite);
            this.groupBox15.Location = new System.Drawing.Point(220, 320);
            this.groupBox15.Size = new System.Drawing.Size(300, 80);
            this.groupBox15.Text = "Offset";
            this.groupBox15.Name = "groupBox15";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(8, 22);
            this.label10.Text = "Offset";
            this.label10.Name = "label10";
            // 
            // textBoxRebelencoderOffset
            // 
            this.textBoxRebelencoderOffset.Location = new System.Drawing.Point(60, 19);
            this.textBoxRebelencoderOffset.Size = new System.Drawing.Size(100, 20);
            this.textBoxRebelencoderOffset.Name = "textBoxRebelencoderOffset";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(166, 22);
            this.label11.Text = "°";
            this.label11.Name = "label11";
            // 
            // buttonRebelencoderOffsetRead
            // 
            this.buttonRebelencoderOffsetRead.Location = new System.Drawing.Point(8, 44);
            this.buttonRebelencoderOffsetRead.Size = new System.Drawing.Size(84, 26);
            this.buttonRebelencoderOffsetRead.Text = "Read";
            this.buttonRebelencoderOffsetRead.UseVisualStyleBackColor = true;
            this.buttonRebelencoderOffsetRead.Name = "buttonRebelencoderOffsetRead";
            this.buttonRebelencoderOffsetRead.Click += new System.EventHandler(this.buttonRebelencoderOffsetRead_Click);
            // 
            // buttonRebelencoderOffsetWrite
            // 
            this.buttonRebelencoderOffsetWrite.Location = new System.Drawing.Point(98, 44);
            this.buttonRebelencoderOffsetWrite.Size = new System.Drawing.Size(84, 26);
            this.buttonRebelencoderOffsetWrite.Text = "Write";
            this.buttonRebelencoderOffsetWrite.UseVisualStyleBackColor = true;
            this.buttonRebelencoderOffsetWrite.Name = "buttonRebelencoderOffsetWrite";
            this.buttonRebelencoderOffsetWrite.Click += new System.EventHandler(this.buttonRebelencoderOffsetWrite_Click);
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.label16);
            this.groupBox7.Controls.Add(this.labelRebelencoderSerialnumber);
            this.groupBox7.Controls.Add(this.buttonRebelencoderSerialnumberRead);
            this.groupBox7.Location = new System.Drawing.Point(530, 320);
            this.groupBox7.Size = new System.Drawing.Size(300, 80);
            this.groupBox7.Text = "Serial number";
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Enter += new System.EventHandler(this.groupBox7_Enter);
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(8, 22);
            this.label16.Text = "Serial:";
            this.label16.Name = "label16";
            // 
            // labelRebelencoderSerialnumber
            // 
            this.labelRebelencoderSerialnumber.AutoSize = true;
            this.labelRebelencoderSerialnumber.Location = new System.Drawing.Point(60, 22);
            this.labelRebelencoderSerialnumber.Text = "";
            this.labelRebelencoderSerialnumber.Name = "labelRebelencoderSerialnumber";
            // 
            // buttonRebelencoderSerialnumberRead
            // 
            this.buttonRebelencoderSerialnumberRead.Location = new System.Drawing.Point(8, 44);
            this.buttonRebelencoderSerialnumberRead.Size = new System.Drawing.Size(84, 26);
            this.buttonRebelencoderSerialnumberRead.Text = "Read";
            this.buttonRebelencoderSerialnumberRead.UseVisualStyleBackColor = true;
            this.buttonRebelencoderSerialnumberRead.Name = "buttonRebelencoderSerialnumberRead";
            this.buttonRebelencoderSerialnumberRead.Click += new System.EventHandler(this.buttonRebelencoderSerialnumberRead_Click);
            // 
            // m_BurstModeTabPage
            // 
            this.m_BurstModeTabPage.Controls.Add(this.m_LayoutPanel);
            this.m_BurstModeTabPage.Name = "m_BurstModeTabPage";
            this.m_BurstModeTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.m_BurstModeTabPage.Location = new System.Drawing.Point(4, 22);
            this.m_BurstModeTabPage.Size = new System.Drawing.Size(842, 534);
            this.m_BurstModeTabPage.Text = "Burst mode";
            this.m_BurstModeTabPage.UseVisualStyleBackColor = true;
            // 
            // m_LayoutPanel
            // 
            this.m_LayoutPanel.Controls.Add(this.m_BurstModeControl, 0, 0);
            this.m_LayoutPanel.ColumnCount = 1;
            this.m_LayoutPanel.RowCount = 1;
            this.m_LayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_LayoutPanel.Name = "m_LayoutPanel";
            // 
            // m_BurstModeControl
            // 
            this.m_BurstModeControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_BurstModeControl.Name = "m_BurstModeControl";
            // 
            // tabPageInternal
            // 
            this.tabPageInternal.Controls.Add(this.b_StartEncoderCalibration);
            this.tabPageInternal.Controls.Add(this.b_PrintEncoderCalibration);
            this.tabPageInternal.Controls.Add(this.groupBox8);
            this.tabPageInternal.Name = "tabPageInternal";
            this.tabPageInternal.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageInternal.Location = new System.Drawing.Point(4, 22);
            this.tabPageInternal.Size = new System.Drawing.Size(842, 534);
            this.tabPageInternal.Text = "Internal";
            this.tabPageInternal.UseVisualStyleBackColor = true;
            // 
            // b_StartEncoderCalibration
            // 
            this.b_StartEncoderCalibration.Location = new System.Drawing.Point(12, 12);
            this.b_StartEncoderCalibration.Size = new System.Drawing.Size(200, 28);
            this.b_StartEncoderCalibration.Text = "Start encoder calibration";
            this.b_StartEncoderCalibration.UseVisualStyleBackColor = true;
            this.b_StartEncoderCalibration.Name = "b_StartEncoderCalibration";
            this.b_StartEncoderCalibration.Click += new System.EventHandler(this.b_StartEncoderCalibration_Click);
            // 
            // b_PrintEncoderCalibration
            // 
            this.b_PrintEncoderCalibration.Location = new System.Drawing.Point(12, 44);
            this.b_PrintEncoderCalibration.Size = new System.Drawing.Size(200, 28);
            this.b_PrintEncoderCalibration.Text = "Export encoder calibration";
            this.b_PrintEncoderCalibration.UseVisualStyleBackColor = true;
            this.b_PrintEncoderCalibration.Name = "b_PrintEncoderCalibration";
            this.b_PrintEncoderCalibration.Click += new System.EventHandler(this.b_PrintEncoderCalibration_Click);
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.bStartProduction);
            this.groupBox8.Controls.Add(this.bGenerateSQTP);
            this.groupBox8.Location = new System.Drawing.Point(12, 80);
            this.groupBox8.Size = new System.Drawing.Size(220, 92);
            this.groupBox8.Text = "Production";
            this.groupBox8.Name = "groupBox8";
            // 
            // bStartProduction
            // 
            this.bStartProduction.Location = new System.Drawing.Point(8, 20);
            this.bStartProduction.Size = new System.Drawing.Size(200, 28);
            this.bStartProduction.Text = "Start production";
            this.bStartProduction.UseVisualStyleBackColor = true;
            this.bStartProduction.Name = "bStartProduction";
            this.bStartProduction.Click += new System.EventHandler(this.bStartProductionMode_Click);
            // 
            // bGenerateSQTP
            // 
            this.bGenerateSQTP.Location = new System.Drawing.Point(8, 52);
            this.bGenerateSQTP.Size = new System.Drawing.Size(200, 28);
            this.bGenerateSQTP.Text = "Generate SQTP file";
            this.bGenerateSQTP.UseVisualStyleBackColor = true;
            this.bGenerateSQTP.Name = "bGenerateSQTP";
            this.bGenerateSQTP.Click += new System.EventHandler(this.bGenerateSQTP_Click);
            // 
            // button_Rebel_Pos_Minus
            // 
            this.button_Rebel_Pos_Minus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.button_Rebel_Pos_Minus.Text = "-";
            this.button_Rebel_Pos_Minus.UseVisualStyleBackColor = true;
            this.button_Rebel_Pos_Minus.Name = "button_Rebel_Pos_Minus";
            this.button_Rebel_Pos_Minus.Click += new System.EventHandler(this.button_Rebel_Pos_Minus_Click);
            this.button_Rebel_Pos_Minus.MouseDown += new System.Windows.Forms.MouseEventHandler(this.button_Rebel_Pos_Minus_Mouse_Down);
            this.button_Rebel_Pos_Minus.MouseUp += new System.Windows.Forms.MouseEventHandler(this.button_Rebel_Pos_Minus_Mouse_Up);
            // 
            // button_Rebel_Pos_Plus
            // 
            this.button_Rebel_Pos_Plus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.button_Rebel_Pos_Plus.Text = "+";
            this.button_Rebel_Pos_Plus.UseVisualStyleBackColor = true;
            this.button_Rebel_Pos_Plus.Name = "button_Rebel_Pos_Plus";
            this.button_Rebel_Pos_Plus.Click += new System.EventHandler(this.button_Rebel_Pos_Plus_Click);
            this.button_Rebel_Pos_Plus.MouseDown += new System.Windows.Forms.MouseEventHandler(this.button_Rebel_Pos_Plus_Mouse_Down);
            this.button_Rebel_Pos_Plus.MouseUp += new System.Windows.Forms.MouseEventHandler(this.button_Rebel_Pos_Plus_Mouse_Up);
            // 
            // SingleModule
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1100, 760);
            this.Controls.Add(this.buttonConnect);
            this.Controls.Add(this.buttonConnectCRI);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.tbIPAddress);
            this.Controls.Add(this.singleCanIdForm);
            this.Controls.Add(this.buttonEnable);
            this.Controls.Add(this.buttonReset);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.textBoxGearScale);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.textBoxGearReduction);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.tabcontrol);
            this.KeyPreview = true;
            this.Name = "SingleModule";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SingleModule_FormClosing);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.UI_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.DataGridViewV2)).EndInit();
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            this.tabPageInternal.ResumeLayout(false);
            this.tabPageInternal.PerformLayout();
            this.m_LayoutPanel.ResumeLayout(false);
            this.m_BurstModeTabPage.ResumeLayout(false);
            this.m_BurstModeTabPage.PerformLayout();
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.groupBox15.ResumeLayout(false);
            this.groupBox15.PerformLayout();
            this.groupBox14.ResumeLayout(false);
            this.groupBox14.PerformLayout();
            this.groupBox13.ResumeLayout(false);
            this.groupBox13.PerformLayout();
            this.groupBox16.ResumeLayout(false);
            this.groupBox16.PerformLayout();
            this.groupBox12.ResumeLayout(false);
            this.groupBox12.PerformLayout();
            this.groupBox11.ResumeLayout(false);
            this.groupBox11.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.groupBox18.ResumeLayout(false);
            this.groupBox18.PerformLayout();
            this.RebelEncoder.ResumeLayout(false);
            this.RebelEncoder.PerformLayout();
            this.tabPageFWUpdate.ResumeLayout(false);
            this.tabPageFWUpdate.PerformLayout();
            this.tabPageFWParameterV2.ResumeLayout(false);
            this.tabPageFWParameterV2.PerformLayout();
            this.tabPageStandAlone.ResumeLayout(false);
            this.tabPageStandAlone.PerformLayout();
            this.BoxFirmwareVersion.ResumeLayout(false);
            this.BoxFirmwareVersion.PerformLayout();
            this.groupBox20.ResumeLayout(false);
            this.groupBox20.PerformLayout();
            this.groupBox19.ResumeLayout(false);
            this.groupBox19.PerformLayout();
            this.groupBox17.ResumeLayout(false);
            this.groupBox17.PerformLayout();
            this.groupBox9.ResumeLayout(false);
            this.groupBox9.PerformLayout();
            this.grpBox_Error.ResumeLayout(false);
            this.grpBox_Error.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.grpBox_Ref.ResumeLayout(false);
            this.grpBox_Ref.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.grpBox_Inputs.ResumeLayout(false);
            this.grpBox_Inputs.PerformLayout();
            this.Status.ResumeLayout(false);
            this.Status.PerformLayout();
            this.groupBoxCurrent.ResumeLayout(false);
            this.groupBoxCurrent.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabPageStart.ResumeLayout(false);
            this.tabPageStart.PerformLayout();
            this.tabcontrol.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.singleCanIdForm.ResumeLayout(false);
            this.singleCanIdForm.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
