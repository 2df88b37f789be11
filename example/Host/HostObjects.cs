using System;
using System.IO;
using System.Runtime.InteropServices;
using Renlerix.Lyric.DataObject;

namespace Host
{
    /// <summary>
    /// A host text target: an object whose first field points at its function table, GetName,
    /// SetText and Update, made from delegates. Update writes "name: text" to the output, if any.
    /// </summary>
    internal sealed unsafe class HostTarget : IDisposable
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr GetNameFunction(IntPtr self);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetTextFunction(IntPtr self, IntPtr text);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void UpdateFunction(IntPtr self, uint flags);

        private readonly Delegate[] functions;
        private readonly IntPtr name;

        public HostTarget(string name, TextWriter output)
        {
            Name = name;
            this.name = name == null ? IntPtr.Zero : Marshal.StringToHGlobalUni(name);
            functions = new Delegate[]
            {
                new GetNameFunction(self => this.name),
                new SetTextFunction((self, text) => Text = Marshal.PtrToStringUni(text)),
                new UpdateFunction((self, flags) => { Updates++; output?.WriteLine(Name + ": " + Text); }),
            };
            Pointer = (ILyricDataTarget*)HostTable.Create(functions);
        }

        public ILyricDataTarget* Pointer { get; }

        public string Name { get; }

        public string Text { get; private set; } = "";

        public int Updates { get; private set; }

        public void Dispose()
        {
            Marshal.FreeHGlobal(name);
            Marshal.FreeHGlobal(new IntPtr(Pointer));
        }
    }

    /// <summary>The host's receiver of data events; it counts them and writes them to the output, if any.</summary>
    internal sealed unsafe class HostEventHandler : IDisposable
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void EndOfDataFunction(IntPtr self);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void CommandDoneFunction(IntPtr self, int command);

        private readonly Delegate[] functions;

        public HostEventHandler(TextWriter output)
        {
            functions = new Delegate[]
            {
                new EndOfDataFunction(self => { EndsOfData++; output?.WriteLine("end of data"); }),
                new CommandDoneFunction((self, command) => { LastCommand = command; output?.WriteLine("command done " + command); }),
            };
            Pointer = (IDataEventHandler*)HostTable.Create(functions);
        }

        public IDataEventHandler* Pointer { get; }

        public int EndsOfData { get; private set; }

        public int? LastCommand { get; private set; }

        public void Dispose()
        {
            Marshal.FreeHGlobal(new IntPtr(Pointer));
        }
    }

    internal static unsafe class HostTable
    {
        /// <summary>An object of one pointer, to the function table that follows it.</summary>
        public static void** Create(Delegate[] functions)
        {
            void** self = (void**)Marshal.AllocHGlobal(IntPtr.Size * (functions.Length + 1));
            self[0] = self + 1;
            for (int i = 0; i < functions.Length; i++)
                self[i + 1] = Marshal.GetFunctionPointerForDelegate(functions[i]).ToPointer();
            return self;
        }

        /// <summary>Up to four commands packed one byte each, the rest NoCommand.</summary>
        public static DataUnion Commands(params LyricCommandId[] commands)
        {
            int packed = 0;
            for (int slot = 0; slot < DataUnion.Slots; slot++)
                packed |= (slot < commands.Length ? (byte)commands[slot] : 0xFF) << (8 * slot);
            return new DataUnion(packed);
        }
    }

    /// <summary>The host's wide string, made through the C++ library's functions.</summary>
    internal sealed unsafe class HostString : IDisposable
    {
        public HostString(string text)
        {
            Pointer = (WideString*)Marshal.AllocHGlobal(sizeof(WideString));
            fixed (char* chars = text)
                Module1.le(Pointer, (ushort*)chars);
        }

        public WideString* Pointer { get; }

        public void Dispose()
        {
            Module1.ld(Pointer);
            Marshal.FreeHGlobal(new IntPtr(Pointer));
        }
    }
}
