/*
 * Launches the solution's built executables from the test output folder, makes throwaway folders
 * and finds free loopback ports for the tests. Run and Start pick mono as the launcher when the
 * Mono runtime is loaded. The assembly attribute serialises all tests because they share
 * environment variables and the registry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

// Tests change process-wide state (environment variables, the registry): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace norvenor.DesktopApp.Tests
{
    /// <summary>Starts a built program of the solution as a user would, under the running runtime.</summary>
    static class Programs
    {
        public static string Dir => AppDomain.CurrentDomain.BaseDirectory;

        public static (int Code, string Output) Run(string exe, string args, string workDir = null, IDictionary<string, string> env = null)
        {
            using (var process = Start(exe, args, workDir, env))
            {
                // Standard output is read to the end before WaitForExit; waiting first could stall
                // once the child fills the pipe.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        public static Process Start(string exe, string args, string workDir = null, IDictionary<string, string> env = null, bool redirectInput = false)
        {
            var mono = Type.GetType("Mono.Runtime") != null;
            // Under Mono, "mono" is started with the quoted path of the exe as its first argument;
            // otherwise the exe runs directly.
            var info = new ProcessStartInfo(mono ? "mono" : Path.Combine(Dir, exe), (mono ? "\"" + Path.Combine(Dir, exe) + "\" " : "") + args)
            {
                // UseShellExecute must be false for the redirects and for the EnvironmentVariables
                // set below to take effect.
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = redirectInput,
                WorkingDirectory = workDir ?? Dir
            };
            // The given variables are added to or replace the inherited environment; everything
            // else passes through.
            if (env != null)
                foreach (var pair in env) info.EnvironmentVariables[pair.Key] = pair.Value;
            return Process.Start(info);
        }

        /// <summary>An exit code as the parent sees it: a Unix exit status keeps only the low 8 bits.</summary>
        public static int ExitCode(int code) => Environment.OSVersion.Platform == PlatformID.Unix ? code & 0xFF : code;

        public static string NewFolder()
        {
            // A 32-digit GUID keeps each folder unique under a shared norvenor-tests parent.
            var dir = Path.Combine(Path.GetTempPath(), "norvenor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port, which is read back and then
            // released for the caller to use.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
