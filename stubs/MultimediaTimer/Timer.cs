/*
 * Stand-in for Multimedia.Timer, a periodic timer whose Tick runs off the UI thread: after Start,
 * one background thread raises Tick every Period milliseconds, one tick after the other, for as
 * long as the program runs. Resolution (the accuracy asked of the system in ms) is kept but not needed here.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Multimedia
{
    public class Timer
    {
        private Thread thread;

        public event EventHandler Tick;

        public int Period { get; set; } = 10;

        public int Resolution { get; set; } = 1;

        public void Start()
        {
            if (thread != null) return;
            thread = new Thread(Run) { IsBackground = true, Name = "Multimedia.Timer" };
            thread.Start();
        }

        private void Run()
        {
            Stopwatch clock = Stopwatch.StartNew();
            long next = Period;
            while (true)
            {
                long wait = next - clock.ElapsedMilliseconds;
                if (wait > 0) Thread.Sleep((int)wait);
                next = Math.Max(next + Period, clock.ElapsedMilliseconds);
                Tick?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
