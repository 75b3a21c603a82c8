using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AOAuthNET;
using Xunit;
using YandexFotkiAPI;

namespace PostHelper.Tests
{
    public class YandexTests
    {
        // Signs in through OAuth2 at the stand-in: the test reads the code the authorize page shows
        // and types it into the sign-in dialog.
        static string SignIn(string server)
        {
            // A Windows Forms timer, so ticks run on this thread while messages are pumped.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.OfType<SignInDialog>().FirstOrDefault();
                if (dialog == null) return;
                // Stopping first means each sign-in is answered once, even if later ticks still
                // find the dialog.
                timer.Stop();
                string page = new WebClient().DownloadString(dialog.Controls["lnkSignIn"].Text);
                // The code is the digits inside the page's <b id='code'> element, or an empty
                // string when the page has none.
                dialog.Controls["txtCode"].Text = Regex.Match(page, "<b id='code'>(\\d+)</b>").Groups[1].Value;
                ((Button)dialog.Controls["btnOK"]).PerformClick();
            };
            timer.Start();
            var auth = new OAuth2(YandexAPI.CLIENT_ID, YandexAPI.SECRET_KEY, server + "/authorize", server + "/token", YandexAPI.REDIRECT_URL, "popup");
            auth.GetAuthCode();
            timer.Dispose();
            return auth.GetAccessToken(OAuth2.AccessTokenType.OAuth2Token).access_token;
        }

        // The stand-in starts with albums "Album 1".."Album n", album i nested in album i / 3.
        static void Run(int albums, Action<YandexAPI> job)
        {
            int port = ServerProcess.FreePort();
            var proxy = WebRequest.DefaultWebProxy;
            using (new ServerProcess("python3", $"stubs/yandex/server.py --port {port} --albums {albums} --root {ServerProcess.NewFolder()}", port))
                try
                {
                    WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
                    var api = new YandexAPI(SignIn("http://127.0.0.1:" + port));
                    api.CreateYaServiceDoc();
                    api.CreateAlbumCollection();
                    job(api);
                }
                finally { WebRequest.DefaultWebProxy = proxy; }
        }

        /// <summary>
        /// Each album counts itself plus all its descendants, and an empty list gives 0.
        /// </summary>
        static int Count(System.Collections.Generic.List<YaAlbum> albums) => albums.Sum(a => 1 + Count(a.ChildAlbums));

        [Fact]
        public void SignsInReadsAlbumTreeCreatesAlbumUploadsAndListsPhotos()
        {
            Run(40, api =>
            {
                Assert.Equal("http://api-fotki.yandex.ru/api/users/me/albums/", api.ServiceDoc.AlbumListURL);
                // 40 albums come in pages of 30 and 10; every one is in the tree under its parent.
                var top = api.AlbumCollection.Albums;
                // Album i sits in album i / 3, so albums 1 and 2 (parent 0) are top-level and
                // albums 3, 4 and 5 sit in Album 1.
                Assert.Equal(new[] { "Album 1", "Album 2" }, top.Select(a => a.Title));
                Assert.Equal(new[] { "Album 3", "Album 4", "Album 5" }, top[0].ChildAlbums.Select(a => a.Title));
                Assert.Equal(40, Count(top));

                var album = api.CreateYaAlbum("Trip", null, "summer");
                Assert.Equal("Trip", album.Title);
                // A title and summary with &, <, > and quotes must come back unchanged, so
                // escaping holds both ways.
                var inner = api.CreateYaAlbum("Sea & <sand>", album.LinkAlbum, "a \"b\" & c");
                Assert.Equal("Sea & <sand>", inner.Title);
                Assert.Equal(album.LinkAlbum, inner.ParentAlbumLink);

                string path = Path.Combine(ServerProcess.NewFolder(), "photo.jpg");
                using (var bitmap = new Bitmap(300, 300))
                {
                    // Seeded random noise barely compresses, so the JPEG is large enough for
                    // several progress events and is the same on every run.
                    var random = new Random(1);
                    for (int x = 0; x < 300; x++)
                        for (int y = 0; y < 300; y++)
                            bitmap.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
                    bitmap.Save(path, ImageFormat.Jpeg);
                }
                long length = new FileInfo(path).Length;
                var sent = new System.Collections.Generic.List<int>();
                // Every event reports the whole file length as DataToSend, while DataSent is
                // collected to check it rises to that length.
                api.OnUploadMediaProgress += (s, e) => { Assert.Equal(length, e.DataToSend); sent.Add(e.DataSent); };
                var photo = api.UploadPhotoToAlbum(new YaPhoto(path), album);
                Assert.True(sent.Count > 2);
                Assert.Equal(length, sent.Last());
                Assert.StartsWith("urn:yandex:fotki:me:photo:", photo.ID);
                Assert.Equal(album.LinkAlbum, photo.ParentAlbumLink);
                // The original served at PhotoOrig must match the uploaded file byte for byte.
                Assert.Equal(File.ReadAllBytes(path), new WebClient().DownloadData(photo.PhotoOrig));

                api.CreatePhotoCollection(album.LinkPhotoCollection);
                // The album holds only the photo uploaded above.
                Assert.Equal(photo.ID, Assert.Single(api.PhotoCollection.Photos).ID);
            });
        }

        [Fact]
        public void GetAlbumFindsNestedAlbumAndUploadErrorCarriesServerText()
        {
            Run(13, api =>
            {
                // 13 / 3 = 4 and 4 / 3 = 1, so Album 13 sits in Album 4, which sits in Album 1.
                var nested = api.GetAlbum("Album 13");
                Assert.Equal("Album 4", nested.ParentAlbum.Title);
                Assert.Equal("Album 1", nested.ParentAlbum.ParentAlbum.Title);
                Assert.Null(api.GetAlbum("Album 14"));
                // A new YandexAPI built from the saved token and service document reads the whole
                // tree without signing in again.
                var again = new YandexAPI(api.AccessToken, api.ServiceDoc);
                again.CreateAlbumCollection();
                Assert.Equal(13, Count(again.AlbumCollection.Albums));

                string path = Path.Combine(ServerProcess.NewFolder(), "notes.jpg");
                File.WriteAllText(path, "not a picture");
                var ex = Assert.Throws<YandexFotkiWebException>(() => api.UploadPhotoToAlbum(new YaPhoto(path), nested));
                Assert.Equal("Unsupported media: the photo must be a JPEG image", ex.Message);
            });
        }
    }
}
