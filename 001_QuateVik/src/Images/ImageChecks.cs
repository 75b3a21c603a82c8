using System;
using System.IO;
using System.Linq;
using System.Text;

namespace QuateVik.Images
{
    /// <summary>
    /// Methods for checking images.
    /// </summary>
    public static class ImageChecks
    {
        /// <summary>
        /// Checks if the given file is an image, according to its actual format. 
        /// (No dependency on file extension)
        /// </summary>
        public static bool IsValidImageFormat(string path)
        {
            // Throws if the file is missing or cannot be opened; no exception is caught here.
            using (FileStream fs = File.OpenRead(path))
            {
                byte[] bytes = new byte[10];
                // Files shorter than ten bytes leave the rest zero, so a short file can still
                // match a short signature.
                fs.Read(bytes, 0, 10);

                // Detect wheter the file is an image or not.
                byte[][] imageSignatures = new byte[][]
                {   
                    Encoding.ASCII.GetBytes("BM"),
                    Encoding.ASCII.GetBytes("GIF"),
                    new byte[] {137, 80, 78, 71},
                    new byte[] {73, 73, 42},
                    new byte[] {77, 77, 42},
                    new byte[] { 255, 216, 255, 224},
                    new byte[] { 255, 216, 255, 225},
                };

                // Only a prefix of each signature's length is compared, so any match returns true
                // at once.
                foreach (var imgSig in imageSignatures)
                    if (imgSig.SequenceEqual(bytes.Take(imgSig.Length)))
                        return true;
            }
            // Reached only when no signature matched.
            return false;
        }
    }
}
