namespace Renlerix.Lyric.DataObject
{
    /// <summary>
    /// Up to four commands packed one byte each, slot 0 in the lowest byte. A slot holding
    /// NoCommand (-1) ends the list, so Commands = -1 holds none.
    /// </summary>
    public struct DataUnion
    {
        public const int Slots = 4;

        public int Commands;

        public DataUnion(int commands)
        {
            Commands = commands;
        }

        public LyricCommandId this[int slot]
        {
            get { return (LyricCommandId)(sbyte)(Commands >> (8 * slot)); }
        }
    }
}
