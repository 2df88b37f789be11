/*
 * Holds static start-up and exit state and declares external entry points through platform invoke.
 * Ten of them use the C calling convention and two pass their pointer as the native this argument.
 * The flags and counters start at their defaults, except the two reason fields, which start at
 * uint.MaxValue.
 */
using CrtDetails;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

// The original mixed image's loader state and helpers, declared as Module1 declares ku..kx. The
// host's calls never run them.
internal unsafe partial class Module1
{
	/// <summary>
	/// Static fields start as false, zero or null until something assigns them.
	/// </summary>
	internal static bool initializedPerProcess;

	internal static bool initializedNative;

	internal static bool nativeStartedHere;

	internal static int domainCount;

	internal static uint __exit_list_size_m;

	/// <summary>
	/// Points into memory holding function pointers of type delegate*&lt;void&gt;, which take and
	/// return nothing.
	/// </summary>
	internal static delegate*<void>* __onexitbegin_m;

	internal static delegate*<void>* __onexitend_m;

	internal static uint __native_dllmain_reason = uint.MaxValue;

	internal static uint __native_vcclrit_reason = uint.MaxValue;

	/// <summary>
	/// The default value is __uninitialized, the enum's zero member.
	/// </summary>
	internal static __enative_startup_state __native_startup_state;

	/// <summary>
	/// U1 marshals the result as a one-byte bool instead of the four-byte BOOL used by default.
	/// SetLastError makes the runtime save the thread's last error after the call for
	/// Marshal.GetLastWin32Error.
	/// </summary>
	[DllImport("_CRT_INIT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public extern static bool ev();

	[DllImport("_CRT_INIT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public extern static bool ew();

	[DllImport("_CRT_INIT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static void ey();

	/// <summary>
	/// The pointer is passed as is, so the struct it points at must stay in place for the call.
	/// </summary>
	[DllImport("_CRT_INIT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe void fm(LanguageSupport* p0);

	[DllImport("_CRT_INIT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static void fp();

	[DllImport("_CRT_INIT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static void gb(object p0);

	[DllImport("_CRT_INIT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static object gc();

	[DllImport("_CRT_INIT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static void gd();

	[DllImport("_CRT_INIT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static void _app_exit_callback();

	[DllImport("_CRT_INIT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static void _exit_callback();

	/// <summary>
	/// ThisCall passes the first argument as the native this pointer, in ECX on 32-bit x86, so the
	/// iterator pointer must be the object the native code works on.
	/// </summary>
	[DllImport("_PFBdsPqV1Ya8XSVBb6rmQ", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe void jg(Tree.const_iterator* p0);

	[DllImport("_PFBdsPqV1Ya8XSVBb6rmQ", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe void jh(Tree.const_iterator* p0);
}
