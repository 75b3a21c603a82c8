using System;
using System.Net.Sockets;

using System.Text.RegularExpressions;

namespace OpenDotNetFtpLib
{
    /// <summary>
    /// Unknown is last, so a default-initialised value is UnixStyle, not Unknown.
    /// </summary>
    internal enum FileListStyle
    {
        UnixStyle,
        WindowsStyle,
        Unknown
    };

    /// <summary>
    /// A default-initialised value reads as Success.
    /// </summary>
    public enum TransmissionState
    {
        UploadingFinishedSuccessfully,
        Failed,
        LocalFileBiggerAsRemoteFile,
        ProofingDirExits,
        CreatingDir,
        Uploading
    }

    public struct FileStruct
    {
        public string Flags;
        public string Owner;
        public string Group;
        public bool IsDirectory;
        public DateTime? CreateTime;
        public string CreateTimeString;
        public string Name;
        public long Size;
    }
}
