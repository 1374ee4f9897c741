namespace ModuleControl.PkgBurstMode
{
    partial class BurstModeControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_BurstController.Dispose();
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_BurstModeLoadChartButton = new System.Windows.Forms.Button();
            this.m_BurstViewWindowButton = new System.Windows.Forms.Button();
            this.m_BurstModeChartHost = new System.Windows.Forms.Integration.ElementHost();
            this.m_BurstModeBrowseLogFileButton = new System.Windows.Forms.Button();
            this.m_BurstModeLogFileTextBox = new System.Windows.Forms.TextBox();
            this.m_BurstModeLoggingCheckBox = new System.Windows.Forms.CheckBox();
            this.m_BurstModeSerialPortCombo = new System.Windows.Forms.ComboBox();
            this.m_BurstModeCombo = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.m_SyntheticButton = new System.Windows.Forms.Button();
            this.m_RefreshButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_BurstModeLoadChartButton
            // 
            this.m_BurstModeLoadChartButton.AutoSize = true;
            this.m_BurstModeLoadChartButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_BurstModeLoadChartButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_BurstModeLoadChartButton.Location = new System.Drawing.Point(604, 46);
            this.m_BurstModeLoadChartButton.Margin = new System.Windows.Forms.Padding(4);
            this.m_BurstModeLoadChartButton.Name = "m_BurstModeLoadChartButton";
            this.m_BurstModeLoadChartButton.Size = new System.Drawing.Size(89, 34);
            this.m_BurstModeLoadChartButton.TabIndex = 0;
            this.m_BurstModeLoadChartButton.Text = "Load chart...";
            this.m_BurstModeLoadChartButton.UseVisualStyleBackColor = true;
            this.m_BurstModeLoadChartButton.Click += new System.EventHandler(this.OnBurstModeLoadChartButton_Click);
            // 
            // m_BurstViewWindowButton
            // 
            this.m_BurstViewWindowButton.AutoSize = true;
            this.m_BurstViewWindowButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_BurstViewWindowButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_BurstViewWindowButton.Location = new System.Drawing.Point(604, 4);
            this.m_BurstViewWindowButton.Margin = new System.Windows.Forms.Padding(4);
            this.m_BurstViewWindowButton.Name = "m_BurstViewWindowButton";
            this.m_BurstViewWindowButton.Size = new System.Drawing.Size(89, 34);
            this.m_BurstViewWindowButton.TabIndex = 7;
            this.m_BurstViewWindowButton.Text = "Show chart";
            this.m_BurstViewWindowButton.UseVisualStyleBackColor = true;
            this.m_BurstViewWindowButton.Click += new System.EventHandler(this.OnShowBurstModeChartClicked);
            // 
            // m_BurstModeChartHost
            // 
            this.m_BurstModeChartHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_BurstModeChartHost.Location = new System.Drawing.Point(4, 96);
            this.m_BurstModeChartHost.Margin = new System.Windows.Forms.Padding(4);
            this.m_BurstModeChartHost.Name = "m_BurstModeChartHost";
            this.m_BurstModeChartHost.Size = new System.Drawing.Size(697, 354);
            this.m_BurstModeChartHost.TabIndex = 6;
            this.m_BurstModeChartHost.Text = "elementHost1";
            this.m_BurstModeChartHost.Child = null;
            // 
            // m_BurstModeBrowseLogFileButton
            // 
            this.m_BurstModeBrowseLogFileButton.AutoSize = true;
            this.m_BurstModeBrowseLogFileButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_BurstModeBrowseLogFileButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_BurstModeBrowseLogFileButton.Location = new System.Drawing.Point(562, 4);
            this.m_BurstModeBrowseLogFileButton.Margin = new System.Windows.Forms.Padding(4);
            this.m_BurstModeBrowseLogFileButton.Name = "m_BurstModeBrowseLogFileButton";
            this.m_BurstModeBrowseLogFileButton.Size = new System.Drawing.Size(26, 26);
            this.m_BurstModeBrowseLogFileButton.TabIndex = 5;
            this.m_BurstModeBrowseLogFileButton.Text = "...";
            this.m_BurstModeBrowseLogFileButton.UseVisualStyleBackColor = true;
            this.m_BurstModeBrowseLogFileButton.Click += new System.EventHandler(this.OnBurstModeBrowseLogFileButton_Click);
            // 
            // m_BurstModeLogFileTextBox
            // 
            this.m_BurstModeLogFileTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_BurstModeLogFileTextBox.Location = new System.Drawing.Point(4, 4);
            this.m_BurstModeLogFileTextBox.Margin = new System.Windows.Forms.Padding(4);
            this.m_BurstModeLogFileTextBox.Name = "m_BurstModeLogFileTextBox";
            this.m_BurstModeLogFileTextBox.Size = new System.Drawing.Size(550, 22);
            this.m_BurstModeLogFileTextBox.TabIndex = 4;
            this.m_BurstModeLogFileTextBox.Text = "./burstmode.csv";
            // 
            // m_BurstModeLoggingCheckBox
            // 
            this.m_BurstModeLoggingCheckBox.AutoSize = true;
            this.m_BurstModeLoggingCheckBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_BurstModeLoggingCheckBox.Location = new System.Drawing.Point(300, 4);
            this.m_BurstModeLoggingCheckBox.Margin = new System.Windows.Forms.Padding(4);
            this.m_BurstModeLoggingCheckBox.Name = "m_BurstModeLoggingCheckBox";
            this.m_BurstModeLoggingCheckBox.Size = new System.Drawing.Size(85, 26);
            this.m_BurstModeLoggingCheckBox.TabIndex = 3;
            this.m_BurstModeLoggingCheckBox.Text = "log to file:";
            this.m_BurstModeLoggingCheckBox.UseVisualStyleBackColor = true;
            this.m_BurstModeLoggingCheckBox.CheckedChanged += new System.EventHandler(this.OnBurstModeLoggingCheckBox_CheckedChanged);
            // 
            // m_BurstModeSerialPortCombo
            // 
            this.m_BurstModeSerialPortCombo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_BurstModeSerialPortCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_BurstModeSerialPortCombo.FormattingEnabled = true;
            this.m_BurstModeSerialPortCombo.Items.AddRange(new object[] {
            "COM1",
            "COM2",
            "COM3",
            "COM4",
            "COM5",
            "COM6"});
            this.m_BurstModeSerialPortCombo.Location = new System.Drawing.Point(132, 4);
            this.m_BurstModeSerialPortCombo.Margin = new System.Windows.Forms.Padding(4);
            this.m_BurstModeSerialPortCombo.Name = "m_BurstModeSerialPortCombo";
            this.m_BurstModeSerialPortCombo.Size = new System.Drawing.Size(160, 24);
            this.m_BurstModeSerialPortCombo.TabIndex = 2;
            // 
            // m_BurstModeCombo
            // 
            this.m_BurstModeCombo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_BurstModeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_BurstModeCombo.FormattingEnabled = true;
            this.m_BurstModeCombo.Items.AddRange(new object[] {
            "Disabled",
            "Velocity",
            "RMS-Current",
            "Position",
            "D-Current",
            "Q-Current"});
            this.m_BurstModeCombo.Location = new System.Drawing.Point(4, 4);
            this.m_BurstModeCombo.Margin = new System.Windows.Forms.Padding(4);
            this.m_BurstModeCombo.Name = "m_BurstModeCombo";
            this.m_BurstModeCombo.Size = new System.Drawing.Size(120, 24);
            this.m_BurstModeCombo.TabIndex = 1;
            this.m_BurstModeCombo.SelectedIndexChanged += new System.EventHandler(this.OnBurstModeCombo_SelectedIndexChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.m_BurstModeChartHost, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(4);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(705, 453);
            this.tableLayoutPanel1.TabIndex = 8;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.AutoSize = true;
            this.tableLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.Controls.Add(this.m_BurstViewWindowButton, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.m_BurstModeLoadChartButton, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel3, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel4, 0, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(4, 4);
            this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(4);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.Size = new System.Drawing.Size(697, 84);
            this.tableLayoutPanel2.TabIndex = 7;
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.AutoSize = true;
            this.tableLayoutPanel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel3.ColumnCount = 2;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel3.Controls.Add(this.m_BurstModeLogFileTextBox, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.m_BurstModeBrowseLogFileButton, 1, 0);
            this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel3.Location = new System.Drawing.Point(4, 46);
            this.tableLayoutPanel3.Margin = new System.Windows.Forms.Padding(4);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 1;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.Size = new System.Drawing.Size(592, 34);
            this.tableLayoutPanel3.TabIndex = 8;
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.AutoSize = true;
            this.tableLayoutPanel4.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel4.ColumnCount = 5;
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 146F));
            this.tableLayoutPanel4.Controls.Add(this.m_BurstModeCombo, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.m_BurstModeLoggingCheckBox, 2, 0);
            this.tableLayoutPanel4.Controls.Add(this.m_BurstModeSerialPortCombo, 1, 0);
            this.tableLayoutPanel4.Controls.Add(this.m_SyntheticButton, 4, 0);
            this.tableLayoutPanel4.Controls.Add(this.m_RefreshButton, 3, 0);
            this.tableLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel4.Location = new System.Drawing.Point(4, 4);
            this.tableLayoutPanel4.Margin = new System.Windows.Forms.Padding(4);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 1;
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel4.Size = new System.Drawing.Size(592, 34);
            this.tableLayoutPanel4.TabIndex = 9;
            // 
            // m_SyntheticButton
            // 
            this.m_SyntheticButton.AutoSize = true;
            this.m_SyntheticButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_SyntheticButton.Location = new System.Drawing.Point(465, 4);
            this.m_SyntheticButton.Margin = new System.Windows.Forms.Padding(4);
            this.m_SyntheticButton.Name = "m_SyntheticButton";
            this.m_SyntheticButton.Size = new System.Drawing.Size(78, 26);
            this.m_SyntheticButton.TabIndex = 5;
            this.m_SyntheticButton.Text = "synthetic...";
            this.m_SyntheticButton.UseVisualStyleBackColor = true;
            this.m_SyntheticButton.Click += new System.EventHandler(this.OnSyntheticButton_Click);
            // 
            // m_RefreshButton
            // 
            this.m_RefreshButton.AutoSize = true;
            this.m_RefreshButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_RefreshButton.Location = new System.Drawing.Point(393, 4);
            this.m_RefreshButton.Margin = new System.Windows.Forms.Padding(4);
            this.m_RefreshButton.Name = "m_RefreshButton";
            this.m_RefreshButton.Size = new System.Drawing.Size(64, 26);
            this.m_RefreshButton.TabIndex = 4;
            this.m_RefreshButton.Text = "Refresh";
            this.m_RefreshButton.UseVisualStyleBackColor = true;
            this.m_RefreshButton.Click += new System.EventHandler(this.m_RefreshButton_Click);
            // 
            // BurstModeControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "BurstModeControl";
            this.Size = new System.Drawing.Size(705, 453);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button m_BurstModeLoadChartButton;
        private System.Windows.Forms.Button m_BurstViewWindowButton;
        private System.Windows.Forms.Integration.ElementHost m_BurstModeChartHost;
        private System.Windows.Forms.Button m_BurstModeBrowseLogFileButton;
        private System.Windows.Forms.TextBox m_BurstModeLogFileTextBox;
        private System.Windows.Forms.CheckBox m_BurstModeLoggingCheckBox;
        private System.Windows.Forms.ComboBox m_BurstModeSerialPortCombo;
        private System.Windows.Forms.ComboBox m_BurstModeCombo;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.Button m_RefreshButton;
        private System.Windows.Forms.Button m_SyntheticButton;
    }
}
