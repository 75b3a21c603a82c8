/*
 * Exception hierarchy for the MyFotki client. The base class carries an ErrorCode that stays None
 * unless one is passed, and a ResponseMessage that starts empty. Both subclasses only forward to
 * base constructors, so they differ only in type, which lets callers catch them separately.
 */
using System;
using System.Net;

namespace MyFotkiAPI {
    public class MyFotkiException : Exception{
        // This property contains the error response message from the MyFotki server
        protected string _responseMessage = String.Empty;
        /// <summary>
        /// Replaced only by the (code, message) constructor.
        /// </summary>
        protected ErrorCode _errorCode = ErrorCode.None;

        public MyFotkiException(string message, Exception innerException)
            : base(message, innerException) {
        }

        public MyFotkiException(string message)
            : base(message) {
        }
        public MyFotkiException(ErrorCode code, string message)
        : base(message) {
            _errorCode = code;
        }
        public string ResponseMessage {
            get {
                return this._responseMessage;
            }
        }

        public ErrorCode ErrorCode {
            get {
                return _errorCode;
            }
        }
    }



    public class MyFotkiWebException : MyFotkiException {
        /// <summary>
        /// Keeps the WebException as InnerException, so its Response and Status stay reachable.
        /// </summary>
        public MyFotkiWebException(WebException webEx)
            : base(webEx.Message, webEx) {
        }

        public MyFotkiWebException(string message)
            : base(message) {
        }
        public MyFotkiWebException(ErrorCode code, string message) 
            : base(code, message) {
        }
    }

    public class MyFotkiApiException : MyFotkiException {
        public MyFotkiApiException(Exception apiEx) : base(apiEx.Message, apiEx) { }

        public MyFotkiApiException(string message) : base(message) { }

        public MyFotkiApiException(ErrorCode code, string message) : base(code, message) { }
    }
}
