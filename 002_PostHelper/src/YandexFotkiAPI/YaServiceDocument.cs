/*
 * This class represented parsed ann-service document
 * Url for getting this document is: http://api-fotki.yandex.ru/api/me/
 */

using YandexFotkiAPI;

using System;
using System.Web.Script.Serialization;

namespace YandexFotkiAPI
{
    /// <summary>
    /// Reads the href and accept values of the album, photo and tag collections from a service
    /// document; the constructor fills them once, choosing the parser by the Json flag.
    /// </summary>
    public class YaServiceDocument
    {
        public string AlbumListURL { get; set; }
        public string AlbumListAccept { get; set; }
        public string PhotoListURL { get;  set; }
        public string PhotoListAccept { get; set; }
        public string TagListURL { get; set; }
        public string TagListAccept{ get; set; }

        public YaServiceDocument(string Content, bool Json)
        {
            if (Json)
                this.ParseServiceDocFromJson(Content);
            else
                this.ParseServiceDocFromXML(Content);
        }

        internal void ParseServiceDocFromJson(string Content)
        {
            JavaScriptSerializer Serializer = new JavaScriptSerializer();
            // Deserializing to object gives nested dictionaries, so dynamic indexing walks the
            // JSON by key; malformed text throws here, before the try, and is not wrapped.
            dynamic Data = Serializer.Deserialize<object>(Content);

            try
            {
                // Each value is read through collections, then the list name, then href or accept;
                // a missing key is rethrown as YandexFotkiException, and properties assigned
                // before it keep their values.
                this.AlbumListURL = Data["collections"]["album-list"]["href"];
                this.AlbumListAccept = Data["collections"]["album-list"]["accept"];
                this.PhotoListURL = Data["collections"]["photo-list"]["href"];
                this.PhotoListAccept = Data["collections"]["photo-list"]["accept"];
                this.TagListURL = Data["collections"]["tag-list"]["href"];
                this.TagListAccept = Data["collections"]["tag-list"]["accept"];

            }
            catch (Exception Ex)
            {
                throw new YandexFotkiException("Error by parsing Service Document");
            }
        }

        internal void ParseServiceDocFromXML(string Content)
        {
        }
    }
}
