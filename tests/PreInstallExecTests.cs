/*
 * Runs PreInstallExec.exe in a fresh working folder that holds two driver leftovers and one
 * unrelated file, with PendingFileRenameOperations set under the Session Manager key. A pending
 * delete of a cbfs driver should make it ask for a restart and keep every file. Other pending
 * entries should let it delete the two driver leftovers while other.dll_ stays.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace norvenor.DesktopApp.Tests
{
    /// <summary>
    /// Under Mono the registry lives in files and the system folder is empty, so the driver names
    /// resolve against the working folder.
    /// </summary>
    public class PreInstallExecTests
    {
        const string SessionManager = @"SYSTEM\CurrentControlSet\Control\Session Manager";
        /// <summary>
        /// Under Mono the backslash is part of the file name, so no drivers subfolder has to exist.
        /// </summary>
        static readonly string[] Drivers = { "drivers\\wdfsconnect2017.sys_", "cbfsNetRdr6.dll_" };

        static (int Code, string Folder) RunWithPendingOperations(params string[] pending)
        {
            var folder = Programs.NewFolder();
            foreach (var driver in Drivers) File.WriteAllText(Path.Combine(folder, driver), "");
            File.WriteAllText(Path.Combine(folder, "other.dll_"), "");
            // The value is a multi-string of source and destination pairs, and an empty
            // destination marks a delete.
            using (var key = Registry.LocalMachine.CreateSubKey(SessionManager))
                key.SetValue("PendingFileRenameOperations", pending, RegistryValueKind.MultiString);
            try
            {
                return (Programs.Run("PreInstallExec.exe", "", folder).Code, folder);
            }
            finally
            {
                // The value is removed even when the run fails, so that the next test sees only
                // its own entries; false keeps DeleteValue from throwing if it is already gone.
                using (var key = Registry.LocalMachine.CreateSubKey(SessionManager))
                    key.DeleteValue("PendingFileRenameOperations", false);
            }
        }

        [Fact]
        public void PendingDriverDeleteAsksForRestartAndDeletesNothing()
        {
            var result = RunWithPendingOperations(@"\??\C:\Windows\system32\drivers\cbfs6.sys", "");

            // The restart exit code goes through ExitCode because Unix keeps only its low 8 bits.
            Assert.Equal(Programs.ExitCode(3011), result.Code);
            foreach (var driver in Drivers) Assert.True(File.Exists(Path.Combine(result.Folder, driver)));
        }

        [Fact]
        public void WithoutPendingDriverTheLeftoverDriversAreDeleted()
        {
            var result = RunWithPendingOperations(@"\??\C:\Temp\other.tmp", "", @"\??\C:\Windows\system32\drivers\other.sys", "");

            Assert.Equal(0, result.Code);
            foreach (var driver in Drivers) Assert.False(File.Exists(Path.Combine(result.Folder, driver)));
            Assert.True(File.Exists(Path.Combine(result.Folder, "other.dll_")));
        }
    }
}
