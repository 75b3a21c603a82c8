using System;

namespace MyFotkiAPI
{
    public enum ErrorCode { None }
    public class MyHost
    {
        public delegate void UploadPhotoProgressHandler(object sender, UploadPhotoProgressEventArgs eventArgs);
        public event UploadPhotoProgressHandler OnUploadMediaProgress;
        public MyHost(string apiUrl, string token) { throw new NotImplementedException(); }
        public bool isAuthorized() { throw new NotImplementedException(); }
        public void Authorize() { throw new NotImplementedException(); }
        public void GetAlbumCollection(string path) { throw new NotImplementedException(); }
        public MyAlbum GetAlbum(string path) { throw new NotImplementedException(); }
        public MyAlbum CreateMyAlbum(MyAlbum a) { throw new NotImplementedException(); }
        public MyPhoto UploadPhotoToAlbum(MyPhoto p, MyAlbum a) { throw new NotImplementedException(); }
    }
}
