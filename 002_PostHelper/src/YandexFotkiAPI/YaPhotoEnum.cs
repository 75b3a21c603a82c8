/*
 * Names the sizes YaPhoto matches, by exact spelling, against img size attributes.
 */
using System.Xml.Serialization;

namespace YandexFotkiAPI
{
    public class YaPhotoEnum
    {
        public YaPhotoEnum() { }
        public enum YaPhotoSize { XXXS, XXS, XS, XL, M, L, S, orig }
    }
}
