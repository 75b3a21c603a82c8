/*
 * Declares shared types: an icon description struct and the delegates for log messages and upload
 * progress.
 */
using System;
using System.IO;

namespace PostHelper
{
    public struct IconInfo
    {
        public bool fIcon;
        public Int32 xHotspot;
        public Int32 yHotspot;
        public IntPtr hbmMask;
        public IntPtr hbmColor;
    }
    /// <summary>
    /// Writes a log message with the given level.
    /// </summary>
    public delegate void WriteLog(Level lev, String msg);
    /// <summary>
    /// Carries byte counts for the current file and for its whole folder, plus a starting tick
    /// count.
    /// </summary>
    public delegate void ProgressEvent(PictureFile File, long BytesTotal, long FileSize, long TotalBytesDirectorySent, long TotalBytesDirectory, long StartTickCount);
}
