/*
 * Sets up a throwaway install for end-to-end tests: a unique temp folder, laid out by the
 * stubs/install bash script from the folder, app id, command line and user name. Every program is
 * run with MONO_REGISTRY_PATH and XDG_DATA_HOME pointing inside that folder, so each install keeps
 * its own registry writes and Bootstrapper.log. Tests start the bootstrapper, then read the log or
 * poll Service.log, and Dispose deletes the whole temp tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Bootstrapper.Tests
{
    // A temp install laid out by the installer stand-in, with its own registry store and log
    // folder, whose Bootstrapper.exe runs under Mono as a user would start it.
    internal sealed class Install : IDisposable
    {
        /// <summary>
        /// Found by walking up from the test's base directory; see FindRoot.
        /// </summary>
        internal static readonly string Root = FindRoot();
        internal static readonly string BuiltBootstrapper =
            Path.Combine(Root, "src", "bin", "Debug", "net48", "Bootstrapper.exe");

        /// <summary>
        /// The name contains spaces, so every path that goes on a command line depends on the
        /// quoting in Run.
        /// </summary>
        private readonly string _temp =
            Path.Combine(Path.GetTempPath(), "bootstrapper test " + Guid.NewGuid().ToString("N"));

        internal Install(string commandLine = "", string userName = "", bool register = true)
        {
            Directory.CreateDirectory(_temp);
            // Without registration the folder stays empty, which is the "not installed" case.
            if (register)
            {
                int exitCode = Run("bash", Path.Combine(Root, "stubs", "install"), Folder, AppId, commandLine, userName);
                // The script's stderr becomes the failure message.
                Assert.True(exitCode == 0, Output);
            }
        }

        // What the last program run printed to stderr.
        internal string Output { get; private set; }

        /// <summary>
        /// A fresh, braced, upper-case GUID for each install.
        /// </summary>
        internal string AppId { get; } = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
        internal string Folder => Path.Combine(_temp, "install folder");
        internal string ServicePath => Path.Combine(Folder, "current", "service", "Service.exe");
        private string ServiceLog => Path.Combine(Folder, "current", "service", "Service.log");

        internal string Log
        {
            get
            {
                // The path follows the XDG_DATA_HOME that Run sets; a missing file reads as empty,
                // so Contains checks fail instead of throwing.
                string path = Path.Combine(_temp, "data", "Google", "HPE", "Bootstrapper.log");
                return File.Exists(path) ? File.ReadAllText(path) : "";
            }
        }

        internal int Start(params string[] args)
        {
            return StartFrom(Path.Combine(Folder, "Bootstrapper.exe"), args);
        }

        internal int StartFrom(string bootstrapper, params string[] args)
        {
            return Run("mono", new[] { bootstrapper }.Concat(args).ToArray());
        }

        // The line Service.exe wrote for the run that got these arguments, waited for, or null.
        internal string ServiceLine(string arguments)
        {
            // Polls 50 times at 100 ms, about 5 s, for an exact line; on a timeout it returns the
            // whole log so Assert.Equal shows what was written.
            for (int i = 0; i < 50; i++)
            {
                if (File.Exists(ServiceLog) && File.ReadAllLines(ServiceLog).Contains(arguments))
                {
                    return arguments;
                }
                Thread.Sleep(100);
            }
            return File.Exists(ServiceLog) ? File.ReadAllText(ServiceLog) : null;
        }

        // True when no Service.exe was started: the launcher logged no start, and the service wrote
        // nothing.
        internal bool NoServiceStarted()
        {
            // Gives a late start 300 ms to show up before its absence is checked.
            Thread.Sleep(300);
            return !Log.Contains("Start Service") && !File.Exists(ServiceLog);
        }

        private int Run(string program, params string[] args)
        {
            var startInfo = new ProcessStartInfo(
                program, string.Join(" ", args.Select(a => "\"" + a.Replace("\"", "\\\"") + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_temp, "registry");
            startInfo.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(_temp, "data");
            using (Process process = Process.Start(startInfo))
            {
                // stderr is read asynchronously while stdout is drained, so neither full pipe can
                // block the child.
                var error = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                // A 60 s limit fails the test instead of hanging it.
                Assert.True(process.WaitForExit(60000));
                Output = error.Result;
                return process.ExitCode;
            }
        }

        private static string FindRoot()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs parent folders until one holds "stubs"; TrimEnd makes GetDirectoryName go up
            // one level instead of just dropping a trailing separator.
            while (!Directory.Exists(Path.Combine(folder, "stubs")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            return folder;
        }

        public void Dispose()
        {
            Directory.Delete(_temp, true);
        }
    }
}
