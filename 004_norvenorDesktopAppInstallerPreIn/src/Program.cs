using System;
using Microsoft.Win32;
using System.IO;

namespace norvenor.DesktopApp.Installer.PreInstallExec
{
    class Program
    {
        /// <summary>
        /// 3011 is the Windows Installer code for "restart required"; the caller treats it as a
        /// request to reboot.
        /// </summary>
        enum ExitCode
        {
            /// <summary>
            ///     Success.
            /// </summary>
            Success = 0,
            /// <summary>
            ///     The uninstaller has been unable to remove all features.
            ///     A restart is required.
            /// </summary>
            Restart = 3011,
        }

        static int Main(string[] args)
        {
            // The restart check must run first, so files the system still plans to delete at
            // reboot are not touched here.
            if (HasPendingDeleteCBFSDriver())
            {
                // need to restart PC for the last time to remove the outstanding CBFS driver 
                return (int)ExitCode.Restart;
            }

            // removed undeleted CBFS drivers when no remove outstanding CBFS driver is found
            CleanUndeletedCBFSDrivers();

            // successfully cleaned. Nothing else to do.
            return (int)ExitCode.Success;
        }

        /// <summary>
        /// Check if any CBFS driver in pending delete 
        /// </summary>
        /// <returns>bool</returns>
        static bool HasPendingDeleteCBFSDriver()
        {
            // defualt to no
            bool hasPendingDeleteDriver = false;

            // Any failure, such as a missing key or a value that is not a multi-string, is logged
            // and treated as "no pending driver", so the installer goes ahead.
            try
            {
                // Reads the control set in use. The key is opened read-only, and its Name (the full
                // HKEY_LOCAL_MACHINE path) is passed to Registry.GetValue below.
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager", false);
                
                // get PendingFileRenameOperations all value list 
                string[] pendingDeleteFileOperations = (string[])Registry.GetValue(regKey.Name, "PendingFileRenameOperations", new string[] { "none" });

                // loop through all value list check if wdfs or cbfs existed 
                for (int i = 0; i < pendingDeleteFileOperations.Length; i++)
                {
                    // Matching ignores case, as Windows paths do. Each source and target path is
                    // a separate array entry, so either one matches.
                    if (pendingDeleteFileOperations[i].IndexOf(@"\wdfs", StringComparison.OrdinalIgnoreCase) >= 0
                        || pendingDeleteFileOperations[i].IndexOf(@"\cbfs", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // found it and get out of the loop
                        hasPendingDeleteDriver = true;
                        break;
                    }
                }

                // flush and close registry
                regKey.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // when nothing was found or there is an exception, this returns no
            return hasPendingDeleteDriver;
        }
 
        /// <summary>
        /// Clean up undeleted CBFS drivers when no pending CBFS driver found.
        /// </summary>
        static void CleanUndeletedCBFSDrivers()
        {
            // dreiver list that needs to remove 
            string[] driverFileNames = {"drivers\\wdfsconnect2017.sys_", "WDFSConnectNetRdr2017.dll_",
                "WDFSConnectMntNtf2017.dll_", "drivers\\cbfs6.sys_", "cbfsNetRdr6.dll_", "cbfsMntNtf6.dll_"};

            // get system32 path 
            string system32Folder = Environment.GetFolderPath(Environment.SpecialFolder.System);

            // remove the driver one by one if exists 
            foreach (string driverFileName in driverFileNames)
            {
                // format full path 
                string driverFile = Path.Combine(system32Folder, driverFileName);

                // remove driver from syste32 when it exists
                if (File.Exists(driverFile))
                {
                    // Each file is deleted on its own, so a locked or protected file is logged and
                    // the rest are still tried. The method never throws.
                    try
                    {
                        // get ride of the driver
                        File.Delete(driverFile);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }
        }
    }
}
