/*
 * Speaks FTP for derived clients over one control connection. Connect opens it and logs in,
 * Command writes a line, and ReadReply collects the reply code, keeping the text in Reply so that
 * Expect can throw it. A transfer opens with OpenData, which gets a passive port and connects a
 * second socket before sending its command, and ends with CloseData, which reads the closing
 * reply. List chains these calls and hands the text to ParseList, which matches Unix and Windows
 * lines by regex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

using System.Text.RegularExpressions;

namespace OpenDotNetFtpLib
{
    internal enum FileListStyle
    {
        UnixStyle,
        WindowsStyle,
        Unknown
    };

    /// <summary>
    /// A default-initialised value reads as UploadingFinishedSuccessfully.
    /// </summary>
    public enum TransmissionState
    {
        UploadingFinishedSuccessfully,
        Failed,
        LocalFileBiggerAsRemoteFile,
        ProofingDirExits,
        CreatingDir,
        Uploading
    }

    /// <summary>
    /// One parsed LIST entry; Flags, Owner and Group stay empty for Windows-style lines, which
    /// carry none of them.
    /// </summary>
    public struct FileStruct
    {
        public string Flags;
        public string Owner;
        public string Group;
        public bool IsDirectory;
        public DateTime? CreateTime;
        public string CreateTimeString;
        public string Name;
        public long Size;
    }

    /// <summary>
    /// The FTP protocol underneath FtpClient: one control connection, replies read by their code,
    /// passive data connections and LIST replies parsed in Unix and Windows styles.
    /// </summary>
    public abstract class AFtpLib
    {
        /// <summary>
        /// Unix lines have ten mode characters, a link count, owner, group and size, then month,
        /// day, and a time or a year; the name takes the rest of the line, spaces included.
        /// </summary>
        static readonly Regex UnixLine = new Regex(@"^(?<flags>[-dlbcps][-rwxsStT]{9})\S*\s+\d+\s+(?<owner>\S+)\s+(?<group>\S+)\s+(?<size>\d+)\s+(?<time>\w{3}\s+\d{1,2}\s+(\d{1,2}:\d{2}|\d{4}))\s(?<name>.+)$");
        /// <summary>
        /// Windows lines have a date and a time with an optional AM/PM, then either &lt;DIR&gt; or
        /// a size; the size group succeeds only for files, which is how ParseList tells folders
        /// apart.
        /// </summary>
        static readonly Regex WindowsLine = new Regex(@"^(?<time>\d{2}-\d{2}-\d{2,4}\s+\d{1,2}:\d{2}\s*([AP]M)?)\s+(?<dir><DIR>|(?<size>\d+))\s+(?<name>.+)$", RegexOptions.IgnoreCase);
        static readonly Regex PassiveAddress = new Regex(@"(\d+),(\d+),(\d+),(\d+),(\d+),(\d+)");

        protected readonly string Host, User, Pass;
        protected readonly int Port;
        TcpClient _control;
        StreamReader _reader;

        /// <summary>The last reply of the server, code included.</summary>
        protected string Reply { get; private set; }

        protected AFtpLib(string host, string user, string pass, int port)
        {
            Host = host;
            User = user;
            Pass = pass;
            Port = port;
        }

        /// <summary>Connects and logs in; a refused login throws with the server's reply.</summary>
        protected void Connect(bool binary)
        {
            _control = new TcpClient(Host, Port) { ReceiveTimeout = 30000, SendTimeout = 30000 };
            _reader = new StreamReader(_control.GetStream(), Encoding.UTF8);
            Expect(ReadReply(), 220);
            int code = Command("USER " + User);
            // 331 asks for a password; a server that answers USER with 230 is logged in without
            // PASS, and any other code fails the check below.
            if (code == 331)
                code = Command("PASS " + Pass);
            Expect(code, 230);
            Expect(Command(binary ? "TYPE I" : "TYPE A"), 200);
        }

        protected void Quit()
        {
            if (_control == null)
                return;
            try { Command("QUIT"); }
            catch (Exception) { }
            _control.Close();
            _control = null;
        }

        protected int Command(string command)
        {
            byte[] line = Encoding.UTF8.GetBytes(command + "\r\n");
            // The command is written straight to the socket while replies come through _reader;
            // each command waits for its own reply, so the two stay paired.
            _control.GetStream().Write(line, 0, line.Length);
            return ReadReply();
        }

        /// <summary>Reads one reply, a multi-line one up to its "code " line, and returns its code.</summary>
        protected int ReadReply()
        {
            string line = _reader.ReadLine();
            if (line == null || line.Length < 3)
                throw new IOException("Connection closed by " + Host);
            // A dash after the code opens a multi-line reply. For example, "211-Features" runs up
            // to the line starting "211 ", and only that last line is kept in Reply.
            if (line.Length > 3 && line[3] == '-')
            {
                string end = line.Substring(0, 3) + " ";
                do line = _reader.ReadLine();
                while (line != null && !line.StartsWith(end));
                if (line == null)
                    throw new IOException("Connection closed by " + Host);
            }
            Reply = line;
            return int.Parse(line.Substring(0, 3));
        }

        protected void Expect(int code, int wanted)
        {
            // Reply holds the text of the reply that gave code, so the exception carries the
            // server's own message.
            if (code != wanted)
                throw new IOException(Reply);
        }

        /// <summary>Changes to a folder given with either slash kind; "/" at the start makes it absolute.</summary>
        protected bool ChangeDir(string path)
        {
            string dir = path.Replace('\\', '/');
            // An empty path counts as success without sending CWD; otherwise only reply 250 does.
            return dir.Length == 0 || Command("CWD " + dir) == 250;
        }

        /// <summary>Opens a passive data connection and sends the command that uses it.</summary>
        protected NetworkStream OpenData(string command)
        {
            Expect(Command("PASV"), 227);
            Match m = PassiveAddress.Match(Reply);
            string ip = string.Join(".", m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value, m.Groups[4].Value);
            // The data socket is connected before the command is sent, so the server's listener is
            // reached before the transfer starts.
            var data = new TcpClient(ip, int.Parse(m.Groups[5].Value) * 256 + int.Parse(m.Groups[6].Value)) { ReceiveTimeout = 30000, SendTimeout = 30000 };
            int code = Command(command);
            if (code != 125 && code != 150)
            {
                data.Close();
                throw new IOException(Reply);
            }
            return data.GetStream();
        }

        /// <summary>Closes a data connection and checks the server's reply on the transfer.</summary>
        protected void CloseData(NetworkStream data)
        {
            // Closing first ends the transfer from this side. The 226 reply that follows must be
            // read here, or it would be taken as the reply to the next command.
            data.Close();
            Expect(ReadReply(), 226);
        }

        /// <summary>The files and folders of the current folder.</summary>
        protected List<FileStruct> List()
        {
            NetworkStream data = OpenData("LIST");
            string text;
            using (var reader = new StreamReader(data, Encoding.UTF8))
                text = reader.ReadToEnd();
            CloseData(data);
            return ParseList(text);
        }

        internal static FileListStyle GuessStyle(string line)
        {
            if (UnixLine.IsMatch(line))
                return FileListStyle.UnixStyle;
            if (WindowsLine.IsMatch(line))
                return FileListStyle.WindowsStyle;
            return FileListStyle.Unknown;
        }

        /// <summary>Reads a LIST reply; lines of neither style ("total 8" and the like) are skipped.</summary>
        internal static List<FileStruct> ParseList(string text)
        {
            var list = new List<FileStruct>();
            foreach (string line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                FileListStyle style = GuessStyle(line);
                if (style == FileListStyle.Unknown)
                    continue;
                Match m = (style == FileListStyle.UnixStyle ? UnixLine : WindowsLine).Match(line);
                // Groups the chosen regex lacks give empty values. In Unix style a leading d marks
                // a folder; in Windows style a missing size does, and Size then stays zero.
                var file = new FileStruct
                {
                    Flags = m.Groups["flags"].Value,
                    Owner = m.Groups["owner"].Value,
                    Group = m.Groups["group"].Value,
                    IsDirectory = style == FileListStyle.UnixStyle ? line[0] == 'd' : !m.Groups["size"].Success,
                    CreateTimeString = m.Groups["time"].Value,
                    Name = m.Groups["name"].Value,
                    Size = m.Groups["size"].Success ? long.Parse(m.Groups["size"].Value) : 0
                };
                DateTime time;
                // A time that does not parse leaves CreateTime null, and the raw text stays in
                // CreateTimeString.
                if (DateTime.TryParse(file.CreateTimeString, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out time))
                    file.CreateTime = time;
                list.Add(file);
            }
            return list;
        }
    }
}
