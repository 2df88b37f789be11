/*
 * Base class for the tests. It creates one native data object per test on first use, copies
 * strings and VARIANTs into unmanaged memory for the entry points, and records every allocation,
 * owned host object and the temp folder so Dispose can free them. xUnit makes a new instance for
 * each test and disposes it afterwards. Parallel test runs are turned off for the whole assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Host;
using Renlerix.Lyric.DataObject;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Renlerix.Lyric.DataObject.Tests
{
    /// <summary>
    /// Calls the library as the host does, through Module1, and frees what a test allocated.
    /// </summary>
    public abstract unsafe class NativeTest : IDisposable
    {
        /// <summary>
        /// Unmanaged buffers handed out by Text and Variant. They are freed in Dispose after the
        /// data object has been released.
        /// </summary>
        private readonly List<IntPtr> allocations = new List<IntPtr>();
        private readonly List<IDisposable> owned = new List<IDisposable>();
        /// <summary>
        /// A random folder under the temp path keeps each test's files apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private NativeDataObject* data;

        protected NativeTest()
        {
            Directory.CreateDirectory(folder);
        }

        internal NativeDataObject* Data
        {
            // Created on first use, so a test that never touches Data makes no object and Dispose
            // releases nothing.
            get { return data != null ? data : (data = Module1.DataObjectCreate()); }
        }

        internal LyricDataObject Lyric
        {
            get { return Managed<LyricDataObject>(Data); }
        }

        internal static T Managed<T>(void* native)
        {
            // Reads a 32-bit value at byte offset 4 of the native structure. It treats that value
            // as a GCHandle and returns the managed object the handle holds.
            return (T)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)native + 4))).Target;
        }

        internal ushort* Text(string text)
        {
            // StringToHGlobalUni makes a null-terminated UTF-16 copy, which is why it can be
            // passed as ushort*.
            IntPtr chars = Marshal.StringToHGlobalUni(text);
            allocations.Add(chars);
            return (ushort*)chars;
        }

        internal tagVARIANT* Variant(object value = null)
        {
            IntPtr variant = Marshal.AllocHGlobal(sizeof(tagVARIANT));
            allocations.Add(variant);
            // The buffer is zeroed first, so a call without a value yields VT_EMPTY.
            for (int i = 0; i < sizeof(tagVARIANT); i++)
                ((byte*)variant)[i] = 0;
            if (value != null)
                Marshal.GetNativeVariantForObject(value, variant);
            return (tagVARIANT*)variant;
        }

        internal static object Read(tagVARIANT* variant)
        {
            return Marshal.GetObjectForNativeVariant(new IntPtr(variant));
        }

        internal T Own<T>(T disposable) where T : IDisposable
        {
            owned.Add(disposable);
            return disposable;
        }

        internal HostTarget AddTarget(string name)
        {
            // The target is owned so Dispose frees it. The assert checks that the data object
            // accepted it.
            HostTarget target = Own(new HostTarget(name, null));
            Assert.Equal(0, Module1.DataObjectAddTarget(Data, target.Pointer));
            return target;
        }

        internal HostEventHandler AddHandler()
        {
            HostEventHandler handler = Own(new HostEventHandler(null));
            Assert.Equal(0, Module1.DataObjectSetEventHandler(Data, handler.Pointer));
            return handler;
        }

        /// <summary>Writes songs.csv, a header and three records, into the test's folder.</summary>
        internal string SongsFile()
        {
            string path = Path.Combine(folder, "songs.csv");
            File.WriteAllLines(path, new[] { "Title,Artist", "Alpha,Ann", "Beta,Bob", "Gamma,Cy" });
            return path;
        }

        internal static string Config(string file, string bindings = "<Binding Column=\"Title\" Target=\"Title\" /><Binding Column=\"Artist\" Target=\"Artist\" />")
        {
            // Builds a Text source with a comma delimiter. The default bindings map Title and
            // Artist to targets of the same names.
            return "<DataSource Type=\"Text\"><Settings FileName=\"" + file + "\" Delimiter=\",\" />" + bindings + "</DataSource>";
        }

        internal int SetConfig(string text)
        {
            // The host string wrapper lives only for the duration of the call.
            using (HostString config = new HostString(text))
                return Module1.DataObjectSetConfig(Data, config.Pointer);
        }

        internal int Execute(int interval, params LyricCommandId[] commands)
        {
            return Module1.DataObjectExecute(Data, HostTable.Commands(commands), interval);
        }

        internal string TempPath(string name)
        {
            return Path.Combine(folder, name);
        }

        public virtual void Dispose()
        {
            // The data object is released first, so it no longer refers to the targets and handler
            // when they are disposed. The folder is deleted last.
            if (data != null)
                Module1.DataObjectRelease(data);
            foreach (IDisposable disposable in owned)
                disposable.Dispose();
            foreach (IntPtr allocation in allocations)
                Marshal.FreeHGlobal(allocation);
            Directory.Delete(folder, true);
        }
    }
}
