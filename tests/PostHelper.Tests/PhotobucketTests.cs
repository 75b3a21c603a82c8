using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using AOAuthNET;
using PhotobucketNet;
using Xunit;

namespace PostHelper.Tests
{
    public class PhotobucketTests
    {
        const string Key = "YOUR_PHOTOBUCKET_API_KEY", Secret = "YOUR_PHOTOBUCKET_API_SECRET";

        static ServerProcess StandIn(int port, string secret) =>
            new ServerProcess("python3", string.Format("stubs/photobucket/server.py --port {0} --key {1} --secret {2} --folder stubs/photobucket/sample", port, Key, secret), port);

        /// <summary>Presses the backup button on a shown MainFrame, OKs the sign-in dialog, waits for the job; returns the log.</summary>
        static string[] Press(MainFrame frame, int proxyPort, List<string> signInLinks)
        {
            // Find searches child controls recursively, and Single throws unless exactly one
            // control has the name, so a renamed or duplicated control fails here and not later.
            var button = frame.Controls.Find("Btn_DoIt", true).Single();
            var list = (ListBox)frame.Controls.Find("listBoxRunLog", true).Single();
            var previous = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + proxyPort);
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            // Ticks run on this thread only while messages are pumped. Each dialog found is
            // recorded and closed with OK, so signInLinks grows by one for every sign-in a run
            // asks for.
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.OfType<SignInDialog>().FirstOrDefault();
                if (dialog == null) return;
                signInLinks.Add(dialog.Controls["lnkSignIn"].Text);
                ((Button)dialog.Controls["btnOK"]).PerformClick();
            };
            try
            {
                list.Items.Clear();
                timer.Start();
                ((Button)button).PerformClick();
                // The button stays disabled while the job runs. This pumps messages for at most
                // 300 × 50 ms = 15 s, and the pumping also lets the timer fire.
                for (int i = 0; i < 300 && !button.Enabled; i++) { Application.DoEvents(); Thread.Sleep(50); }
                // A few extra pumps after the button comes back let log lines posted at the very
                // end reach the list.
                for (int i = 0; i < 5; i++) { Application.DoEvents(); Thread.Sleep(20); }
                // Fails the test if the 15-second wait ran out with the job still going.
                Assert.True(button.Enabled);
                return list.Items.Cast<string>().ToArray();
            }
            finally
            {
                timer.Dispose();
                // Putting the old proxy back keeps later requests from going to a port whose
                // server is gone.
                WebRequest.DefaultWebProxy = previous;
            }
        }

        static void WithFrame(Action<MainFrame> test)
        {
            var context = SynchronizationContext.Current;
            // With this context, work posted through SynchronizationContext.Current is queued on
            // this thread, where the DoEvents calls in Press run it.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try
            {
                using (var frame = new MainFrame())
                {
                    frame.Show();
                    test(frame);
                }
            }
            finally { SynchronizationContext.SetSynchronizationContext(context); }
        }

        [Fact]
        public void BackupSignsInAndDownloadsEveryPictureIntoItsAlbumFolder()
        {
            // MainFrame saves beside the exe that runs: here the test host (the SDK's TestHostNetFramework folder).
            string pb = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "PB");
            string sample = Path.Combine(ServerProcess.RepoRoot, "stubs", "photobucket", "sample");
            int port = ServerProcess.FreePort();
            // Starting from an empty PB folder means the byte comparisons below see only this
            // run's downloads.
            if (Directory.Exists(pb)) Directory.Delete(pb, true);
            MainFrame.Photobucket = new Photobucket(Key, Secret);
            var links = new List<string>();
            try
            {
                using (StandIn(port, Secret))
                    WithFrame(frame =>
                    {
                        var log = Press(frame, port, links);
                        Assert.Single(links);
                        Assert.StartsWith("http://photobucket.com/apilogin/login?oauth_token=", links[0]);
                        Assert.Contains(log, l => l.EndsWith("User Login Succeeded"));
                        // Paths relative to the sample folder, such as Trips/Alps/snow.png, so
                        // each one is looked up under PB in the same album folders.
                        var pictures = Directory.GetFiles(sample, "*", SearchOption.AllDirectories).Select(f => f.Substring(sample.Length + 1)).ToArray();
                        Assert.Equal(3, pictures.Length);
                        foreach (var p in pictures)
                        {
                            Assert.Equal(File.ReadAllBytes(Path.Combine(sample, p)), File.ReadAllBytes(Path.Combine(pb, p)));
                            Assert.Contains(log, l => l.EndsWith(Path.GetFileName(p) + " Downloded"));
                        }
                        // The saved list holds one line per picture, three for this sample.
                        Assert.Equal(3, File.ReadAllLines(Path.Combine(pb, "Photobucket_Fuck.txt")).Length);
                        Assert.Contains("/Trips/Alps/,http://i1.photobucket.com/albums/aa1/sample/Trips/Alps/snow.png,snow.png",
                            File.ReadAllLines(Path.Combine(pb, "Photobucket_Fuck_out.txt")));

                        // Ticked box: the saved list (cut to one line here) is used as it is, the file there is skipped.
                        string saved = Path.Combine(pb, "Photobucket_Fuck.txt");
                        // Keeping only the first line means the ticked-box run below works on a
                        // single picture.
                        File.WriteAllLines(saved, File.ReadAllLines(saved).Take(1));
                        ((CheckBox)frame.Controls.Find("checkBox1", true).Single()).Checked = true;
                        log = Press(frame, port, links);
                        // links still holds one entry, so the second run opened no new sign-in
                        // dialog. The one listed picture is already on disk from the first run,
                        // which gives exactly one skip line.
                        Assert.Single(links);
                        Assert.Single(File.ReadAllLines(saved));
                        Assert.Single(log, l => l.EndsWith("already exist, skiped"));

                        // Ticked box and no saved list: the job fails, and says why.
                        File.Delete(saved);
                        log = Press(frame, port, links);
                        Assert.Contains(log, l => l.Contains("[Error] ") && l.Contains("Photobucket_Fuck.txt"));
                    });
            }
            finally { if (Directory.Exists(pb)) Directory.Delete(pb, true); }
        }

        [Fact]
        public void WrongSecretLogsApiErrorAndNoServerLogsNetworkProblems()
        {
            int port = ServerProcess.FreePort();
            MainFrame.Photobucket = new Photobucket(Key, Secret);
            WithFrame(frame =>
            {
                using (StandIn(port, "another-secret"))
                    Assert.Contains(Press(frame, port, new List<string>()), l => l.EndsWith("[Error] Error Code: 7: Authentication failed signature check"));
                Assert.Contains(Press(frame, port, new List<string>()), l => l.EndsWith("[Error] Network problems"));
            });
        }

        [Fact]
        public void SignatureAndEncodingFollowOAuth1()
        {
            // Fixed consumer key, token, timestamp and nonce make the base string and signature
            // the same on every run.
            var parameters = new Dictionary<string, string>
            {
                { "oauth_consumer_key", "dpx95u4j0o4d8s18" }, { "oauth_token", "nnpp935s01sl7vtp" },
                { "oauth_signature_method", "HMAC-SHA1" }, { "oauth_timestamp", "1191242096" },
                { "oauth_nonce", "kllo9940pd9333jh" }, { "oauth_version", "1.0" }
            };
            // The URL's query parameters are merged with the oauth ones and sorted by name. The
            // result is joined as name=value pairs with &, and percent-encoded once more after the
            // method and the URL without its query, as the expected string shows.
            string baseSign = OAuthCommonUtils.getBasesign("GET", "http://photos.example.net/photos?size=original&file=vacation.jpg", parameters);
            Assert.Equal("GET&http%3A%2F%2Fphotos.example.net%2Fphotos&file%3Dvacation.jpg%26oauth_consumer_key%3Ddpx95u4j0o4d8s18%26oauth_nonce%3Dkllo9940pd9333jh"
                + "%26oauth_signature_method%3DHMAC-SHA1%26oauth_timestamp%3D1191242096%26oauth_token%3Dnnpp935s01sl7vtp%26oauth_version%3D1.0%26size%3Doriginal", baseSign);
            Assert.Equal("euCETSFRrfu+d7U+bF7Tg/n4H/s=", OAuthCommonUtils.getHMACSHA1("kd94 hsx0&dshaf6ei", "pfkkdhi9sl3r4s00", baseSign));
            // Letters, digits and ~-._ stay as they are, and everything else becomes %XX. That
            // includes space (%20, not +) and é, which is written as its two UTF-8 bytes %C3%A9.
            Assert.Equal("a%20b%21%2A%27%28%29~-._%3B%2F%3F%3A%40%26%3D%2B%24%2C%C3%A9", OAuthCommonUtils.UrlEncode("a b!*'()~-._;/?:@&=+$,é"));
        }
    }
}
