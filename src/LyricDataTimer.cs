using System;
using System.Collections.Generic;
using Renlerix.Enterprise.DataObject.Engine;
using Renlerix.Enterprise.Infrastructure.Objects;
using Renlerix.Enterprise.Infrastructure;

namespace Renlerix.Lyric.DataObject
{
    internal partial class LyricDataTimer : IDisposable
    {
        // The applier
        private IDataApplier applier;

        // The scheduled timer items
        protected List<LyricDataTimerItem> Items;

        // Instantiate the data timer
        public LyricDataTimer()
        {
            // instantiate a List of timer itens
            this.Items = new List<LyricDataTimerItem>();
        }

        // Schedule a timer item
        public virtual void Schedule(LyricDataTimerItem item)
        {
            // bind an event handler
            item.Alarm += new EventHandler(this.OnItemReady);

            // add the item to the collection
            this.Items.Add(item);
        }

        // Release timer items.
        public virtual void Cleanup()
        {
            // Items are dropped without removing OnItemReady from their Alarm events. An item
            // still referenced elsewhere can therefore still reach this timer.
            this.Items.Clear();
        }

        // Advance the state of any timers.
        public virtual void Tick()
        {
            // Items must not change during a tick. If an Alarm handler calls Schedule or Cleanup,
            // the List enumerator throws InvalidOperationException on its next MoveNext.
            // With no scheduled items this does nothing.
            foreach (LyricDataTimerItem item in this.Items)
            {
                item.Tick();
            }
        }

        // Get and set the applier.
        public virtual IDataApplier Applier
        {
            get { return this.applier; }
            set { this.applier = value; }
        }

        // Dispose the object
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Release procedure
                this.Cleanup();

                IDisposable listObj = this.Items as IDisposable;
                if (listObj != null)
                    listObj.Dispose();
            }
        }

        // Public dispose method
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
