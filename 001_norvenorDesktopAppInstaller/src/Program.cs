/*
 * Post-processes an MSI installation log. It reads the arguments into a static dictionary, then
 * scans the log for the engine's return code and for error lines, copying those lines into a
 * temporary error log. If the code is nonzero the error log is uploaded to a URL fetched from the
 * config service; otherwise it is deleted. Main returns the extracted code, or 0 when argument
 * parsing throws before any code is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace norvenor.DesktopApp.Installer
{
    class Program
    {
        /// <summary>
        /// Created lazily by LogError on the first logged line, so its PortalId, ProductName and
        /// ProductVersion come from arguments that must already be parsed.
        /// </summary>
        private static Logger logger;
        private static Dictionary<string, string> _params = new Dictionary<string, string>();

        static int Main(string[] args)
        {
            var result = 0;

            try
            {
                ParseCommandLineArguments(args);

                result = ExtractErrors(MsiLogPath);

                // A nonzero result is only ever set right before a LogError call, so logger is not
                // null on this branch.
                if (result != 0)
                    UploadFileAsync(logger.LogPath).Wait();
                else if (logger != null)
                    File.Delete(logger.LogPath);
            }
            catch (Exception ex)
            {
                // Failures from blocking Wait calls arrive wrapped in an AggregateException, so
                // the inner message is the useful one.
                var error = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                Console.WriteLine(error);
            }
            return result;
        }

        /// <summary>
        /// Expects a form such as "/install /product Name /version 1.2 /env qa1 /cfgver v2 /msilog
        /// path". The first character of each flag is dropped whatever it is.
        /// </summary>
        private static void ParseCommandLineArguments(string[] args)
        {
            if (args.Length < 3) throw new ArgumentException("Not enough parameters");

            var type = args[0].Substring(1);
            if (type != "install" && type != "uninstall") throw new ArgumentException("Unknown parameter: " + type);
            _params.Add("type", type);

            var index = 1;
            string key = "", value = "";
            while (index < args.Length)
            {
                key = args[index].Substring(1);
                value = args[index + 1];
                // A flag given twice makes Dictionary.Add throw ArgumentException.
                _params.Add(key, value);
                index += 2;
            }

            var requiredKeys = new[] { "product", "version", "env", "cfgver", "msilog" };
            for (var i = 0; i < requiredKeys.Length; i++)
                if (!_params.ContainsKey(requiredKeys[i])) throw new ArgumentException("Parameter cannot be null", requiredKeys[i]);
        }

        private static string Type { get { return GetArgValue("type"); } }
        private static string ProductName { get { return GetArgValue("product"); } }
        private static string ProductVersion { get { return GetArgValue("version"); } }
        private static string Env { get { return GetArgValue("env"); } }
        private static string ConfigVersion { get { return GetArgValue("cfgver"); } }
        private static string MsiLogPath { get { return GetArgValue("msilog"); } }

        private static string GetArgValue(string key)
        {
            return _params.ContainsKey(key) ? _params[key] : string.Empty;
        }

        /// <summary>
        /// Scanning ends at "Logging stopped:". Only the first nonzero return code is kept, and
        /// every qualifying "Error" line is logged as well.
        /// </summary>
        private static int ExtractErrors(string file)
        {
            if (!File.Exists(file))
                throw new IOException("File not found: " + file);

            var result = 0;

            try
            {
                var lines = File.ReadAllLines(file);

                foreach (var line in lines)
                {
                    if (line.Contains("Logging stopped:"))
                        break;

                    if (result == 0 && line.Contains("MainEngineThread is returning"))
                    {
                        // "...MainEngineThread is returning 1603" becomes "1603". If there are no
                        // trailing digits, nothing is replaced and the line comes back unchanged.
                        var strResult = Regex.Replace(line, @"^.*MainEngineThread is returning (\d+)$", "$1");
                        // While the result stays 0, later "returning" lines are still checked, so
                        // a later nonzero code replaces an earlier 0.
                        result = strResult != line ? Convert.ToInt32(strResult) : 1603;

                        if (result != 0)
                            LogError(line);
                    }

                    // Note lines and skipped rollback errors are excluded because they do not
                    // report a failure.
                    if (line.Contains("Error")
                        && !line.Contains(": Note: ")
                        && !line.Contains("Error in rollback skipped"))
                        LogError(line);
                }
            }
            // A log that cannot be read leaves the outcome unknown, which counts as 1603 like an
            // unreadable result line.
            catch (Exception ex) { LogError("function error: " + ex.Message); if (result == 0) result = 1603; }

            return result;
        }

        private static async Task UploadFileAsync(string file)
        {
            if (string.IsNullOrEmpty(file)) throw new ArgumentException("Parameter cannot be null", "file");

            if (!File.Exists(file)) throw new IOException("File not found: " + file);

            // Constructing the service downloads the config, blocking until it finishes.
            var config = new ConfigService(Env, ConfigVersion);

            if (string.IsNullOrEmpty(config.UploadUrl)) throw new Exception("UploadUrl cannot be null.");

            using (WebClient cln = new WebClient())
            {
                await cln.UploadFileTaskAsync(new Uri(config.UploadUrl), file);
            }
        }

        /// <summary>
        /// Reads the localPortalID value from the user's settings file, or returns "NOT-FOUND" on
        /// any failure. For example, the line   "localPortalID": "abc123",   has the key removed
        /// and is trimmed to abc123.
        /// </summary>
        private static string PortalId
        {
            get
            {
                var result = "NOT-FOUND";
                var path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                path = Path.Combine(Path.Combine(path, ".norvenor"), "settings.json");
                try
                {
                    if (!File.Exists(path))
                        throw new IOException("File not found: " + path);

                    var lines = File.ReadAllLines(path);

                    foreach (var l in lines)
                    {
                        if (l.Contains("localPortalID"))
                        {
                            result = l.Replace("localPortalID", "").Trim(new[] { '\t', ' ', '"', ',', ':' });
                            if (result != l)
                                break;
                        }
                    }
                }
                catch { }
                return result;
            }
        }

        private static void LogError(string message)
        {
            // The id is "installError" or "uninstallError", depending on the first argument.
            var msgID = Type + "Error";
            LogError(msgID, message);
        }

        private static void LogError(string msgId, string message)
        {
            if (logger == null)
                logger = new Logger(PortalId, ProductName, ProductVersion);

            logger.Error(msgId, message);
        }
    }
}
