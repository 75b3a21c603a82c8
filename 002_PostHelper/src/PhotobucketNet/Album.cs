using System.Collections.Generic;
using System.Xml;

namespace PhotobucketNet
{
    public class Album
    {
        private readonly List<MediaItem> _mediaList = new List<MediaItem>();

        /// <summary>
        /// Every media item of the album node, those of its sub-albums included.
        /// </summary>
        internal Album(XmlNode albumNode)
        {
            foreach (XmlNode media in albumNode.SelectNodes("descendant::media"))
                _mediaList.Add(new MediaItem
                {
                    Name = media.Attributes["name"].Value,
                    Url = media["url"].InnerText,
                    BrowserUrl = media["browseurl"].InnerText
                });
        }

        public List<MediaItem> MediaList
        {
            get { return _mediaList; }
        }
    }

    public class MediaItem
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public string BrowserUrl { get; set; }
    }
}
