/*
 * Keeps the host's targets keyed by pointer, with the name each reported. Record values and clears
 * reach them by name, and Display flushes them all with Update. Pending counts texts set since the
 * last Display. The file also creates the repeat timer and passes engine events on to the host's
 * handler when one is set.
 */
using System;
using System.Collections.Generic;

namespace Renlerix.Lyric.DataObject
{
    internal partial class LyricDataObject
    {
        // Targets

        public unsafe bool AddTarget(ILyricDataTarget* target)
        {
            // Asks the host through slot 0 of the target's function table.
            string name = ILyricDataTarget.GetName(target);

            // A null or empty name rejects the target, and it is not stored.
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            // The indexer replaces the name when the same pointer is added twice, so a target is
            // never listed twice.
            Targets[new IntPtr(target)] = name;

            return true;
        }

        /// <summary>
        /// Forgets every target without calling it; the host keeps ownership of its targets.
        /// </summary>
        public bool ClearTargets()
        {
            Targets.Clear();

            return true;
        }

        // Values to targets

        public unsafe void Apply(string name, string value)
        {
            ILyricDataTarget* target = GetTargetByName(name);

            // An unknown name does nothing and leaves Pending unchanged.
            if (target != null)
            {
                ILyricDataTarget.SetText(target, value);
                ++Pending;
            }
        }

        public unsafe void Clear(string name)
        {
            ILyricDataTarget* target = GetTargetByName(name);

            if (target != null)
            {
                ClearDelegate(target, 0);
            }
        }

        public unsafe void Display()
        {
            foreach (KeyValuePair<IntPtr, string> target in Targets)
            {
                // Every target gets Update with flags 0, whether or not its text changed.
                UpdateDelegate((ILyricDataTarget*)target.Key.ToPointer(), 0);
            }

            Pending = 0;
        }

        private unsafe void OnClearTarget(ILyricDataTarget* target, uint flags)
        {
            ILyricDataTarget.SetText(target, "");
            ++Pending;
        }

        private unsafe void OnUpdateTarget(ILyricDataTarget* target, uint flags)
        {
            ILyricDataTarget.Update(target, flags);
        }

        // Repeats

        /// <summary>
        /// Creates the timer the first time; later drops the scheduled items, which belong to
        /// the engine just replaced.
        /// </summary>
        protected void Enable()
        {
            if (Timer == null)
            {
                Timer = new LyricDataTimer();
            }
            else
            {
                Timer.Cleanup();
            }
        }

        protected void Schedule(DataUnion cmds, int interval)
        {
            LyricDataTimerItem item = new LyricDataTimerItem();

            item.Commands = cmds.Commands;
            item.Interval = interval;
            // OnItemReady later runs these commands on the engine captured here, not on whatever
            // Engine holds at that time.
            item.Engine = Engine;

            Timer.Schedule(item);
        }

        // Events to the host

        protected unsafe void OnEndOfData(object o, EventArgs e)
        {
            // With no handler set, the event is dropped.
            if (Handler != null)
            {
                IDataEventHandler.EndOfData(Handler);
            }
        }

        protected unsafe void OnCommandDone(object o, LyricCommandArgs e)
        {
            if (Handler != null)
            {
                // NoCommand reaches the host as -1.
                IDataEventHandler.CommandDone(Handler, (int)e.CommandId);
            }
        }
    }
}
