// Stand-in for the desktop app's mivero helper service: keeps the user's shares and sign-in in
// memory and answers the calls that the shell extension and the desktop app make. Not the real
// helper: it mounts no drive and talks to no cloud.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class Mivero : HelperService
    {
        class Share
        {
            public bool Public;
            public string Link;
            public string[] Emails;
        }

        readonly Dictionary<string, Share> shares = new Dictionary<string, Share>();
        JObject user;

        /// <summary>The access token of the last sign-in, as the helper received it.</summary>
        public string AccessToken { get; private set; }

        static void Main(string[] args)
        {
            RunUntilKilled(new Mivero(DataDirArgument(args)));
        }

        /// <summary>Writes a new secret to ~/.norvenor/system-data.json when there is none.</summary>
        public Mivero(string dataDir) : base(dataDir)
        {
            if (File.Exists(SecretFile))
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(SecretFile));
            var secret = new byte[32];
            RandomNumberGenerator.Create().GetBytes(secret);
            File.WriteAllText(SecretFile, new JObject { ["secret"] = BitConverter.ToString(secret).Replace("-", "") }.ToString());
        }

        protected override Tuple<int, string> Handle(HttpListenerRequest request, string body)
        {
            var route = request.HttpMethod + " " + request.Url.AbsolutePath;
            lock (shares)
            {
                switch (route)
                {
                    case "GET /mivero/v1/shares":
                        if (!IsSigned(request, body))
                            return Answer(401, "{\"error\":\"bad HMAC\"}");
                        var folder = request.QueryString["folder"];
                        var files = shares.Where(s => Path.GetDirectoryName(s.Key) == folder)
                            .Select(s => new JObject { ["name"] = Path.GetFileName(s.Key), ["publiclyShared"] = s.Value.Public });
                        return Answer(200, new JObject { ["sharedFiles"] = new JArray(files) }.ToString());
                    case "POST /mivero/v1/shares":
                        var shareRequest = JObject.Parse(body);
                        var path = (string)shareRequest["path"];
                        var share = new Share { Public = (bool?)shareRequest["public"] ?? false };
                        share.Emails = shareRequest["emails"] == null ? new string[0] : shareRequest["emails"].Select(e => (string)e).ToArray();
                        if (share.Public)
                            share.Link = "http://127.0.0.1:" + Port + "/mivero/v1/links/" + Guid.NewGuid().ToString("N");
                        shares[path] = share;
                        return Answer(200, share.Public ? new JObject { ["link"] = share.Link }.ToString() : new JObject { ["emails"] = new JArray(share.Emails) }.ToString());
                    case "DELETE /mivero/v1/shares":
                        return shares.Remove(request.QueryString["path"]) ? Answer(200, "{}") : Answer(404, "{\"error\":\"not shared\"}");
                    case "POST /mivero/v1/user/login":
                        if (string.IsNullOrEmpty(request.QueryString["accessToken"]))
                            return Answer(400, "{\"error\":\"no access token\"}");
                        AccessToken = request.QueryString["accessToken"];
                        user = new JObject { ["signedIn"] = true, ["since"] = DateTime.UtcNow.ToString("o") };
                        return Answer(200, user.ToString());
                    case "GET /mivero/v1/user/status":
                        return Answer(200, user == null ? "null" : user.ToString());
                    case "POST /mivero/v1/user/logout":
                        user = null;
                        return Answer(200, "{}");
                    default:
                        return Answer(404, "{\"error\":\"not found\"}");
                }
            }
        }
    }
}
