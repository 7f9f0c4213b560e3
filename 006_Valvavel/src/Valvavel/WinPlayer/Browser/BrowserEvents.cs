using Xilium.CefGlue;

namespace Valvavel.WinPlayer.Browser
{
    public class LoadEndEventArgs
    {
        private CefFrame frame;
        private int httpStatusCode;

        public LoadEndEventArgs(CefFrame frame, int httpStatusCode)
        {
            this.frame = frame;
            this.httpStatusCode = httpStatusCode;
        }

        public CefFrame Frame { get { return frame; } }
        public int HttpStatusCode { get { return httpStatusCode; } }
    }

    public class LoadErrorEventArgs
    {
        private CefFrame frame;
        private CefErrorCode errorCode;
        private string errorText;
        private string failedUrl;

        public LoadErrorEventArgs(CefFrame frame, CefErrorCode errorCode, string errorText, string failedUrl)
        {
            this.frame = frame;
            this.errorCode = errorCode;
            this.errorText = errorText;
            this.failedUrl = failedUrl;
        }

        public CefFrame Frame { get { return frame; } }
        public CefErrorCode ErrorCode { get { return errorCode; } }
        public string ErrorText { get { return errorText; } }
        public string FailedUrl { get { return failedUrl; } }
    }

    public class LoadStartEventArgs
    {
        private CefFrame frame;

        public LoadStartEventArgs(CefFrame frame)
        {
            this.frame = frame;
        }

        public CefFrame Frame { get { return frame; } }
    }
}
