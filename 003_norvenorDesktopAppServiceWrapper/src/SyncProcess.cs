/*
 * Runs wdsync.exe as a hidden child process, passes its stdout and stderr to loggers, and
 * relaunches it whenever it exits unless it was stopped with force. Start is private, so the
 * process is launched through Restart, whose Stop(false) call re-arms RestartSyncIfFailed before
 * the new launch. The Exited handler calls Restart on a background thread. Stop detaches every
 * handler before signalling, so a deliberate stop does not trigger a relaunch.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using norvenor.DesktopApp.Common;
using System;

namespace norvenor.DesktopApp.ServiceWrapper
{
    class SyncProcess
    {
        private Process sync = null;
        private Job job;
        private static string SYNC_PROCESS
        {
            get
            {
                Assembly exeAssembly = Assembly.GetExecutingAssembly();
                return Path.Combine(Path.GetDirectoryName(exeAssembly.Location), "wdsync.exe");
            }
        }
        public static SyncConfig SYNC_CONFIG
        {
            get
            {
                return AppResources.GetSyncConfig();
            }
        }

        public bool RestartSyncIfFailed = true;

        public SyncProcess() { }

        /// <summary>
        /// UseShellExecute must be off and both streams redirected for BeginOutputReadLine and
        /// BeginErrorReadLine to work, and EnableRaisingEvents is what makes Exited fire. The reads
        /// start only after Start, and the new process is then added to a fresh Job by its handle.
        /// </summary>
        private void Start()
        {
            Logger.ArchiveSyncCrashLog(SYNC_CONFIG.LOG_DIR);
            string args = SYNC_CONFIG.GetCommandLineArgs();
            Logger.GetLogger().Info("Sync Service: Starting...");
            Logger.GetLogger().Debug("Sync arguments:{0}", args);
            sync = new Process();
            sync.StartInfo.FileName = SYNC_PROCESS;
            sync.StartInfo.Arguments = args;
            sync.StartInfo.UseShellExecute = false;
            sync.StartInfo.CreateNoWindow = true;
            sync.StartInfo.RedirectStandardError = true;
            sync.StartInfo.RedirectStandardOutput = true;
            sync.EnableRaisingEvents = true;
            sync.OutputDataReceived += new DataReceivedEventHandler(Sync_OutputDataReceived);
            sync.ErrorDataReceived += new DataReceivedEventHandler(Sync_ErrorDataReceived);
            sync.Exited += new System.EventHandler(Sync_Exited);
            sync.Start();
            sync.BeginOutputReadLine();
            sync.BeginErrorReadLine();
            job = new Job();
            job.AddProcess(sync.Handle);
            Logger.GetLogger().Info("Sync Service: Started.");
        }

        /// <summary>
        /// With force true, RestartSyncIfFailed stays false, so nothing relaunches; with force
        /// false, the flag is re-armed. The child gets a Ctrl+C signal, and then the Process and
        /// Job objects are closed. Errors are logged, not thrown. If no process has been started
        /// yet, only the flag changes.
        /// </summary>
        public void Stop(bool force)
        {
            RestartSyncIfFailed = !force;
            try
            {
                if (sync != null)
                {
                    Logger.GetLogger().Info("Sync Service: Stopping...");
                    sync.OutputDataReceived -= new DataReceivedEventHandler(Sync_OutputDataReceived);
                    sync.ErrorDataReceived -= new DataReceivedEventHandler(Sync_ErrorDataReceived);
                    sync.Exited -= new System.EventHandler(Sync_Exited);
                    NativeMethods.SendCtrlCSignal(sync);
                    sync.Close();
                    job.Close();
                    Logger.GetLogger().Info("Sync Service: Stopped.");
                }
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Error(ex, "Error Stopping Sync Service...");
            }
        }

        public void Stop()
        {
            Stop(false);
        }

        public void Restart()
        {
            Stop();
            Start();
        }

        /// <summary>
        /// Runs only for an exit that Stop did not cause, since Stop removes this handler first.
        /// When RestartSyncIfFailed is true, the sync engine is relaunched at once.
        /// </summary>
        private void Sync_Exited(object sender, System.EventArgs e)
        {
            if (RestartSyncIfFailed)
            {
                Logger.GetLogger().Info("Sync Service was closed. Restarting it now...");
                Restart();
            }
        }

        private void Sync_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                // A null line marks the end of the redirected stream and is not logged.
                if (e.Data == null)
                {
                    return;
                }
                // stderr goes to its own crash log, lanroren_crash.log, which Start archives before
                // each launch.
                Logger.GetLogger("lanroren_crash").Info(e.Data);
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Error(ex, "Error writing to wdsync crash log file.");
            }
        }

        private void Sync_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                Logger.GetLogger("wdsync").Debug(e.Data);
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Error(ex, "Error writing to wdsync log file.");
            }
        }
    }
}
