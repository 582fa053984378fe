/*
 * Declares a one-method COM interface whose call returns an IDispatch object, which managed
 * callers receive as a late-bound object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace GoogleUpdate3Lib
{
	[ComImport]
	[Guid("494B20CF-282E-4BDD-9F5D-B70CB09D351E")]
	[TypeIdentifier]
	public interface IGoogleUpdate3Web
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743808)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object createAppBundleWeb();
	}
}
