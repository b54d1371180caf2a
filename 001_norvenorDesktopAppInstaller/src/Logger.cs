/*
 * Writes installer error entries, serialized through LogEntry, to a per-run file in the user's
 * temp folder. Each entry carries the portal id, product and version given at construction. The
 * file is created by the first append, so no file exists until Error is called with a non-empty
 * message.
 */
using System;
using System.IO;

namespace norvenor.DesktopApp.Installer
{
    class Logger
    {
        private string PortalId;
        private string Product;
        private string ProductVersion;
        public string LogPath = "";

        public Logger(string id, string name, string version)
        {
            this.PortalId = id;
            this.Product = name;
            this.ProductVersion = version;

            // For product "My App" and version "1.2" the name is "My_App_1.2_" followed by the
            // local time as yyyyMMddHHmmss and then "_Installer.errors.log". The timestamp keeps
            // separate runs apart.
            this.LogPath = Path.Combine(
                Path.GetTempPath(),
                string.Format("{0}_{1}_{2}_Installer.errors.log"
                    , this.Product.Replace(" ", "_")
                    , this.ProductVersion
                    , System.DateTime.Now.ToLocalTime().ToString("yyyyMMddHHmmss")
                ));
        }

        public void Error(string msgId, string message)
        {
            // Empty messages are dropped, so they never create the file.
            if (string.IsNullOrEmpty(message)) return;

            var log = new LogEntry()
            {
                MessageId = msgId,
                Message = message,
                PortalId = this.PortalId,
                Product = this.Product,
                Version = this.ProductVersion,
                Time = System.DateTime.Now
            };

            this.WriteToLog(log.ToJsonString());
        }

        private void WriteToLog(string text)
        {
            if (string.IsNullOrEmpty(text)) return;

            // AppendAllText opens and closes the file on every call and creates it if needed.
            File.AppendAllText(this.LogPath, text + Environment.NewLine);
        }
    }
}
