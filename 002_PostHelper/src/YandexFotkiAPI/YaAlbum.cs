using System;
using System.Collections.Generic;

namespace YandexFotkiAPI
{
    public class YaAlbum
    {
        public YaAlbum(string entry) { throw new NotImplementedException(); }
        public string ID { get; set; }
        public string Title { get; set; }
        public string LinkAlbum { get; set; }
        public string LinkPhotoCollection { get; set; }
        public string ParentAlbumLink { get; set; }
        public YaAlbum ParentAlbum { get; set; }
        public List<YaAlbum> ChildAlbums = new List<YaAlbum>();
    }
    public class YaAlbumCollection
    {
        public List<YaAlbum> Albums { get; set; }
        public YaAlbum GetAlbum(string name) { throw new NotImplementedException(); }
    }
    internal class YaRequest
    {
        public PhotobucketNet.ResponseMessage RespMessage { get; set; }
        public void GET(string url, Dictionary<string, string> p, bool json, Dictionary<string, string> headers) { throw new NotImplementedException(); }
        public void POST(string url, string data, Dictionary<string, string> p, Dictionary<string, string> headers) { throw new NotImplementedException(); }
    }
    public class YandexFotkiException : MyFotkiAPI.MyFotkiException
    {
        public YandexFotkiException(string message, Exception inner) : base(message, inner) { }
        public YandexFotkiException(string message) : base(message) { }
        public YandexFotkiException(MyFotkiAPI.ErrorCode code, string message) : base(code, message) { }
    }
}
