/*
 * Drives OmahaUpdateRunner in this process for a fresh app id registered under the WOW6432Node
 * Clients key of HKLM, with UPDATE_VERSION set to 2.0. With no pv value, proceeding runs to
 * InstallComplete; canceling ends in Error; once pv is 2.0, the check reports NoUpdate; an
 * unregistered id throws COMException. Poll records the status of each state it gets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Google.Play.Games.OmahaInteg;
using Microsoft.Win32;
using Xunit;

namespace Bootstrapper.Tests
{
    // Runs in this process against the updater's stand-in, with the registry store that the test
    // command names.
    public class OmahaUpdateRunnerTests
    {
        [Fact]
        public void UpdateRunsToInstallCompleteNoUpdateOrIsCanceled()
        {
            string appId = "{" + Guid.NewGuid() + "}";
            string clientKey = $@"SOFTWARE\WOW6432Node\Google\Update\Clients\{appId}";
            using (RegistryKey machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                // Creating the client key is what registers the app for CreateForInstalledApp.
                machine.CreateSubKey(clientKey).Close();
            }
            Environment.SetEnvironmentVariable("UPDATE_VERSION", "2.0");
            var proceeded = new[]
            {
                OmahaUpdateStatus.Init, OmahaUpdateStatus.UpdateAvailable,
                OmahaUpdateStatus.ReadyToInstall, OmahaUpdateStatus.InstallComplete,
            };
            // Both factory methods, the one for an installed app and the one with brand and
            // cohort, pass through the same four statuses when each state is proceeded.
            Assert.Equal(proceeded, Poll(OmahaUpdateRunner.CreateForInstalledApp(appId), state => state.Proceed()));
            Assert.Equal(proceeded, Poll(OmahaUpdateRunner.CreateForApp(appId, "BRND", "cohort"), state => state.Proceed()));

            OmahaUpdateState last = null;
            Assert.Equal(
                new[] { OmahaUpdateStatus.Init, OmahaUpdateStatus.Error },
                Poll(OmahaUpdateRunner.CreateForInstalledApp(appId), state => { last = state; state.Cancel(); }));
            Assert.True(last.IsCanceled);

            using (RegistryKey machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey client = machine.OpenSubKey(clientKey, true))
            {
                client.SetValue("pv", "2.0");
            }
            Assert.Equal(
                new[] { OmahaUpdateStatus.Init, OmahaUpdateStatus.NoUpdate },
                Poll(OmahaUpdateRunner.CreateForInstalledApp(appId), state => state.Proceed()));

            Assert.Throws<COMException>(() => OmahaUpdateRunner.CreateForInstalledApp("{" + Guid.NewGuid() + "}"));
        }

        private static OmahaUpdateStatus[] Poll(OmahaUpdateRunner runner, Action<OmahaUpdateState> onState)
        {
            var statuses = new List<OmahaUpdateStatus>();
            using (runner)
            {
                // Take(10) caps the loop so a runner that never finishes can't hang the test; the
                // using block disposes the runner afterwards.
                foreach (OmahaUpdateState state in runner.PollUntilDone().Take(10))
                {
                    statuses.Add(state.Status);
                    onState(state);
                }
            }
            return statuses.ToArray();
        }
    }
}
