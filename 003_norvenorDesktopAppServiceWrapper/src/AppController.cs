/*
 * Runs the app's background work behind a window. On construction it starts a device watcher, the
 * main service process and a sync process, then acts on its own command line; closing the window
 * stops them in reverse order. Wakeup reads args[1] as a switch and then opens the login or share
 * windows, posts a notification, refreshes shortcuts or shuts down. The service's static login and
 * logout events start and stop the watcher. Mount events from the watcher are passed on through
 * OnDeviceMounted to the login windows that are open.
 */
using System;
using System.Windows;
using WinForms = System.Windows.Forms;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using norvenor.DesktopApp.ServiceWrapper.Delegates.Handlers;

namespace norvenor.DesktopApp.ServiceWrapper
{
    public partial class AppController : Window
    {
        /// <summary>
        /// Null while no watcher runs; StartWatcher, StopWatcher and UpdateShortcuts all test it
        /// for null to tell whether one is active.
        /// </summary>
        private DeviceEventWatcher _watcher;
        /// <summary>
        /// Multicast list of the OpenRemoteDrive handlers of open login windows; each login window
        /// adds itself when shown and removes itself when closing.
        /// </summary>
        private DeviceMountEventHandler OnDeviceMounted;
        private MIVEROProcess _service;
        private SyncProcess _syncService;

        public AppController()
        {
            InitializeComponent();
            StartWatcher();
            StartService();
            StartSyncService();
            // GetCommandLineArgs puts the program path at index 0, so the first switch is args[1];
            // a launch with no switches leaves Wakeup nothing to do.
            Wakeup(Environment.GetCommandLineArgs());   
        }


        /******* Overrides *******/
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Shutdown runs in the reverse of the constructor's start order: sync process, main
            // service, then watcher.
            StopSyncService();
            StopService();
            StopWatcher();
            base.OnClosing(e);
        }
        /******* End of Overrides *******/


        /******* Wakeup Method *******/
		public bool Wakeup(IList<String> args)
		{
            // Only the program path is present, so there is no switch to act on; every path
            // through this method returns true.
            if (args.Count <= 1)
                return true;

            if (HasCommandOption("quit", args))
            {
                QuitApp();
            }
            else if (HasCommandOption("login", args) || HasCommandOption("first", args))
            {
                ShowLoginWindow();
            }
            else if (HasCommandOption("share", args))
            {
                // HasCommandOption has already required exactly three arguments, so args[2] is the
                // path; any accepted switch other than /public_share, compared case-insensitively,
                // opens the private window. Example: app.exe /Public_Share C:\docs opens the
                // public window for C:\docs.
                if (args[1].ToLower() == "/public_share")
                {
                    ShowPublicShareWindow(args[2]);
                }
                else {
                    ShowPrivateShareWindow(args[2]);
                }
            }
            else if (HasCommandOption("shortcut", args))
            {
                UpdateShortcuts();
            }
            else if (HasCommandOption("notify", args))
            {
                // Missing trailing arguments keep these defaults; title and body arrive
                // percent-encoded and the type is passed through raw. Example: /notify Disk%20full
                // gives title "Disk full", an empty body and type INFO.
                string type = "INFO";
                string title = "";
                string body = "";
                
                if (args.Count > 2)
                    title = System.Uri.UnescapeDataString(args[2]);

                if (args.Count > 3)
                    body = System.Uri.UnescapeDataString(args[3]);

                if (args.Count > 4)
                    type = args[4];

                TaskbarNotification.Show(type, title, body);
            }
            
            return true;
		}

        /// <summary>
        /// Each option tests args[1] only, so args must hold at least two entries, which Wakeup
        /// checks before the first call. Unknown option names return false.
        /// </summary>
        private bool HasCommandOption(string option, IList<String> args)
        {
            switch (option)
            {
                case "quit":
                    // Accepts /q or /quit in any case.
                    return Regex.IsMatch(args[1], "^/q(uit)?$", RegexOptions.IgnoreCase);
                case "login":
                    return args[1].ToLower() == "/login_debug";
                case "first":
                    return args[1].ToLower() == "/first_debug";
                case "share":
                    // The count check guarantees that the path argument exists for the share
                    // windows.
                    return args.Count == 3 && Regex.IsMatch(args[1], "^/(public|private)_share?$", RegexOptions.IgnoreCase);
                case "shortcut":
                    return args[1].ToLower() == "/shortcut";
                case "notify":
                    return args[1].ToLower() == "/notify";
                default:
                    return false;
            }
        }

        /// <summary>
        /// Errors from Shutdown are logged, not thrown, so StartService and StartSyncService return
        /// normally after calling this from their catch blocks.
        /// </summary>
        private void QuitApp()
        {
            Logger.GetLogger().Info("Shutting down...");
            try
            {
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception e)
            {
                Logger.GetLogger().Error(e, "Unhandled exception during the shutdown.");
            }
        }
        /******* End of Wakeup Method *******/


        /******* Window Controller *******/
        private void ShowLoginWindow()
        {
            AppDispatcher.Invoke(() =>
            {
                LoginWindow win = new LoginWindow();
                win.Title = string.Format("My Cloud ({0})", MIVEROProcess.MIVERO_CONFIG.LABEL);
                // This subscription lets a mount reported by the watcher open the drive in this
                // login window; the Closing handler removes it again so a closed window is no
                // longer called.
                OnDeviceMounted += win.OpenRemoteDrive;
                win.Closing += (s, e) =>
                {
                    OnDeviceMounted -= win.OpenRemoteDrive;
                };
                BringWindowToFront(win);
            });
        }

        private void ShowPublicShareWindow(string path)
        {
            AppDispatcher.Invoke(() =>
            {
                // The query variables are stored on the window, where the page can get them
                // through the script handler's getQueryVariables.
                var win = new WebBrowserWindow("public_share.html");
                win.QueryVariables = new Dictionary<string, string>(){
                    {"api_url", MIVEROProcess.MIVERO_API_BASE_URL },
                    {"path", path },
                    {"productType", "wd" }
                };
                // SetWindowSize scales these sizes for the screen DPI before applying them.
                win.SetWindowSize(387, 210);
                BringWindowToFront(win);
            });
        }

        private void ShowPrivateShareWindow(string path)
        {
            AppDispatcher.Invoke(() =>
            {
                var win = new WebBrowserWindow("private_share.html");
                win.QueryVariables = new Dictionary<string, string>(){
                    {"api_url", MIVEROProcess.MIVERO_API_BASE_URL },
                    {"path", path }
                };

                win.SetWindowSize(432, 320);
                BringWindowToFront(win);
            });
        }

        /// <summary>
        /// Shows and activates the window, then sets Topmost on and off with short pauses so the
        /// window is raised above others without staying pinned. Because the method is async void,
        /// it returns to its caller at the first delay. It ends with Topmost false, which also
        /// clears the Topmost that WebBrowserWindow sets in its constructor.
        /// </summary>
        protected static async void BringWindowToFront(Window window)
        {
            window.Show();
            window.Activate();
            await System.Threading.Tasks.Task.Delay(10);
            window.Topmost = true;
            await System.Threading.Tasks.Task.Delay(10);
            window.Topmost = false;
        }
        /******* End of Window Controller *******/


        /******* Watcher *******/
        private void StartWatcher()
        {
            // The null check means repeated logins neither replace a running watcher nor subscribe
            // to it twice.
            if (_watcher == null)
            {
                try
                {
                    _watcher = new DeviceEventWatcher();
                    _watcher.OnDeviceMounted += this.HandleDeviceMountEvent;
                    _watcher.Start();
                }
                catch (Exception e)
                {
                    Logger.GetLogger().Error(e, "Error starting device watcher.");
                    // A watcher that failed to start is dropped, so the next login tries again.
                    _watcher.OnDeviceMounted -= this.HandleDeviceMountEvent;
                    _watcher = null;
                }
            }
        }

        /// <summary>
        /// Unsubscribes before stopping so that no mount event reaches the handler during or after
        /// Stop.
        /// </summary>
        private void StopWatcher()
        {
            if (_watcher != null)
            {
                _watcher.OnDeviceMounted -= this.HandleDeviceMountEvent;
                _watcher.Stop();
                _watcher = null;
            }
        }

        private void HandleDeviceMountEvent(string driveLetter)
        {
            // OnDeviceMounted is null when no login window is open, and the mount is then ignored.
            if (OnDeviceMounted != null)
            {
                OnDeviceMounted(driveLetter);
            }
        }
        /******* End of Watcher *******/

        /******* Service *******/
        private void StartService()
        {
            try
            {
                // Restart is used even for the first start; a failure here is logged and the
                // application is shut down.
                _service = new MIVEROProcess();
                _service.Restart();
                // The login events are static, so this window subscribes on the class, not on the
                // _service instance; StopService unsubscribes to drop those references.
                MIVEROProcess.OnUserLogin += OnUserLogin;
                MIVEROProcess.OnUserLogout += OnUserLogout;
            }
            catch (Exception e)
            {
                Logger.GetLogger().Error(e, "Error Starting MIVERO Service...");
                this.QuitApp();
            }
        }

        private void StopService()
        {
            if (_service != null)
            {
                _service.Stop(true);
                MIVEROProcess.OnUserLogin -= OnUserLogin;
                MIVEROProcess.OnUserLogout -= OnUserLogout;
            }
        }
        
        /// <summary>
        /// Same pattern as StartService: a failed start shuts the application down.
        /// </summary>
        private void StartSyncService()
        {
            try
            {
                _syncService = new SyncProcess();
                _syncService.Restart();
            }
            catch (Exception e)
            {
                Logger.GetLogger().Error(e, "Error Starting Sync Service...");
                this.QuitApp();
            }
        }

        private void StopSyncService()
        {
            if (_syncService != null)
            {
                _syncService.Stop(true);
            }
        }
        /******* End of Service *******/


        /******* Event handler *******/
        private void OnUserLogin()
        {
            // A login starts the watcher, which has an effect only if none is already running.
            StartWatcher();
        }

        private void OnUserLogout()
        {
            StopWatcher();
        }
        /******* End of Event handler *******/


        private void UpdateShortcuts()
        {
            // Shortcut updates are delivered through the watcher, so with no watcher, before login
            // or after logout, the request is only logged.
            if (_watcher == null)
            {
                Logger.GetLogger().Error("Error updating shortcuts. Watcher is not started.");   
                return;
            }

            try
            {
                _watcher.NotifyShortcutChangeEvent();
            }
            catch (Exception e)
            {
                Logger.GetLogger().Error(e, "Error updating shortcuts.");   
            }
        }
    }

}
