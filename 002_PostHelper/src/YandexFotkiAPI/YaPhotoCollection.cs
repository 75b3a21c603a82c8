/*
 * Holds a photo list with its feed metadata. Only setters and the empty constructor fill it, so
 * Photos stays null until assigned.
 */
using System;
using System.Collections.Generic;

namespace YandexFotkiAPI
{
    public class YaPhotoCollection
    {
        public List<YaPhoto> Photos { get; set; }
        public string ID { get; set; }
        public string Author { get; set; }
        public string Title { get; set; }
        public DateTime UpdateDate { get; set; }
        public string Link { get; set; }

        public YaPhotoCollection()
        {

        }
    }
}
