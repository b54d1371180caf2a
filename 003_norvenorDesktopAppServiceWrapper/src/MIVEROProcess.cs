/*
 * Runs the mivero executable from this assembly's folder as a child process and talks to its local
 * HTTP API. Start launches it with arguments from the config, streams its stderr into the
 * mivero_crash logger and its stdout into the debug logger, and adds it to a Job. When the process
 * exits, the Exited handler restarts it through Restart unless Stop was forced. Static helpers
 * read the API port from a JSON file, build a loopback URL, and wrap login, logout and status
 * calls into ApiResponse objects, raising the login and logout events around them. The constructor
 * makes sure the data directory exists and passes a write-permission check.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;
using norvenor.DesktopApp.Common;
using norvenor.DesktopApp.ServiceWrapper.Delegates.Handlers;

namespace norvenor.DesktopApp.ServiceWrapper
{
    class MIVEROProcess
    {
        public static event UserLoginEventHandler OnUserLogin;
        public static event UserLogoutEventHandler OnUserLogout;

        /// <summary>
        /// Resolved on each read from the executing assembly's location, as a file named mivero in
        /// that same folder.
        /// </summary>
        private static String MIVERO_PROCESS {
            get {
                System.Reflection.Assembly assem = System.Reflection.Assembly.GetExecutingAssembly();
                return Path.Combine(Path.GetDirectoryName(assem.Location), "mivero");
            }
        }

        /// <summary>
        /// Calls AppResources.GetMIVEROConfig on every access, so Start reads it twice rather than
        /// holding one instance.
        /// </summary>
        public static MIVEROConfig MIVERO_CONFIG {
            get {
                return AppResources.GetMIVEROConfig();
            }
        }

        public static string FUSE_PREFIX
        {
            get
            {
                // For a host named PC1 this yields \\PC1\My Cloud.
                return string.Format(@"\\{0}\My Cloud", Dns.GetHostName());
            }
        }

        /// <summary>
        /// Both are set together by Start. Stop skips all of its work while mivero is null.
        /// </summary>
        Process mivero = null;
        Job job = null;

        /// <summary>
        /// Read by Mivero_Exited to decide whether to restart. Stop(true) clears it, and
        /// Stop(false), which Restart uses, sets it back to true.
        /// </summary>
        public Boolean RestartMIVEROIfFailed = true;

        /// <summary>
        /// Throws IOException from CreateDataDirectory when the data directory fails the write
        /// check. Start is private, so the process is launched through Restart, whose Stop step
        /// does nothing while mivero is still null.
        /// </summary>
        public MIVEROProcess()
        {
            CreateDataDirectory();
        }

        private void Start()
        {
            // The previous crash log is moved aside before launch so the new run's stderr starts a
            // fresh mivero_crash.log.
            Logger.ArchiveMIVEROCrashLog(MIVERO_CONFIG.LOG_DIR);

            String args = MIVERO_CONFIG.GetCommandLineArgs();
            Logger.GetLogger().Info("MIVERO Service: Starting...");
            Logger.GetLogger().Debug("MIVERO arguments:{0}", args);

            // UseShellExecute must be false for stream redirection, and EnableRaisingEvents must
            // be true for Exited to fire.
            mivero = new Process();
            mivero.StartInfo.FileName = MIVERO_PROCESS;
            mivero.StartInfo.Arguments = args;
            mivero.StartInfo.UseShellExecute = false;
            mivero.StartInfo.CreateNoWindow = true;
            mivero.StartInfo.RedirectStandardError = true;
            mivero.StartInfo.RedirectStandardOutput = true;
            mivero.EnableRaisingEvents = true;
            mivero.OutputDataReceived += new DataReceivedEventHandler(Mivero_OutputDataReceived);
            mivero.ErrorDataReceived += new DataReceivedEventHandler(Mivero_ErrorDataReceived);
            mivero.Exited += new EventHandler(Mivero_Exited);
            mivero.Start();
            // The asynchronous line readers can only be started after Start, once the redirected
            // streams exist.
            mivero.BeginOutputReadLine();
            mivero.BeginErrorReadLine();

            // A new Job is created on each Start and paired with this process's handle; Stop
            // closes both.
            job = new Job();
            job.AddProcess(mivero.Handle);

            Logger.GetLogger().Info("MIVERO Service: Started.");
        }

        public void Stop(bool force)
        {
            RestartMIVEROIfFailed = !force;
            try
            {
                if (mivero != null)
                {
                    Logger.GetLogger().Info("MIVERO Service: Stopping...");
                    // Handlers are detached before the Ctrl+C signal so the exit it causes does
                    // not fire Mivero_Exited and trigger a restart during Stop.
                    mivero.OutputDataReceived -= new DataReceivedEventHandler(Mivero_OutputDataReceived);
                    mivero.ErrorDataReceived -= new DataReceivedEventHandler(Mivero_ErrorDataReceived);
                    mivero.Exited -= new EventHandler(Mivero_Exited);
                    NativeMethods.SendCtrlCSignal(mivero);
                    // Close releases the Process object's resources; it neither waits for the
                    // process nor kills it.
                    mivero.Close();
                    job.Close();
                    Logger.GetLogger().Info("MIVERO Service: Stopped.");
                }
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, so Restart still goes on to Start even if
                // stopping failed.
                Logger.GetLogger().Error(e, "Error Stopping MIVERO Service...");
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
        /// The restart goes through Stop(false), which leaves RestartMIVEROIfFailed true, so a
        /// later exit restarts the process again.
        /// </summary>
        private void Mivero_Exited(object sender, System.EventArgs e)
        {
            if (RestartMIVEROIfFailed)
            {
                Logger.GetLogger().Info("MIVERO Service was closed. Restarting it now...");
                Restart();
            }
        }

        private void Mivero_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                // A null Data value marks the end of the stderr stream, so nothing is logged for
                // it.
                if (e.Data == null)
                {
                    return;
                }

                // Each stderr line is written to the crash logger at Info level, whatever its
                // content.
                Logger.GetLogger("mivero_crash").Info(e.Data);

            }
            catch(Exception ex)
            {
                Logger.GetLogger().Error(ex, "Error writing to mivero crash log file.");
            }
        }

        /// <summary>
        /// Stdout lines go to the debug logger at Debug level, since GetLogger returns that logger
        /// for any name other than the two crash logs.
        /// </summary>
        private void Mivero_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                // Unlike the stderr handler, this passes a null end-of-stream value to Debug as
                // is.
                Logger.GetLogger("mivero").Debug(e.Data);
            }
            catch(Exception ex)
            {
                Logger.GetLogger().Error(ex, "Error writing to mivero log file.");
            }
        }

        private void CreateDataDirectory()
        {
            String dataDir = MIVERO_CONFIG.DATA_DIR;
            if (!Directory.Exists(dataDir))
            {
                // directory does not exist - creating directory
                Directory.CreateDirectory(dataDir);
            }

            // The check runs even when the directory was just created. On failure it throws an
            // IOException with no message, which aborts the constructor.
            if (!HasWritePermission(dataDir))
            {
                // no write permission
                throw new System.IO.IOException();
            }
        }

        /// <summary>
        /// Scans every access rule, inherited ones included, and looks only at rules that carry all
        /// the Write bits. For example, an Allow rule with Modify plus a Deny rule with Write gives
        /// allow=true and deny=true, so the result is false. A rule with WriteData alone is
        /// ignored.
        /// </summary>
        private Boolean HasWritePermission(string path)
        {
            bool allow = false, deny = false;
            DirectorySecurity securityInfo = Directory.GetAccessControl(path);

            if (securityInfo == null)
                return false;

            AuthorizationRuleCollection accessControlList = securityInfo.GetAccessRules(true, true, typeof(SecurityIdentifier));

            if (accessControlList == null)
                return false;

            foreach (FileSystemAccessRule accessRule in accessControlList)
            {
                if ((accessRule.FileSystemRights & FileSystemRights.Write) == FileSystemRights.Write)
                {
                    if (accessRule.AccessControlType == AccessControlType.Allow)
                    {
                        allow = true;
                    }
                    else if (accessRule.AccessControlType == AccessControlType.Deny)
                    {
                        deny = true;
                    }
                }
            }
            return allow && !deny;
        }

        /// <summary>
        /// A file like {"HTTPPort": 5000} gives 5000. A missing file, or a read or parse error,
        /// gives 0. If ReadObject yields null, the dereference throws inside the try and the method
        /// also ends at 0.
        /// </summary>
        public static int ReadMiveroPortFromFile(String file)
        {
            if (File.Exists(file))
            {
                Logger.GetLogger().Debug("Gettings port number from httpPort.json");
                try
                {
                    using (FileStream fs = File.OpenRead(file))
                    {
                        DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(HttpPort));
                        HttpPort httpPort = deserializer.ReadObject(fs) as HttpPort;
                        return httpPort.Port;
                    }
                }
                catch (Exception e)
                {
                    Logger.GetLogger().Error(e, "Error getting port from httpPort.json");
                }
            }
            return 0;
        }

        public static string MIVERO_API_BASE_URL
        {
            get
            {
                int port = ReadMiveroPortFromFile(MIVERO_CONFIG.PORT_FILE);
                return String.Format("http://127.0.0.1:{0}/mivero", port);
            }
        }

        public static string WEBDAV_PREFIX = "mivero/v1/webdav";

        private async static Task<ApiResponse> MIVERO_SendRequest(HttpMethod httpMethod, string method, string reqparm)
        {
            if (!String.IsNullOrEmpty(reqparm))
            {
                reqparm = "?" + reqparm;
            }

            Uri uri = new Uri(MIVEROProcess.MIVERO_API_BASE_URL + method + reqparm);
            // GetLeftPart drops the query string, so the login token parameters are not written to
            // the log.
            Logger.GetLogger().Debug("[Post] {0}", uri.GetLeftPart(UriPartial.Path));

            using (WebClient client = new WebClient())
            {
                try
                {
                    String result;
                    if (httpMethod == HttpMethod.Get) {
                        result = await client.DownloadStringTaskAsync(uri);
                    }
                    else {
                        result = await client.UploadStringTaskAsync(uri, "POST");
                    }

                    // Only a successful call sets Body; error responses carry Message and leave
                    // Body null.
                    return new ApiResponse()
                    {
                        StatusCode = (int)HttpStatusCode.OK,
                        Body = result
                    };
                }
                catch (WebException e)
                {
                    Logger.GetLogger().Error(e, "Error sending request to mivero.");

                    // No response object is reported as 503. Otherwise the server's own status
                    // code is passed through, such as 404 for a missing route.
                    if (e.Response == null)
                    {
                        return new ApiResponse()
                        {
                            StatusCode = (int)HttpStatusCode.ServiceUnavailable,
                            Message = e.Message
                        };
                    }
                    else
                    {
                        HttpWebResponse httpResponse = (HttpWebResponse)e.Response;

                        return new ApiResponse()
                        {
                            StatusCode = (int)httpResponse.StatusCode,
                            Message = e.Message
                        };
                    }
                }
                catch (Exception e)
                {
                    Logger.GetLogger().Error(e, "Error sending request to mivero.");

                    // Any exception other than WebException that is thrown during the call is
                    // reported as 400.
                    return new ApiResponse()
                    {
                        StatusCode = (int)HttpStatusCode.BadRequest,
                        Message = e.Message
                    };
                }
            }
        }

        /// <summary>
        /// Set to false on login and to true at the start of logout, before the logout request is
        /// sent.
        /// </summary>
        public static Boolean IsUserLoggingOut { get; set; }

        public async static Task<ApiResponse> MIVERO_Login(String accessToken, String refreshToken)
        {
            // OnUserLogin fires before the request is sent, so handlers run even when the login
            // call then fails.
            if (MIVEROProcess.OnUserLogin != null)
            {
                MIVEROProcess.OnUserLogin();
            }
            MIVEROProcess.IsUserLoggingOut = false;

            String method = "/v1/user/login";
            // Tokens are URL-encoded, so characters such as & or + in a token reach the helper as
            // they are.
            String reqparms = string.Format("refreshToken={0}&accessToken={1}", Uri.EscapeDataString(refreshToken), Uri.EscapeDataString(accessToken));

            return await MIVERO_SendRequest(HttpMethod.Post, method, reqparms);
        }

        public async static Task<ApiResponse> MIVERO_Logout()
        {
            MIVEROProcess.IsUserLoggingOut = true;

            String method = "/v1/user/logout";

            ApiResponse response = await MIVERO_SendRequest(HttpMethod.Post, method, null);

            // OnUserLogout fires after the request finishes, whatever status it returned.
            if (MIVEROProcess.OnUserLogout != null)
            {
                MIVEROProcess.OnUserLogout();
            }

            return response;
        }

        public async static Task<ApiResponse> MIVERO_UserLoginStatus()
        {
            String method = "/v1/user/status";

            ApiResponse response = await MIVERO_SendRequest(HttpMethod.Get, method, null);

            // A body of exactly the text null becomes 401, with Body left as is. A failed request
            // leaves Body null, which does not equal the string, so its status is kept.
            if ((String)response.Body == "null")
            {
                response.StatusCode = (int)HttpStatusCode.Unauthorized;
            }

            return response;
        }
    }

    /// <summary>
    /// Maps the JSON key HTTPPort onto Port for DataContractJsonSerializer.
    /// </summary>
    [DataContract]
    public class HttpPort
    {
        [DataMember(Name = "HTTPPort")]
        public int Port { get; set; }
    }

    /// <summary>
    /// StatusCode holds the HTTP code as an int, and Body holds the raw response string after a
    /// successful call.
    /// </summary>
    public class ApiResponse
    {
        public int StatusCode { get; set; }
        public string Message { get; set; }
        public object Body { get; set; }
    }
}
