// Stand-in for the remote settings service that 001's installer helper asks for its upload
// address. It answers the settings paths with the JSON that Config.cs reads, pointing the upload
// address at itself, and stores every uploaded error log in a folder. Not the real service.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs.ConfigService
{
    public class Program
    {
        /// <summary>ConfigService.exe PORT UPLOAD_DIR: serves http://127.0.0.1:PORT until killed.</summary>
        static void Main(string[] args)
        {
            var server = new SettingsServer(int.Parse(args[0]), args[1]);
            Console.WriteLine("Settings service stand-in on " + server.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public class SettingsServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string uploadDir;
        public string BaseUrl { get; }

        public SettingsServer(int port, string uploadDir)
        {
            this.uploadDir = uploadDir;
            Directory.CreateDirectory(uploadDir);
            BaseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                var path = ctx.Request.Url.AbsolutePath;
                var status = 200;
                var body = "";
                if (path == "/config/v1/config" || path == "/config/v2/config")
                    body = "{\"data\":{\"componentMap\":{\"cloud.service.urls\":{\"analytics.client.desktop.windows.url\":\""
                        + BaseUrl + "/upload\"}}}}";
                else if (path == "/upload" && ctx.Request.HttpMethod == "POST")
                    SaveUpload(ctx.Request);
                else
                    status = 404;
                var bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        /// <summary>Stores the file part of a multipart/form-data upload under its own file name.</summary>
        void SaveUpload(HttpListenerRequest request)
        {
            var data = new MemoryStream();
            request.InputStream.CopyTo(data);
            var raw = Encoding.GetEncoding("ISO-8859-1").GetString(data.ToArray());
            var boundary = "--" + request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"');
            var part = raw.Split(new[] { boundary }, StringSplitOptions.None)[1];
            var headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            var nameStart = part.IndexOf("filename=\"", StringComparison.Ordinal) + 10;
            var name = Path.GetFileName(part.Substring(nameStart, part.IndexOf('"', nameStart) - nameStart));
            var content = part.Substring(headerEnd + 4, part.Length - headerEnd - 6);
            File.WriteAllBytes(Path.Combine(uploadDir, name), Encoding.GetEncoding("ISO-8859-1").GetBytes(content));
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
