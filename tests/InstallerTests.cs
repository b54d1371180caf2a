/*
 * Runs Installer.exe against a chosen MSI log text and checks the errors log it writes into the
 * TMPDIR folder and uploads to a SettingsServer. Install writes the log text to a file of its own
 * and passes it with -msilog. It also points HOME, TMPDIR and NORVENOR_CONFIG_URL at this test's
 * folders and port, so the settings, the errors log and the upload stay apart between tests. The
 * cases cover a failed install, a successful one, a missing parameter, and the rules for which log
 * lines count as errors.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Stubs.ConfigService;
using Xunit;

namespace norvenor.DesktopApp.Tests
{
    public class InstallerTests
    {
        /// <summary>
        /// Field initializers run for each test instance, so each test gets empty folders, and
        /// Single() over temp sees only this run's errors log.
        /// </summary>
        readonly string home = Programs.NewFolder(), temp = Programs.NewFolder(), uploads = Programs.NewFolder();

        (int Code, string Output) Install(string msiLog, int port)
        {
            // The MSI log goes in a folder of its own so that it is not counted among the files in
            // temp.
            var log = Path.Combine(Programs.NewFolder(), "msi.log");
            File.WriteAllText(log, msiLog);
            // The product "My App" and version 2.1 reappear in the errors log name, with the space
            // turned into an underscore, as the name pattern below expects.
            return Programs.Run("Installer.exe", "/install -product \"My App\" -version 2.1 -env prod -cfgver v1 -msilog \"" + log + "\"", null,
                new Dictionary<string, string> { { "HOME", home }, { "TMPDIR", temp }, { "NORVENOR_CONFIG_URL", "http://127.0.0.1:" + port } });
        }

        [Fact]
        public void FailedInstallLogsEachErrorAndUploadsTheLog()
        {
            Directory.CreateDirectory(Path.Combine(home, ".norvenor"));
            // The trailing comma after localPortalID stays in the file: the portal id must still
            // be read from it, as the portalId assertion checks.
            File.WriteAllText(Path.Combine(home, ".norvenor", "settings.json"), "{\n  \"localPortalID\": \"portal-42\",\n}\n");
            var port = Programs.FreePort();
            using (new SettingsServer(port, uploads))
            {
                // One Error line plus a return of 1603 should give two log lines: the error's
                // message, then an installError entry.
                var result = Install("Action start\nError 1935. An error occurred\nMainEngineThread is returning 1603\n", port);

                // A 1603 exit code is seen as 1603 & 0xFF = 67 on Unix, so the expected value goes
                // through ExitCode.
                Assert.Equal(Programs.ExitCode(1603), result.Code);
                var log = Directory.GetFiles(temp).Single();
                // The 14 digits are the timestamp between the version and "Installer".
                Assert.Matches(@"My_App_2\.1_\d{14}_Installer\.errors\.log$", log);
                var lines = File.ReadAllLines(log);
                Assert.Equal(2, lines.Length);
                Assert.Contains("\"message\":\"Error 1935. An error occurred\"", lines[0]);
                Assert.Contains("\"messageId\":\"installError\"", lines[1]);
                Assert.All(lines, l => Assert.Contains("\"portalId\":\"portal-42\"", l));
                // The uploaded copy keeps the local file name and holds the same text.
                Assert.Equal(File.ReadAllText(log), File.ReadAllText(Path.Combine(uploads, Path.GetFileName(log))));
            }
        }

        [Fact]
        public void SuccessfulInstallLeavesNoErrorLog()
        {
            // An Error line does not matter when the engine returns 0: temp must stay empty.
            var result = Install("Error 5: something\nMainEngineThread is returning 0\n", Programs.FreePort());

            Assert.Equal(0, result.Code);
            Assert.Empty(Directory.GetFiles(temp));
        }

        [Fact]
        public void MissingParameterIsReported()
        {
            // Without -msilog the installer still exits with 0 and prints the null-parameter
            // message naming msilog.
            var result = Programs.Run("Installer.exe", "/install -product P -version 1 -env prod -cfgver v1");

            Assert.Equal(0, result.Code);
            Assert.Contains("Parameter cannot be null", result.Output);
            Assert.Contains("msilog", result.Output);
        }

        [Fact]
        public void ErrorRulesSkipNotesRollbackAndLinesAfterTheStopMarker()
        {
            var port = Programs.FreePort();
            using (new SettingsServer(port, uploads))
            {
                // Expected: the "Note:" error and the rollback error are dropped, "Error 2" is
                // kept, the unknown return line is logged, and nothing after "Logging stopped" is
                // read.
                var result = Install("Error 1: Note: only a note\nError in rollback skipped. Return: 5\nError 2: kept\n"
                    + "MainEngineThread is returning unknown\nLogging stopped: 1/1/2020\nError 3: after the stop\n", port);

                // An unparsable return value still ends with 1603.
                Assert.Equal(Programs.ExitCode(1603), result.Code);
                var lines = File.ReadAllLines(Directory.GetFiles(temp).Single());
                Assert.Equal(2, lines.Length);
                Assert.Contains("Error 2: kept", lines[0]);
                Assert.Contains("MainEngineThread is returning unknown", lines[1]);
                // No settings.json was written in this test's home, so each line carries the
                // NOT-FOUND portal id.
                Assert.All(lines, l => Assert.Contains("\"portalId\":\"NOT-FOUND\"", l));
            }
        }
    }
}
