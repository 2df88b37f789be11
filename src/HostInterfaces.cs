namespace Renlerix.Lyric.DataObject
{
    /// <summary>
    /// A text target of the host: a C++ object whose first field points at its function table,
    /// [0] GetName, [1] SetText, [2] Update. Each function takes the object first; strings are
    /// NUL-ended UTF-16 that the callee copies.
    /// </summary>
    public unsafe struct ILyricDataTarget
    {
        public void** Functions;

        public static string GetName(ILyricDataTarget* self)
        {
            ushort* name = ((delegate* unmanaged[Cdecl]<ILyricDataTarget*, ushort*>)self->Functions[0])(self);
            return name == null ? null : new string((char*)name);
        }

        public static void SetText(ILyricDataTarget* self, string text)
        {
            fixed (char* chars = text)
            {
                ((delegate* unmanaged[Cdecl]<ILyricDataTarget*, ushort*, void>)self->Functions[1])(self, (ushort*)chars);
            }
        }

        public static void Update(ILyricDataTarget* self, uint flags)
        {
            ((delegate* unmanaged[Cdecl]<ILyricDataTarget*, uint, void>)self->Functions[2])(self, flags);
        }
    }

    /// <summary>
    /// The host's receiver of data events, laid out like ILyricDataTarget: [0] EndOfData,
    /// [1] CommandDone(command).
    /// </summary>
    public unsafe struct IDataEventHandler
    {
        public void** Functions;

        public static void EndOfData(IDataEventHandler* self)
        {
            ((delegate* unmanaged[Cdecl]<IDataEventHandler*, void>)self->Functions[0])(self);
        }

        public static void CommandDone(IDataEventHandler* self, int command)
        {
            ((delegate* unmanaged[Cdecl]<IDataEventHandler*, int, void>)self->Functions[1])(self, command);
        }
    }
}
