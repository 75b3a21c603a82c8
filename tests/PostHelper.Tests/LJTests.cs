using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using FBDotNet;
using PostHelper.Services.LJ_Pics;
using Xunit;

namespace PostHelper.Tests
{
    /// <summary>LJ pictures upload (LJ_Helper on FBDotNet) against stubs/fotobilder, user "lj", password "secret".</summary>
    public class LJTests : IDisposable
    {
        readonly ServerProcess _server;
        readonly List<string> _log = new List<string>();

        public LJTests()
        {
            int port = ServerProcess.FreePort();
            _server = new ServerProcess("python3", "stubs/fotobilder/server.py --port " + port + " --user lj --password secret", port);
            // ConfigurationManager reads the test host's .exe.config (not this assembly's .dll.config) and, under
            // Mono, hands out a new read-only copy of appSettings on each read: set the entry in the configuration it keeps.
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var settings = ((Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system)).AppSettings.Settings;
            settings.Remove("FotoBilderUrl");
            settings.Add("FotoBilderUrl", "http://127.0.0.1:" + port + "/interface/simple");
            LJ_Helper.FB = null; // every LJ_Helper shares one static client, made by the first that needs it
        }

        public void Dispose() => _server.Dispose();

        void Log(Level lev, string msg) => _log.Add(lev + ": " + msg);

        static LJ_Helper Helper(string pass) => new LJ_Helper("lj", false, false, "lj", pass);

        [Fact]
        public void UploadPictureListCreatesTheGalleryAndUploadsEachPicture()
        {
            string dir = Path.Combine(ServerProcess.RepoRoot, "tests", "PostHelper.Tests", "Data", "lj");
            var pics = new List<PictureFile> { new PictureFile(Path.Combine(dir, "a.jpg")), new PictureFile(Path.Combine(dir, "b.jpg")) };
            var lj = Helper("secret");
            lj.RemotePath = "Trip 2016";
            long sent = 0, total = 0;
            Assert.True(lj.uploadPictureList(pics, (f, done, size, dirSent, dirTotal, start) => { sent = dirSent; total = dirTotal; }, Log));
            Assert.Equal(new[] { "Trip 2016" }, lj.getFolders("", Log));
            using (var web = new WebClient())
                foreach (var p in pics)
                    Assert.Equal(File.ReadAllBytes(p.ImgPath), web.DownloadData(p.ImgUrl));
            Assert.Equal(pics.Sum(p => p.FileLength), total);
            Assert.Equal(total, sent);
            Assert.Equal(new[] { "Info: a.jpg: Upload successfully finished", "Info: b.jpg: Upload successfully finished" }, _log);
        }

        [Fact]
        public void GetFoldersReturnsTheGalleryNamesSorted()
        {
            var fb = new FBClient("lj", "secret");
            fb.CreateGal("summer & sea");
            fb.CreateGal("autumn/2016");
            Assert.Equal(new[] { "autumn/2016", "summer & sea" }, Helper("secret").getFolders("", Log));
        }

        [Fact]
        public void WrongPasswordIsAnsweredWithAnErrorThatIsLogged()
        {
            var ex = Assert.Throws<LJException>(() => new FBClient("lj", "wrong").GetGalleries());
            Assert.Equal(302, ex.code);
            Assert.Empty(Helper("wrong").getFolders("", Log));
            Assert.Equal(new[] { "Error: " + ex.Message }, _log);
        }

        [Fact]
        public void OnlyWebPicturesLeaveNothingToSend()
        {
            var pics = new List<PictureFile> { new PictureFile("http://127.0.0.1:" + _server.Port + "/pic/0/1/x.jpg") };
            Assert.True(Helper("secret").uploadPictureList(pics, null, Log));
            Assert.Equal(new[] { "Info: Nothing to send" }, _log);
            Assert.Null(LJ_Helper.FB);
        }
    }
}
