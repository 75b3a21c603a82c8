/*
 * Lists the upload service kinds; the class holds nothing but the nested Type enumeration.
 */
using System;

namespace PostHelper.Services
{
    public class UploadServiceEnum
    {
        public enum Type
        {
            Ftp,
            Photobucket,
            YandexFotki,
            LJPics,
            OwnHost,
            Nothing
        }

        public UploadServiceEnum(){}
    }
}
