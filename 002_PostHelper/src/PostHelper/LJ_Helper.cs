/*
 * Uploads pictures to a picture gallery through an FBClient signed in with User and Pass, and
 * lists that account's galleries as folders. The client is created on first use by either
 * getFolders or uploadPictureList and then reused. An upload finds the gallery named by RemotePath
 * or creates it, and listens to the client's progress event for the length of the loop. It stores
 * each URL the service returns in the picture. The folder check and folder creation report success
 * without calling the service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FBDotNet;
using PostHelper.Services;

namespace PostHelper
{
    [Serializable()]
    internal class LJ_Helper : AUploadService
    {
        public delegate void ProgressEvent(PictureFile File, long BytesTotal, long FileSize, long TotalBytesDirectorySent, long TotalBytesDirectory, long StartTickCount);
        public delegate void WriteLog(Level lev, String msg);
        public bool NoDupsLocal { get; set; }
        public bool NoDubsGlobal { get; set; }

        


        #region constructor
        public LJ_Helper(string name, bool _nodupsglobal, bool _nodubslocal,string user = "", string pass = "")
        {
            NoDubsGlobal = _nodupsglobal;
            NoDupsLocal = _nodubslocal;
            Name = name;
            User = user;
            Pass = pass;
            Type = UploadServiceEnum.Type.LJPics;
        }
        #endregion

        #region Methods
        public override List<string> getFolders(string PathToSearch, PostHelper.WriteLog wl=null)
        {
            // Each helper keeps its own client, signed in with its own User and Pass.
            if(FB==null)
                FB=new global::FBDotNet.FBClient(User, Pass);
            List<string> _retunr = new List<string>();
            try
            {
                // Each gallery contributes its name; if the call fails, the error is logged when
                // wl is given and whatever names were collected are returned, possibly none.
                foreach (global::FBDotNet.LJGallery item in FB.GetGalleries())
                {

                    _retunr.Add(item.Name());
                }
            }
            catch (PostHelper.Services.LJ_Pics.LJException ex)
            {
                wl?.Invoke(Level.Error, ex.Message);
            }
            catch (Exception ex)
            {
                wl?.Invoke(Level.Error, ex.Message);
            }
            
            return _retunr;
        }

        //Протеворечит LSP, но реалзуетя исходя из функциональности приложения
        public override Boolean isFolderExist(string path)
        {
            // Reports success without calling the service; uploadPictureList creates the gallery
            // itself when it is missing.
            return true;
        }

        public override Boolean CreateFolder(string path)
        {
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

            // Only pictures without a URL count toward the total, matching the ones the loop below
            // uploads.
            foreach (var item in pic_list)
            {
                if (String.IsNullOrEmpty(item.ImgUrl))
                    TotalByteToSend += item.FileLength;
            }
            if(TotalByteToSend==0)
            {
                wl(Level.Info, "Nothing to send");
                return true;
            }

            #endregion


            if(FB==null)
                FB = new FBClient(User, Pass);

            // The gallery is looked up by RemotePath as one whole name, separators included.
            var gal= FB.GetGalleries().GetByName(RemotePath);

            if (gal.isEmpty())
            {
                try
                {
                    gal = FB.CreateGal(RemotePath);
                }
                catch (Exception ex)
                {
                    wl(Level.Critical, ex.Message);
                    return false;
                }
            }

            // Called with the full list count, which includes pictures that already have a URL and
            // are skipped below.
            FB.GetNewChallenges(pic_list.Count);
            FB.UploadProgressEvent += new FBClient.UploadProgressHandler(PBClient_UploadProgressChanged);
            foreach (PictureFile item in pic_list.Where(p => String.IsNullOrEmpty(p.ImgUrl)))
            {
                _currentPicture = item;

                global::FBDotNet.LjPicture pic = new global::FBDotNet.LjPicture(item.ImgPath);


                // A failed picture is logged and the rest still go; its URL stays empty and the
                // method returns false.
                try
                {
                    // The URL returned by the upload becomes the picture's ImgUrl, which also
                    // keeps the picture out of later runs of this method.
                    item.ImgUrl = FB.Upload(gal.id, pic);
                    wl(Level.Info, _currentPicture.ImgName + ": Upload successfully finished");
                }
                catch (PostHelper.Services.LJ_Pics.LJException ex)
                {
                    wl(Level.Error, ex.Message);
                    ret = false;
                }
                catch (Exception ex)
                {
                    wl(Level.Error, ex.Message);
                    ret = false;
                }

            }

            // Unsubscribed so that later uploads do not report progress through this list's
            // callbacks again.
            FB.UploadProgressEvent-= new FBClient.UploadProgressHandler(PBClient_UploadProgressChanged);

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
        public FBClient FB;
        [NonSerialized]
        private PostHelper.ProgressEvent pe;
        [NonSerialized]
        private PostHelper.WriteLog wl;
        #endregion



        #region DelegateMethods



        private void PBClient_UploadProgressChanged(object sender, FBUploadPhotoProgressEventArgs e)
        {

            // Adds the bytes of the latest chunk to the list-wide total, then reports the per-file
            // sent and size values along with the list totals.
            TotalByteSend += e.DataCurrentSent;
            pe(_currentPicture, e.DataSent, e.DataToSend, TotalByteSend, TotalByteToSend, StartTickCount);

        }

        #endregion
        #endregion




    }
}
