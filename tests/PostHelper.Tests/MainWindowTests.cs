/*
 * Tests the main PostHelper window and program. One test starts PostHelper.exe under mono and
 * polls the X window tree for its title. One builds a MainFrame in this process and checks its
 * control labels and the log lines written from the UI thread and from a worker thread. One runs
 * the -Release switch in a copy of the build folder and checks the manifest and zip it writes. Run
 * starts a process in the build folder, or in a given folder, and returns its standard output once
 * it exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PostHelper;
using Xunit;

namespace PostHelper.Tests
{
    public class MainWindowTests
    {
        static string Bin => Path.GetDirectoryName(typeof(MainFrame).Assembly.Location);

        static string Run(string file, string args, string dir = null)
        {
            var p = Process.Start(new ProcessStartInfo(file, args) { WorkingDirectory = dir ?? Bin, UseShellExecute = false, RedirectStandardOutput = true });
            // Output is read to the end before WaitForExit, so the child never blocks on a full
            // pipe.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        [Fact]
        public void WindowTitleShowsVersionAndBuildDate()
        {
            var app = Process.Start(new ProcessStartInfo("mono", "PostHelper.exe") { WorkingDirectory = Bin, UseShellExecute = false });
            try
            {
                // Windows of this test process (whose entry assembly is the test host) may be listed too.
                var version = typeof(MainFrame).Assembly.GetName().Version.ToString();
                string title = null;
                // Polls up to 60 times, 500 ms apart (about 30 seconds), until the window tree
                // shows the title.
                for (int i = 0; i < 60 && title == null; i++, Thread.Sleep(500))
                    title = Run("xwininfo", "-root -tree").Split('\n').FirstOrDefault(l => l.Contains("\"PostHelper Version: " + version + ", build: "));
                Assert.NotNull(title);
                var built = File.GetLastWriteTime(typeof(MainFrame).Assembly.Location);
                // The build date in the title is the assembly file's write time in the current
                // culture's short date format.
                Assert.Contains(built.ToString("d"), title);
            }
            finally { app.Kill(); }
        }

        [Fact]
        public void WindowShowsLabelledControlsAndLogLines()
        {
            using (var frame = new MainFrame())
            {
                frame.Show();
                string Text(string name) => frame.Controls.Find(name, true).Single().Text;
                Assert.Equal("Backup Photobucket", Text("Btn_DoIt"));
                Assert.Equal("Use saved image list", Text("checkBox1"));
                Assert.Equal("Logout", Text("metroButton1"));
                Assert.Equal("Donate", Text("btnDonate"));

                frame.WriteLog(Level.Warning, "hello log");
                // WriteLog is called from a thread-pool thread. Its line can reach the list later,
                // so the loop below pumps messages for up to 50 × 20 ms until two items are there.
                Task.Run(() => frame.WriteLog(Level.Error, "from worker")).Wait();
                var list = (ListBox)frame.Controls.Find("listBoxRunLog", true).Single();
                for (int i = 0; i < 50 && list.Items.Count < 2; i++) { Application.DoEvents(); Thread.Sleep(20); }
                // Contains is used because each line holds more than the level in brackets and the
                // message.
                Assert.Contains("[Warning] hello log", (string)list.Items[0]);
                Assert.Contains("[Error] from worker", (string)list.Items[1]);
            }
        }

        [Fact]
        public void ReleaseSwitchWritesManifestAndZip()
        {
            // The build is copied to a fresh temp folder so the release files are written away
            // from the build output.
            string dir = Path.Combine(Path.GetTempPath(), "release-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            foreach (var f in Directory.GetFiles(Bin))
                File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            Assert.Contains("Done!", Run("mono", "PostHelper.exe -Release", dir));

            var version = typeof(MainFrame).Assembly.GetName().Version.ToString();
            // The manifest's version attribute must equal the assembly version. The space before
            // "=" is part of the expected text.
            Assert.Contains("<Manifest version =\"" + version + "\">", File.ReadAllText(Path.Combine(dir, "update.xml")));
            // The zip must hold exactly these files; entries are sorted before the comparison.
            using (var zip = ZipFile.OpenRead(Path.Combine(dir, "PostHelper.zip")))
                Assert.Equal(new[] { "DotNetZip.dll", "MetroFramework.dll", "Newtonsoft.Json.dll", "PostHelper.exe", "QuateVik.dll",
                    "System.Buffers.dll", "System.Memory.dll", "System.Numerics.Vectors.dll", "System.Resources.Extensions.dll", "System.Runtime.CompilerServices.Unsafe.dll" },
                    zip.Entries.Select(e => e.FullName).OrderBy(n => n));
        }
    }
}
