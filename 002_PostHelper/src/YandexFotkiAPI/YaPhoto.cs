/*
 * Models one photo, built either from a local file path or from an Atom entry string returned by
 * the photo service. The constructor picks the route: text that passes as a path fills LocalPath
 * and LocalName, and anything else goes to CreatePhotoFromResponse. That method reads metadata by
 * XPath and fills a size-to-URL table, which GetPhotoLink and PhotoOrig read later. Equality and
 * hashing rest on ID alone.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace YandexFotkiAPI
{
    public class YaPhoto
    {
        /// <summary>
        /// Holds only the sizes whose img element appeared in the parsed entry, and stays empty for
        /// photos made from a path.
        /// </summary>
        private Dictionary<YaPhotoEnum.YaPhotoSize, string> _links;
        public string ID { get; private set; }
        public string Author { get; private set; }
        public string Title { get; private set; }
        public string Summary { get; private set; }
        public DateTime UpdateDate { get; private set; }
        public DateTime PublishDate { get; private set; }
        public string PhotoLink { get; private set; }
        public string LocalPath { get; private set; }
        public string LocalName { get; private set; }
        public string PhotoOrig { get { return GetPhotoLink(YaPhotoEnum.YaPhotoSize.orig); } }
        public string ParentAlbumLink { get; private set; }
        public YaAlbum ParentAlbum { get; set; }

        public YaPhoto(string entry)
        {
            _links = new Dictionary<YaPhotoEnum.YaPhotoSize, string>();
            // Stays false when GetFullPath throws, so such text is parsed as XML. For example,
            // "C:\pics\a.jpg" passes and has no '<', giving LocalName "a.jpg".
            var isPath = false;
            try
            {
                // Path.GetFullPath throws on strings with characters a path cannot hold, so an XML
                // entry containing them falls through to the Atom parse. Mono on Unix accepts '<' in
                // a path, so text holding it is taken as an entry too; other text is a local path.
                System.IO.Path.GetFullPath(entry);
                isPath = !entry.Contains("<");
            }
            catch (Exception) { }
            if (isPath)
            {
                LocalPath = entry;
                LocalName = System.IO.Path.GetFileName(entry);
            }
            else
            {
                CreatePhotoFromResponse(entry);
            }
        }

        public string GetPhotoLink(YaPhotoEnum.YaPhotoSize size)
        {
            // Throws KeyNotFoundException when the entry had no img of that size, and for every
            // size on a photo built from a path.
            return _links[size];
        }

        public void CreatePhotoFromResponse(string entry)
        {
            entry = "<feed>" + entry + "</feed>"; // We can expose an exception error when call back http request return error
            XmlDocument xDoc = new XmlDocument();
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xDoc.NameTable);
            nsmgr.AddNamespace("rt", "http://www.w3.org/2005/Atom");
            nsmgr.AddNamespace("app", "http://www.w3.org/2007/app");
            nsmgr.AddNamespace("f", "yandex:fotki");
            // Malformed text throws XmlException here, and it propagates uncaught out of the
            // constructor.
            xDoc.LoadXml(entry);
            var xRoot = xDoc.DocumentElement;

            // Each "//" query returns the first match in document order anywhere under the
            // wrapper, or null when the element is absent.
            var id = xRoot.SelectSingleNode("//rt:id", nsmgr);
            var uid = xRoot.SelectSingleNode("//f:uid", nsmgr);
            var title = xRoot.SelectSingleNode("//rt:title", nsmgr);
            var summary = xRoot.SelectSingleNode("//rt:summary", nsmgr);
            var self_link = xRoot.SelectSingleNode("//rt:link[@rel='self']/@href", nsmgr);
            var entries_link = xRoot.SelectSingleNode("//rt:link[@rel='photos']/@href", nsmgr);
            var published = xRoot.SelectSingleNode("//rt:published", nsmgr);
            var updated = xRoot.SelectSingleNode("//rt:updated", nsmgr);
            var parentAlbum = xRoot.SelectSingleNode("//rt:link[@rel='album']/@href", nsmgr);
            // Builds one query per size from its enum name; XL gives //f:img[@size='XL']/@href, so
            // names must match the attribute values exactly, case included. Calling this method
            // twice on one instance makes Add throw ArgumentException on the first repeated size.
            foreach (YaPhotoEnum.YaPhotoSize item in Enum.GetValues(typeof(YaPhotoEnum.YaPhotoSize)))
            {
                string s = Enum.GetName(typeof(YaPhotoEnum.YaPhotoSize), item);
                var link = xRoot.SelectSingleNode("//f:img[@size='" + s + "']/@href", nsmgr);
                if (link != null)
                    _links.Add(item, link.InnerText);
            }

            if (id != null) { ID = id.InnerText; } // Check if we recived som informations or not
            if (title != null) { Title = title.InnerText; }
            if (summary != null) { Summary = summary.InnerText; }
            // A missing date leaves the property at DateTime.MinValue, and present text is parsed
            // with the current culture.
            if (published != null) { PublishDate = Convert.ToDateTime(published.InnerText); }
            if (updated != null) { UpdateDate = Convert.ToDateTime(updated.InnerText); }
            if (parentAlbum != null) { ParentAlbumLink = parentAlbum.InnerText; }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            YaPhoto objAsPart = obj as YaPhoto;
            if (objAsPart == null)
                return false;
            else
                return this.ID == objAsPart.ID && this.ID == objAsPart.ID;
        }

        /// <summary>
        /// This overload takes only a YaAlbum and compares the photo's ID with the album's ID.
        /// </summary>
        public bool Equals(YaAlbum p)
        {
            if (p == null)
                return false;


            return this.ID == p.ID && this.ID == p.ID;
        }

        public override int GetHashCode() // I need to overload a Hash code function for photo ID
        {
            // A null ID hashes to 0, which agrees with Equals treating null IDs as equal.
            return ID == null ? 0 : ID.GetHashCode();
        }
    }
}
