/*
 * Uploads pictures into a tree of albums through a MyHost API client built from APIUrl and Token.
 * Every public method first calls InitMyAPI, which replaces the client and authorizes it when the
 * token is missing or past ExpDate. Folders map to albums: a path split on slashes or backslashes
 * is walked one segment at a time, reusing child albums by name and creating missing ones. An
 * upload makes sure the RemotePath album chain exists, then sends each picture without a URL to
 * that album and stores the link it gets back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MyFotkiAPI;
using PostHelper.Services;

namespace PostHelper
{
    [Serializable()]
    internal class OwnHost_Helper : AUploadService
    {
        public delegate void ProgressEvent(PictureFile File, long BytesTotal, long FileSize, long TotalBytesDirectorySent, long TotalBytesDirectory, long StartTickCount);
        public delegate void WriteLog(Level lev, String msg);
        public bool NoDupsLocal { get; set; }
        public bool NoDubsGlobal { get; set; }
        public string APIUrl { get; set; }
        public string Token { get; set; }
        public string ExpDate { get; set; }


        #region constructor
        public OwnHost_Helper(string name, bool _nodupsglobal, bool _nodubslocal,string apiurl, string user = "", string pass = "")
        {
            NoDubsGlobal = _nodupsglobal;
            NoDupsLocal = _nodubslocal;
            Name = name;
            APIUrl = apiurl;
            Type = UploadServiceEnum.Type.OwnHost;
        }
        #endregion

        /// <summary>
        /// Получить альбом
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public MyAlbum GetAlbum(string path, PostHelper.WriteLog wl = null)
        {
            // Loads the album collection for path before asking for the album itself; the result
            // can be null, which getFolders and CreateFolder check.
            InitMyAPI(wl);
            MyHost.GetAlbumCollection(path);
            return MyHost.GetAlbum(path);
        }

        private void InitMyAPI(PostHelper.WriteLog wl=null)
        {
            // Builds a new client on every call, so getFolders, which also goes through GetAlbum,
            // builds it twice. ExpDate is parsed only when Token is non-empty, and must then hold
            // a date that DateTime.Parse accepts.
            MyHost = new MyHost(APIUrl, Token);
            if (String.IsNullOrEmpty(Token) || DateTime.Parse(ExpDate) < DateTime.Now)
                if (!MyHost.isAuthorized())
                    try
                    {
                        MyHost.Authorize();
                    }
                    catch (MyFotkiApiException ex)
                    {
                        // Logged only when a log callback was passed.
                        wl?.Invoke(Level.Error, "MyAPI authorization error: "+ex.ResponseMessage);
                    }
        }

        #region Methods
        public override List<string> getFolders(string PathToSearch, PostHelper.WriteLog wl=null)
        {
            InitMyAPI(wl);
            var album = GetAlbum(PathToSearch,null);
            List<string> _retunr= new List<string>();
            if(album!=null)
                _retunr= album.GetAlbumsList(null);
            return _retunr;
        }

        public override Boolean isFolderExist(string path)
        {
            InitMyAPI(wl);
            // Existence is judged by the child list: true only when getFolders returns at least
            // one name for the path.
            if (getFolders(path, null).Count==0)
                return false;
            return true;

        }

        public override Boolean CreateFolder(string path)
        {
            InitMyAPI(wl);            
            var regex = new Regex(@"[/\\]", RegexOptions.IgnoreCase);
            // Splits on either separator and drops empty parts, so "/a//b\c" gives a, b, c; a path
            // with no non-empty part makes First throw.
            var mas = regex.Split(path).Where(s => s != string.Empty).ToList();
            
            
            // The first segment is looked up, or created as a top-level album with ID -1 passed to
            // CreateMyAlbum.
            MyAlbum _newalbum = GetAlbum(mas.First(),null);
            if (_newalbum == null)
            { 
                _newalbum = new MyAlbum();
                _newalbum.ID = -1;
                _newalbum.Name = mas.First();
                _newalbum = MyHost.CreateMyAlbum(_newalbum);
            }

            foreach (var item in mas.Skip(1))
            {
                // Each further segment is reused if the current album has a child with that name,
                // otherwise created with the current album's ID as parent; the result becomes the
                // parent for the next segment.
                var a = _newalbum?.GetChildAlbum(item);
                 var b = new MyAlbum();
                if (a != null)                
                    _newalbum = a;
                else
                {
                    b.Name = item;
                    b.P_ID = _newalbum.ID;
                    _newalbum = MyHost.CreateMyAlbum(b);
                }    
                     

            }
            return true;
        }

        public override bool uploadPictureList(List<PictureFile> pic_list,
            PostHelper.ProgressEvent pe,
            PostHelper.WriteLog wl)
        {
            bool ret = true;


            #region Init Progress

            this.pe = pe;
            this.wl = wl;

            TotalByteSend = 0;
            TotalByteToSend = 0;
            StartTickCount = DateTime.Now.Ticks;

            foreach (var item in pic_list)
            {
                if (String.IsNullOrEmpty(item.ImgUrl))
                    TotalByteToSend += item.FileLength;
            }
            if (TotalByteToSend == 0)
            {
                wl(Level.Info, "Nothing to send");
                return true;
            }



            #endregion


            // Ensures the whole RemotePath chain exists before the album is fetched; RemotePath is
            // stored with the system directory separator, which CreateFolder splits on like a
            // slash.
            CreateFolder(RemotePath);


            var a=MyHost.GetAlbum(RemotePath);


            MyHost.OnUploadMediaProgress+=new MyHost.UploadPhotoProgressHandler(MyClient_UploadProgressChanged);
            // There is no exception handling in this loop: a failed upload leaves it and
            // propagates to the caller, so later pictures keep empty URLs, and the method returns
            // true whenever it completes.
            foreach (PictureFile item in pic_list.Where(p => String.IsNullOrEmpty(p.ImgUrl)))
            {
                _currentPicture = item;

                var pic = new MyPhoto(item.ImgPath,a.ID);


                MyHost.UploadPhotoToAlbum(pic, a);
                item.ImgUrl = pic.link;
                wl(Level.Info, _currentPicture.ImgName + ": Upload successfully finished");



            }
            return ret;
        }
        public override void CancelOperation()
        {

        }





        #region NotSave
        [NonSerialized]
        private PictureFile _currentPicture;
        long TotalByteToSend = 0;
        long TotalByteSend = 0;
        long StartTickCount = 0;
        [NonSerialized]
        private MyHost MyHost;
        [NonSerialized]
        private PostHelper.ProgressEvent pe;
        [NonSerialized]
        private PostHelper.WriteLog wl;
        #endregion



        #region DelegateMethods



        private void MyClient_UploadProgressChanged(object sender, UploadPhotoProgressEventArgs e)
        {

            // Same accounting as the other uploaders: chunk bytes are added to the list-wide total
            // before the callback.
            TotalByteSend += e.DataCurrentSent;
            pe(_currentPicture, e.DataSent, e.DataToSend, TotalByteSend, TotalByteToSend, StartTickCount);

        }

        #endregion
        #endregion




    }
}
