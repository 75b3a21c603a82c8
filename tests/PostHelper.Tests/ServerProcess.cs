/*
 * Starts helper servers as child processes for the tests and stops them on Dispose. The
 * constructor launches the command with the repository root as working folder, so relative
 * stubs/... paths in the arguments resolve. It returns only once a TCP connection to the port
 * succeeds. FreePort and NewFolder give each test its own port and temp folder, and Ftp combines a
 * new folder with the fixed port 21.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PostHelper.Tests
{
    /// <summary>
    /// A server the tests start as a process on 127.0.0.1 and stop on Dispose.
    /// </summary>
    public sealed class ServerProcess : IDisposable
    {
        readonly Process _process;
        public int Port { get; }
        public string Root { get; }

        /// <summary>The repository's top folder (stubs/ lives there).</summary>
        public static string RepoRoot
        {
            get
            {
                var dir = Path.GetDirectoryName(typeof(ServerProcess).Assembly.Location);
                // Climbs one parent folder at a time from the test assembly's folder until one
                // holds PostHelper.slnx.
                while (!File.Exists(Path.Combine(dir, "PostHelper.slnx")))
                    dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the OS pick an unused loopback port. The listener is stopped at once, so
            // the server can bind that port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ph-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Starts "file args" and waits until it accepts connections on port.</summary>
        public ServerProcess(string file, string args, int port, string root = null)
        {
            Port = port;
            Root = root;
            _process = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, WorkingDirectory = RepoRoot });
            // Tries up to 100 times, 100 ms apart, which is about 10 s. A successful connection is
            // closed at once and the constructor returns.
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            // Kills a process that never opened the port before reporting the failure.
            Dispose();
            throw new InvalidOperationException(file + " " + args + " did not start");
        }

        /// <summary>Debian's pyftpdlib on port 21 (Ftp_Helper fixes it), serving a new folder.</summary>
        public static ServerProcess Ftp(string user, string pass)
        {
            string root = NewFolder();
            return new ServerProcess("/usr/bin/python3", string.Format("-m pyftpdlib -i 127.0.0.1 -p 21 -w -d {0} -u {1} -P {2}", root, user, pass), 21, root);
        }

        public void Dispose()
        {
            // Waits up to 5 s for the process to exit. An InvalidOperationException from a process
            // no longer there is ignored.
            try { if (!_process.HasExited) { _process.Kill(); _process.WaitForExit(5000); } } catch (InvalidOperationException) { }
        }
    }
}
