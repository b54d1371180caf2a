/*
 * Tests the desktop app's service wrapper in process: settings loading and overrides, helper
 * command lines, logger lookup and crash-log archiving, sign-in through MIVEROProcess against a
 * Mivero service on loopback, and the device watcher's lock. The constructor gives each test a
 * fresh XDG_CONFIG_HOME and reloads the configurations, and Dispose puts back the earlier value.
 * Static state (events, loggers, loaded settings) is shared, so handlers are removed and override
 * files deleted in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using norvenor.DesktopApp.ServiceWrapper;
using Stubs;
using Xunit;

namespace norvenor.DesktopApp.Tests
{
    /// <summary>
    /// The parts of the desktop app that run under Mono. ApplicationData follows XDG_CONFIG_HOME
    /// there, so each test gets its own.
    /// </summary>
    public class ServiceWrapperTests : IDisposable
    {
        /// <summary>
        /// Captured by a field initializer, which runs before the constructor changes the variable,
        /// so Dispose can restore it.
        /// </summary>
        readonly string previousConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        readonly string config = Programs.NewFolder();

        public ServiceWrapperTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            // Reloading after the variable changes makes the data paths follow the new
            // ApplicationData folder.
            AppResources.LoadConfigurations();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previousConfig);
        }

        [Fact]
        public void SettingsLoadFromTheEmbeddedFilesUnlessAFileLiesBesideTheApp()
        {
            Assert.Equal("prod", AppResources.GetMIVEROConfig().ENV);
            Assert.Equal("prod", AppResources.GetSyncConfig().ENV);
            Assert.StartsWith("https://", AppResources.GetAuthConfig().URL);
            Assert.NotEmpty(AppResources.GetAuthConfig().CLIENT_ID);

            // An auth.config beside the AppResources assembly takes the place of the embedded auth
            // settings only; the MIVERO settings stay embedded.
            var beside = Path.Combine(Path.GetDirectoryName(typeof(AppResources).Assembly.Location), "auth.config");
            File.WriteAllText(beside, "<auth><baseUrl>http://127.0.0.1:1</baseUrl><tokenUrl>token</tokenUrl><clientId>c</clientId></auth>");
            try
            {
                AppResources.LoadConfigurations();
                Assert.Equal("http://127.0.0.1:1/token", AppResources.GetAuthConfig().URL);
                Assert.Equal("prod", AppResources.GetMIVEROConfig().ENV);
            }
            finally
            {
                // Deleted in finally, so later loads get the embedded auth file again.
                File.Delete(beside);
            }
        }

        [Fact]
        public void HelperCommandLinesFollowTheSettings()
        {
            // With USE_DOKAN set, -useWebdav is left out even though USE_WEBDAV is true.
            var mivero = new MIVEROConfig { ENV = "qa1", USE_DOKAN = true, USE_WEBDAV = true, USE_WDAUTH = true, LOGGING = "debug" };
            Assert.Equal("-dataDir \"" + mivero.DATA_DIR + "\" -env qa1 -useDokan -useWDAuth -logging debug -locale " + mivero.LOCALE,
                mivero.GetCommandLineArgs());
            mivero = new MIVEROConfig { USE_WEBDAV = true };
            // With ENV and LOGGING unset, both flags are dropped, which leaves two spaces before
            // -locale.
            Assert.Equal("-dataDir \"" + mivero.DATA_DIR + "\" -useWebdav  -locale " + mivero.LOCALE, mivero.GetCommandLineArgs());

            var sync = new SyncConfig { ENV = "q\"a", LOGGING = "de\"bug" };
            // Quotes inside SyncConfig values are stripped and each value is wrapped in quotes:
            // q"a becomes "qa".
            Assert.Equal("-dataDir \"" + sync.DATA_DIR + "\" -env \"qa\" -logging \"debug\"", sync.GetCommandLineArgs());
        }

        [Fact]
        public void SyncCrashLogHasItsOwnLoggerAndIsArchivedUnderItsName()
        {
            Assert.Same(Logger.SyncCrashLogger, Logger.GetLogger("lanroren_crash"));
            Assert.Same(Logger.MiveroCrashLogger, Logger.GetLogger("MIVERO_CRASH"));
            Assert.Same(Logger.DebugLogger, Logger.GetLogger("wdsync"));

            // The log folder sits inside a fresh parent, so the search of the parent below can
            // find only this archive.
            var logDir = Path.Combine(Programs.NewFolder(), "log");
            Directory.CreateDirectory(logDir);
            File.WriteAllText(Path.Combine(logDir, "lanroren_crash.log"), "crash");
            Logger.ArchiveSyncCrashLog(logDir);

            Assert.False(File.Exists(Path.Combine(logDir, "lanroren_crash.log")));
            // The archive path is written with a backslash, a literal file name under Mono.
            var archived = Directory.GetFiles(logDir).Concat(Directory.GetFiles(Path.GetDirectoryName(logDir))).Single();
            // Expected name: lanroren_crash, a dash, the date as yyyy-MM-dd, a dash, and six time
            // digits.
            Assert.Matches(@"[\\/]lanroren_crash-\d{4}-\d\d-\d\d-\d{6}\.log$", archived);
            Assert.Equal("crash", File.ReadAllText(archived));
        }

        [Fact]
        public void UserSignsInAndOutThroughMivero()
        {
            int logins = 0, logouts = 0;
            norvenor.DesktopApp.ServiceWrapper.Delegates.Handlers.UserLoginEventHandler onLogin = () => logins++;
            norvenor.DesktopApp.ServiceWrapper.Delegates.Handlers.UserLogoutEventHandler onLogout = () => logouts++;
            // These events are static, so the counters are detached in finally to keep later tests
            // from changing them.
            MIVEROProcess.OnUserLogin += onLogin;
            MIVEROProcess.OnUserLogout += onLogout;
            try
            {
                // Mivero gets MIVEROProcess's own data folder, so the httpPort.json it writes
                // there is the one MIVEROProcess reads.
                using (var mivero = new Mivero(MIVEROProcess.MIVERO_CONFIG.DATA_DIR))
                {
                    // With nobody signed in, the status call comes back as 401.
                    var status = Wait(MIVEROProcess.MIVERO_UserLoginStatus());
                    Assert.Equal(401, status.StatusCode);

                    // The +, / and = in the token must survive the query string that Mivero reads
                    // it from, which the AccessToken check below confirms.
                    Assert.Equal(200, Wait(MIVEROProcess.MIVERO_Login("eyJh+bGc/i==", "refresh")).StatusCode);
                    Assert.Equal(1, logins);
                    Assert.Equal("eyJh+bGc/i==", mivero.AccessToken);
                    status = Wait(MIVEROProcess.MIVERO_UserLoginStatus());
                    Assert.Equal(200, status.StatusCode);
                    Assert.Contains("signedIn", (string)status.Body);

                    Assert.Equal(200, Wait(MIVEROProcess.MIVERO_Logout()).StatusCode);
                    Assert.Equal(1, logouts);
                    Assert.Equal(401, Wait(MIVEROProcess.MIVERO_UserLoginStatus()).StatusCode);
                }
                // Once Mivero is disposed its listener is closed, and the call reports 503.
                Assert.Equal(503, Wait(MIVEROProcess.MIVERO_UserLoginStatus()).StatusCode);
            }
            finally
            {
                MIVEROProcess.OnUserLogin -= onLogin;
                MIVEROProcess.OnUserLogout -= onLogout;
            }
        }

        [Fact]
        public void FailedShortcutUpdateDoesNotHoldTheDeviceLock()
        {
            // With no mount ever recorded, MountPoints2 is missing and the update fails.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\MountPoints2", false);
            var watcher = new DeviceEventWatcher();
            // The first update must throw because the registry key is missing.
            Assert.ThrowsAny<Exception>(() => watcher.NotifyShortcutChangeEvent());

            // The second update runs on another task so that a lock still held would show up as
            // the 10-second timeout rather than a hung test.
            var next = Task.Run(() => Assert.ThrowsAny<Exception>(() => watcher.NotifyShortcutChangeEvent()));
            Assert.True(next.Wait(TimeSpan.FromSeconds(10)), "the next update waits for ever");
        }

        static ApiResponse Wait(Task<ApiResponse> request)
        {
            // GetResult rethrows the task's own exception rather than an AggregateException.
            return request.GetAwaiter().GetResult();
        }
    }
}
