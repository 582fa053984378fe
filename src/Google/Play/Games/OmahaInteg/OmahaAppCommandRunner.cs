/*
 * Runs a named command of an installed app and streams its state. Create builds the container for
 * that app and command, one ExecuteAndPollUntilDone enumeration starts and tracks the run, and
 * Dispose releases the COM objects the container holds.
 */
using System;
using System.Collections.Generic;

namespace Google.Play.Games.OmahaInteg
{
    public class OmahaAppCommandRunner : IDisposable
    {
        private readonly OmahaContainer _omahaContainer;

        private OmahaAppCommandRunner(OmahaContainer omahaContainer)
        {
            _omahaContainer = omahaContainer;
        }

        public static OmahaAppCommandRunner Create(string omahaAppId, string commandName)
        {
            return new OmahaAppCommandRunner(
                OmahaContainer.CreateForInstalledApp(omahaAppId, commandName));
        }

        /// <summary>
        /// As an iterator, nothing runs (not even Execute) until enumeration begins; each step
        /// reads the status once with no delay, and the Complete or Error state is yielded before
        /// the loop ends.
        /// </summary>
        public IEnumerable<OmahaAppCommandState> ExecuteAndPollUntilDone(
            object arg1 = null, object arg2 = null, object arg3 = null)
        {
            _omahaContainer.Execute(arg1, arg2, arg3);

            bool isDone = false;
            while (!isDone)
            {
                OmahaAppCommandState state = _omahaContainer.ReadAppCommandState();
                yield return state;

                OmahaAppCommandStatus status = state.Status;
                isDone = status == OmahaAppCommandStatus.Complete ||
                    status == OmahaAppCommandStatus.Error;
            }
        }

        public void Dispose()
        {
            _omahaContainer.Dispose();
        }
    }
}
