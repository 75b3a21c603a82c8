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
        /// <summary>
        /// PUBLIC is 0, so a default-initialised value means public.
        /// </summary>
        PUBLIC,
        PRIVATE
    }
    public enum MediaType
    {
        Image, Video, None, All
    }
}
