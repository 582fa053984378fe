using System.Runtime.InteropServices;

#pragma warning disable 1591 // Missing XML comments
#pragma warning disable 1572 // Very specific type as this is imported >parameters info.
#pragma warning disable 419 // Ambiguous reference in cref >we don't want it qualified.
#pragma warning disable SA1600, SA1611

namespace GoogleUpdate3Lib {
using System.Runtime;
using System.Runtime.InteropServices;
using System.Reflection;

/// <remarks>
/// Methods to create and manage updater apps.
/// </remarks>
[
 System.Runtime.InteropServices.ComImportAttribute()
]
[
 System.Runtime.InteropServices.GuidAttribute("DD42475D-6D46-496A-924E-BD5630B4CBBA")
]
[
 System.Runtime.InteropServices.TypeIdentifierAttribute()
]
public interface IAppBundleWeb {
    /// <summary>
    /// Creates the on demand application and adds it to the Bundle.
    /// </summary>
    /// <param name="app_guid">[In]
    /// The on demand app's GUID.
    /// </param>
    /// <param name="brand_code">[In]
    /// Tha on demand app's brand code.
    /// </param>
    /// <param name="language">[In]
    /// The on demand app's language.
    /// </param>
    /// <param name="ap">[In]
    /// The on demand app's ap.
    /// </param>
    [
     System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall),
     System.Runtime.InteropServices.DispIdAttribute(2)
    ]
    void createApp([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string app_guid, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string brand_code, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string language, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string ap);

    /// <summary>
    /// Creates the installed application and adds it to this Bundle.
    /// </summary>
    /// <param name="app_id">[In]
    /// The installed app's identifier.
    /// </param>
    [
     System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall),
     System.Runtime.InteropServices.DispIdAttribute(3)
    ]
    void createInstalledApp([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string app_id);

    /// <summary>
    /// IndexerName gives the indexer the member name appWeb instead of the default Item.
    /// </summary>
    [System.Runtime.CompilerServices.IndexerNameAttribute("appWeb")]
    [
     System.Runtime.InteropServices.DispIdAttribute(0)
    ]
    object this[[System.Runtime.InteropServices.InAttribute()] int index] {
        // The result is marshalled as IDispatch and typed as object, so callers must cast it to
        // the interface they expect.
        [
         System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall),
         System.Runtime.InteropServices.DispIdAttribute(0)
        ]
        [
         return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IDispatch)
        ]
        get;
    }

    /// <summary>
    /// Takes no arguments and returns nothing; a failing HRESULT from the COM side surfaces as an
    /// exception in the caller.
    /// </summary>
    [
     System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall),
     System.Runtime.InteropServices.DispIdAttribute(1610743816)
    ]
    void initialize();

    /// <summary>
    /// Like initialize, this returns nothing, so any progress has to be read from other members.
    /// </summary>
    [
     System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall),
     System.Runtime.InteropServices.DispIdAttribute(1610743817)
    ]
    void checkForUpdate();

    /// <summary>
    /// Also parameterless, and a COM failure here throws in the caller as well.
    /// </summary>
    [
     System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall),
     System.Runtime.InteropServices.DispIdAttribute(1610743818)
    ]
    void download();

    /// <summary>
    /// Same calling pattern as the other bundle operations: no arguments, no result, exceptions on
    /// failure.
    /// </summary>
    [
     System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall),
     System.Runtime.InteropServices.DispIdAttribute(1610743819)
    ]
    void install();

    [
     System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall),
     System.Runtime.InteropServices.DispIdAttribute(1610743822)
    ]
    void cancel();
}

/// <remarks>
/// Exposes the result/status of a command.
/// </remarks>
[
 System.Runtime.InteropServices.ComImportAttribute()
]
[
 System.Runtime.InteropServices.GuidAttribute("8476CE12-AE1F-4198-805C-BA0F9B783F57")
]
[
 System.Runtime.InteropServices.TypeIdentifierAttribute()
]
public interface IAppCommandWeb {
    /// <summary>
    /// status is a raw uint, the same base type as OmahaAppCommandStatus, so a value can be cast to
    /// that enum directly.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(1610743808)]
    uint status {
        [
         System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall),
         System.Runtime.InteropServices.DispIdAttribute(1610743808)
        ]
        get;
    }

    /// <summary>
    /// exitCode is unsigned, so values above int.MaxValue become negative when cast unchecked to
    /// int.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(1610743809)]
    uint exitCode {
        [
         System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall),
         System.Runtime.InteropServices.DispIdAttribute(1610743809)
        ]
        get;
    }

    /// <summary>
    /// output arrives as a BSTR and is marshalled to a managed string.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(1610743810)]
    string output {
        [
         System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall),
         System.Runtime.InteropServices.DispIdAttribute(1610743810)
        ]
        [
         return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)
        ]
        get;
    }

    /// <summary>
    /// Each argument is a VARIANT (UnmanagedType.Struct on object) marked Optional, so C# callers
    /// may omit trailing ones and Type.Missing is passed in their place. execute returns nothing;
    /// the outcome is read afterwards from status, exitCode and output.
    /// </summary>
    [
     System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall),
     System.Runtime.InteropServices.DispIdAttribute(1610743811)
    ]
    void execute([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Optional] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object arg1, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Optional] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object arg2, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Optional] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object arg3, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Optional] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object arg4, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Optional] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object arg5, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Optional] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object arg6, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Optional] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object arg7, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Optional] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object arg8, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Optional] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object arg9);
}

/// <summary>
/// Refers to interface IAppWeb
/// </summary>
[
 System.Runtime.InteropServices.ComImportAttribute()
]
[
 System.Runtime.InteropServices.GuidAttribute("18D0F672-18B4-48E6-AD36-6E6BF01DBBC4")
]
[
 System.Runtime.InteropServices.TypeIdentifierAttribute()
]
public interface IAppWeb {
    /// <summary>
    /// Returns the command with the given identifier.
    /// </summary>
    [System.Runtime.CompilerServices.IndexerNameAttribute("command")]
    [
     System.Runtime.InteropServices.DispIdAttribute(1610743811)
    ]
    object this[[System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string command_id] {
        // Looked up by a BSTR command id and returned as IDispatch, and IndexerName names this
        // member command.
        [
         System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall),
         System.Runtime.InteropServices.DispIdAttribute(1610743811)
        ]
        [
         return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IDispatch)
        ]
        get;
    }

    /// <summary>
    /// currentState is typed only as object, so callers must cast it to use it.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(1610743813)]
    object currentState {
        [
         System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall),
         System.Runtime.InteropServices.DispIdAttribute(1610743813)
        ]
        [
         return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IDispatch)
        ]
        get;
    }
}
} // namespace GoogleUpdate3Lib
