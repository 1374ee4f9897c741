/*
 * The small windows of the burst-mode tab: BurstModeViewerForm hosts the WPF BurstModeViewerCtrl
 * and hands it the recorded points; WaitForm is the modeless "please wait" window shown while a
 * synthetic curve runs; SyntheticModeSettings asks for the synthetic curve (mode 0 position,
 * 1 velocity, 2 torque, 3 PWM; delay, duration and cooldown in seconds, amplitude in the mode's
 * unit).
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace ModuleControl.PkgBurstMode
{
    /// <summary>
    /// WinForms window that fills itself with the WPF viewer through an ElementHost.
    /// </summary>
    public class BurstModeViewerForm : Form
    {
        private readonly BurstModeViewerCtrl viewer = new BurstModeViewerCtrl();

        public BurstModeViewerForm()
        {
            ElementHost host = new ElementHost { Dock = DockStyle.Fill, Child = viewer };
            Controls.Add(host);
            ClientSize = new Size(1000, 600);
            Text = "Burst mode data";
        }

        /// <summary>
        /// Write-only: the list goes straight to the viewer and the form keeps no copy, so setting
        /// it again replaces what is shown.
        /// </summary>
        internal List<BurstModeDataPoint> DataPoints
        {
            set { viewer.DataPoints = value; }
        }
    }

    /// <summary>
    /// Fixed border and no control box leave the user no way to close it, so the code that shows it
    /// has to close it when the curve is done.
    /// </summary>
    public class WaitForm : Form
    {
        public WaitForm()
        {
            Controls.Add(new Label { Text = "Please wait...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            ClientSize = new Size(220, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Burst mode";
        }
    }

    /// <summary>
    /// The public fields are filled only by the OK handler; after Cancel they keep their previous
    /// values, which are 0 (mode 0, position) on a new dialog.
    /// </summary>
    public class SyntheticModeSettings : Form
    {
        public double Delay;
        public double Amplitude;
        public double Duration;
        public double Cooldown;
        public int Mode;

        private readonly ComboBox modeCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly NumericUpDown delayBox = Number(0.1M, 60, 1);
        private readonly NumericUpDown amplitudeBox = Number(-1000, 1000, 10);
        private readonly NumericUpDown durationBox = Number(0.1M, 60, 2);
        private readonly NumericUpDown cooldownBox = Number(0.1M, 60, 1);

        public SyntheticModeSettings()
        {
            // The item order is the Mode number: index 0 Position, 1 Velocity, 2 Torque, 3 PWM.
            modeCombo.Items.AddRange(new object[] { "Position", "Velocity", "Torque", "PWM" });
            modeCombo.SelectedIndex = 0;

            TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Fill, Padding = new Padding(8) };
            AddRow(table, "Mode", modeCombo);
            AddRow(table, "Delay [s]", delayBox);
            AddRow(table, "Amplitude", amplitudeBox);
            AddRow(table, "Duration [s]", durationBox);
            AddRow(table, "Cooldown [s]", cooldownBox);
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            // OK carries DialogResult.OK, so the dialog closes after this handler has copied the
            // values; the caller reads the fields once ShowDialog returns OK.
            ok.Click += (s, e) =>
            {
                Mode = modeCombo.SelectedIndex;
                Delay = (double)delayBox.Value;
                Amplitude = (double)amplitudeBox.Value;
                Duration = (double)durationBox.Value;
                Cooldown = (double)cooldownBox.Value;
            };
            // The two-control overload puts OK and Cancel side by side as the last row.
            AddRow(table, ok, cancel);

            Controls.Add(table);
            // Enter clicks OK, so its handler runs and the fields are filled; Escape cancels and
            // leaves them untouched.
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(280, 220);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Synthetic curve";
        }

        /// <summary>
        /// Minimum and Maximum are set before Value in the initializer; keep that order, because
        /// NumericUpDown throws when Value lies outside the range in force when it is set. Each box
        /// shows one decimal and steps by 0.1.
        /// </summary>
        private static NumericUpDown Number(decimal minimum, decimal maximum, decimal value)
        {
            return new NumericUpDown { Minimum = minimum, Maximum = maximum, Value = value, DecimalPlaces = 1, Increment = 0.1M, Width = 120 };
        }

        /// <summary>
        /// With ColumnCount 2 the table fills row by row, so each pair of Add calls makes one row:
        /// label on the left, control on the right.
        /// </summary>
        private static void AddRow(TableLayoutPanel table, string label, Control control)
        {
            AddRow(table, new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, control);
        }

        private static void AddRow(TableLayoutPanel table, Control left, Control right)
        {
            table.Controls.Add(left);
            table.Controls.Add(right);
        }
    }
}
