using System;
namespace Renlerix.Lyric.DataObject
{
    /// <summary>
    /// Counts Tick calls and raises Alarm once every Interval ticks.
    /// </summary>
    internal class LyricDataTimerItem : IDisposable
    {
        private int commands;
        private LyricDataEngine engine;
        private int interval;

        // Initialize timer
        protected int Frame = 0;

        // Instantiate the timer item
        public LyricDataTimerItem()
        {
        }

        // The commands to execute when the alarm goes off
        public int Commands
        {
            get { return this.commands; }
            set { this.commands = value; }
        }

        // The engine the item belongs to
        public LyricDataEngine Engine
        {
            get { return this.engine; }
            set { this.engine = value; }
        }

        // The number of ticks between alarms
        public int Interval
        {
            get { return this.interval; }
            set { this.interval = value; }
        }

        // Signaled when the interval has elapsed
        public event EventHandler Alarm;

        // Advance the frame count and raise the alarm when the interval is reached
        public void Tick()
        {
            this.Frame = this.Frame + 1;
            // With Interval 3, the alarm fires on ticks 3, 6 and 9. An Interval of 1, 0 or below
            // fires on every tick.
            if (this.Frame >= this.interval)
            {
                EventHandler handler = this.Alarm;
                if (handler != null)
                    handler(this, EventArgs.Empty);
                // The count is reset after the handlers run, so a new Interval set inside a
                // handler applies from the next cycle.
                this.Frame = 0;
            }
        }

        // Dispose method
        protected virtual void Dispose(bool disposing)
        {
        }

        // Public dispose method
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
