/*
 * Declares the choices for privacy, media kind and image size as enumerations.
 */
using System.Web;
using System.Web.Security;
using System.Windows.Forms;
using System.Timers;

using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;

namespace PhotobucketNet
{
    /// <summary>
    /// Определяет свойства конфиденциальности
    /// </summary>
    public enum Privacy
    {
        PUBLIC,
        PRIVATE
    }
    public enum MediaType
    {
        Image, Video, None, All
    }
    public enum ImageSize
    {
        /// <summary>
        /// Each size is named S followed by its two dimensions; UNKNOWN comes last.
        /// </summary>
        S100x75, S160x120, S320x240, S640x480, S800x600, S1024x768, S1280x960, S1600x1200, S1048x1536, S2240x1680, UNKNOWN
    }
}
