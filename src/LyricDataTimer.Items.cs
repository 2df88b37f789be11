using System;

namespace Renlerix.Lyric.DataObject
{
    internal partial class LyricDataTimer
    {
        // Run the commands of the item whose interval has elapsed on its engine
        protected virtual void OnItemReady(object sender, EventArgs e)
        {
            LyricDataTimerItem item = (LyricDataTimerItem)sender;

            item.Engine.Execute(new DataUnion(item.Commands));
        }
    }
}
