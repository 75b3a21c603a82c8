/*
 * Tests LJ_Helper and the FBClient under it against a Python server that is started for each test
 * on a free port, with the account "lj" and password "secret". Each test body is a static method
 * run through InDomain. It runs in a new AppDomain whose config file sets FotoBilderUrl to the
 * server's address, and whose data slot "port" carries the port that Port reads. Log adds lines to
 * _log as "Level: message". Statics belong to their AppDomain, so each test sees only its own
 * lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using FBDotNet;
using PostHelper.Services.LJ_Pics;
using Xunit;

namespace PostHelper.Tests
{
    /// <summary>LJ pictures upload (LJ_Helper on FBDotNet) against stubs/fotobilder, user "lj", password "secret".</summary>
    public class LJTests : IDisposable
    {
        readonly ServerProcess _server;
        static readonly List<string> _log = new List<string>();

        public LJTests()
        {
            int port = ServerProcess.FreePort();
            // xUnit creates a new instance for each test, so every test gets its own server, and
            // Dispose stops it.
            _server = new ServerProcess("python3", "stubs/fotobilder/server.py --port " + port + " --user lj --password secret", port);
        }

        public void Dispose() => _server.Dispose();

        /// <summary>
        /// FotoBilderRequest reads FotoBilderUrl from the application's config file, which the test host shares with
        /// every test: each test runs in an AppDomain of its own whose config file points the client at the stand-in.
        /// Statics (the log) start afresh there.
        /// </summary>
        void InDomain(CrossAppDomainDelegate test)
        {
            string config = Path.Combine(ServerProcess.NewFolder(), "lj.config");
            File.WriteAllText(config, "<configuration><appSettings><add key=\"FotoBilderUrl\" value=\"http://127.0.0.1:" + _server.Port + "/interface/simple\" /></appSettings></configuration>");
            // The domain is not unloaded: Mono's domain unloader now and then crashes the test host.
            var domain = AppDomain.CreateDomain("lj", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(LJTests).Assembly.Location), ConfigurationFile = config });
            domain.SetData("port", _server.Port);
            // The test bodies are static, so the delegate has no target object to carry into the
            // other domain.
            domain.DoCallBack(test);
        }

        /// <summary>
        /// This only works inside a domain made by InDomain, which stored the port under "port".
        /// </summary>
        static int Port => (int)AppDomain.CurrentDomain.GetData("port");

        static void Log(Level lev, string msg) => _log.Add(lev + ": " + msg);

        static LJ_Helper Helper(string pass) => new LJ_Helper("lj", false, false, "lj", pass);

        [Fact]
        public void UploadPictureListCreatesTheGalleryAndUploadsEachPicture() => InDomain(UploadPictureListCreatesTheGalleryAndUploadsEachPictureIn);

        static void UploadPictureListCreatesTheGalleryAndUploadsEachPictureIn()
        {
            string dir = Path.Combine(ServerProcess.RepoRoot, "tests", "PostHelper.Tests", "Data", "lj");
            var pics = new List<PictureFile> { new PictureFile(Path.Combine(dir, "a.jpg")), new PictureFile(Path.Combine(dir, "b.jpg")) };
            var lj = Helper("secret");
            lj.RemotePath = "Trip 2016";
            long sent = 0, total = 0;
            // The progress callback keeps only the last per-list sent and total values, and these
            // are checked below.
            Assert.True(lj.uploadPictureList(pics, (f, done, size, dirSent, dirTotal, start) => { sent = dirSent; total = dirTotal; }, Log));
            // After the upload, the gallery named by RemotePath exists and is the only one.
            Assert.Equal(new[] { "Trip 2016" }, lj.getFolders("", Log));
            using (var web = new WebClient())
                foreach (var p in pics)
                    Assert.Equal(File.ReadAllBytes(p.ImgPath), web.DownloadData(p.ImgUrl));
            Assert.Equal(pics.Sum(p => p.FileLength), total);
            Assert.Equal(total, sent);
            // One line is logged per picture, in list order, and nothing else is logged.
            Assert.Equal(new[] { "Info: a.jpg: Upload successfully finished", "Info: b.jpg: Upload successfully finished" }, _log);

            // A picture that can't be read any more is not sent, and the client says why.
            string gone = Path.Combine(ServerProcess.NewFolder(), "c.jpg");
            File.Copy(pics[0].ImgPath, gone);
            // The picture is created while its file still exists. Upload then meets a deleted file
            // and must throw FileNotFoundException.
            var missing = new LjPicture(gone);
            File.Delete(gone);
            Assert.Throws<FileNotFoundException>(() => lj.FB.Upload(0, missing));
        }

        [Fact]
        public void GetFoldersReturnsTheGalleryNamesSorted() => InDomain(GetFoldersReturnsTheGalleryNamesSortedIn);

        static void GetFoldersReturnsTheGalleryNamesSortedIn()
        {
            var fb = new FBClient("lj", "secret");
            fb.CreateGal("summer & sea");
            fb.CreateGal("autumn/2016");
            // Names with "&" and "/" must come back unchanged, sorted so that "autumn/2016" comes
            // before "summer & sea".
            Assert.Equal(new[] { "autumn/2016", "summer & sea" }, Helper("secret").getFolders("", Log));
            // The client's string form must not reveal the password.
            Assert.DoesNotContain("secret", fb.ToString());
        }

        [Fact]
        public void WrongPasswordIsAnsweredWithAnErrorThatIsLogged() => InDomain(WrongPasswordIsAnsweredWithAnErrorThatIsLoggedIn);

        static void WrongPasswordIsAnsweredWithAnErrorThatIsLoggedIn()
        {
            // The server answers a wrong password with error code 302.
            var ex = Assert.Throws<LJException>(() => new FBClient("lj", "wrong").GetGalleries());
            Assert.Equal(302, ex.code);
            // With the right password the list is empty, because a fresh server has no galleries.
            Assert.Empty(Helper("secret").getFolders("", Log));
            // Each helper signs in with its own account, and without a log the error is only dropped.
            Assert.Empty(Helper("wrong").getFolders("", Log));
            // Only the "wrong" call made with Log adds a line; the call below, with no log, adds
            // nothing.
            Assert.Equal(new[] { "Error: " + ex.Message }, _log);
            Assert.Empty(Helper("wrong").getFolders("", null));
        }

        [Fact]
        public void OnlyWebPicturesLeaveNothingToSend() => InDomain(OnlyWebPicturesLeaveNothingToSendIn);

        static void OnlyWebPicturesLeaveNothingToSendIn()
        {
            // This is a web address on the same server, so there is no local file to send.
            var pics = new List<PictureFile> { new PictureFile("http://127.0.0.1:" + Port + "/pic/0/1/x.jpg") };
            var lj = Helper("secret");
            Assert.True(lj.uploadPictureList(pics, null, Log));
            Assert.Equal(new[] { "Info: Nothing to send" }, _log);
            // FB stays null: the FBClient is not created when there is nothing to upload.
            Assert.Null(lj.FB);
        }

        [Fact]
        public void GalleryIdsAbove32767AreRead()
        {
            // GetGals parses the reply XML given here directly. Ids above 32767 must still be read
            // in full.
            var gal = (LJGallery)Assert.Single(new FBClient("lj", "secret").GetGals("<FBResponse><GetGalsResponse><Gal id=\"40000\" sortorder=\"40001\">"
                + "<Name>big</Name><Sec>255</Sec><Date>2016-01-01</Date><TimeUpdate>2016-01-01</TimeUpdate><URL>http://u.example/gallery/40000</URL></Gal></GetGalsResponse></FBResponse>"));
            Assert.Equal(new[] { 40000, 40001 }, new[] { gal.id, gal.sortorder });
            // The same values read through the NameValueCollection constructor must match.
            gal = new LJGallery(new System.Collections.Specialized.NameValueCollection { { "id", "40000" }, { "sortorder", "40001" }, { "sec", "0" } });
            Assert.Equal(new[] { 40000, 40001 }, new[] { gal.id, gal.sortorder });
        }
    }
}
