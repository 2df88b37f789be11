/*
 * The size attributes let sizeof and AllocHGlobal reserve the right room. For example,
 * CreateNative stores a GC handle at +4 and a count at +36 of the 40-byte NativeDataObject, and at
 * +8 of the 12-byte list and parameter. Structs without a Size serve only as pointer types; in C#,
 * sizeof of an empty struct is 1.
 */
using System.Runtime.InteropServices;

// The native side's types that Module1 names, with the 32-bit sizes its offsets imply. Module1
// reads and writes them by offset, so only their sizes are declared.

[StructLayout(LayoutKind.Sequential, Size = 40)]
internal unsafe struct NativeDataObject { }

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal unsafe struct NativeParameterList { }

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal unsafe struct NativeParameter { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal unsafe struct DataEventHandlerRoot { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal unsafe struct DataTargetRoot { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal unsafe struct ParamListItemsRoot { }

/// <summary>
/// HostString allocates exactly this many bytes before passing the block to the library.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal unsafe struct WideString { }

[StructLayout(LayoutKind.Sequential, Size = 28)]
internal unsafe struct AnsiString { }

[StructLayout(LayoutKind.Sequential, Size = 24)]
internal unsafe struct tagVARIANT { }

internal unsafe struct Tree
{
	internal unsafe struct iterator { }

	internal unsafe struct const_iterator { }
}

internal unsafe struct TreeTraits
{
	[StructLayout(LayoutKind.Sequential, Size = 48)]
	internal unsafe struct _Node { }
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
internal unsafe struct NodeValue { }

internal unsafe struct KeyCompare { }

internal unsafe struct NodeAllocator { }

internal unsafe struct _s__ThrowInfo { }

internal unsafe struct _EXCEPTION_POINTERS { }

/// <summary>
/// The members take the values 0, 1 and 2 in order.
/// </summary>
internal enum __enative_startup_state
{
	__uninitialized,
	__initializing,
	__initialized
}

namespace std
{
	internal unsafe struct exception { }

	internal unsafe struct logic_error { }
}

namespace CrtDetails
{
	internal unsafe struct LanguageSupport { }

	internal unsafe struct Progress
	{
		internal enum State
		{
			Uninitialized,
			Started,
			Completed
		}
	}

	internal unsafe struct Marshaller
	{
		internal unsafe struct Context { }
	}

	internal sealed class ThisModule { }
}
