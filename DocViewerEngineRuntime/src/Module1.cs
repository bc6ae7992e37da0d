/*
 * Holds the module's lifetime flags and runs loading, domain unload and failure cleanup.
 * InitializeLanguageSupport records a failure message, increments ct, then calls gx. On an
 * exception it runs Cleanup only if the increment happened, then throws a ModuleLoadException
 * carrying the last message recorded. DomainUnload and Cleanup both decrement ct, run the
 * app-domain exit callbacks and call ha on the last reference. The message lives behind a GCHandle
 * whose value is kept in the first int of the LanguageSupport block, so AllocateMessageHandle must
 * run before SetMessage or GetMessage, and FreeMessageHandle after them.
 */
using System;
using System.Diagnostics;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using b;

internal unsafe partial class Module1 {
	/// <summary>
	/// FixedAddressValueType keeps each of these statics at one address for the life of the domain,
	/// so native code holding that address keeps reaching the same storage.
	/// </summary>
	[FixedAddressValueType]
	internal static int uninitializeStarted;
	[FixedAddressValueType]
	internal static b.Progress.State vtableState;
	[FixedAddressValueType]
	internal static bool isDefaultDomain;
	[FixedAddressValueType]
	internal static b.Progress.State nativeState;
	[FixedAddressValueType]
	internal static int initialized;
	[FixedAddressValueType]
	internal static b.Progress.State perProcessState;
	[FixedAddressValueType]
	internal static b.Progress.State perAppDomainState;
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;
	[FixedAddressValueType]
	internal static delegate*<void>* __onexitbegin_app_domain;
	[FixedAddressValueType]
	internal static delegate*<void>* __onexitend_app_domain;
	[FixedAddressValueType]
	internal static void* defaultDomainHandle;
	[FixedAddressValueType]
	internal static int defaultDomainRefCount;

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsSafeToRunManagedCode()
	{
		return __native_dllmain_reason == 0xffffffff || (__native_dllmain_reason != 1u && __native_dllmain_reason != 0u);
	}

	internal static void ThrowNestedModuleLoadException(System.Exception innerException, System.Exception nestedException)
	{
		throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
	{
		throw new ModuleLoadException(errorMessage, innerException);
	}

	internal static void RegisterModuleUninitializer(EventHandler handler)
	{
		ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	[SecuritySafeCritical]
	internal static Guid ToGuid(_GUID* guid)
	{
		return new Guid(guid->Data1, guid->Data2, guid->Data3, guid->Data4_0, guid->Data4_1, guid->Data4_2, guid->Data4_3, guid->Data4_4, guid->Data4_5, guid->Data4_6, guid->Data4_7);
	}

	[SecuritySafeCritical]
	internal static int DefaultDomainCallback(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsInitializationNeeded()
	{
		// && binds tighter than ||, so this reads as (gf and not cq) or (gg and not cs and native
		// startup still uninitialized).
		return gf() && !cq || gg() && !cs && __native_startup_state == __enative_startup_state.__uninitialized;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsProcessInitialized()
	{
		return cr;
	}

	internal static void ResetInitialized()
	{
		initialized = 0;
	}

	internal static void ResetUninitializeStarted()
	{
		uninitializeStarted = 0;
	}

	internal static void ResetIsDefaultDomain()
	{
		isDefaultDomain = false;
	}

	internal static void ResetPerProcessState()
	{
		perProcessState = b.Progress.State.NotInitialized;
	}

	internal static void ResetNativeState()
	{
		nativeState = b.Progress.State.NotInitialized;
	}

	internal static void ResetPerAppDomainState()
	{
		perAppDomainState = b.Progress.State.NotInitialized;
	}

	internal static void ResetVtableState()
	{
		vtableState = b.Progress.State.NotInitialized;
	}

	[SecurityCritical]
	internal static void InitializeDefaultDomain(LanguageSupport* s)
	{
		SetMessage((ad*)s, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		gj();
	}

	[DebuggerStepThrough, SecurityCritical]
	internal static void RegisterUnloadHandler(LanguageSupport* s)
	{
		SetMessage((ad*)s, "The C++ module failed to load during registration for the unload events.\n");
		RegisterModuleUninitializer(DomainUnload);
	}

	[SecurityCritical]
	internal static void RunAppDomainExitCallbacks()
	{
		_app_exit_callback();
	}

	[SecurityCritical]
	internal static int ExitCallback(void* cookie)
	{
		// cq is always cleared; only when cw is set does it run _cexit and return the native
		// startup state to uninitialized, which is one of the conditions IsInitializationNeeded
		// checks.
		_exit_callback();
		cq = false;
		if (cw)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			cw = false;
		}
		cs = false;
		return 0;
	}

	[SecurityCritical, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), PrePrepareMethod]
	internal static void DomainUnload(object source, EventArgs arguments)
	{
		// Interlocked.Exchange returns the old flag, so only the first unload after initialization
		// proceeds; a second event sees 1 and does nothing.
		if (initialized != 0 && Interlocked.Exchange(ref uninitializeStarted, 1) == 0)
		{
			// Decrementing from 1 to 0 marks the last reference, which alone runs ha after the
			// exit callbacks.
			bool isLastReference = Interlocked.Decrement(ref ct) == 0;
			RunAppDomainExitCallbacks();
			if (isLastReference)
			{
				ha();
			}
		}
	}

	[SecurityCritical, DebuggerStepThrough, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void Cleanup(LanguageSupport* s, Exception innerException)
	{
		// Same release as DomainUnload but without the once-only guard; an exception here is
		// thrown again together with innerException.
		try
		{
			bool isLastReference = Interlocked.Decrement(ref ct) == 0;
			RunAppDomainExitCallbacks();
			if (isLastReference)
			{
				ha();
			}
		}
		catch (Exception nestedException)
		{
			ThrowNestedModuleLoadException(innerException, nestedException);
		}
	}

	[SecurityCritical]
	internal static LanguageSupport* ConstructLanguageSupport(LanguageSupport* s)
	{
		AllocateMessageHandle((b.ad*)s);
		return s;
	}

	[SecurityCritical]
	internal static void DestructLanguageSupport(LanguageSupport* s)
	{
		FreeMessageHandle((b.ad*)s);
	}

	[SecurityCritical, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), DebuggerStepThrough]
	internal static void InitializeLanguageSupport(LanguageSupport* s)
	{
		bool flag = false;
		// The increment sits in the finally of a constrained region so it cannot be interrupted
		// part way, and flag records that it happened; Cleanup runs only then, keeping ct
		// balanced.
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetMessage((b.ad*)s, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref ct);
				flag = true;
			}
			gx(s);
		}
		catch (Exception innerException)
		{
			if (flag)
			{
				Cleanup(s, innerException);
			}
			// The message is whatever was set last, so steps inside gx that call SetMessage
			// replace the generic text.
			ThrowModuleLoadException(GetMessage((b.ad*)s), innerException);
		}
	}

	[SecuritySafeCritical, DebuggerStepThrough]
	internal static b.ad* AllocateMessageHandle(b.ad* s)
	{
		// The handle starts with a null target, and its value is truncated to 32 bits and stored
		// in the first int of the block; SetMessage and GetMessage read it back from there.
		IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
		*(int*)s = handle.ToInt32();
		return s;
	}

	[SecurityCritical, DebuggerStepThrough]
	internal static void FreeMessageHandle(b.ad* s)
	{
		// Zeroing after Free leaves no stale handle value in the block.
		GCHandle.FromIntPtr(new IntPtr(*(int*)s)).Free();
		*(int*)s = 0;
	}

	[SecurityCritical, DebuggerStepThrough]
	internal static b.ad* SetMessage(b.ad* s, string t)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)s));
		handle.Target = t;
		return s;
	}

	[SecuritySafeCritical]
	internal static string GetMessage(b.ad* s)
	{
		return (string)GCHandle.FromIntPtr(new IntPtr(*(int*)s)).Target;
	}
}
