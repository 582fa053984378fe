/*
 * Immutable snapshot of one update state read: status, download and install progress, result codes
 * and error details. It also carries the one next step and cancel delegate chosen for that status,
 * which act on the live update, not on this snapshot.
 */
using System;

namespace Google.Play.Games.OmahaInteg
{
    public class OmahaUpdateState
    {
        internal OmahaUpdateState(
            OmahaUpdateStatus status,
            Func<bool> proceedAction,
            Action cancelAction,
            string availableVersion,
            uint bytesDownloaded,
            uint totalBytesToDownload,
            int downloadTimeRemainingMs,
            int installProgress,
            int installerResultCode,
            string installerCompletionMessage,
            int errorCode,
            bool isCanceled)
        {
            Status = status;
            ProceedAction = proceedAction;
            CancelAction = cancelAction;
            AvailableVersion = availableVersion;
            BytesDownloaded = bytesDownloaded;
            TotalBytesToDownload = totalBytesToDownload;
            DownloadTimeRemainingMs = downloadTimeRemainingMs;
            InstallProgress = installProgress;
            InstallerResultCode = installerResultCode;
            InstallerCompletionMessage = installerCompletionMessage;
            ErrorCode = errorCode;
            IsCanceled = isCanceled;
        }

        public OmahaUpdateStatus Status { get; }

        /// <summary>
        /// Returns false when the status has no next step or that step was already started by the
        /// same container.
        /// </summary>
        public bool Proceed()
        {
            return ProceedAction?.Invoke() ?? false;
        }

        internal Func<bool> ProceedAction { get; }

        /// <summary>
        /// Does nothing when the status offers no cancel delegate.
        /// </summary>
        public void Cancel()
        {
            CancelAction?.Invoke();
        }

        internal Action CancelAction { get; }

        public string AvailableVersion { get; }

        public uint BytesDownloaded { get; }

        public uint TotalBytesToDownload { get; }

        public int DownloadTimeRemainingMs { get; }

        public int InstallProgress { get; }

        public int InstallerResultCode { get; }

        public string InstallerCompletionMessage { get; }

        /// <summary>
        /// Holds the extra code in place of the top-level code when the extra code lies between 100
        /// and 599.
        /// </summary>
        public int ErrorCode { get; }

        public bool IsCanceled { get; }
    }
}
