/*
 * Tests OwnHost_Helper and MyFotkiAPI's reply reading against a Python host started for each test
 * on a free port. On that host, albums are folders under a fresh root folder. Host starts the
 * server, and Helper points a helper at its "/api" address. The tests cover where uploads are
 * stored and what they contain, listing folders and checking that they exist, and creating only
 * the missing levels of a nested album path. They also check that host replies and network
 * failures surface as MyFotkiApiException and MyFotkiWebException.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using MyFotkiAPI;
using Xunit;

namespace PostHelper.Tests
{
    /// <summary>OwnHost_Helper on MyFotkiAPI against stubs/myhost (albums are folders under host.Root).</summary>
    public class OwnHostTests
    {
        static ServerProcess Host()
        {
            int port = ServerProcess.FreePort();
            string root = ServerProcess.NewFolder();
            return new ServerProcess("python3", $"stubs/myhost/server.py --port {port} --root {root}", port, root);
        }

        static OwnHost_Helper Helper(int port) => new OwnHost_Helper("own", false, false, "http://127.0.0.1:" + port + "/api");

        [Fact]
        public void UploadPictureListCreatesTheAlbumsAndUploadsEachPicture()
        {
            using (var host = Host())
            {
                string dir = ServerProcess.NewFolder();
                var pics = new List<PictureFile>();
                for (int i = 1; i <= 2; i++)
                {
                    string file = Path.Combine(dir, "p" + i + ".jpg");
                    // The pictures are 8×8 and 16×8, so the two files differ.
                    using (var bmp = new Bitmap(8 * i, 8)) bmp.Save(file, ImageFormat.Jpeg);
                    pics.Add(new PictureFile(file));
                }
                var helper = Helper(host.Port);
                helper.RemotePath = "trip/day1";
                var progress = new Dictionary<PictureFile, long[]>();
                var log = new List<string>();

                Assert.True(helper.uploadPictureList(pics, (f, sent, size, total, all, start) => progress[f] = new[] { sent, size }, (l, m) => log.Add(m)));

                foreach (var p in pics)
                {
                    byte[] local = File.ReadAllBytes(p.ImgPath);
                    // RemotePath "trip/day1" maps to nested folders under the host root, and each
                    // file keeps its name.
                    Assert.Equal(local, File.ReadAllBytes(Path.Combine(host.Root, "trip", "day1", p.ImgName)));
                    using (var web = new WebClient()) Assert.Equal(local, web.DownloadData(p.ImgUrl));
                    Assert.Equal(progress[p][1], progress[p][0]);
                    Assert.Contains(p.ImgName + ": Upload successfully finished", log);
                }
            }
        }

        [Fact]
        public void GetFoldersListsTheAlbumsUnderAPathAndIsFolderExistTellsMissingOnes()
        {
            using (var host = Host())
            {
                Directory.CreateDirectory(Path.Combine(host.Root, "trip", "day0", "noon"));
                Directory.CreateDirectory(Path.Combine(host.Root, "trip", "day1"));
                Directory.CreateDirectory(Path.Combine(host.Root, "home"));
                var helper = Helper(host.Port);

                // The listing includes "trip" itself and every level below it, in sorted order,
                // and leaves out "home".
                Assert.Equal(new[] { "trip", "trip/day0", "trip/day0/noon", "trip/day1" }, helper.getFolders("trip"));
                Assert.True(helper.isFolderExist("trip/day0"));
                Assert.False(helper.isFolderExist("trip/day2"));
            }
        }

        [Fact]
        public void CreateFolderCreatesOnlyTheMissingLevels()
        {
            using (var host = Host())
            {
                Directory.CreateDirectory(Path.Combine(host.Root, "trip", "day0"));
                var helper = Helper(host.Port);

                // The host refuses to create an album that exists, so this fails if a level is made again.
                Assert.True(helper.CreateFolder("trip/day0/noon/late"));
                Assert.Equal(new[] { "trip", "trip/day0", "trip/day0/noon", "trip/day0/noon/late" }, helper.getFolders("trip"));
            }
        }

        [Fact]
        public void HostErrorsRaiseMyFotkiExceptions()
        {
            using (var host = Host())
            {
                Directory.CreateDirectory(Path.Combine(host.Root, "trip"));
                // The host refuses ".." with a reply whose text contains "bad name".
                var ex = Assert.Throws<MyFotkiApiException>(() => Helper(host.Port).CreateFolder("trip/.."));
                Assert.Contains("bad name", ex.Message);
                // A refused sign-in (here at a wrong API address) with no log callback ends in the host's own error.
                Assert.Throws<MyFotkiApiException>(() => new OwnHost_Helper("own", false, false, "http://127.0.0.1:" + host.Port + "/wrong").getFolders("trip"));
            }
            // Status is read from the reply's status element: "ok" gives true, and "error" gives
            // false.
            Func<string, bool> status = xml => new XmlResponseMessage(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml))).Status;
            Assert.False(status("<reply><status>error</status></reply>"));
            Assert.True(status("<reply><status>ok</status></reply>"));
            // Nothing listens on a fresh free port, so the connection fails and the failure
            // surfaces as MyFotkiWebException.
            Assert.Throws<MyFotkiWebException>(() => Helper(ServerProcess.FreePort()).getFolders("trip"));
        }
    }
}
