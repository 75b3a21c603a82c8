using System.Collections.Generic;
using System.Xml;

namespace YandexFotkiAPI
{
    public class YaAlbum
    {
        public string ID { get; private set; }
        public string Title { get; private set; }
        public string LinkAlbum { get; private set; }
        public string LinkPhotoCollection { get; private set; }
        public string ParentAlbumLink { get; private set; }
        public YaAlbum ParentAlbum { get; set; }
        public List<YaAlbum> ChildAlbums = new List<YaAlbum>();

        /// <summary>
        /// Reads an album from an Atom entry: either the children of a feed's entry or a whole
        /// entry element. The entry must carry no XML declaration.
        /// </summary>
        public YaAlbum(string entry)
        {
            // Wrapping in a single root lets an entry fragment load as one document.
            XmlDocument xDoc = new XmlDocument();
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xDoc.NameTable);
            nsmgr.AddNamespace("rt", "http://www.w3.org/2005/Atom");
            nsmgr.AddNamespace("f", "yandex:fotki");
            xDoc.LoadXml("<feed>" + entry + "</feed>");
            var xRoot = xDoc.DocumentElement;

            var id = xRoot.SelectSingleNode("//rt:id", nsmgr);
            var title = xRoot.SelectSingleNode("//rt:title", nsmgr);
            var self_link = xRoot.SelectSingleNode("//rt:link[@rel='self']/@href", nsmgr);
            var photos_link = xRoot.SelectSingleNode("//rt:link[@rel='photos']/@href", nsmgr);
            // An album nested in another links to its parent with rel='album'.
            var parentAlbum = xRoot.SelectSingleNode("//rt:link[@rel='album']/@href", nsmgr);

            // Missing elements leave properties null.
            if (id != null) { ID = id.InnerText; }
            if (title != null) { Title = title.InnerText; }
            if (self_link != null) { LinkAlbum = self_link.Value; }
            if (photos_link != null) { LinkPhotoCollection = photos_link.Value; }
            if (parentAlbum != null) { ParentAlbumLink = parentAlbum.Value; }
        }
    }
}
