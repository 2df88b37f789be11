using System;
using Engine = Renlerix.Enterprise.DataObject.Engine;

namespace Renlerix.Lyric.DataObject
{
    /// <summary>
    /// Carries the engine command that just finished to CommandDone handlers.
    /// </summary>
    internal class LyricCommandArgs : EventArgs
    {
        public LyricCommandArgs(Engine.DataEngineCommand cmd)
        {
            Command = cmd;
        }

        public LyricCommandId CommandId
        {
            // Returns the command as an id; the two types match by number.
            get { return (LyricCommandId)Command; }
        }

        public Engine.DataEngineCommand Command;
    }
}
