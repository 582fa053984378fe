/*
 * Holds the GoogleUpdate3Lib COM objects for one app and turns them into update and command state
 * snapshots. ReadUpdateState maps the app's current state to a status, attaches the single next
 * step (check, download or install) and a cancel delegate, and releases the state object it read.
 * Each step is guarded by its own flag, so a container issues each call at most once. Execute and
 * ReadAppCommandState drive an app command the same polled way, and Dispose releases every held
 * object.
 */
using System;
using System.Runtime.InteropServices;
using GoogleUpdate3Lib;

namespace Google.Play.Games.OmahaInteg
{
    // OmahaContainer houses a collection of interfaces necessary to command Omaha to perform
    // an operation on an app.
    internal partial class OmahaContainer : IDisposable
    {
        /// <summary>
        /// These are owned by this instance and released together in Dispose, so they must not be
        /// used after disposal.
        /// </summary>
        private readonly IGoogleUpdate3Web _googleUpdate3Object;
        private readonly IAppBundleWeb _appBundleObject;
        private readonly IAppWeb _appObject;
        private readonly IAppCommandWeb _appCommandObject;

        private OmahaContainer(
            IGoogleUpdate3Web googleUpdate3Object,
            IAppBundleWeb appBundleObject,
            IAppWeb appObject,
            IAppCommandWeb appCommandObject)
        {
            _googleUpdate3Object = googleUpdate3Object;
            _appBundleObject = appBundleObject;
            _appObject = appObject;
            _appCommandObject = appCommandObject;
        }

        /// <summary>
        /// Targets an app already installed, optionally with a command to run; CreateForApp instead
        /// passes brand and ap for an app being set up.
        /// </summary>
        internal static OmahaContainer CreateForInstalledApp(string omahaAppId, string commandName = null)
        {
            return Create(appBundleObject => appBundleObject.createInstalledApp(omahaAppId), commandName);
        }

        internal static OmahaContainer CreateForApp(string omahaAppId, string brand, string ap)
        {
            // We always set the language to en for English.
            return Create(appBundleObject => appBundleObject.createApp(omahaAppId, brand, "en", ap));
        }

        /// <summary>
        /// Each call reads a fresh state object; the delegates in the returned snapshot act on this
        /// container's bundle, so they stay valid only until Dispose.
        /// </summary>
        internal OmahaUpdateState ReadUpdateState()
        {
            ICurrentState currentState = null;
            try
            {
                currentState = (ICurrentState)_appObject.currentState;
                int rawStatus = currentState.stateValue;
                OmahaUpdateStatus status =
                    Enum.IsDefined(typeof(OmahaUpdateStatus), rawStatus)
                        ? (OmahaUpdateStatus)rawStatus
                        : OmahaUpdateStatus.Unknown;
                // Only Init, UpdateAvailable and ReadyToInstall have a next step; during
                // Downloading or Installing, Proceed does nothing and returns false.
                Func<bool> proceedAction;
                switch (status)
                {
                    case OmahaUpdateStatus.Init:
                        proceedAction = CallCheckForUpdate;
                        break;
                    case OmahaUpdateStatus.UpdateAvailable:
                        proceedAction = CallDownload;
                        break;
                    case OmahaUpdateStatus.ReadyToInstall:
                        proceedAction = CallInstall;
                        break;
                    default:
                        proceedAction = null;
                        break;
                }
                // Terminal or unrecognised statuses, such as NoUpdate, Error or Unknown, get no
                // cancel delegate, so Cancel on them is a no-op.
                Action cancelAction;
                switch (status)
                {
                    case OmahaUpdateStatus.Init:
                    case OmahaUpdateStatus.UpdateAvailable:
                    case OmahaUpdateStatus.Downloading:
                    case OmahaUpdateStatus.DownloadComplete:
                    case OmahaUpdateStatus.Installing:
                    case OmahaUpdateStatus.ReadyToInstall:
                    case OmahaUpdateStatus.InstallComplete:
                        cancelAction = _appBundleObject.cancel;
                        break;
                    default:
                        cancelAction = null;
                        break;
                }
                // IsCanceled is reported only for Error, so a cancel flag seen with any other
                // status reads as false.
                return new OmahaUpdateState(
                    status,
                    proceedAction,
                    cancelAction,
                    currentState.availableVersion,
                    currentState.bytesDownloaded,
                    currentState.totalBytesToDownload,
                    currentState.downloadTimeRemainingMs,
                    currentState.installProgress,
                    currentState.installerResultCode,
                    currentState.completionMessage,
                    GetInformativeErrorCode(currentState.errorCode, currentState.extraCode1),
                    status == OmahaUpdateStatus.Error && currentState.isCanceled);
            }
            finally
            {
                // currentState stays null if the read or cast throws, which is why the release
                // helper accepts null.
                ReleaseComObject(currentState);
            }
        }

        /// <summary>
        /// Each flag is set before its COM call, so if the call throws, a later Proceed returns
        /// false instead of retrying.
        /// </summary>
        private bool _checkForUpdateCalled;

        private bool CallCheckForUpdate()
        {
            if (_checkForUpdateCalled)
            {
                return false;
            }
            // Avoids a multithreading race in Omaha's DownloadCore::ReadyToCheckForUpdate
            _checkForUpdateCalled = true;
            _appBundleObject.checkForUpdate();
            return true;
        }

        private bool _downloadCalled;

        private bool CallDownload()
        {
            if (_downloadCalled)
            {
                return false;
            }
            // Avoids a multithreading race in Omaha's DownloadCore::ReadyToDownload
            _downloadCalled = true;
            _appBundleObject.download();
            return true;
        }

        private bool _installCalled;

        private bool CallInstall()
        {
            if (_installCalled)
            {
                return false;
            }
            // Avoids a multithreading race in Omaha's DownloadCore::ReadyToInstall
            _installCalled = true;
            _appBundleObject.install();
            return true;
        }

        internal OmahaAppCommandState ReadAppCommandState()
        {
            // Status, exit code and output come from three separate property reads on the command
            // object.
            uint rawStatus = _appCommandObject.status;
            OmahaAppCommandStatus status;
            // Following the Omaha pattern for Accept out of bounds and return Unknown.
            if (Enum.IsDefined(typeof(OmahaAppCommandStatus), rawStatus))
            {
                status = (OmahaAppCommandStatus)rawStatus;
            }
            else
            {
                status = OmahaAppCommandStatus.Unknown;
            }
            return new OmahaAppCommandState(
                status,
                _appCommandObject.exitCode,
                _appCommandObject.output);
        }

        internal void Execute(object arg1, object arg2, object arg3)
        {
            // The COM execute method takes nine optional arguments; Type.Missing marks the last
            // six as omitted.
            _appCommandObject.execute(arg1, arg2, arg3,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
        }

        public void Dispose()
        {
            // Released child first (command, app, bundle) and the top-level update object last.
            ReleaseComObject(_appCommandObject);
            ReleaseComObject(_appObject);
            ReleaseComObject(_appBundleObject);
            ReleaseComObject(_googleUpdate3Object);
        }

        private static void ReleaseComObject(object o)
        {
            // Null is skipped because a snapshot read may throw before its state object is
            // assigned.
            if (o != null) Marshal.ReleaseComObject(o);
        }

        private static void CheckNotNull(object o, string messageIfNull)
        {
            if (o == null) throw new InvalidOperationException(messageIfNull);
        }

        // Unfortunately, Omaha often returns ambiguous top-level error codes (particularly 0x80040801).
        // In those cases, the underlying error code can be gleaned from extraCode1 (previously known
        // as lasterror).
        //
        // If extraCode1 doesn't tell us anything interesting, then we'll return the errorCode instead.
        private static int GetInformativeErrorCode(int errorCode, int extraCode)
        {
            // Example: errorCode -2147219198 with extraCode 404 returns 404; with extraCode 0 or
            // 12029, outside 100 to 599, it returns -2147219198.
            const int minimumHttpStatusCode = 100; // 1xx codes are control
            const int maximumHttpStatusCode = 599; // 5xx codes are server error - although a proxy may give a 5xx result.
            const int nonHttpErrorCodeValue = 0;

            // If extraCode == 0,  then it's some error other than HTTP wire protocol.
            // OR the extra code is not an HTTPCode then we return the top level.
            if ((extraCode >= minimumHttpStatusCode && extraCode <= maximumHttpStatusCode)
                && extraCode != nonHttpErrorCodeValue)
            {
                return extraCode;
            }
            else
            {
                return errorCode;
            }
        }
    }
}
