using System;

namespace PhotobucketNet
{
    public class PhotobucketException : Exception
    {
        public string ResponseMessage { get; set; }
        public int ErrorCode { get; set; }
    }

    /// <summary>
    /// The API could not be reached.
    /// </summary>
    public class PhotobucketWebException : PhotobucketException { }

    /// <summary>
    /// The API answered with an error status, its code and message.
    /// </summary>
    public class PhotobucketApiException : PhotobucketException { }
}
