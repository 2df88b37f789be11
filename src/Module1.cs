/*
 * Connects native callers to managed Lyric objects and keeps the module's startup and shutdown
 * state. Each native wrapper struct (NativeDataObject, NativeParameterList, NativeParameter) keeps
 * a GCHandle value at byte offset 4. The matching DataObject*, ParameterList* and Parameter*
 * functions read that handle, turn UTF-16 pointers and VARIANTs into managed values, call the
 * LyricDataObject, LyricParameterList or LyricParameter method, and turn its result into an
 * integer status. Initialize, Cleanup and DomainUnload keep the shared domainCount and the stage
 * message held in LanguageSupport. The lock helpers are counted so that init and release calls
 * must pair. The tree helpers read raw node offsets of a tree whose values pair an int key with a
 * WideString.
 */
using Renlerix.Lyric.DataObject;
using CrtDetails;
using std;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal unsafe partial class Module1
{
	/// <summary>
	/// Set to 1 by the first DomainUnload that does its work, through Interlocked.Exchange, so
	/// later unload events for the same domain do nothing; ResetUninitializeCalled puts it back to
	/// 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int uninitializeCalled;

	[FixedAddressValueType]
	internal static Progress.State vtablesState;

	[FixedAddressValueType]
	internal static bool initialized;

	[FixedAddressValueType]
	internal static Progress.State nativesState;

	/// <summary>
	/// DomainUnload does nothing while this is 0; ResetEntered clears it.
	/// </summary>
	[FixedAddressValueType]
	internal static int entered;

	[FixedAddressValueType]
	internal static Progress.State perAppDomainState;

	[FixedAddressValueType]
	internal static Progress.State perProcessState;

	/// <summary>
	/// Capacity of the app-domain exit list in entries, set to 32 by _initatexit_app_domain.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	/// <summary>
	/// Start of the app-domain exit list, stored as the result of _encode_pointer rather than the
	/// raw address.
	/// </summary>
	[FixedAddressValueType]
	internal static delegate*<void>* __onexitbegin_app_domain;

	/// <summary>
	/// End of the filled part of the exit list; equal to the begin pointer when the list is empty.
	/// </summary>
	[FixedAddressValueType]
	internal static delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Raw GCHandle value for the lock object; GetLockHandle turns a non-null value back into a
	/// GCHandle.
	/// </summary>
	[FixedAddressValueType]
	internal static void* lockHandle;

	/// <summary>
	/// Counts InitializeLock calls not yet matched by ReleaseLock; gd runs when it falls back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int lockRefCount;

	/// <summary>
	/// Used by _initatexit_m and _initatexit_app_domain so the exit-list pointers are kept in
	/// encoded form.
	/// </summary>
	[DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public extern static void* _encode_pointer(void* p0);

	[DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public extern static void* _decode_pointer(void* p0);

	[DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public extern static void* _encoded_null();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public extern static void* _getFiberPtrId();

	[DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static void _amsg_exit(int p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public extern static void __security_init_cookie();

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe void Sleep(uint p0);

	[DllImport("_CRT_INIT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static void ku(string p0, Exception p1);

	[DllImport("_CRT_INIT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static void ku(string p0);

	[DllImport("_CRT_INIT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static void kv();

	[DllImport("_CRT_INIT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static void kw(Exception p0, Exception p1);

	[DllImport("_CRT_INIT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static void kx(EventHandler p0);

	[DllImport("_CRT_INIT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static void _cexit();

	[DllImport("_CRT_INIT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static void terminate();

	[DllImport("_CRT_INIT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[DllImport("_CRT_INIT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static int __CxxQueryExceptionSize();

	[DllImport("_CRT_INIT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe int __CxxDetectRethrow(void* p0);

	[DllImport("_CRT_INIT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

	[DllImport("_CRT_INIT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	[DllImport("_CRT_INIT", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

	/// <summary>
	/// ThisCall imports take the object pointer as their first argument; the two kz overloads
	/// differ only in whether the source is a char pointer or another AnsiString.
	/// </summary>
	[DllImport("_PFBdsPqV1Ya8XSVBb6rmQ", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe AnsiString* kz(AnsiString* p0, sbyte* p1);

	[DllImport("6.0.0.0__PFBdsPqV1Ya8XSVBb6rmQ", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe AnsiString* kz(AnsiString* p0, AnsiString* p1);

	[DllImport("_PFBdsPqV1Ya8XSVBb6rmQ", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe void la(AnsiString* p0);

	[DllImport("_PFBdsPqV1Ya8XSVBb6rmQ", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe sbyte* lb(AnsiString* p0);

	[DllImport("_PFBdsPqV1Ya8XSVBb6rmQ", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe WideString* lc(WideString* p0);

	[DllImport("_PFBdsPqV1Ya8XSVBb6rmQ", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe void ld(WideString* p0);

	[DllImport("_PFBdsPqV1Ya8XSVBb6rmQ", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe WideString* le(WideString* p0, ushort* p1);

	[DllImport("_PFBdsPqV1Ya8XSVBb6rmQ", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe ushort* lf(WideString* p0);

	[DllImport("_PFBdsPqV1Ya8XSVBb6rmQ", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public extern static unsafe bool lg(WideString* p0);

	[DllImport("_PFBdsPqV1Ya8XSVBb6rmQ", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe WideString* lc(WideString* p0, WideString* p1);

	[DllImport("_PFBdsPqV1Ya8XSVBb6rmQ", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe void* @new(uint p0);

	[DllImport("_PFBdsPqV1Ya8XSVBb6rmQ", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	[DllImport("_PFBdsPqV1Ya8XSVBb6rmQ", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe void delete(void* p0);

	[DllImport("_PFBdsPqV1Ya8XSVBb6rmQ", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe void lh(void* p0);

	[DllImport("_PFBdsPqV1Ya8XSVBb6rmQ", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static void _invalid_parameter_noinfo();

	/// <summary>
	/// The Interlocked imports back the AddRef helpers, which raise reference counts stored inside
	/// native structs.
	/// </summary>
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe int InterlockedDecrement(int* p0);

	[DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe int InterlockedIncrement(int* p0);

	[DllImport("_PFBdsPqV1Ya8XSVBb6rmQ", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe exception* li(exception* p0, exception* p1);

	[DllImport("_PFBdsPqV1Ya8XSVBb6rmQ", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe exception* li(exception* p0);

	[DllImport("_PFBdsPqV1Ya8XSVBb6rmQ", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public extern static unsafe void lj(exception* p0);

	/// <summary>
	/// Returns false only when a DllMain reason has been recorded, it is 0 or 1, and no vcclrit
	/// reason is recorded; uint.MaxValue in either field means "not recorded". Example: dllmain
	/// reason 1 and vcclrit reason uint.MaxValue gives false, while dllmain reason 2 gives true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsDllMainReasonSafe()
	{
		if (__native_dllmain_reason == uint.MaxValue)
		{
			return true;
		}
		if (__native_vcclrit_reason != uint.MaxValue)
		{
			return true;
		}
		return __native_dllmain_reason != 1 && __native_dllmain_reason != 0;
	}

	/// <summary>
	/// Returns 0 whatever the cookie is; the KeepAlive call only boxes a constant.
	/// </summary>
	internal unsafe static int KeepAliveCallback(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// True when ev() holds and per-process init has not run, or when ew() holds, native init has
	/// not run and the native startup state is still __uninitialized.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsInitializationRequired()
	{
		return (ev() && !initializedPerProcess) || (ew() && !initializedNative && __native_startup_state == __enative_startup_state.__uninitialized);
	}

	/// <summary>
	/// The Reset helpers each put one flag or Progress.State field back to its start value without
	/// touching any other state.
	/// </summary>
	internal static void ResetEntered()
	{
		entered = 0;
	}

	internal static void ResetUninitializeCalled()
	{
		uninitializeCalled = 0;
	}

	internal static void ResetInitialized()
	{
		initialized = false;
	}

	internal static void ResetPerAppDomainState()
	{
		perAppDomainState = Progress.State.Uninitialized;
	}

	internal static void ResetNativesState()
	{
		nativesState = Progress.State.Uninitialized;
	}

	internal static void ResetPerProcessState()
	{
		perProcessState = Progress.State.Uninitialized;
	}

	internal static void ResetVtablesState()
	{
		vtablesState = Progress.State.Uninitialized;
	}

	/// <summary>
	/// The message is set first, so if ey throws, any handler that reads GetMessage reports this
	/// stage.
	/// </summary>
	internal unsafe static void InitializeDefaultAppDomain(LanguageSupport* language)
	{
		SetMessage((Marshaller.Context*)language, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		ey();
	}

	/// <summary>
	/// Passes DomainUnload, wrapped in an EventHandler, to kx after setting the stage message used
	/// on failure.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void RegisterUninitializer(LanguageSupport* language)
	{
		SetMessage((Marshaller.Context*)language, "The C++ module failed to load during registration for the unload events.\n");
		kx(new EventHandler(DomainUnload));
	}

	internal static void CallAppExit()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Undoes startup in reverse: runs the exit callback, clears the per-process flag, and calls
	/// _cexit and resets the native startup state only when this module began native startup.
	/// Returns 0.
	/// </summary>
	internal unsafe static int NativeExitCallback(void* cookie)
	{
		_exit_callback();
		initializedPerProcess = false;
		if (nativeStartedHere)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			nativeStartedHere = false;
		}
		initializedNative = false;
		return 0;
	}

	/// <summary>
	/// The Exchange on uninitializeCalled lets only one call do the work, even when several unload
	/// events arrive. domainCount is decremented before the exit callback runs, and fp runs only
	/// for the domain that brings the count to 0.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	internal static void DomainUnload(object source, EventArgs arguments)
	{
		if (entered != 0 && Interlocked.Exchange(ref uninitializeCalled, 1) == 0)
		{
			bool isLast = Interlocked.Decrement(ref domainCount) == 0;
			_app_exit_callback();
			if (isLast)
			{
				fp();
			}
		}
	}

	/// <summary>
	/// Undoes the domainCount increment made by Initialize after a failure. Any exception raised
	/// while cleaning up is passed to kw together with the original exception (null when the
	/// original was not an Exception), so it does not escape.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal unsafe static void Cleanup(LanguageSupport* language, Exception innerException)
	{
		try
		{
			bool isLast = Interlocked.Decrement(ref domainCount) == 0;
			CallAppExit();
			if (isLast)
			{
				fp();
			}
		}
		catch (Exception inner)
		{
			kw(innerException, inner);
		}
		catch
		{
			kw(innerException, null);
		}
	}

	/// <summary>
	/// The stage message is set before any work, so the catch blocks can report it through
	/// GetMessage.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal unsafe static void Initialize(LanguageSupport* language)
	{
		bool flag = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetMessage((Marshaller.Context*)language, "The C++ module failed to load.\n");
			// The increment sits in the finally of an empty try inside a constrained region, so
			// the increment and setting flag cannot be split by an asynchronous abort. flag tells
			// the handlers whether Cleanup must undo the increment.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref domainCount);
				flag = true;
			}
			fm(language);
		}
		catch (Exception innerException)
		{
			// Cleanup runs only when the count was raised; after that, ku gets the last stage
			// message and the exception.
			if (flag)
			{
				Cleanup(language, innerException);
			}
			ku(GetMessage((Marshaller.Context*)language), innerException);
		}
		catch
		{
			if (flag)
			{
				Cleanup(language, null);
			}
			ku(GetMessage((Marshaller.Context*)language), null);
		}
	}

	/// <summary>
	/// Must run before SetMessage or GetMessage is used on the same struct, because they read the
	/// handle it stores; DestructLanguageSupport frees that handle.
	/// </summary>
	internal unsafe static LanguageSupport* ConstructLanguageSupport(LanguageSupport* language)
	{
		AllocMessageHandle((Marshaller.Context*)language);
		return language;
	}

	internal unsafe static void DestructLanguageSupport(LanguageSupport* language)
	{
		FreeMessageHandle((Marshaller.Context*)language);
	}

	/// <summary>
	/// Allocates a GCHandle with no target and writes its value as a 32-bit int into the first 4
	/// bytes of the context. SetMessage later swaps in the target string.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static Marshaller.Context* AllocMessageHandle(Marshaller.Context* context)
	{
		IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
		*(int*)context = handle.ToInt32();
		return context;
	}

	[DebuggerStepThrough]
	internal unsafe static void FreeMessageHandle(Marshaller.Context* context)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)context);
		gCHandle.Free();
		*(int*)context = 0;
	}

	/// <summary>
	/// Replaces the handle target in place, so only the latest message is kept.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static Marshaller.Context* SetMessage(Marshaller.Context* context, string message)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)context);
		gCHandle.Target = message;
		return context;
	}

	/// <summary>
	/// Returns null if no message has been set since AllocMessageHandle.
	/// </summary>
	internal unsafe static string GetMessage(Marshaller.Context* context)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)context);
		return (string)gCHandle.Target;
	}

	/// <summary>
	/// Returns a boxed GCHandle, or null while lockHandle is null.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static ValueType GetLockHandle()
	{
		if (lockHandle != null)
		{
			return GCHandle.FromIntPtr(new IntPtr(lockHandle));
		}
		return null;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLockInitialized()
	{
		return gc() != null;
	}

	/// <summary>
	/// Builds the lock object only on the first call while none exists, and resets the count to 0
	/// at that point. Every call then adds 1, so two calls need two ReleaseLock calls before gd
	/// runs.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void InitializeLock()
	{
		if (!IsLockInitialized())
		{
			object lockObject = new object();
			lockHandle = null;
			gb(lockObject);
			lockRefCount = 0;
		}
		lockRefCount = lockRefCount + 1;
	}

	/// <summary>
	/// Returns false without locking when no lock object exists. A caller that got true must call
	/// ExitLock on the same thread.
	/// </summary>
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool EnterLock()
	{
		bool result = false;
		if (IsLockInitialized())
		{
			Monitor.Enter(gc());
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ExitLock()
	{
		bool result = false;
		if (IsLockInitialized())
		{
			Monitor.Exit(gc());
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InitializeLockAndCheck()
	{
		InitializeLock();
		return IsLockInitialized();
	}

	/// <summary>
	/// Example: count 1 becomes 0 and gd runs; count 2 becomes 1 and the lock stays.
	/// </summary>
	[DebuggerStepThrough]
	internal static void ReleaseLock()
	{
		lockRefCount = lockRefCount - 1;
		if (lockRefCount == 0)
		{
			gd();
		}
	}

	/// <summary>
	/// 128 bytes hold 32 entries of 4 bytes each; begin and end start equal, which marks an empty
	/// list. Returns 1 only when the lock could be set up, and 0 otherwise, leaving the list
	/// pointers untouched.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (InitializeLockAndCheck())
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			__onexitbegin_m = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
			__onexitend_m = __onexitbegin_m;
			__exit_list_size_m = 32u;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Same setup as _initatexit_m for the app-domain list, except that it returns 1 even when the
	/// lock could not be set up and no list was allocated.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		if (InitializeLockAndCheck())
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle ThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// The pointer value is used as a metadata token. It is resolved against this module, and the
	/// compiled method's entry point is returned.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveMethod(delegate*<void*> methodToken)
	{
		ModuleHandle moduleHandle = ThisModuleHandle();
		RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle((int)(void*)methodToken);
		IntPtr functionPointer = methodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}

	/// <summary>
	/// Has an empty body, so neither pointer is touched.
	/// </summary>
	internal unsafe static void delete(void* h, void* x)
	{
	}

	/// <summary>
	/// The message string sits at byte offset 12 of the logic_error; it is passed to lb and lb's
	/// result is returned.
	/// </summary>
	internal unsafe static sbyte* LogicErrorWhat(logic_error* self)
	{
		return lb((AnsiString*)((byte*)self + 12));
	}

	/// <summary>
	/// The data object's reference count lives at byte offset 36 and is raised with an interlocked
	/// increment.
	/// </summary>
	internal unsafe static void DataObjectAddRef(NativeDataObject* self)
	{
		InterlockedIncrement((int*)((byte*)self + 36));
	}

	/// <summary>
	/// Returns 0 when Configure succeeds and 1 when it fails; it does not use the negative failure
	/// code the other DataObject functions use.
	/// </summary>
	internal unsafe static int DataObjectConfigure(NativeDataObject* self)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)self + 4));
		return (!((LyricDataObject)gCHandle.Target).Configure()) ? 1 : 0;
	}

	/// <summary>
	/// A null target is rejected with the same negative code used for rejected properties, before
	/// the handle is read.
	/// </summary>
	internal unsafe static int DataObjectAddTarget(NativeDataObject* self, ILyricDataTarget* target)
	{
		if (target == null)
		{
			return -2147024809;
		}
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)self + 4));
		return (!((LyricDataObject)gCHandle.Target).AddTarget(target)) ? (-2147467259) : 0;
	}

	internal unsafe static int DataObjectClearTargets(NativeDataObject* self)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)self + 4));
		return (!((LyricDataObject)gCHandle.Target).ClearTargets()) ? (-2147467259) : 0;
	}

	/// <summary>
	/// When lg(config) is true, nothing is stored and 1 is returned. Otherwise the string is
	/// stored, and the object must report IsOpen afterward for the call to return 0.
	/// </summary>
	internal unsafe static int DataObjectSetConfig(NativeDataObject* self, WideString* config)
	{
		if (!lg(config))
		{
			GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)self + 4));
			((LyricDataObject)gCHandle.Target).ConfigStr = new string((char*)lf(config));
			return (!((LyricDataObject)gCHandle.Target).IsOpen) ? (-2147024809) : 0;
		}
		return 1;
	}

	internal unsafe static void DataObjectSetFrame(NativeDataObject* self, int frame)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)self + 4));
		((LyricDataObject)gCHandle.Target).SetFrame(frame);
	}

	/// <summary>
	/// Returns false when the handle's target is null instead of calling into a missing object; the
	/// other DataObject functions do no such check.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DataObjectUpdatesPending(NativeDataObject* self)
	{
		bool result;
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)self + 4));
		if (gCHandle.Target != null)
		{
			result = ((LyricDataObject)gCHandle.Target).UpdatesPending();
		}
		else
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// The provider type is copied from a null-terminated UTF-16 string before the handle is read.
	/// </summary>
	internal unsafe static int DataObjectSetProviderType(NativeDataObject* self, ushort* prop)
	{
		string providerType = new string((char*)prop);
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)self + 4));
		return (!((LyricDataObject)gCHandle.Target).SetProviderType(providerType)) ? (-2147467259) : 0;
	}

	internal unsafe static int DataObjectSetEventHandler(NativeDataObject* self, IDataEventHandler* handler)
	{
		if (handler == null)
		{
			return -2147024809;
		}
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)self + 4));
		return (!((LyricDataObject)gCHandle.Target).SetEventHandler(handler)) ? (-2147467259) : 0;
	}

	/// <summary>
	/// A null property value means the name is unknown and gives the negative argument code.
	/// Otherwise the value is written as a VARIANT into the caller's buffer at val.
	/// </summary>
	internal unsafe static int DataObjectGetProviderProperty(NativeDataObject* self, ushort* prop, tagVARIANT* val)
	{
		string name = new string((char*)prop);
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)self + 4));
		object providerProperty = ((LyricDataObject)gCHandle.Target).GetProviderProperty(name);
		if (providerProperty == null)
		{
			return -2147024809;
		}
		Marshal.GetNativeVariantForObject(providerProperty, new IntPtr(val));
		return 0;
	}

	/// <summary>
	/// The VARIANT is converted first; a null result, or a false from SetProviderProperty, both
	/// give the same negative code, so the caller cannot tell them apart.
	/// </summary>
	internal unsafe static int DataObjectSetProviderProperty(NativeDataObject* self, ushort* prop, tagVARIANT* val)
	{
		object value = Marshal.GetObjectForNativeVariant(new IntPtr(val));
		string name = new string((char*)prop);
		if (value != null)
		{
			GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)self + 4));
			if (((LyricDataObject)gCHandle.Target).SetProviderProperty(name, value))
			{
				return 0;
			}
		}
		return -2147024809;
	}

	/// <summary>
	/// Same pattern as DataObjectGetProviderProperty, applied to filter properties.
	/// </summary>
	internal unsafe static int DataObjectGetFilterProperty(NativeDataObject* self, ushort* prop, tagVARIANT* val)
	{
		string name = new string((char*)prop);
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)self + 4));
		object filterProperty = ((LyricDataObject)gCHandle.Target).GetFilterProperty(name);
		if (filterProperty == null)
		{
			return -2147024809;
		}
		Marshal.GetNativeVariantForObject(filterProperty, new IntPtr(val));
		return 0;
	}

	/// <summary>
	/// Same pattern as DataObjectSetProviderProperty, applied to filter properties.
	/// </summary>
	internal unsafe static int DataObjectSetFilterProperty(NativeDataObject* self, ushort* prop, tagVARIANT* val)
	{
		object value = Marshal.GetObjectForNativeVariant(new IntPtr(val));
		string name = new string((char*)prop);
		if (value != null)
		{
			GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)self + 4));
			if (((LyricDataObject)gCHandle.Target).SetFilterProperty(name, value))
			{
				return 0;
			}
		}
		return -2147024809;
	}

	/// <summary>
	/// Same pattern as DataObjectSetProviderProperty, applied to binding properties.
	/// </summary>
	internal unsafe static int DataObjectSetBindingProperty(NativeDataObject* self, ushort* prop, tagVARIANT* val)
	{
		object value = Marshal.GetObjectForNativeVariant(new IntPtr(val));
		string name = new string((char*)prop);
		if (value != null)
		{
			GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)self + 4));
			if (((LyricDataObject)gCHandle.Target).SetBindingProperty(name, value))
			{
				return 0;
			}
		}
		return -2147024809;
	}

	/// <summary>
	/// Open and Close return 0 on success and the general negative failure code when the managed
	/// call returns false.
	/// </summary>
	internal unsafe static int DataObjectOpen(NativeDataObject* self)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)self + 4));
		return (!((LyricDataObject)gCHandle.Target).Open()) ? (-2147467259) : 0;
	}

	internal unsafe static int DataObjectClose(NativeDataObject* self)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)self + 4));
		return (!((LyricDataObject)gCHandle.Target).Close()) ? (-2147467259) : 0;
	}

	/// <summary>
	/// The root struct keeps its GCHandle at offset 0; it is freed and the slot zeroed.
	/// FreeTargetRoot and FreeParamListItemsRoot do the same for their structs.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void FreeEventHandlerRoot(DataEventHandlerRoot* self)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)self);
		gCHandle.Free();
		*(int*)self = 0;
	}

	[DebuggerStepThrough]
	internal unsafe static void FreeTargetRoot(DataTargetRoot* self)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)self);
		gCHandle.Free();
		*(int*)self = 0;
	}

	/// <summary>
	/// A node value is an int key at offset 0 followed by a WideString at offset 4; only the string
	/// is released here.
	/// </summary>
	internal unsafe static void DestroyNodeValue(NodeValue* self)
	{
		ld((WideString*)((byte*)self + 4));
	}

	/// <summary>
	/// The value sits at byte offset 12 of a node, after the left, parent and right pointers at 0,
	/// 4 and 8.
	/// </summary>
	internal unsafe static int* GetNodeValue(TreeTraits._Node* _Pnode)
	{
		return (int*)((byte*)_Pnode + 12);
	}

	/// <summary>
	/// The end iterator pairs the owning tree (offset 0) with the tree's head node pointer read
	/// from offset 4 of the tree.
	/// </summary>
	internal unsafe static Tree.iterator* TreeEnd(Tree* self, Tree.iterator* result)
	{
		*(int*)((byte*)result + 4) = *(int*)((byte*)self + 4);
		*(int*)result = (int)self;
		return result;
	}

	/// <summary>
	/// Orders keys by plain signed int comparison.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CompareKeys(KeyCompare* self, int* _Left, int* _Right)
	{
		return *_Left < *_Right;
	}

	/// <summary>
	/// Both iterators must share the same non-null owner, or _invalid_parameter_noinfo is called;
	/// equality then depends only on the node pointers at offset 4.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorEquals(Tree.const_iterator* self, Tree.const_iterator* _Right)
	{
		int owner = *(int*)self;
		if (owner == 0 || owner != *(int*)_Right)
		{
			_invalid_parameter_noinfo();
		}
		return *(int*)((byte*)self + 4) == *(int*)((byte*)_Right + 4);
	}

	internal unsafe static TreeTraits._Node* IteratorNode(Tree.const_iterator* self)
	{
		return (TreeTraits._Node*)(*(int*)((byte*)self + 4));
	}

	/// <summary>
	/// Byte 45 of a node is nonzero for the head sentinel; EraseSubtree stops when it reaches a
	/// node where this byte is nonzero.
	/// </summary>
	internal unsafe static sbyte* NodeIsNil(TreeTraits._Node* _Pnode)
	{
		return (sbyte*)((byte*)_Pnode + 45);
	}

	internal unsafe static TreeTraits._Node** NodeLeft(TreeTraits._Node* _Pnode)
	{
		return (TreeTraits._Node**)_Pnode;
	}

	internal unsafe static TreeTraits._Node** NodeParent(TreeTraits._Node* _Pnode)
	{
		return (TreeTraits._Node**)((byte*)_Pnode + 4);
	}

	internal unsafe static TreeTraits._Node** NodeRight(TreeTraits._Node* _Pnode)
	{
		return (TreeTraits._Node**)((byte*)_Pnode + 8);
	}

	/// <summary>
	/// Reads the head node pointer from the tree, then returns that node's right slot (offset 8).
	/// </summary>
	internal unsafe static TreeTraits._Node** TreeRightmost(Tree* self)
	{
		return (TreeTraits._Node**)(*(int*)((byte*)self + 4) + 8);
	}

	internal unsafe static int* ValueKey(NodeValue* _Val)
	{
		return (int*)_Val;
	}

	internal unsafe static void DeallocateNode(NodeAllocator* self, TreeTraits._Node* _Ptr, uint count)
	{
		delete((void*)_Ptr);
	}

	/// <summary>
	/// Advance and retreat move the iterator in place through jh and jg and return the same
	/// iterator.
	/// </summary>
	internal unsafe static Tree.iterator* IteratorAdvance(Tree.iterator* self)
	{
		jh((Tree.const_iterator*)self);
		return self;
	}

	internal unsafe static Tree.iterator* IteratorRetreat(Tree.iterator* self)
	{
		jg((Tree.const_iterator*)self);
		return self;
	}

	internal unsafe static sbyte* NodeColor(TreeTraits._Node* _Pnode)
	{
		return (sbyte*)((byte*)_Pnode + 44);
	}

	/// <summary>
	/// Reads the head node pointer from the tree, then returns that node's parent slot (offset 4).
	/// </summary>
	internal unsafe static TreeTraits._Node** TreeRoot(Tree* self)
	{
		return (TreeTraits._Node**)(*(int*)((byte*)self + 4) + 4);
	}

	/// <summary>
	/// Recurses into each right child and walks left children in a loop, so recursion depth follows
	/// right links only. For each node it frees the WideString at value offset 4 and then deletes
	/// the node. Example: root A with right child B and left child C: B is erased first, then A,
	/// then C, stopping at the sentinel.
	/// </summary>
	internal unsafe static void EraseSubtree(Tree* self, TreeTraits._Node* _Rootnode)
	{
		TreeTraits._Node* left = _Rootnode;
		if (*(sbyte*)((byte*)_Rootnode + 45) == 0)
		{
			do
			{
				EraseSubtree(self, (TreeTraits._Node*)(*(int*)((byte*)left + 8)));
				left = (TreeTraits._Node*)(*(int*)left);
				NodeValue* value = (NodeValue*)((byte*)_Rootnode + 12);
				ld((WideString*)((byte*)value + 4));
				delete((void*)_Rootnode);
				_Rootnode = left;
			}
			while (*(sbyte*)((byte*)left + 45) == 0);
		}
	}

	/// <summary>
	/// Releases only the node's WideString; the node memory itself is freed by DeallocateNode.
	/// </summary>
	internal unsafe static void DestroyNode(NodeAllocator* self, TreeTraits._Node* _Ptr)
	{
		NodeValue* value = (NodeValue*)((byte*)_Ptr + 12);
		ld((WideString*)((byte*)value + 4));
	}

	/// <summary>
	/// The parameter list's reference count is at byte offset 8 and its GCHandle at offset 4.
	/// </summary>
	internal unsafe static void ParameterListAddRef(NativeParameterList* list)
	{
		InterlockedIncrement((int*)((byte*)list + 8));
	}

	/// <summary>
	/// Returns 0 whenever FromXML returns without throwing; it reports no other result.
	/// </summary>
	internal unsafe static int ParameterListFromXml(NativeParameterList* list, ushort* xml)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)list + 4));
		((LyricParameterList)gCHandle.Target).FromXML(new string((char*)xml));
		return 0;
	}

	internal unsafe static int ParameterListReadXmlFile(NativeParameterList* list, ushort* xmlFile)
	{
		string xmlFilePath = new string((char*)xmlFile);
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)list + 4));
		return (!((LyricParameterList)gCHandle.Target).ReadXMLFile(xmlFilePath)) ? (-2147467259) : 0;
	}

	internal unsafe static int ParameterListAdd(NativeParameterList* list, ushort* key, ushort* value)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)list + 4));
		((LyricParameterList)gCHandle.Target).AddParameter(new string((char*)key), new string((char*)value));
		return 0;
	}

	internal unsafe static int ParameterListDelete(NativeParameterList* list, ushort* key)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)list + 4));
		((LyricParameterList)gCHandle.Target).DeleteParameter(new string((char*)key));
		return 0;
	}

	internal unsafe static int ParameterListClear(NativeParameterList* list)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)list + 4));
		((LyricParameterList)gCHandle.Target).ClearListValues();
		return 0;
	}

	internal unsafe static int ParameterListGetCount(NativeParameterList* list, int* value)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)list + 4));
		*value = ((LyricParameterList)gCHandle.Target).GetCount();
		return 0;
	}

	internal unsafe static int ParameterListExists(NativeParameterList* list, ushort* key, bool* value)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)list + 4));
		*value = ((LyricParameterList)gCHandle.Target).Exists(new string((char*)key));
		return 0;
	}

	internal unsafe static int ParameterListSet(NativeParameterList* list, ushort* key, ushort* value)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)list + 4));
		return (!((LyricParameterList)gCHandle.Target).SetParameter(new string((char*)key), new string((char*)value))) ? (-2147467259) : 0;
	}

	internal unsafe static int ParameterListWriteXmlFile(NativeParameterList* list, ushort* xmlFilePath)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)list + 4));
		return (!((LyricParameterList)gCHandle.Target).WriteXMLToFile(new string((char*)xmlFilePath))) ? (-2147467259) : 0;
	}

	/// <summary>
	/// Copies num null-terminated strings from the array into a managed list; num of 0 or less
	/// gives an empty list, which is still passed to RemoveRange.
	/// </summary>
	internal unsafe static int ParameterListRemoveRange(NativeParameterList* list, ushort** wszArray, int num)
	{
		List<string> values = new List<string>();
		int index = 0;
		if (index < num)
		{
			do
			{
				values.Add(new string((char*)wszArray[index]));
				index++;
			}
			while (index < num);
		}
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)list + 4));
		((LyricParameterList)gCHandle.Target).RemoveRange(values);
		return 0;
	}

	/// <summary>
	/// Parameters use the same layout as parameter lists: the GCHandle at offset 4 and the
	/// reference count at offset 8.
	/// </summary>
	internal unsafe static int ParameterSetValue(NativeParameter* parameter, ushort* value)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)parameter + 4));
		((LyricParameter)gCHandle.Target).SetValue(new string((char*)value));
		return 0;
	}

	internal unsafe static int ParameterSetName(NativeParameter* parameter, ushort* value)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)((byte*)parameter + 4));
		((LyricParameter)gCHandle.Target).SetName(new string((char*)value));
		return 0;
	}

	internal unsafe static void ParameterAddRef(NativeParameter* parameter)
	{
		InterlockedIncrement((int*)((byte*)parameter + 8));
	}

	[DebuggerStepThrough]
	internal unsafe static void FreeParamListItemsRoot(ParamListItemsRoot* self)
	{
		GCHandle gCHandle = (GCHandle)new IntPtr(*(int*)self);
		gCHandle.Free();
		*(int*)self = 0;
	}
}
