/*
 * Uploads pictures to an FTP server and reports progress and log messages through callbacks the
 * caller supplies. The constructor fills the connection settings and marks the service as FTP.
 * uploadPictureList keeps the callbacks and running byte totals in fields. It then uploads each
 * picture that has no URL yet through a fresh FtpClient whose events read and update those fields;
 * on success the picture's public URL is built from HttpPath, RemotePath and the file name. Folder
 * listing uses the same client library, while the folder check and folder creation just report
 * success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Authentication;
using System.IO;
using OpenDotNetFtpLib;
using PostHelper.Services;

namespace PostHelper
{
    [Serializable()]
    public class Ftp_Helper : AUploadService
    {
        public delegate void ProgressEvent(PictureFile File, long BytesTotal, long FileSize, long TotalBytesDirectorySent, long TotalBytesDirectory, long StartTickCount);
        public delegate void WriteLog(Level lev, String msg);

        #region Propertyes
        string _host;
        /// <summary>
        /// Separate from the base class's password: the Pass property below hides the base one, so
        /// the constructor and this class's FTP calls read this field, while code holding an
        /// AUploadService reference reads the base property.
        /// </summary>
        string _pass;

        string _htpppath;
        #endregion

        #region constructor
        public Ftp_Helper(string host, string user, string pass, string starpath, string httppath, string name)
        {
            Host = host;
            User = user;
            Pass = pass;
            StartPath = starpath;
            HttpPath = httppath;
            Name = name;

            Type = UploadServiceEnum.Type.Ftp;
        }
        #endregion
        #region NotSave
        /// <summary>
        /// Per-upload state shared with the event handlers: the picture in flight, the bytes
        /// expected and sent across the whole list, and the start time. Only the picture and the
        /// callbacks are excluded from serialization; the three counters are serialized with the
        /// object.
        /// </summary>
        [NonSerialized]
        PictureFile _currentPicture;
        long TotalByteToSend = 0;
        long TotalByteSend = 0;
        long StartTickCount = 0;
        [NonSerialized]
        PostHelper.ProgressEvent pe;
        [NonSerialized]
        PostHelper.WriteLog wl;
        #endregion
        #region Methods

        public string Host
        {
            get { return _host; }
            set { _host = value; }
        }

        public string Pass
        {
            get { return _pass; }
            set { _pass = value; }
        }

        public string HttpPath
        {
            get { return _htpppath; }
            set
            {
                if (value.EndsWith("/"))
                    _htpppath = value.Substring(0, value.Length - 1);
                else
                    _htpppath = value;
            }
        }

        public bool testConntecion(ref string ErrMsg)
        {
            try
            {
                // Lists the root directory of Host with a 30-second timeout in passive mode; any
                // failure, including a login error, lands in the catch and its message is returned
                // through ErrMsg.
                FtpWebRequest request = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + Host, UriKind.Absolute));
                request.Credentials = new NetworkCredential(this.User, this.Pass);
                request.Timeout = 30000; //miliseconds
                request.UsePassive = true;
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                response.Close();
                return true;
            }
            catch (Exception Ex)
            {
                ErrMsg = Ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Список папок на сервере
        /// </summary>
        /// <returns>Список папок</returns>
        public override List<string> getFolders(string PathToSearch, PostHelper.WriteLog wl = null)
        {
            List<string> _return = new List<string>();
            // Port 21 is fixed; the library fills _return by reference, starting from
            // FullRemotePath, which is StartPath and RemotePath joined with a single slash.
            FtpClient client = new FtpClient(Host, User, Pass, 21);
            client.AlldirectoryList(FullRemotePath, StartPath, PathToSearch, ref _return, true);
            return _return;
        }     

        //Протеворечит LSP, но реалзуетя исходя из функциональности приложения
        public  override Boolean isFolderExist(string path)
        {
            // Reports success without contacting the server.
            return true;
        }

        public override Boolean CreateFolder(string path)
        {
            return true;
        }
        public override bool uploadPictureList(List<PictureFile> pic_list, PostHelper.ProgressEvent pe, PostHelper.WriteLog wl)
        {
            bool ret = true;
            this.pe = pe;
            this.wl = wl;


            TotalByteSend = 0;
            TotalByteToSend = 0;
            StartTickCount = DateTime.Now.Ticks;

            // Pictures that already carry a URL count as uploaded and are left out of the total,
            // so a list made only of such pictures ends in the "Nothing to send" branch.
            foreach (PictureFile item in pic_list)
            {
                if (String.IsNullOrEmpty(item.ImgUrl))
                    TotalByteToSend += item.FileLength;
            }
            if(TotalByteToSend==0)
            {
                wl(Level.Info, "Nothing to send");
                return true;
            }
            bool _newsession = true;
            foreach (PictureFile item in pic_list.Where(p => String.IsNullOrEmpty(p.ImgUrl)))
            {
                _currentPicture = item;
                // A new client per picture, whose handlers read _currentPicture, so that field
                // must be set before Upload is called.
                FtpClient ftpClient = new FtpClient(Host, User, Pass,21,true);
                ftpClient.UploadProgressChanged += new EventHandler<UploadProgressChangedLibArgs>(ftpClient_UploadProgressChanged);
                ftpClient.UploadFileCompleted += new EventHandler<UploadFileCompletedEventLibArgs>(ftpClient_UploadFileCompleted);
                ftpClient.MessageSended += new EventHandler<MessageLibArgs>(ftpClient_MessageSendet);


                // Only the first upload in the list runs with a new session; the flag is cleared
                // right after, so every later picture passes false.
                ftpClient.Upload(Path.GetDirectoryName(item.ImgPath), item.ImgName, FullRemotePath, item.ImgName, _newsession);
                if (_newsession)
                    _newsession = !_newsession;
                if(ftpClient.ProcessSusseful)                    
                    item.ImgUrl = UriCombine.UriHelp.Combine(new Uri(HttpPath), RemotePath, item.ImgName);
                else
                {
                    long test=0;
                    // When the client reports failure, the file is looked up on the server; if it
                    // is there, the picture still gets its URL and does not count as a failure.
                    if (ftpClient.FileExists(FullRemotePath,item.ImgName, out test))
                        item.ImgUrl = UriCombine.UriHelp.Combine(new Uri(HttpPath), RemotePath, item.ImgName);
                    else
                        ret = false;
                }
            }
            return ret;
        }

        public override void CancelOperation()
        {

        }

        private void ftpClient_UploadFileCompleted(object sender, UploadFileCompletedEventLibArgs e)
        {
            string msg = String.Empty;
            switch (e.TransmissionState)
            {
                case TransmissionState.UploadingFinishedSuccessfully:
                    msg = "Upload successfully finished";
                    wl(Level.Info, _currentPicture.ImgName + ": " + msg);
                    break;

                default:
                    msg = "Upload failed";
                    wl(Level.Error, _currentPicture.ImgName + ": " + msg);
                    break;
            }

        }

        private void ftpClient_UploadProgressChanged(object sender, UploadProgressChangedLibArgs e)
        {
            string msg = String.Empty;
            switch (e.TransmissionState)
            {
                case TransmissionState.Uploading:
                    msg = "Uploading..";
                    break;
                case TransmissionState.CreatingDir:
                    msg = "Creating (sub)directory..";
                    break;
                case TransmissionState.ProofingDirExits:
                    msg = "Proofing if directory exits..";
                    break;
                default:
                    msg = "Upload failed";    
                    break;
            }
            // Every state other than Uploading, including the fallback "Upload failed" text, is
            // logged at Info level and skips the progress callback.
            if (e.TransmissionState != TransmissionState.Uploading)
            {
                wl(Level.Info, msg);
                return;
            }
            // The list-wide total grows by each chunk read; the callback gets the library's
            // per-file sent and size values together with the list totals and the start time in
            // ticks.
            TotalByteSend += e.BytesRead;
            pe(_currentPicture,e.BytesSent, e.TotalBytesToSend, TotalByteSend, TotalByteToSend, StartTickCount);

        }

        private void ftpClient_MessageSendet(object sender, MessageLibArgs e)
        {
            string msg = String.Empty;
            msg = e.Message;
            // Library messages are forwarded with their own level.
            wl(e.Type, msg);

        }

        #endregion

    }
}
