using System;
using System.Collections.Generic;

namespace PhotobucketNet
{
    public class Photobucket
    {
        public Photobucket(string apiKey, string apiSecret) { }
        public void LaunchUserLogin() { throw new NotImplementedException(); }
        public void RequestUserToken() { throw new NotImplementedException(); }
        public void LaunchUserLogout() { throw new NotImplementedException(); }
        public UserToken UserToken { get { throw new NotImplementedException(); } }
        public Album BaseAlbum { get { throw new NotImplementedException(); } }
    }
    public class UserToken { public string Username { get; set; } }
    public class Album { public List<MediaItem> MediaList { get { throw new NotImplementedException(); } } }
    public class MediaItem { public string Name { get; set; } public string Url { get; set; } public string BrowserUrl { get; set; } }
    public enum ImageSize { S100x75, S160x120, S320x240, S640x480, S800x600, S1024x768, S1280x960, S1600x1200, S1048x1536, S2240x1680, UNKNOWN }
    public class PhotobucketException : Exception { public string ResponseMessage { get; set; } public int ErrorCode { get; set; } }
    public class PhotobucketWebException : PhotobucketException { }
    public class PhotobucketApiException : PhotobucketException { }
}
