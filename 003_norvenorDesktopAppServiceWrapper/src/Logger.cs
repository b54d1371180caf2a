/*
 * Gives the service wrapper three named NLog loggers, created once in the static constructor, and
 * a lookup that maps a name to one of them, with the debug logger as the fallback. The two archive
 * methods rename an existing crash log in a given directory to a timestamped file and report
 * success or failure through the debug logger. After that, a later process run writes a new crash
 * log under the original name.
 */
using System;
using System.IO;
using NLog;

namespace norvenor.DesktopApp.ServiceWrapper
{
    class Logger
    {
        /// <summary>
        /// Runs once before any member of the class is used, so all three properties are set before
        /// GetLogger can return them. The appName variable is set only after the loggers are
        /// fetched.
        /// </summary>
        static Logger()
        {
            LogManager.ReconfigExistingLoggers();

            DebugLogger = LogManager.GetLogger("debug");
            MiveroCrashLogger = LogManager.GetLogger("mivero_crash");
            SyncCrashLogger = LogManager.GetLogger("lanroren_crash");

            LogManager.Configuration.Variables["appName"] = "LandeVel";
        }

        public static NLog.Logger DebugLogger
        {
            get; private set;
        }

        public static NLog.Logger MiveroCrashLogger
        {
            get; private set;
        }

        public static NLog.Logger SyncCrashLogger
        {
            get; private set;
        }

        /// <summary>
        /// mivero_crash and lanroren_crash, in any letter case, select their crash loggers; every
        /// other name gets the debug logger.
        /// </summary>
        public static NLog.Logger GetLogger(String name)
        {
            // Both comparisons lower-case the name first, so MIVERO_CRASH also matches. A null
            // name throws here, because ToLower is called on it.
            if(name.ToLower() == "mivero_crash")
            {
                return MiveroCrashLogger;
            }
            if(name.ToLower() == "lanroren_crash")
            {
                return SyncCrashLogger;
            }
            return DebugLogger;
        }

        /// <summary>
        /// The empty name matches neither crash name, so this always returns DebugLogger.
        /// </summary>
        public static NLog.Logger GetLogger()
        {
            return GetLogger(String.Empty);
        }

        /// <summary>
        /// Archiving appends a timestamp to the seconds, e.g. mivero_crash-2024-01-31-235959.log; two
        /// archives in the same second make Move fail, which is logged and the original file is
        /// kept.
        /// </summary>
        public static void ArchiveMIVEROCrashLog(String logDir)
        {
            Logger.GetLogger().Info("Archiving crash log.");
            String miveroCrashLog = Path.Combine(logDir, "mivero_crash.log");
            if (File.Exists(miveroCrashLog))
            {
                // The target path joins logDir and the timestamped name with a literal backslash
                // rather than Path.Combine.
                String sNewLogFile = String.Format(@"{0}\mivero_crash-{1}.log",
                    logDir, DateTime.Now.ToString("yyyy-MM-dd-HHmmss"));
                try
                {
                    File.Move(miveroCrashLog, sNewLogFile);
                    Logger.GetLogger().Info("Archived mivero crash log: {0}.", sNewLogFile);
                }
                catch(Exception e)
                {
                    Logger.GetLogger().Error(e, "Error archiving mivero crash log.");
                }
            }
        }

        public static void ArchiveSyncCrashLog(String logDir)
        {
            // Does the same as ArchiveMIVEROCrashLog, but for lanroren_crash.log. If the file is
            // absent, nothing is moved and only the opening Info line is written.
            Logger.GetLogger().Info("Archiving lanroren crash log.");
            String lanroRenCrashLog = Path.Combine(logDir, "lanroren_crash.log");
            if (File.Exists(lanroRenCrashLog))
            {
                // Archived files keep the log's name, lanroren_crash, with a timestamp.
                String sNewLogFile = String.Format(@"{0}\lanroren_crash-{1}.log",
                    logDir, DateTime.Now.ToString("yyyy-MM-dd-HHmmss"));
                try
                {
                    File.Move(lanroRenCrashLog, sNewLogFile);
                    Logger.GetLogger().Info("Archived lanroren crash log: {0}.", sNewLogFile);
                }
                catch(Exception e)
                {
                    Logger.GetLogger().Error(e, "Error archiving lanroren crash log.");
                }
            }
        }

    }
}
