/*
 * Numbers the commands a lyric data engine executes, with -1 (NoCommand) ending a packed command
 * list.
 */
namespace Renlerix.Lyric.DataObject
{
    public enum LyricCommandId
    {
        MoveEnd = 0,
        MoveFirst = 1,
        MoveHome = 2,
        MoveLast = 3,
        MoveNext = 4,
        MovePrevious = 5,
        Refresh = 6,
        Update = 7,
        Display = 8,
        Clear = 9,
        StopRepeat = 10,
        NoCommand = -1
    }
}
