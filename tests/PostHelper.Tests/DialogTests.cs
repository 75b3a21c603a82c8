/*
 * Tests three PostHelper dialogs and the OldPosts builder against content served on the loopback
 * address. Serve runs an HttpListener on a free port with fixed pages. The tests find controls by
 * name, set their text, click buttons, and read back the fields the dialogs fill.
 * TitlePostGenerator is checked on one post page, SelectFolder on an FTP server from
 * ServerProcess, and OldPosts on the blog page and RSS feed that Blog builds. AssertCells checks
 * the table OldPosts writes: it counts the cells and looks for each expected post's picture link
 * and title link.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using PostHelper.GUI;
using Xunit;

namespace PostHelper.Tests
{
    public class DialogTests
    {
        // Serves the pages (by path) on 127.0.0.1 until disposed; other paths get 404.
        static HttpListener Serve(Dictionary<string, string> pages, out string root)
        {
            // HttpListener prefixes must end with "/", so root also serves as the base for page
            // addresses.
            root = "http://127.0.0.1:" + ServerProcess.FreePort() + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(root);
            listener.Start();
            // The thread is a background thread, so it never keeps the test process alive. Once
            // the listener is disposed, GetContext throws and the catch ends the loop quietly.
            new Thread(() =>
            {
                try
                {
                    for (;;)
                    {
                        var c = listener.GetContext();
                        string body;
                        // Pages are matched by AbsolutePath, so a query string is ignored. For an
                        // unknown path, body stays null and an empty 404 is sent.
                        c.Response.StatusCode = pages.TryGetValue(c.Request.Url.AbsolutePath, out body) ? 200 : 404;
                        var bytes = Encoding.UTF8.GetBytes(body ?? "");
                        c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        c.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        /// <summary>
        /// The search includes nested controls. Single fails the test when the name is missing or
        /// appears twice.
        /// </summary>
        static Control Find(Form f, string name) => f.Controls.Find(name, true).Single();
        /// <summary>
        /// PerformClick runs the Click handlers synchronously on this thread. It only clicks a
        /// button that can be selected, which is why each form is shown first.
        /// </summary>
        static void Click(Form f, string name) => ((Button)Find(f, name)).PerformClick();

        [Fact]
        public void TitlePostGeneratorFillsTitleTagsAndSummaryFromPost()
        {
            // This is the post's text before the cut anchor. The expected summary below wraps each
            // image in a link to the post and ends with a link to read on.
            const string intro = "A cold morning by the river.<br /><img src=\"http://pics.example/1.jpg\" alt=\"river\" /><br /><img src=\"http://pics.example/2.jpg\" />";
            var page = "<html><head>\n<meta property=\"og:title\" content=\"Walk in Tver, day 2\" />\n</head><body>\n"
                + "<article class=\" b-singlepost-body entry-content e-content \" lj-discovery-tags >" + intro + "<a name=\"cutid1\"></a>The rest.</article>\n"
                + "<div class=\"b-singlepost-tags\"><strong class=\"b-singlepost-tags-head\"> Tags: </strong><a href=\"http://u.example/tag/travel\" rel=\"tag\">travel</a>, <a href=\"http://u.example/tag/tver\" rel=\"tag\">tver</a>\n</div></body></html>";
            string root;
            using (Serve(new Dictionary<string, string> { ["/2017/walk.html"] = page }, out root))
            using (var form = new TitlePostGenerator())
            {
                form.Show();
                string url = root + "2017/walk.html";
                Find(form, "txtUrl").Text = url.Substring("http://".Length);
                Click(form, "btnGetIt");
                Assert.Equal("Walk in Tver, day 2", Find(form, "txtTitle").Text);
                Assert.Equal("travel,tver", Find(form, "txtTags").Text);
                // The expected href is unquoted and is the full address, scheme included.
                string link = "<a href=" + url + ">";
                string summary = "A cold morning by the river.<br />" + link + "<img src=\"http://pics.example/1.jpg\" alt=\"river\" /></a><br />"
                    + link + "<img src=\"http://pics.example/2.jpg\" /></a><br /><br />" + link + "Читать дальше...</a>";
                Assert.Equal(summary, Find(form, "txtSummary").Text);

                // A page that can't be read gives no post: the last page is not linked to the new address.
                Find(form, "txtUrl").Text = root + "2017/missing.html";
                Click(form, "btnGetIt");
                Assert.Equal(summary, Find(form, "txtSummary").Text);
            }
        }

        [Fact]
        public void SelectFolderListsFtpFoldersAndOkGivesRemotePath()
        {
            using (var ftp = ServerProcess.Ftp("poster", "secret"))
            {
                foreach (var name in new[] { "2015", "2016", "2017" })
                    Directory.CreateDirectory(Path.Combine(ftp.Root, name));
                // The helper is held as object because SelectFolder takes it by ref object.
                object service = new Ftp_Helper("127.0.0.1", "poster", "secret", "/", "http://127.0.0.1/pics/", "ftp");
                using (var dialog = new SelectFolder(null, ref service))
                {
                    dialog.Show();
                    Click(dialog, "btnGetFoldersFromServer");
                    var list = (ComboBox)Find(dialog, "cmbFolderList");
                    // The list entries may be full paths, with or without a trailing slash, so an
                    // entry is picked by its last name. Single fails if no entry or several
                    // entries match.
                    Func<string, string> item = n => list.Items.Cast<string>().Single(f => f.TrimEnd('/').EndsWith(n));
                    Assert.Equal(3, list.Items.Count);
                    list.SelectedItem = item("2015");
                    // Deleting the selected "2015" entry takes the list from 3 entries to 2.
                    Click(dialog, "btn_delete");
                    Assert.Equal(2, list.Items.Count);
                    list.SelectedItem = item("2017");
                    Click(dialog, "btnOk");
                    Assert.Equal(item("2017"), dialog.RemotePath);
                }
            }
        }

        // A blog page and an RSS feed of the same three posts, as the blog serves them.
        static Dictionary<string, string> Blog()
        {
            // Each post i (1 to 3) gets the number 10i, which is used in its post address and its
            // picture address.
            string page = "<html><body>\n", feed = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<rss version=\"2.0\"><channel><title>u</title><link>http://u.example/</link><description>u</description>\n";
            for (int i = 1; i <= 3; i++)
            {
                page += "<div id=\"post-u-10" + i + "\" class=\"post-asset asset\">\n<div class=\"asset-header\">\n"
                    + "<h2 class=\"asset-name page-header2\"><a href=\"http://u.example/10" + i + ".html\" class=\"subj-link\" >Day " + i + ": the river, again</a></h2>\n</div>\n"
                    + "<div class=\"asset-body\"><div class=\"user-icon\"><img src=\"http://pics.example/10" + i + ".jpg\" width=\"100\" alt=\"\" /><br /></div>\nText " + i + "\n</div></div>\n";
                // The last item has no description.
                feed += "<item><guid isPermaLink=\"true\">http://u.example/10" + i + ".html</guid><title>Day " + i + ": the river, again</title><link>http://u.example/10" + i + ".html</link>"
                    + (i < 3 ? "<description>&lt;img src=\"http://pics.example/10" + i + ".jpg\" alt=\"\" /&gt;&lt;br /&gt;Text " + i + "</description>" : "") + "</item>\n";
            }
            // The page is served at "/" and the feed at "/data/rss".
            return new Dictionary<string, string> { ["/"] = page + "</body></html>", ["/data/rss"] = feed + "</channel></rss>" };
        }

        static void AssertCells(string html, int posts)
        {
            // Each post gives two cells, one for its picture and one for its title, so 2 posts
            // give 4 "<td " matches.
            Assert.Equal(2 * posts, Regex.Matches(html, "<td ").Count);
            for (int i = 1; i <= 3; i++)
            {
                string link = "<a href=\"http://u.example/10" + i + ".html\"";
                // A post numbered at or below posts must appear, and any later post must not. With
                // posts = 2, post 103 must be absent.
                Assert.Equal(i <= posts, html.Contains(link + "><img alt=\"\" src=\"http://pics.example/10" + i + ".jpg\""));
                Assert.Equal(i <= posts, html.Contains(link + " target=\"_blank\">Day " + i + ": the river, again</a>"));
            }
        }

        [Fact]
        public void OldPostsMakesTableOfFirstPostsFromPageAndFeed()
        {
            string root;
            using (Serve(Blog(), out root))
            {
                // With false the blog page is read, and with true the RSS feed is read. Both must
                // give the same table of the first two posts.
                AssertCells(new OldPosts(root, false, 2).HTML, 2);
                AssertCells(new OldPosts(root + "data/rss", true, 2).HTML, 2);
            }
        }

        [Fact]
        public void OldPostsNegativeCountGivesNoCellsAndUnreadablePageNoHtml()
        {
            string root;
            using (Serve(Blog(), out root))
            {
                // A negative count yields a table with no cells at all.
                AssertCells(new OldPosts(root, false, -1).HTML, 0);
                // The one-argument constructor on a 404 page leaves HTML null.
                Assert.Null(new OldPosts(root + "missing.html").HTML);
            }
        }
    }
}
