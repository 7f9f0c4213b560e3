/*
 * Stand-in for CefSharp's request and response objects (IRequest, IPostData, IResponse), the
 * callbacks a handler continues a request with, and the codes a request ends with.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Threading;

namespace CefSharp
{
    public interface IRequest
    {
        string Url { get; set; }
        string Method { get; set; }
        IPostData PostData { get; set; }
        NameValueCollection Headers { get; set; }
    }

    public interface IPostData
    {
        IList<IPostDataElement> Elements { get; }
    }

    public interface IPostDataElement
    {
        byte[] Bytes { get; set; }
    }

    public static class PostDataExtensions
    {
        public static string GetBody(this IPostDataElement postDataElement, string charSet = null)
        {
            var encoding = string.IsNullOrEmpty(charSet) ? Encoding.UTF8 : Encoding.GetEncoding(charSet);
            return encoding.GetString(postDataElement.Bytes ?? new byte[0]);
        }
    }

    public interface IResponse
    {
        string MimeType { get; set; }
        int StatusCode { get; set; }
        string StatusText { get; set; }
        string Charset { get; set; }
        NameValueCollection Headers { get; set; }
    }

    internal class Request : IRequest
    {
        public Request(string url, string method, byte[] body, string contentType)
        {
            Url = url;
            Method = method;
            Headers = new NameValueCollection();
            if (!string.IsNullOrEmpty(contentType))
            {
                Headers["Content-Type"] = contentType;
            }
            if (body != null && body.Length > 0)
            {
                var postData = new PostData();
                postData.Elements.Add(new PostDataElement { Bytes = body });
                PostData = postData;
            }
        }

        public string Url { get; set; }
        public string Method { get; set; }
        public IPostData PostData { get; set; }
        public NameValueCollection Headers { get; set; }
    }

    internal class PostData : IPostData
    {
        private readonly List<IPostDataElement> _elements = new List<IPostDataElement>();

        public IList<IPostDataElement> Elements
        {
            get { return _elements; }
        }
    }

    internal class PostDataElement : IPostDataElement
    {
        public byte[] Bytes { get; set; }
    }

    internal class Response : IResponse
    {
        public Response()
        {
            Headers = new NameValueCollection();
        }

        public string MimeType { get; set; }
        public int StatusCode { get; set; }
        public string StatusText { get; set; }
        public string Charset { get; set; }
        public NameValueCollection Headers { get; set; }
    }

    public interface ICallback : IDisposable
    {
        void Continue();
        void Cancel();
    }

    public interface IRequestCallback : IDisposable
    {
        void Continue(bool allow);
        void Cancel();
    }

    public enum CefReturnValue
    {
        Cancel = 0,
        Continue = 1,
        ContinueAsync = 2
    }

    /// <summary>
    /// Chromium's net error codes, those this stand-in ends a request with.
    /// </summary>
    public enum CefErrorCode
    {
        None = 0,
        Failed = -2,
        Aborted = -3,
        FileNotFound = -6,
        TimedOut = -7,
        ConnectionRefused = -102,
        NameNotResolved = -105,
        UnknownUrlScheme = -302
    }
}

namespace CefSharp.Callback
{
    /// <summary>
    /// The callback handed to a handler that may answer later: the request waits until it is
    /// continued or cancelled. Disposing it unanswered cancels it.
    /// </summary>
    public sealed class RequestWaitCallback : ICallback, IRequestCallback
    {
        private readonly ManualResetEvent _answered = new ManualResetEvent(false);
        private bool _allowed;

        public void Continue()
        {
            Answer(true);
        }

        public void Continue(bool allow)
        {
            Answer(allow);
        }

        public void Cancel()
        {
            Answer(false);
        }

        public void Dispose()
        {
            Answer(false);
        }

        /// <summary>
        /// Blocks until the handler answered; true when it let the request go on.
        /// </summary>
        public bool Wait()
        {
            _answered.WaitOne();
            return _allowed;
        }

        private void Answer(bool allow)
        {
            lock (_answered)
            {
                if (_answered.WaitOne(0))
                {
                    return;
                }
                _allowed = allow;
                _answered.Set();
            }
        }
    }
}
