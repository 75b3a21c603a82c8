/*
 * Tests Ftp_Helper, and the list parser AFtpLib.ParseList, against a local FTP server from
 * ServerProcess whose files live under srv.Root. Helper builds a helper with start path /www and
 * RemotePath 2016/trip. Uploads therefore land in www/2016/trip under the root, and each picture's
 * address is the web base, plus RemotePath, plus the file name. Picture writes a JPEG into a fresh
 * folder and wraps it in a PictureFile. A PictureFile made from a web address is never sent.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using OpenDotNetFtpLib;
using Xunit;

namespace PostHelper.Tests
{
    public class FtpTests
    {
        static Ftp_Helper Helper(string pass = "pw")
        {
            return new Ftp_Helper("127.0.0.1", "user", pass, "/www", "http://pics.test/photos/", "ftp") { RemotePath = "2016/trip" };
        }

        static PictureFile Picture(string dir, string name, int side)
        {
            string path = Path.Combine(dir, name);
            using (var bmp = new Bitmap(side, side))
            {
                for (int i = 0; i < side * side; i++)
                    bmp.SetPixel(i % side, i / side, Color.FromArgb(i * 7919 % 255, i % 255, i * 31 % 255));
                bmp.Save(path, ImageFormat.Jpeg);
            }
            return new PictureFile(path);
        }

        [Fact]
        public void UploadPictureListStoresLocalPicturesAndGivesTheirAddresses()
        {
            using (var srv = ServerProcess.Ftp("user", "pw"))
            {
                Directory.CreateDirectory(Path.Combine(srv.Root, "www"));
                string dir = ServerProcess.NewFolder();
                // Two local pictures of different sizes are followed by one web picture, which
                // must be left alone.
                var pics = new List<PictureFile> { Picture(dir, "a.jpg", 120), Picture(dir, "b.jpg", 16), new PictureFile("http://127.0.0.1:1/c.jpg") };
                var log = new List<string>();
                var totals = new List<long>();
                // The progress callback's fourth argument is the running byte total across the
                // whole list, and it is recorded on every report.
                Assert.True(Helper().uploadPictureList(pics, (f, sent, size, total, all, start) => totals.Add(total), (l, m) => log.Add(m)));

                foreach (string name in new[] { "a.jpg", "b.jpg" })
                {
                    Assert.Equal(File.ReadAllBytes(Path.Combine(dir, name)), File.ReadAllBytes(Path.Combine(srv.Root, "www", "2016", "trip", name)));
                    Assert.Contains(name + ": Upload successfully finished", log);
                }
                Assert.Equal("http://pics.test/photos/2016/trip/a.jpg", pics[0].ImgUrl);
                Assert.Equal("http://pics.test/photos/2016/trip/b.jpg", pics[1].ImgUrl);
                // The web picture keeps its own address.
                Assert.Equal("http://127.0.0.1:1/c.jpg", pics[2].ImgUrl);
                // Each report must add bytes, so every total is larger than the one before it.
                Assert.True(totals.Zip(totals.Skip(1), (a, b) => a < b).All(x => x));
                // The final total is the sum of the two local file sizes; the web picture adds
                // nothing.
                Assert.Equal(pics[0].FileLength + pics[1].FileLength, totals.Last());
            }
        }

        [Fact]
        public void GetFoldersListsAllFoldersUnderTheStartPath()
        {
            using (var srv = ServerProcess.Ftp("user", "pw"))
            {
                // "other" lies outside /www and must not be listed. "c d" checks that a name with
                // a space is kept whole.
                foreach (string d in new[] { "other", "www/a/b", "www/c d" })
                    Directory.CreateDirectory(Path.Combine(srv.Root, d));
                File.WriteAllText(Path.Combine(srv.Root, "www", "a", "x.jpg"), "x");
                // Folders are given relative to the start path, nested ones as "a/b". The file
                // x.jpg is not listed.
                Assert.Equal(new[] { "a", "a/b", "c d" }, Helper().getFolders("").OrderBy(s => s));
            }
        }

        [Fact]
        public void TestConnectionChecksThePassword()
        {
            using (ServerProcess.Ftp("user", "pw"))
            {
                string err = null;
                // On success, err is left null.
                Assert.True(Helper().testConntecion(ref err));
                Assert.Null(err);
                Assert.False(Helper("wrong").testConntecion(ref err));
                Assert.False(string.IsNullOrEmpty(err));
            }
        }

        [Fact]
        public void OnlyWebPicturesAreNothingToSend()
        {
            var log = new List<string>();
            // No FTP server is started here, so the true result and the single log line come
            // without any transfer. A null progress callback is accepted.
            Assert.True(Helper().uploadPictureList(new List<PictureFile> { new PictureFile("http://127.0.0.1:1/c.jpg") }, null, (l, m) => log.Add(m)));
            Assert.Equal(new[] { "Nothing to send" }, log);
        }

        [Fact]
        public void AFailedUploadOfAFileAlreadyOnTheServerCountsAsDone()
        {
            using (var srv = ServerProcess.Ftp("user", "pw"))
            {
                // on.jpg is placed on the server and then the whole local folder is deleted, so
                // neither upload can read its file.
                string dir = ServerProcess.NewFolder(), remote = Path.Combine(srv.Root, "www", "2016", "trip");
                var pics = new List<PictureFile> { Picture(dir, "on.jpg", 16), Picture(dir, "off.jpg", 16) };
                Directory.CreateDirectory(remote);
                File.Copy(Path.Combine(dir, "on.jpg"), Path.Combine(remote, "on.jpg"));
                Directory.Delete(dir, true);
                var log = new List<string>();
                // One failure makes the overall result false. The file already on the server still
                // gets its address, and off.jpg is left with an empty one.
                Assert.False(Helper().uploadPictureList(pics, delegate { }, (l, m) => log.Add(m)));
                Assert.Equal("http://pics.test/photos/2016/trip/on.jpg", pics[0].ImgUrl);
                Assert.Equal("", pics[1].ImgUrl);
                Assert.Contains("on.jpg: Upload failed", log);
            }
        }

        [Fact]
        public void ListRepliesOfUnixAndWindowsServersAreRead()
        {
            // The reply mixes Unix "ls -l" lines, with a leading "total" line to skip, and Windows
            // DIR lines. Names with spaces must stay whole, and a Windows <DIR> line gets size 0.
            var files = AFtpLib.ParseList("total 8\r\ndrwxr-xr-x   2 user group  4096 Jan 15 10:30 my photos\r\n-rw-r--r--   1 user group  1234 Jan 15  2020 a b.jpg\r\n"
                + "01-15-21  10:30AM       <DIR>          2020 trip\r\n01-15-21  10:31PM                 5678 c.jpg\r\n");
            Assert.Equal(new[] { "my photos True 4096", "a b.jpg False 1234", "2020 trip True 0", "c.jpg False 5678" }, files.Select(f => f.Name + " " + f.IsDirectory + " " + f.Size));
        }
    }
}
