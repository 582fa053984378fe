/*
 * Declares a read-only COM interface through which managed code reads state properties from an
 * unmanaged object. The runtime's COM wrapper dispatches each getter, so no C# body exists.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace GoogleUpdate3Lib
{
	/// <summary>
	/// ComImport with TypeIdentifier lets the runtime treat this declaration as equivalent to other
	/// declarations with the same GUID. With no InterfaceType given, the interface is dual, and its
	/// slots follow declaration order, so reordering members breaks calls.
	/// </summary>
	[ComImport]
	[Guid("247954F9-9EDC-4E68-8CC3-150C2B89EADF")]
	[TypeIdentifier]
	public interface ICurrentState
	{
		[DispId(1610743808)]
		int stateValue { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743808)] get; }

		[DispId(1610743809)]
		string availableVersion { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743809)] [return: MarshalAs(UnmanagedType.BStr)] get; }

		[DispId(1610743810)]
		uint bytesDownloaded { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743810)] get; }

		[DispId(1610743811)]
		uint totalBytesToDownload { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743811)] get; }

		[DispId(1610743812)]
		int downloadTimeRemainingMs { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743812)] get; }

		[DispId(1610743814)]
		int installProgress { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743814)] get; }

		[DispId(1610743816)]
		bool isCanceled { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743816)] get; }

		[DispId(1610743817)]
		int errorCode { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743817)] get; }

		[DispId(1610743818)]
		int extraCode1 { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743818)] get; }

		[DispId(1610743819)]
		string completionMessage { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743819)] [return: MarshalAs(UnmanagedType.BStr)] get; }

		[DispId(1610743820)]
		int installerResultCode { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610743820)] get; }
	}
}
