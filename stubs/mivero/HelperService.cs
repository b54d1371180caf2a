// Shared part of the two helper-service stand-ins (mivero and wdsync): a JSON service on
// 127.0.0.1 that writes its port to DIR/httpPort.json and checks the X-HMAC of the calls the
// shell extension signs against the secret in ~/.norvenor/system-data.json. Not the real helpers.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public abstract class HelperService : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public string DataDir { get; }
        public int Port { get; }

        public static string SecretFile
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".norvenor", "system-data.json"); }
        }

        protected HelperService(string dataDir)
        {
            DataDir = dataDir;
            Directory.CreateDirectory(dataDir);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            File.WriteAllText(Path.Combine(dataDir, "httpPort.json"), "{\"HTTPPort\": " + Port + "}");
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>The value after -dataDir; the other flags the desktop app passes are accepted and ignored.</summary>
        public static string DataDirArgument(string[] args)
        {
            var index = Array.IndexOf(args, "-dataDir");
            if (index < 0 || index + 1 >= args.Length)
                throw new ArgumentException("usage: -dataDir DIR [other flags]");
            return args[index + 1];
        }

        public static void RunUntilKilled(HelperService service)
        {
            Console.WriteLine(service.GetType().Name + " stand-in on http://127.0.0.1:" + service.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Answers one request: the status code and the JSON body.</summary>
        protected abstract Tuple<int, string> Handle(HttpListenerRequest request, string body);

        protected static Tuple<int, string> Answer(int status, string json)
        {
            return Tuple.Create(status, json);
        }

        /// <summary>
        /// The X-HMAC header must be the HMAC-SHA256, in uppercase hex, of the X-Nonce header's
        /// text followed by the body, keyed with the secret.
        /// </summary>
        protected static bool IsSigned(HttpListenerRequest request, string body)
        {
            if (!File.Exists(SecretFile) || request.Headers["X-HMAC"] == null)
                return false;
            var secret = (string)JObject.Parse(File.ReadAllText(SecretFile))["secret"];
            if (string.IsNullOrEmpty(secret))
                return false;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret)))
            {
                var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(request.Headers["X-Nonce"] + body));
                return BitConverter.ToString(hash).Replace("-", "") == request.Headers["X-HMAC"];
            }
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch { return; }
                Tuple<int, string> answer;
                try
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    answer = Handle(context.Request, body);
                }
                catch (Exception ex)
                {
                    answer = Answer(500, new JObject { ["error"] = ex.Message }.ToString());
                }
                var bytes = Encoding.UTF8.GetBytes(answer.Item2);
                context.Response.StatusCode = answer.Item1;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
