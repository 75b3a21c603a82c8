using System;
using System.Collections.Generic;
using System.IO;

namespace ExifLib
{
    public class Exif { public Dictionary<ushort, string> Tags = new Dictionary<ushort, string>(); }
    public class ExifLibException : Exception { }
    public class ExifReader : IDisposable
    {
        public ExifReader(Stream stream) { throw new NotImplementedException(); }
        public byte[] GetJpegThumbnailBytes() { throw new NotImplementedException(); }
        public bool GetTagValue<T>(ushort tagID, out T result) { throw new NotImplementedException(); }
        public void GetMakerNotes(byte[] notes) { throw new NotImplementedException(); }
        public void Dispose() { }
    }
}
