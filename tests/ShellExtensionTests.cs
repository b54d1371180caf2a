using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Microsoft.Win32;
using norvenor.DesktopApp.ShellExtension;
using Stubs;
using Xunit;

namespace norvenor.DesktopApp.Tests
{
    /// <summary>
    /// The overlays as Explorer's stand-in shows them, with the mivero and wdsync stand-ins up,
    /// each program with its own home folder.
    /// </summary>
    public class ShellExtensionTests : IDisposable
    {
        /// <summary>
        /// Every started service is kept here so Dispose can stop it; xUnit builds a new instance
        /// per test, so each test gets a fresh root.
        /// </summary>
        readonly List<Process> services = new List<Process>();
        readonly string root = Programs.NewFolder();
        readonly string config, src, dst;

        /// <summary>
        /// Only src and dst are created here; config and its subfolders are made by StartServices,
        /// whose CreateDirectory builds any missing parents.
        /// </summary>
        public ShellExtensionTests()
        {
            config = Path.Combine(root, "config");
            src = Path.Combine(root, "src");
            dst = Path.Combine(root, "dst");
            Directory.CreateDirectory(src);
            Directory.CreateDirectory(dst);
        }

        /// <summary>
        /// Every process gets the same XDG_CONFIG_HOME, so they all find one DataDir; only HOME
        /// differs, and each home holds its own .norvenor folder.
        /// </summary>
        Dictionary<string, string> Home(string home) =>
            new Dictionary<string, string> { { "HOME", home }, { "XDG_CONFIG_HOME", config } };

        string DataDir => Path.Combine(config, "LandeVel", "Data");

        /// <summary>Starts both services; mivero writes the secret into the services' home.</summary>
        string StartServices(params (string Src, string Dst)[] pairs)
        {
            // Both services share this home, so mivero writes the secret to
            // services/.norvenor/system-data.json.
            var home = Path.Combine(root, "services");
            // The Sync folder must exist before WriteFolders writes folders.json into it and
            // before wdsync starts on it.
            Directory.CreateDirectory(Path.Combine(DataDir, "Sync"));
            WriteFolders(pairs);
            services.Add(Programs.Start("mivero.exe", "-dataDir \"" + DataDir + "\" -env prod", null, Home(home)));
            services.Add(Programs.Start("wdsync.exe", "-dataDir \"" + Path.Combine(DataDir, "Sync") + "\" -logging info", null, Home(home)));
            // Polls every 100 ms for up to 20 s until both httpPort.json files and the secret
            // exist. The path is returned even if the wait runs out, so a slow start shows up as
            // later failed assertions.
            var deadline = DateTime.Now.AddSeconds(20);
            while (!(File.Exists(Path.Combine(DataDir, "httpPort.json")) && File.Exists(Path.Combine(DataDir, "Sync", "httpPort.json"))
                && File.Exists(Path.Combine(home, ".norvenor", "system-data.json"))) && DateTime.Now < deadline)
                Thread.Sleep(100);
            return Path.Combine(home, ".norvenor", "system-data.json");
        }

        void WriteFolders(params (string Src, string Dst)[] pairs)
        {
            // One pair (A, B) becomes the array [{"SrcPath":"A","DstPath":"B"}].
            var items = Array.ConvertAll(pairs, p => "{\"SrcPath\":\"" + p.Src + "\",\"DstPath\":\"" + p.Dst + "\"}");
            File.WriteAllText(Path.Combine(DataDir, "Sync", "folders.json"), "[" + string.Join(",", items) + "]");
        }

        /// <summary>The Explorer stand-in's user, whose ~/.norvenor/system-data.json is the given file or none.</summary>
        Process Explorer(string secretFile)
        {
            var home = Path.Combine(root, "user-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, ".norvenor"));
            if (secretFile != null)
                File.Copy(secretFile, Path.Combine(home, ".norvenor", "system-data.json"));
            var extension = Path.Combine(Programs.Dir, "norvenor.DesktopApp.ShellExtension.dll");
            return Programs.Start("Explorer.exe", "\"" + extension + "\"", null, Home(home), true);
        }

        /// <summary>
        /// Expects a reply of the form "path -&gt; name" or "path -&gt; name file". The +4 skips
        /// the " -&gt; " separator. If a second word follows the name, it must be an existing file.
        /// Only the name is returned.
        /// </summary>
        static string Look(Process explorer, string path)
        {
            explorer.StandardInput.WriteLine(path);
            var line = explorer.StandardOutput.ReadLine();
            Assert.StartsWith(path + " -> ", line);
            var shown = line.Substring(path.Length + 4).Split(' ');
            if (shown.Length > 1)
                Assert.True(File.Exists(shown[1]));
            return shown[0];
        }

        [Fact]
        public void SyncOverlaysFollowTheSyncOfEachFile()
        {
            // The second pair's destination is an ordinary file, so c.txt cannot be copied there
            // and its overlay must reach SyncFailed.
            var blocked = Path.Combine(root, "blocked");
            File.WriteAllText(blocked, "a file where the second pair's folder should be");
            var src2 = Path.Combine(root, "src2");
            Directory.CreateDirectory(src2);
            var secret = StartServices((src, dst), (src2, blocked));
            File.WriteAllText(Path.Combine(src, "a.txt"), "hello");
            File.WriteAllText(Path.Combine(src2, "c.txt"), "cannot be copied");
            File.WriteAllText(Path.Combine(root, "outside.txt"), "not synced");

            var explorer = Explorer(secret);
            // The same path is asked twice. The first answer is Syncing and the next is Synced
            // once the copy to dst has happened.
            Assert.Equal("LandeVelIconOverlay_Syncing", Look(explorer, Path.Combine(src, "a.txt")));
            Assert.Equal("LandeVelIconOverlay_Synced", Look(explorer, Path.Combine(src, "a.txt")));
            Assert.Equal("LandeVelIconOverlay_Synced", Look(explorer, Path.Combine(dst, "a.txt")));
            Assert.Equal("LandeVelIconOverlay_SyncFailed", Look(explorer, Path.Combine(src2, "c.txt")));
            Assert.Equal("none", Look(explorer, Path.Combine(root, "outside.txt")));
            explorer.Kill();

            File.WriteAllText(Path.Combine(src, "b.txt"), "new");
            // Without a secret file the extension shows no overlay. The check that dst/b.txt is
            // absent asserts that this lookup led to no copy.
            var withoutSecret = Explorer(null);
            Assert.Equal("none", Look(withoutSecret, Path.Combine(src, "b.txt")));
            withoutSecret.Kill();
            Assert.False(File.Exists(Path.Combine(dst, "b.txt")));
        }

        [Fact]
        public void RefusedSignatureShowsNoOverlay()
        {
            StartServices((src, dst));
            File.WriteAllText(Path.Combine(src, "a.txt"), "hello");
            var otherSecret = Path.Combine(root, "other-secret.json");
            // A secret that differs from the one mivero wrote must be refused: no overlay is shown
            // and nothing is copied.
            File.WriteAllText(otherSecret, "{\"secret\": \"not the services' secret\"}");

            var explorer = Explorer(otherSecret);
            Assert.Equal("none", Look(explorer, Path.Combine(src, "a.txt")));
            explorer.Kill();
            Assert.False(File.Exists(Path.Combine(dst, "a.txt")));
        }

        [Fact]
        public void SyncFolderListIsKeptForThirtySeconds()
        {
            var secret = StartServices((src, dst));
            var later = Path.Combine(root, "later");
            Directory.CreateDirectory(later);
            File.WriteAllText(Path.Combine(src, "a.txt"), "hello");
            File.WriteAllText(Path.Combine(later, "b.txt"), "added later");

            var explorer = Explorer(secret);
            Assert.Equal("LandeVelIconOverlay_Syncing", Look(explorer, Path.Combine(src, "a.txt")));
            // folders.json now lists the later folder, but the extension keeps its earlier list.
            // later/b.txt stays "none" until the 31-second sleep passes the 30-second cache
            // lifetime.
            WriteFolders((src, dst), (later, Path.Combine(root, "later-dst")));
            Assert.Equal("none", Look(explorer, Path.Combine(later, "b.txt")));
            Thread.Sleep(TimeSpan.FromSeconds(31));
            Assert.Equal("LandeVelIconOverlay_Syncing", Look(explorer, Path.Combine(later, "b.txt")));
            explorer.Kill();
        }

        [Fact]
        public void StatusTextMapsToSyncStatus()
        {
            // Upper-case "SYNCED" and lower-case "syncing" both map to their states. Any other
            // text, or null, maps to SyncUnknown.
            Assert.Equal(SyncStatus.Synced, new FileStatus { _Status = "SYNCED" }.Status);
            Assert.Equal(SyncStatus.Syncing, new FileStatus { _Status = "syncing" }.Status);
            Assert.Equal(SyncStatus.SyncFailed, new FileStatus { _Status = "failed" }.Status);
            Assert.Equal(SyncStatus.SyncUnknown, new FileStatus { _Status = "paused" }.Status);
            Assert.Equal(SyncStatus.SyncUnknown, new FileStatus { _Status = null }.Status);
        }

        /// <summary>
        /// In this process: ShareManager reads the secret from this user's home, as the in-process
        /// mivero stand-in does, and finds the service's port under XDG_CONFIG_HOME.
        /// </summary>
        [Fact]
        public void ShareOverlaysAnswerSharesAsMiveroRecordsThemAndReloadOnRequest()
        {
            var previousConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // The environment variable is process-wide, so it is restored in finally to keep it
            // from leaking into other tests.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            try
            {
                using (var mivero = new Mivero(DataDir))
                using (var client = new WebClient())
                {
                    string shared = Path.Combine(src, "public.txt"), team = Path.Combine(src, "team.txt");
                    var shares = "http://127.0.0.1:" + mivero.Port + "/mivero/v1/shares";
                    // Two shares are posted: a public one and a non-public one with an email list.
                    // The second argument of IsSharedFile then picks which kind is asked about.
                    client.UploadString(shares, "{\"path\":\"" + shared + "\",\"public\":true}");
                    client.UploadString(shares, "{\"path\":\"" + team + "\",\"public\":false,\"emails\":[\"a@example.com\"]}");
                    var manager = ShareManager.GetInstance();

                    Assert.True(manager.IsSharedFile(shared, true));
                    Assert.False(manager.IsSharedFile(shared, false));
                    Assert.True(manager.IsSharedFile(team, false));
                    Assert.False(manager.IsSharedFile(Path.Combine(src, "other.txt"), true));

                    // Deleting the public share through the service does not change the manager's
                    // answer. It still reports the share until a reload is requested.
                    client.UploadString(shares + "?path=" + Uri.EscapeDataString(shared), "DELETE", "");
                    Assert.True(manager.IsSharedFile(shared, true));

                    using (var key = Registry.CurrentUser.CreateSubKey(@"Software\ObsaVio\DesktopApp"))
                        key.SetValue("shareReloadPath", shared);
                    Assert.False(manager.IsSharedFile(shared, true));
                    Assert.True(manager.IsSharedFile(team, false));
                    using (var key = Registry.CurrentUser.OpenSubKey(@"Software\ObsaVio\DesktopApp"))
                        Assert.Null(key.GetValue("shareReloadPath"));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previousConfig);
            }
        }

        public void Dispose()
        {
            foreach (var service in services)
                if (!service.HasExited) service.Kill();
        }
    }
}
