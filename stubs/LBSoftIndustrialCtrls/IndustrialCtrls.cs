/*
 * Stand-in for the LBSoft.IndustrialCtrls Windows Forms controls, with only the members
 * ModuleControl uses, painted plainly: LBKnob, a knob the user turns with the mouse over a
 * 270 degree scale from 0 to MaxValue; LBLed, a lamp that is on, off or blinking; and
 * LBDigitalMeter, a number display.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LBSoft.IndustrialCtrls.Knobs
{
    public class LBKnob : Control
    {
        private const float StartAngle = 135, SweepAngle = 270;
        private float maxValue = 100;
        private float value;
        private Color scaleColor = Color.Green;

        public LBKnob()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        public float MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; Value = this.value; Invalidate(); }
        }

        /// <summary>Between 0 and MaxValue; values outside are held at the ends.</summary>
        public float Value
        {
            get { return value; }
            // The lower end of the range is fixed at 0 in this stub, while the library's LBKnob
            // has a settable MinValue.
            set { this.value = Math.Max(0, Math.Min(maxValue, value)); Invalidate(); }
        }

        public Color ScaleColor
        {
            get { return scaleColor; }
            set { scaleColor = value; Invalidate(); }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left) TurnTo(e.Location);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button == MouseButtons.Left) TurnTo(e.Location);
        }

        private void TurnTo(Point p)
        {
            double angle = Math.Atan2(p.Y - Height / 2.0, p.X - Width / 2.0) * 180 / Math.PI;
            double fromStart = (angle - StartAngle + 720) % 360;
            if (fromStart > SweepAngle)
                fromStart = fromStart - SweepAngle < (360 - SweepAngle) / 2 ? SweepAngle : 0;
            Value = (float)(fromStart / SweepAngle * maxValue);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int size = Math.Min(Width, Height) - 8;
            if (size <= 0) return;
            Rectangle r = new Rectangle((Width - size) / 2, (Height - size) / 2, size, size);
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (Pen scale = new Pen(scaleColor, 6))
                e.Graphics.DrawArc(scale, r, StartAngle, SweepAngle);
            r.Inflate(-10, -10);
            e.Graphics.FillEllipse(Brushes.Gainsboro, r);
            double a = (StartAngle + SweepAngle * (maxValue > 0 ? value / maxValue : 0)) * Math.PI / 180;
            PointF c = new PointF(Width / 2f, Height / 2f);
            e.Graphics.DrawLine(Pens.Black, c, new PointF(c.X + (float)(Math.Cos(a) * r.Width / 2), c.Y + (float)(Math.Sin(a) * r.Height / 2)));
        }
    }
}

namespace LBSoft.IndustrialCtrls.Leds
{
    public class LBLed : Control
    {
        public enum LedState { Off, On, Blink }

        private readonly Timer blinkTimer = new Timer { Interval = 500 };
        private LedState state;
        private bool blinkOn;

        public LBLed()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
            blinkTimer.Tick += (s, e) => { blinkOn = !blinkOn; Invalidate(); };
        }

        /// <summary>
        /// The lamp colour is fixed at red in this stub, while the library's LBLed lets it be set
        /// through its LedColor property.
        /// </summary>
        private static readonly Color LedColor = Color.Red;

        public LedState State
        {
            get { return state; }
            set
            {
                if (state == value) return;
                state = value;
                blinkTimer.Enabled = value == LedState.Blink;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int size = Math.Min(Math.Min(Width, Height) - 2, 16);
            if (size <= 0) return;
            bool lit = state == LedState.On || (state == LedState.Blink && blinkOn);
            Rectangle r = new Rectangle(1, (Height - size) / 2, size, size);
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (Brush b = new SolidBrush(lit ? LedColor : ControlPaint.Dark(LedColor, 0.5f)))
                e.Graphics.FillEllipse(b, r);
            TextRenderer.DrawText(e.Graphics, Text, Font, new Point(size + 4, (Height - Font.Height) / 2), ForeColor);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) blinkTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}

namespace LBSoft.IndustrialCtrls.Meters
{
    public class LBDigitalMeter : Control
    {
        private double value;

        public LBDigitalMeter()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            BackColor = Color.Black;
            ForeColor = Color.DimGray;
        }

        public double Value
        {
            get { return value; }
            set { if (this.value != value) { this.value = value; Invalidate(); } }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Font font = new Font(FontFamily.GenericMonospace, Math.Max(6, Height / 2f), FontStyle.Bold, GraphicsUnit.Pixel))
                TextRenderer.DrawText(e.Graphics, value.ToString("0.00"), font, ClientRectangle, ForeColor,
                    TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
        }
    }
}
