using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace norvenor.DesktopApp.ServiceWrapper
{
    /// <summary>
    /// One instance a user: the first start loads the settings and creates the hidden
    /// AppController, which runs the helpers until /quit; a later start hands its command line to
    /// the running AppController.Wakeup and ends.
    /// </summary>
    public partial class App : Application
    {
        private static readonly string INSTANCE_NAME = "norvenor.DesktopApp.ServiceWrapper." + Environment.UserName;

        private Mutex instanceMutex;
        private AppController controller;

        private void App_Startup(object sender, StartupEventArgs e)
        {
            bool isFirstInstance;
            instanceMutex = new Mutex(true, INSTANCE_NAME, out isFirstInstance);
            if (!isFirstInstance)
            {
                HandOnCommandLine(Environment.GetCommandLineArgs());
                Shutdown();
                return;
            }

            AppResources.LoadConfigurations();
            controller = new AppController();
            new Thread(ListenForCommandLines) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Shutdown closes every window, the hidden AppController too, whose OnClosing stops the
        /// helpers and the watcher.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            if (controller != null)
            {
                instanceMutex.ReleaseMutex();
            }
            base.OnExit(e);
        }

        private void ListenForCommandLines()
        {
            while (true)
            {
                try
                {
                    using (var pipe = new NamedPipeServerStream(INSTANCE_NAME, PipeDirection.In))
                    {
                        pipe.WaitForConnection();
                        string[] args = new StreamReader(pipe).ReadToEnd().Split('\n');
                        AppDispatcher.Invoke(() => controller.Wakeup(args));
                    }
                }
                catch (Exception ex)
                {
                    Logger.GetLogger().Error(ex, "Error receiving a command line.");
                }
            }
        }

        /// <summary>
        /// Sends the arguments, one a line, to the running instance.
        /// </summary>
        private static void HandOnCommandLine(string[] args)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", INSTANCE_NAME, PipeDirection.Out))
                {
                    pipe.Connect(5000);
                    using (var writer = new StreamWriter(pipe))
                    {
                        writer.Write(string.Join("\n", args));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Error(ex, "Error handing the command line to the running app.");
            }
        }
    }
}
