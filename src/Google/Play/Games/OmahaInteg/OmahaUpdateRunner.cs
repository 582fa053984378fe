/*
 * Polls an app's update from creation to a final state. A factory picks a new or installed app,
 * PollUntilDone yields state snapshots, and the caller drives progress through each snapshot's
 * Proceed before disposing the runner.
 */
using System;
using System.Collections.Generic;

namespace Google.Play.Games.OmahaInteg
{
    public class OmahaUpdateRunner : IDisposable
    {
        private readonly OmahaContainer _omahaContainer;

        private OmahaUpdateRunner(OmahaContainer omahaContainer)
        {
            _omahaContainer = omahaContainer;
        }

        public static OmahaUpdateRunner CreateForApp(string omahaAppId, string brand, string ap)
        {
            return new OmahaUpdateRunner(OmahaContainer.CreateForApp(omahaAppId, brand, ap));
        }

        public static OmahaUpdateRunner CreateForInstalledApp(string omahaAppId)
        {
            return new OmahaUpdateRunner(OmahaContainer.CreateForInstalledApp(omahaAppId));
        }

        /// <summary>
        /// Reads state in a tight loop and never advances on its own; without Proceed calls, an
        /// Init state keeps repeating. InstallComplete, NoUpdate or Error are yielded before it
        /// stops.
        /// </summary>
        public IEnumerable<OmahaUpdateState> PollUntilDone()
        {
            bool isDone = false;
            while (!isDone)
            {
                OmahaUpdateState state = _omahaContainer.ReadUpdateState();
                yield return state;

                OmahaUpdateStatus status = state.Status;
                isDone = (status == OmahaUpdateStatus.InstallComplete)
                      || (status == OmahaUpdateStatus.NoUpdate)
                      || (status == OmahaUpdateStatus.Error);
            }
        }

        public void Dispose()
        {
            _omahaContainer.Dispose();
        }
    }
}
