/*
 * Runs Bootstrapper.exe end to end through Install and checks its exit code, its Bootstrapper.log
 * lines and the arguments that Service.exe records. The tests cover a plain launch, waiting on a
 * PID, /exit, the "anv" command, prerequisite and argument errors, and the update step that runs
 * before a launch. That update step is skipped for /exit, for a user the install doesn't allow and
 * for a service that is already running. Failed apply-new-version runs are expected to exit with
 * 7.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Bootstrapper.Tests
{
    // Each test starts Bootstrapper.exe under Mono from a temp install of its own.
    public class BootstrapperTests
    {
        [Fact]
        public void LaunchStartsTheServiceWithTheRawArguments()
        {
            using (var install = new Install())
            {
                // The service gets the arguments with quotes restored, so "with space" arrives as
                // one quoted argument.
                Assert.Equal(0, install.Start("first", "with space"));
                Assert.Equal("first \"with space\"", install.ServiceLine("first \"with space\""));
                Assert.Contains("Start Service first \"with space\".", install.Log);
            }
        }

        [Fact]
        public void WaitForAPidThenLaunch()
        {
            // The id of this test process is used as the PID to wait for.
            string pid = Process.GetCurrentProcess().Id.ToString();
            using (var install = new Install())
            {
                Assert.Equal(0, install.Start("wait", pid, "x"));
                Assert.Equal($"wait {pid} x", install.ServiceLine($"wait {pid} x"));
                Assert.Contains($"Waiting for PID {pid} to exit.", install.Log);
            }
        }

        [Fact]
        public void ExitWithoutServiceSucceeds()
        {
            using (var install = new Install())
            {
                // With Service.exe removed, /exit still returns 0 and starts nothing.
                File.Delete(install.ServicePath);
                Assert.Equal(0, install.Start("/exit"));
                Assert.True(install.NoServiceStarted());
            }
        }

        [Fact]
        public void ApplyNewVersionWithoutCommandFails()
        {
            using (var install = new Install())
            {
                // The default install has an empty command line, so "anv" has no command to run.
                Assert.Equal(7, install.Start("anv"));
                Assert.True(install.NoServiceStarted());
            }
        }

        // These end in the WPF error dialog, which Mono lacks, so only the log line is checked.
        [Fact]
        public void ErrorsAreLoggedAndStartNoService()
        {
            // With no stub install, the prerequisite check finds no app installed.
            using (var empty = new Install(register: false))
            {
                empty.StartFrom(Install.BuiltBootstrapper);
                Assert.Contains("Prereq: Play Games not installed.", empty.Log);
                Assert.True(empty.NoServiceStarted());
            }
            using (var install = new Install())
            {
                // Running the built exe from its build folder instead of the install folder fails
                // the location check.
                install.StartFrom(Install.BuiltBootstrapper);
                Assert.Contains($"Prereq: Bootstrapper not running from Google/HPE or {install.Folder},"
                    + $" but {Path.GetDirectoryName(Install.BuiltBootstrapper)}.", install.Log);
                // A negative PID is rejected for 'wait' before any service start.
                install.Start("wait", "-5");
                Assert.Contains("Invalid PID for 'wait': -5.", install.Log);
                Assert.True(install.NoServiceStarted());
            }
        }

        [Fact]
        public void ApplyNewVersionRunsTheCommand()
        {
            // %1 is replaced with the current user name, and the command's output is logged
            // indented under "Applicator log:".
            using (var install = new Install("/bin/sh -c \"echo applied %1\""))
            {
                Assert.Equal(0, install.Start("anv"));
                Assert.Contains("Applicator log:\n  applied " + Environment.UserName, install.Log);
                Assert.True(install.NoServiceStarted());
            }
            using (var install = new Install("/bin/sh -c \"exit 5\""))
            {
                Assert.Equal(7, install.Start("anv"));
                Assert.True(install.NoServiceStarted());
            }
        }

        [Fact]
        public void LaunchUpdatesFirstAndHandsOnTheResult()
        {
            // Success, exit code 5 and a program that cannot be started each add a different /ar
            // value to the "go" arguments, and the launch still returns 0 in every case.
            var cases = new[]
            {
                ("/bin/sh -c \"echo applied %1\"", "go /arBA000"),
                ("/bin/sh -c \"exit 5\"", "go /arBA005"),
                ("/nonexistent/applicator %1", "go /arBB007"),
            };
            foreach (var (commandLine, serviceLine) in cases)
            {
                using (var install = new Install(commandLine))
                {
                    Assert.Equal(0, install.Start("go"));
                    Assert.Equal(serviceLine, install.ServiceLine(serviceLine));
                }
            }
        }

        [Fact]
        public void UpdateIsSkippedForExitAnotherUserOrARunningService()
        {
            const string command = "/bin/sh -c \"echo applied\"";
            using (var install = new Install(command))
            {
                Assert.Equal(0, install.Start("/exit"));
                Assert.Equal("/exit", install.ServiceLine("/exit"));
                Assert.Contains("/exit specified, not applying new version.", install.Log);
                Assert.DoesNotContain("Invoking apply-new-version", install.Log);
            }
            // The user name given to the install script differs from the current user, so the
            // update is not allowed.
            using (var install = new Install(command, "someone else"))
            {
                Assert.Equal(0, install.Start("go"));
                Assert.Equal("go", install.ServiceLine("go"));
                Assert.Contains($"Current user {Environment.UserName} not allowed", install.Log);
                Assert.DoesNotContain("Invoking apply-new-version", install.Log);
            }
            using (var install = new Install(command))
            using (Process.Start(install.ServicePath, "running"))
            {
                // Waiting for the service's own line first makes sure it is running before the
                // bootstrapper checks.
                Assert.Equal("running", install.ServiceLine("running"));
                Assert.Equal(0, install.Start("go"));
                Assert.Equal("go", install.ServiceLine("go"));
                Assert.Contains("Service.exe is running, not applying new version.", install.Log);
                Assert.DoesNotContain("Invoking apply-new-version", install.Log);
            }
        }
    }
}
