/*
 * Gives the system updater's integer states C# names. Each member's explicit number is its
 * identity, so renumbering or reordering members changes meaning. OmahaAppCommandStatus uses uint
 * as its base type, and Program keeps polling while it reads Unknown, Init or Running.
 */
namespace Google.Play.Games.OmahaInteg {

// <summary>
// Omaha 4.x updater states.
// </summary>
public enum OmahaUpdateStatus {
  // Initial value.
  Unknown = 0,

  Init = 1,

  /// <summary>
  /// Obsolete members stay so that every number keeps its name; referring to one in code triggers a
  /// build warning.
  /// </summary>
  [System.Obsolete("Omaha4 will never send this status.")]
  WaitingToCheckForUpdate = 2,

  CheckingForUpdate = 3,

  UpdateAvailable = 4,

  [System.Obsolete("Omaha4 will never send this status.")]
  WaitingToDownload = 5,

  [System.Obsolete("Omaha4 will never send this status.")]
  RetryingDownload = 6,

  Downloading = 7,

  [System.Obsolete("Omaha4 will never send this status.")]
  DownloadComplete = 8,

  Extracting = 9,

  ApplyingDifferentialPatch = 10,

  ReadyToInstall = 11,

  [System.Obsolete("Omaha4 will never send this status.")]
  WaitingToInstall = 12,

  Installing = 13,

  InstallComplete = 14,

  [System.Obsolete("Omaha4 will never send this status.")]
  Paused = 15,

  NoUpdate = 16,

  Error = 17
};

// <summary>
// Omaha 4.x command exection states.
// </summary>
public enum OmahaAppCommandStatus : uint {
  // The initial value per MSDN.
  Unknown = 0,

  Init = 1,

  Running = 2,

  /// <summary>
  /// Program treats Error as a failed update and stops polling.
  /// </summary>
  Error = 3,

  /// <summary>
  /// Complete is the only state whose exit code Program reads.
  /// </summary>
  Complete = 4
};

// <summary>
// Whether to convert the underlying device to support
// the HPE Play Games runtime (e.g., install libraries
// to the system image).
// </summary>
public enum EmulatorConversionState {
  /// <summary>
  /// Unspecified is zero, so it is the value of any field left uninitialized.
  /// </summary>
  Unspecified = 0,

  NotConverting = 1,

  Converting = 2,

  Converted = 3
};

// <summary>
// Which simple variant of HPE Play Games is to be installed.
// </summary>
public enum InstallVariant {
  /// <summary>
  /// As above, zero makes Unspecified the default.
  /// </summary>
  Unspecified = 0,

  // Full installation of runtime, relies on the emualtor for support.
  Full = 1,

  // HPE Play Games running on a Play-compatible device.
  NoEmulator = 2
};
} // namespace Google.Play.Games.OmahaInteg
