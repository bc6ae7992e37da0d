/*
 * Keeps a reference-counted default-domain handle and prepares the at-exit callback tables that
 * depend on it. AddDefaultDomainReference creates the handle on first use and counts callers, and
 * RemoveDefaultDomainReference calls ho when the count returns to zero. The two _initatexit
 * methods each acquire a reference first, then allocate a 128-byte table whose address is stored
 * encoded through EncodePointer.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Reflection;
using b;

internal unsafe partial class Module1
{
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static ValueType GetDefaultDomain()
	{
		if (defaultDomainHandle != null)
		{
			IntPtr value = new IntPtr(defaultDomainHandle);
			return GCHandle.FromIntPtr(value);
		}
		return null;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void SetDefaultDomain(object value)
	{
		defaultDomainHandle = null;
		hm(value);
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasDefaultDomain()
	{
		return hn() != null;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void AddDefaultDomainReference()
	{
		// On the first reference the counter restarts at 0, so after this call it is 1.
		if (!HasDefaultDomain())
		{
			SetDefaultDomain(new object());
			defaultDomainRefCount = 0;
		}
		defaultDomainRefCount++;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void RemoveDefaultDomainReference()
	{
		defaultDomainRefCount--;
		// Only an exact return to 0 triggers ho, so each Add needs one matching Remove.
		if (defaultDomainRefCount == 0)
		{
			ho();
		}
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AcquireDefaultDomain()
	{
		AddDefaultDomainReference();
		return HasDefaultDomain();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ReleaseDefaultDomain()
	{
		RemoveDefaultDomainReference();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static int _initatexit_m()
	{
		bool flag = true;
		int result = 0;
		if (AcquireDefaultDomain() == flag)
		{
			// db and dc start as the same encoded pointer and da is set to 32; the method returns
			// 1 only when a domain was acquired.
			db = (delegate*<void>*)EncodePointer(Marshal.AllocHGlobal(128).ToPointer());
			dc = db;
			da = 32u;
			result = 1;
		}
		return result;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static int _initatexit_app_domain()
	{
		bool flag = true;
		if (AcquireDefaultDomain() == flag)
		{
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(Marshal.AllocHGlobal(128).ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		// Unlike _initatexit_m, this returns 1 even when no domain was acquired.
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		// The pointer value is reinterpreted as an int metadata token and resolved in this module
		// to the method's native entry point.
		IntPtr functionPointer = GetModuleHandle().ResolveMethodHandle((int)(void*)methodToken).GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}
