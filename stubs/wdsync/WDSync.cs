// Stand-in for the desktop app's wdsync helper service: syncs the folder pairs listed in
// DIR/folders.json ([{"SrcPath", "DstPath"}]) one file at a time, when a file's status is asked,
// and answers the shell extension's signed calls. Not the real sync engine.
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class WDSync : HelperService
    {
        static void Main(string[] args)
        {
            RunUntilKilled(new WDSync(DataDirArgument(args)));
        }

        public WDSync(string dataDir) : base(dataDir)
        {
        }

        JArray Folders
        {
            get
            {
                var file = Path.Combine(DataDir, "folders.json");
                return File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
            }
        }

        protected override Tuple<int, string> Handle(HttpListenerRequest request, string body)
        {
            if (request.HttpMethod != "POST" || (request.Url.AbsolutePath != "/v1/folders" && request.Url.AbsolutePath != "/v1/status"))
                return Answer(404, "{\"error\":\"not found\"}");
            if (!IsSigned(request, body))
                return Answer(401, "{\"error\":\"bad HMAC\"}");
            if (request.Url.AbsolutePath == "/v1/folders")
                return Answer(200, Folders.ToString());

            var file = (string)JObject.Parse(body)["File"];
            return Answer(200, new JObject { ["File"] = file, ["Status"] = Sync(file) }.ToString());
        }

        /// <summary>
        /// "synced" when both sides of the file's pair hold the same content; otherwise the source
        /// side is copied over the destination side: "syncing", or "failed" when that copy fails.
        /// </summary>
        string Sync(string file)
        {
            foreach (var pair in Folders)
            {
                string src = (string)pair["SrcPath"], dst = (string)pair["DstPath"];
                var relative = RelativePath(file, src) ?? RelativePath(file, dst);
                if (relative == null)
                    continue;
                string from = Path.Combine(src, relative), to = Path.Combine(dst, relative);
                if (File.Exists(from) && File.Exists(to) && File.ReadAllBytes(from).SequenceEqual(File.ReadAllBytes(to)))
                    return "synced";
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(to));
                    File.Copy(from, to, true);
                    return "syncing";
                }
                catch (Exception)
                {
                    return "failed";
                }
            }
            return "";
        }

        static string RelativePath(string file, string folder)
        {
            var root = folder.TrimEnd('\\', '/');
            if (!file.StartsWith(root, StringComparison.OrdinalIgnoreCase) || file.Length <= root.Length + 1)
                return null;
            var separator = file[root.Length];
            return separator == '\\' || separator == '/' ? file.Substring(root.Length + 1) : null;
        }
    }
}
