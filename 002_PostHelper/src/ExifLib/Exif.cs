using System;
using System.Collections.Generic;

namespace ExifLib
{
    /// <summary>
    /// The tags read from one picture, formatted for display, by tag ID.
    /// </summary>
    public class Exif
    {
        public Dictionary<ushort, string> Tags = new Dictionary<ushort, string>();
    }

    /// <summary>
    /// Thrown by ExifReader for a stream that is not a JPEG with an EXIF block.
    /// </summary>
    public class ExifLibException : Exception
    {
        public ExifLibException(string message) : base(message) { }
    }
}
