/*
 * Validates the installation recorded in the 64-bit machine registry. It then takes a machine-wide
 * named mutex keyed by the updater app id, so only one launcher per app runs at a time, and can
 * wait for a given PID to exit. It may ask the system updater over COM to run the registered
 * apply-new-version command, then starts current\service\Service.exe with the launcher's own raw
 * arguments. Run drives the whole sequence and turns each outcome into a numeric process exit
 * code; failures also get a string code shown in a dialog unless /bg was given. The updater's
 * result reaches the service as an appended /ar argument.
 */
using Google.Hpe.Sxsu.Bootstrapper.Properties;
using Google.Play.Games.OmahaInteg;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace Google.Hpe.Sxsu.Bootstrapper {
  public static class Program {
    /// <summary>
    /// Both timeouts are in milliseconds, and each caps one blocking wait at 5 seconds.
    /// </summary>
    private const int WaitForMutexTimeoutMs = 5000;
    private const int WaitForProcessExitTimeoutMs = 5000;
    /// <summary>
    /// The numeric exit codes are what the calling process sees, while the BA/BB strings are what
    /// the user sees in the dialog or the service gets via /ar; the two sets are kept separate.
    /// </summary>
    private const int ExitCodeSuccess = 0;

    // Error code that represents not all preconditions were met.
    private const int ExitCodePreconditionsNotMet = 1;

    // Return code that represents a timeout when ensuring a single bootstrapper application
    // instance. Not to be confused with STILL_ACTIVE, which is 259 or 0x103.
    private const int ExitCodeTimeoutEnsuringSingleBootstrapperInstance = 2;

    // Error code that represents the PID given through "wait PID" is invalid.
    private const int ExitCodeInvalidWaitPid = 3;

    // Exit code that represents that Service.exe in the current subfolder is missing.
    private const int ExitCodeCurrentSubfolderMissing = 4;

    // Error code that represents a failure when launching Service.exe in the current subfolder.
    private const int ExitCodeServiceLaunchFailed = 6;

    // Error code that represents a failure while running the apply-new-version command
    // through Omaha.
    private const int ExitCodeApplyNewVersionFailed = 7;

    // Error code formatted as 'BA%3d'. Output values of the Applicator are prefixed with
    // 'BA' and the rest of the value indicates the exit code. This allows us to differentiate
    // the exit codes of the Applicator and the Bootstrapper. Do not reuse error codes!
    private const string ErrorCodeApplicatorExitCodeFormat = "BA{0:D3}";

    // Error code that represents not all preconditions were met.
    private const string ErrorCodePreconditionsNotMet = "BB001";

    // Error code that represents a timeout when ensuring a single bootstrapper application
    // instance.
    private const string ErrorCodeTimeoutEnsuringSingleBootstrapperInstance = "BB002";

    // Error code that represents the PID given through "wait PID" is invalid.
    private const string ErrorCodeInvalidWaitPid = "BB003";

    // Error code that represents that the current subfolder is missing.
    private const string ErrorCodeCurrentSubfolderMissing = "BB404";

    // Error code that represents a failure when launching Service.exe in the current subfolder.
    private const string ErrorCodeServiceLaunchFailed = "BB006";

    // Error code that represents a failure while running the apply-new-version command
    // through Omaha.
    private const string ErrorCodeApplyNewVersionFailed = "BB007";

    /// <summary>
    /// Product name is read from this executable's version resource, with the literal prefix
    /// removed. It keys the default install folder, the log folder and the registry subkey, so all
    /// three must agree. _defaultInstallFolder reads .Value during type initialization, which works
    /// only because this field is declared, and so initialized, first.
    /// </summary>
    private static readonly Lazy<string> _productName = new Lazy<string>(() => {
      return FileVersionInfo.GetVersionInfo(
          Assembly.GetExecutingAssembly().Location).ProductName.Replace("Google ", "");
    });

    // By default the bootstrapper is installed at this location.
    private static readonly string _defaultInstallFolder = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
        "Google",
        _productName.Value
    );

    // True if this bootstrapper was started in the background ("/bg"); no error messages
    // are shown to the user then.
    private static bool _isBackgroundActivation = false;

    /// <summary>
    /// WPF's MessageBox needs a single-threaded apartment, and the COM calls for the update are
    /// made from this same thread.
    /// </summary>
    [STAThread]
    public static void Main(string[] args) {
      // Environment.Exit hands Run's result to the parent process as the exit code.
      Environment.Exit(Run(args));
    }

    // Returns a process exit code.
    private static int Run(string[] args) {
      // Installed first so that every later Trace message, including precondition failures,
      // reaches the log file.
      InstallTraceListener();
      // /bg anywhere in args suppresses dialogs, so it must be set before any ShowErrorMessage
      // call. It stays in args, so the exact-count checks below fail when it is also present:
      // ['anv', '/bg'] has length 2 and is not apply-only mode.
      _isBackgroundActivation = args.Contains("/bg");
      string installFolder;
      string omahaAppId;
      string userName;
      string applyNewVersionCommandLine;

      // Verifies that certain preconditions are met, e.g., the InstallFolder key exists in the
      // registry and Bootstrapper.exe is running from the appropriate location.
      // If these conditions are not met, there is nothing one could do to proceed or at least
      // they are unknown to this application at the moment.
      // Because not all users install PlayDesktop, one should not use Omaha Infra COM APIs without
      // checking for these conditions first.
      if (!VerifyRunPreconditions(
          out installFolder,
          out omahaAppId,
          out userName,
          out applyNewVersionCommandLine)) {
        // This failure is reported before any mutex exists, because the mutex name needs
        // omahaAppId from the registry.
        ShowErrorMessage(ErrorCodePreconditionsNotMet);
        return ExitCodePreconditionsNotMet;
      }

      // Ensure a single running bootstrapper per Omaha app.
      using (Mutex bootstrapperMutex = new Mutex(
          false, $@"Global\mutex.{omahaAppId}.bootstrapper")) {
        // The Global\ prefix makes the mutex name visible across all sessions, and the mutex is
        // created unowned so ownership comes only from TryAcquireMutex. On timeout the method
        // returns before the try below, so the finally never releases a mutex it does not own.
        if (!TryAcquireMutex(bootstrapperMutex, WaitForMutexTimeoutMs)) {
          Trace.WriteLine("Timeout waiting for bootstrapper mutex.");
          ShowErrorMessage(ErrorCodeTimeoutEnsuringSingleBootstrapperInstance);
          return ExitCodeTimeoutEnsuringSingleBootstrapperInstance;
        }

        // Everything from here runs while holding the mutex, including any modal error dialog, so
        // a second launcher started meanwhile times out after 5 seconds with BB002.
        try {
          // 'wait' is recognised only as the first argument followed by a PID. For example, 'wait
          // 1234 anv' waits on PID 1234 and leaves args as ['anv'].
          if (args.Length >= 2 && args[0] == "wait") {
            int pid = 0;
            // NumberStyles.None accepts digits only, so '-5', ' 12' or '0x1F' fail, as does a
            // value beyond int's range; each gives BB003 and exit code 3.
            if (int.TryParse(
                args[1], NumberStyles.None, CultureInfo.InvariantCulture, out pid)) {
              // Waiting never fails the run, because a missing process or a timeout only logs and
              // continues.
              WaitForProcessExit(pid);
            } else {
              Trace.WriteLine($@"Invalid PID for 'wait': {args[1]}.");
              ShowErrorMessage(ErrorCodeInvalidWaitPid);
              return ExitCodeInvalidWaitPid;
            }

            // Remove "wait" and the PID from the args.
            args = args.Skip(2).ToArray();
          }

          // The service path is built from the install folder read from the registry, not from the
          // folder this executable runs in.
          string servicePath = Path.Combine(installFolder, "current", "service", "Service.exe");
          // Exactly one remaining argument 'anv' selects apply-only mode, which returns right
          // after an update attempt. If the attempt is skipped because the user is not allowed or
          // the service is running, the normal launch path still runs.
          bool isApplyNewVersion = args.Length == 1 && args[0] == "anv";

          // Immediately return a failure if the calling process expects this bootstrapper to run
          // the apply-new-version command but no command line for it is registered.
          if (isApplyNewVersion && string.IsNullOrEmpty(applyNewVersionCommandLine)) {
            // Returns exit code 7 without a dialog, whether or not /bg was given.
            return ExitCodeApplyNewVersionFailed;
          }

          // /exit likewise counts only as the sole remaining argument. It skips updating, and if
          // the service is missing, the run ends with success.
          bool isExit = (args.Length == 1 && args[0] == "/exit");
          // An absent or empty UserName value allows every user; otherwise the name must equal
          // Environment.UserName exactly, including case.
          bool isCurrentUserAllowed =
              string.IsNullOrEmpty(userName) || userName == Environment.UserName;

          // newVersionApplied means the updater reported the command complete, and
          // applicatorSucceeded additionally needs exit code 0. errorCode stays null unless the
          // updater was actually called.
          bool newVersionApplied = false;
          bool applicatorSucceeded = false;
          string errorCode = null;

          // Do not apply the new version if the command line lacks the information necessary
          // to do so.
          if (!string.IsNullOrEmpty(applyNewVersionCommandLine)) {
            // The checks run in this order, and the first that matches skips updating. The updater
            // is called only with no /exit, an allowed user and no Service.exe process running
            // from servicePath.
            if (isExit) {
              Trace.WriteLine($@"/exit specified, not applying new version.");
            } else if (!isCurrentUserAllowed) {
              Trace.WriteLine($@"Current user {Environment.UserName} not allowed, not applying "
                        + "new version.");
            } else if (HasRunningProcess(servicePath)) {
              Trace.WriteLine($@"Service at {servicePath} is running, not applying new version.");
            } else {
              // exitCode stays -1 unless the updater reported completion.
              newVersionApplied = ApplyNewVersionUsingOmaha(omahaAppId, out int exitCode);
              applicatorSucceeded = exitCode == 0;
              if (isApplyNewVersion) {
                // In 'anv' mode only completion plus exit code 0 counts as success; for example,
                // applicator exit code 5 returns 7.
                return newVersionApplied && applicatorSucceeded
                    ? ExitCodeSuccess
                    : ExitCodeApplyNewVersionFailed;
              } else {
                // Exit code 12 formats as 'BA012' and 1234 as 'BA1234', since D3 pads to at least
                // three digits. A command that never completes gives the generic BB007.
                errorCode = newVersionApplied
                    ? string.Format(CultureInfo.InvariantCulture,
                                    ErrorCodeApplicatorExitCodeFormat,
                                    exitCode)
                    : ErrorCodeApplyNewVersionFailed; // Generic error indicating run failure.
              }
            }
          }

          // Only show the Applicator's error code to the user if it did not complete with
          // exit code 0.
          string reportedErrorCode = applicatorSucceeded
              ? null // Applicator ran successfully.
              : errorCode; // Applicator failed or was not run.

          // Assert the file exists before trying to start it.
          if (!File.Exists(servicePath)) {
            // The bootstrapper was called with '/exit'.
            if (isExit) {
              // With /exit, a missing service is not an error and no update was attempted, so the
              // run succeeds silently.
              return ExitCodeSuccess;
            }
            Trace.WriteLine($@"Missing {servicePath}.");
            // A failed update's code takes precedence over the generic BB404 in the dialog, while
            // the exit code stays 4.
            ShowErrorMessage(reportedErrorCode ?? ErrorCodeCurrentSubfolderMissing);
            return ExitCodeCurrentSubfolderMissing;
          }

          try {
            string exePath, allArgs;
            // Environment.CommandLine is the raw command line, so the service receives the
            // launcher's original arguments, such as 'wait PID', 'anv' or '/bg', not the trimmed
            // args array.
            QuickParseCommandLine(Environment.CommandLine, out exePath, out allArgs);
            // Actually capture the Omaha error code in additional state that is sent to the Service.
            if (errorCode != null) { // Applicator was run.
              // errorCode is set whenever the updater was called, even on success. For example, '
              // /arBA000' is appended while no dialog is shown; with empty allArgs the service
              // gets ' /arBA000' with its leading space.
              allArgs = allArgs + " /ar" + errorCode; // Leading space in " /arBB999" is required.
            }
            Trace.WriteLine($@"Start Service {allArgs}.");
            // Process.Start only launches Service.exe; success here does not wait for the service
            // or check its state.
            Process.Start(servicePath, allArgs);
            return ExitCodeSuccess;
          } catch (Exception e) {
            Trace.WriteLine($@"Failed to launch Service: {e.GetType().FullName}: {e.Message}.");
            // Any launch exception maps to exit code 6, and the dialog still prefers a failed
            // update's code over BB006.
            ShowErrorMessage(reportedErrorCode ?? ErrorCodeServiceLaunchFailed);
            return ExitCodeServiceLaunchFailed;
          }
        } finally {
          // Runs on every return inside the try, including the early 'anv' and error returns, so
          // the mutex is released before Environment.Exit.
          bootstrapperMutex.ReleaseMutex();
        }
      }
    }

    // Handles AbandonMutexException.
    private static bool TryAcquireMutex(Mutex mutex, int timeoutMs) {
      try {
        // WaitOne returns false after timeoutMs if another launcher still holds the mutex.
        return mutex.WaitOne(timeoutMs);
      } catch (AbandonedMutexException) {
        // AbandonedMutexException means the previous owner exited without releasing the mutex. The
        // wait still grants ownership, so true is returned and Run's finally must release it.
        Trace.WriteLine("Encountered abandoned mutex. Ownership acquired successfully.");
        return true;
      } catch (Exception ex) {
        Trace.WriteLine($"Unexpected exception while acquiring mutex: {ex}");
        // Any other exception is treated like a timeout, which Run reports as BB002.
        return false;
      }
    }

    // Creates the trace listsner.
    private static void InstallTraceListener() {
      // The log goes under the per-user local application data, in the same product-name folder
      // used for the registry and install paths.
      string logFilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Google", _productName.Value, "Bootstrapper.log");
      try {
        // CreateDirectory does nothing when the folder already exists.
        Directory.CreateDirectory(Path.GetDirectoryName(logFilePath));
        TextWriterTraceListener listener = new TextWriterTraceListener(logFilePath);
        // The 's' format writes a sortable timestamp, marking where each run begins in the log.
        listener.WriteLine($@"----- {DateTimeOffset.Now:s} -----");
        listener.Flush();
        Trace.Listeners.Add(listener);
        // AutoFlush writes each Trace line immediately, so entries are not lost when
        // Environment.Exit ends the process.
        Trace.AutoFlush = true;
      } catch {
        // Ignore failures; the bootstrapper can run without a log.
      }
    }

    // This code does not use Omaha, but does read the registry to verify
    // assumptions made about what this bootstrapper runs under.
    // - If this returns true, then everything is as expected and Play Games is installed.
    // - If this returns false, then Play Games is not installed nor this bootstrapper is
    //   running under Play Games.
    private static bool VerifyRunPreconditions(out string installFolder,
                                               out string omahaAppId,
                                               out string userName,
                                               out string applyNewVersionCommandLine) {
      // Every out parameter is assigned up front because each false return leaves early, and Run
      // reads these values only after a true result.
      installFolder = null;
      omahaAppId = null;
      userName = null;
      applyNewVersionCommandLine = null;
      // Opening the 64-bit view explicitly makes a 32-bit process read the same keys as a 64-bit
      // one.
      using (RegistryKey baseKey =
          RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)) {
        string subKeyName = $@"Software\Google\{_productName.Value}";
        using (RegistryKey key = baseKey.OpenSubKey(subKeyName)) {
          // (1) Make sure the install folder is correct.
          string installFolderValue = key?.GetValue("InstallFolder") as string;
          // A missing product key yields null through ?., so this check also covers an absent key.
          // The later uses of key without ?. rely on that.
          if (string.IsNullOrEmpty(installFolderValue)) {
            Trace.WriteLine("Prereq: Play Games not installed.");
            return false;
          }
          // Trailing separators are trimmed so that 'C:\Apps\X\' compares equal to 'C:\Apps\X',
          // the directory returned for this executable.
          installFolder = installFolderValue.TrimEnd(
            Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
          string exeDir = Path.GetDirectoryName(
            Assembly.GetExecutingAssembly().Location);
          if (string.IsNullOrEmpty(exeDir)) {
            Trace.WriteLine("Could not get exe directory.");
            return false;
          }

          // The comparison ignores case, and the launcher may run from either the default Program
          // Files location or the registered folder.
          bool isExeDirEqualToDefaultInstallFolder =
              exeDir.Equals(_defaultInstallFolder, StringComparison.InvariantCultureIgnoreCase);
          bool isExeDirEqualToInstallFolder =
              exeDir.Equals(installFolder, StringComparison.InvariantCultureIgnoreCase);
          if (!isExeDirEqualToDefaultInstallFolder && !isExeDirEqualToInstallFolder) {
            Trace.WriteLine("Prereq: Bootstrapper not running from "
                      + $@"{_defaultInstallFolder} or {installFolder},"
                      + $@" but {exeDir}.");
            return false;
          }

          // (2) Make sure HPE Play Games was registered with Omaha. If HPE Play Games
          // was not ever installed with Omaha, there isn't necessarily a need for this
          // bootstrapper.
          string appIdValue = key.GetValue("OmahaAppId") as string;
          // Without an updater app id there is neither a mutex name nor an updater command, so the
          // run stops here.
          if (string.IsNullOrEmpty(appIdValue)) {
            Trace.WriteLine("Prereq: Play Games not installed with Omaha.");
            return false;
          }
          omahaAppId = appIdValue;

          // (3) Retrieve the user name and the command line for the apply-new-version
          // command of HPE Play Games.
          // A missing UserName value leaves null, which Run treats as allowing any user.
          userName = key.GetValue("UserName") as string;

          // The WOW6432Node path, read through the 64-bit view, reaches the 32-bit registry area.
          // A missing client key fails the preconditions, but a missing command subkey or
          // CommandLine only leaves applyNewVersionCommandLine null and still returns true.
          using (RegistryKey clientKey = baseKey.OpenSubKey(
              $@"SOFTWARE\WOW6432Node\Google\Update\Clients\{omahaAppId}")) {
            if (clientKey == null) {
              Trace.WriteLine("Prereq: Omaha client key for Play Games not found.");
              return false;
            }
            using (RegistryKey applyNewVersionKey =
                clientKey.OpenSubKey(@"Commands\apply-new-version")) {
              string commandLineValue =
                  applyNewVersionKey?.GetValue("CommandLine") as string;
              if (!string.IsNullOrEmpty(commandLineValue)) {
                Trace.WriteLine("apply-new-version command line found:");
                Trace.WriteLine(commandLineValue);
                applyNewVersionCommandLine = commandLineValue;
              }
            }
          }
        } // key
      } // baseKey
      // Done collecting infomration.
      return true;
    }

    /// <summary>
    /// Blocks for at most 5 seconds and never throws. A PID that no longer exists makes
    /// GetProcessById throw, which is logged and treated as already exited.
    /// </summary>
    private static void WaitForProcessExit(int processId) {
      Trace.WriteLine($@"Waiting for PID {processId} to exit.");
      try {
        using (Process oldClient = Process.GetProcessById(processId)) {
          if (!oldClient.HasExited) {
            if (!oldClient.WaitForExit(WaitForProcessExitTimeoutMs)) {
              Trace.WriteLine($@"Timeout waiting for PID {processId} to exit; proceeding.");
            }
          }
        }
      } catch (Exception ex) {
        Trace.WriteLine($@"Failed to wait for PID {processId} to exit: "
                  + $@"{ex.GetType().FullName}: {ex.Message}.");
        Trace.WriteLine("Proceeding without wait.");
      }
    }

    // Returns true if there is a process with the executable path specified or false
    // if not or if there any errors.
    private static bool HasRunningProcess(string exePath) {
      // Without the file, no process can be running from that path, so the name lookup is skipped.
      if (!File.Exists(exePath)) {
        return false;
      }

      Process[] processes;
      try {
        // The lookup is by file name without extension, for example 'Service', which can match
        // unrelated processes; the MainModule path check below filters those out.
        processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exePath));
      } catch (Exception e) {
        Trace.WriteLine($@"Failed to GetProcessByName: {e.GetType().FullName}: {e.Message}.");
        return false;
      }

      bool existsProcessWithExePath = false;
      foreach (Process process in processes) {
        // Every Process is disposed, including those after a match, because the using wraps the
        // whole loop body.
        using (process) {
          if (!existsProcessWithExePath) {
            try {
              // MainModule can throw for processes this one cannot query. Such processes are
              // skipped and count as not running from exePath.
              existsProcessWithExePath = !process.HasExited
                      && exePath.Equals(process.MainModule.FileName, StringComparison.InvariantCultureIgnoreCase);
            } catch {
              // If there're errors while retrieving info from process, do nothing, just ignore
              // the process.
            }
          }
        }
      }
      return existsProcessWithExePath;
    }

    /// <summary>
    /// Returns true only when the updater reports the command complete, whatever its exit code;
    /// exitCode then holds the applicator's code and otherwise stays -1. Run checks exitCode for 0
    /// separately.
    /// </summary>
    private static bool ApplyNewVersionUsingOmaha(string omahaAppId, out int exitCode) {
      exitCode = -1;
      try {
        Trace.WriteLine("Creating Omaha COM objects for invoking apply-new-version.");
        // The runner is disposed on every return, including the returns from inside the loop.
        using (OmahaAppCommandRunner runner = OmahaAppCommandRunner.Create(
            omahaAppId, "apply-new-version")) {
          Trace.WriteLine("Invoking apply-new-version.");
          string commandExecutionUser = Environment.UserName;

          // The enumeration yields successive command states, and the loop ends at the first
          // Complete or Error.
          foreach (OmahaAppCommandState commandState in runner.ExecuteAndPollUntilDone(
              commandExecutionUser, Environment.GetFolderPath(
                  Environment.SpecialFolder.LocalApplicationData), null)) {
            switch (commandState.Status) {
              case OmahaAppCommandStatus.Complete:
                exitCode = (int)commandState.ExitCode;
                Trace.WriteLine($@"Omaha completed invoking Applicator apply-new-version. "
                          + $@"Exit code: {exitCode}.");
                Trace.WriteLine("----------------");
                // Each line of the applicator's output is indented by two spaces so it stands
                // apart in the log.
                Trace.WriteLine("Applicator log:\n  "
                          + commandState.Output.Replace("\n", "\n  "));
                Trace.WriteLine("----------------");
                return true;
              case OmahaAppCommandStatus.Error:
                Trace.WriteLine($@"Omaha encountered an error while running apply-new-version.");
                return false;
              case OmahaAppCommandStatus.Unknown:
              case OmahaAppCommandStatus.Init:
              case OmahaAppCommandStatus.Running:
                // Pending states wait 100 ms before the next state is taken. A status outside the
                // listed values moves on without sleeping.
                Thread.Sleep(100);
                continue;
            }
          }
          // Reached only if the enumeration ends before reporting Complete or Error.
          Trace.WriteLine($@"Error: enumeration of command state ended abnormally.");
          return false;
        }
      } catch (Exception e) {
        // Any COM or runner failure returns false with exitCode -1, which Run reports as BB007.
        Trace.WriteLine($@"Error with Omaha COM objects: {e}.");
        return false;
      }
    }

    // Splits a command line into the executable path and the remaining arguments.
    private static void QuickParseCommandLine(string cmdline, out string exePath,
                                              out string allArgs) {
      // A quoted path ends at the next quote. For example, '"C:\A B\x.exe" /bg wait' gives exePath
      // 'C:\A B\x.exe' and allArgs '/bg wait'.
      if (cmdline.StartsWith("\"")) {
        int pos = cmdline.IndexOf('"', 1);
        // Without a closing quote, the whole line, quote included, becomes exePath and there are
        // no arguments.
        if (pos == -1) {
          exePath = cmdline;
          allArgs = "";
        } else {
          exePath = cmdline.Substring(1, pos - 1);
          allArgs = cmdline.Substring(pos + 1).TrimStart(' ');
        }
      } else {
        // An unquoted path ends at the first space. For example, 'x.exe  a b' gives 'x.exe' and 'a
        // b' once the leading spaces are trimmed; quotes inside the arguments are kept as typed.
        int pos = cmdline.IndexOf(' ');
        if (pos == -1) {
          exePath = cmdline;
          allArgs = "";
        } else {
          exePath = cmdline.Substring(0, pos);
          allArgs = cmdline.Substring(pos + 1).TrimStart(' ');
        }
      }
    }

    /// <summary>
    /// The dialog is modal, so the caller, and with it the process exit, waits until the user
    /// closes it.
    /// </summary>
    private static void ShowErrorMessage(string errorCode) {
      // Don't show anything to the user in background installs.
      if (_isBackgroundActivation) {
        return;
      }

      // The resource text must contain the literal placeholder {ERROR_CODE}, and every occurrence
      // is replaced by the code, for example 'BB003'.
      MessageBox.Show(
          Resources.StartupErrorWithCodeText_v2025.Replace(
              "{ERROR_CODE}",
              errorCode),
          Resources.ApplicationName,
          MessageBoxButton.OK,
          MessageBoxImage.Error);
    }
  }
}
