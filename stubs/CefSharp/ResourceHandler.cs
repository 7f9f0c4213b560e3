/*
 * Stand-in for CefSharp's resource handlers (IResourceHandler, ResourceHandler), response filters
 * (IResponseFilter) and scheme handler factories. A resource handler answers one request: it is
 * opened, gives the response headers, then is read to the end (ResourceLoader.cs drives it).
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace CefSharp
{
    public interface IResourceHandler : IDisposable
    {
        /// <summary>
        /// Starts the request. Returns false to cancel it; handleRequest false means the answer
        /// comes later through the callback.
        /// </summary>
        bool Open(IRequest request, out bool handleRequest, ICallback callback);

        /// <summary>
        /// Fills the response; responseLength is -1 when not known.
        /// </summary>
        void GetResponseHeaders(IResponse response, out long responseLength);

        /// <summary>
        /// Writes the next part of the body into dataOut (at most dataOut.Length bytes). Returns
        /// false at the end.
        /// </summary>
        bool Read(Stream dataOut, out int bytesRead);
    }

    public class ResourceHandler : IResourceHandler
    {
        private static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html" },
            { ".htm", "text/html" },
            { ".css", "text/css" },
            { ".js", "application/javascript" },
            { ".json", "application/json" },
            { ".txt", "text/plain" },
            { ".xml", "text/xml" },
            { ".svg", "image/svg+xml" },
            { ".png", "image/png" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".gif", "image/gif" },
            { ".ico", "image/x-icon" },
            { ".webp", "image/webp" },
            { ".woff", "font/woff" },
            { ".woff2", "font/woff2" },
            { ".ttf", "font/ttf" },
            { ".mp4", "video/mp4" },
            { ".webm", "video/webm" },
            { ".mp3", "audio/mpeg" },
            { ".pdf", "application/pdf" },
            { ".zip", "application/zip" }
        };

        public ResourceHandler(string mimeType = "text/html", Stream stream = null, bool autoDisposeStream = false, string charset = null)
        {
            MimeType = mimeType;
            Stream = stream;
            AutoDisposeStream = autoDisposeStream;
            Charset = charset;
            StatusCode = (int)HttpStatusCode.OK;
            StatusText = "OK";
            Headers = new NameValueCollection();
        }

        public string MimeType { get; set; }
        public Stream Stream { get; set; }
        public bool AutoDisposeStream { get; set; }
        public string Charset { get; set; }
        public int StatusCode { get; set; }
        public string StatusText { get; set; }
        public NameValueCollection Headers { get; private set; }

        /// <summary>
        /// Return Continue when the response is ready now, ContinueAsync and call
        /// callback.Continue() once it is, or Cancel.
        /// </summary>
        public virtual CefReturnValue ProcessRequestAsync(IRequest request, ICallback callback)
        {
            if (Stream != null && Stream.CanSeek)
            {
                Stream.Position = 0;
            }
            return CefReturnValue.Continue;
        }

        bool IResourceHandler.Open(IRequest request, out bool handleRequest, ICallback callback)
        {
            var result = ProcessRequestAsync(request, callback);
            handleRequest = result != CefReturnValue.ContinueAsync;
            return result != CefReturnValue.Cancel;
        }

        void IResourceHandler.GetResponseHeaders(IResponse response, out long responseLength)
        {
            response.MimeType = MimeType;
            response.StatusCode = StatusCode;
            response.StatusText = StatusText;
            response.Charset = Charset;
            response.Headers = Headers;
            responseLength = Stream != null && Stream.CanSeek ? Stream.Length - Stream.Position : -1;
        }

        bool IResourceHandler.Read(Stream dataOut, out int bytesRead)
        {
            bytesRead = 0;
            if (Stream == null)
            {
                return false;
            }
            var buffer = new byte[dataOut.Length];
            bytesRead = Stream.Read(buffer, 0, buffer.Length);
            dataOut.Write(buffer, 0, bytesRead);
            return bytesRead > 0;
        }

        public virtual void Dispose()
        {
            if (AutoDisposeStream && Stream != null)
            {
                Stream.Dispose();
                Stream = null;
            }
        }

        public static IResourceHandler FromString(string text, Encoding encoding = null, bool includePreamble = true, string mimeType = "text/html")
        {
            if (encoding == null)
            {
                encoding = Encoding.UTF8;
            }
            var stream = new MemoryStream(GetByteArray(text, encoding, includePreamble));
            return new ResourceHandler(mimeType, stream, true, encoding.WebName);
        }

        public static IResourceHandler ForErrorMessage(string errorMessage, HttpStatusCode statusCode)
        {
            var stream = new MemoryStream(GetByteArray(errorMessage, Encoding.UTF8, true));
            return new ResourceHandler("text/html", stream, true, Encoding.UTF8.WebName)
            {
                StatusCode = (int)statusCode,
                StatusText = statusCode.ToString()
            };
        }

        public static byte[] GetByteArray(string text, Encoding encoding, bool includePreamble = true)
        {
            var body = encoding.GetBytes(text ?? string.Empty);
            if (!includePreamble)
            {
                return body;
            }
            var preamble = encoding.GetPreamble();
            var bytes = new byte[preamble.Length + body.Length];
            Buffer.BlockCopy(preamble, 0, bytes, 0, preamble.Length);
            Buffer.BlockCopy(body, 0, bytes, preamble.Length, body.Length);
            return bytes;
        }

        /// <summary>
        /// The mime type of a file extension (with or without its dot), or
        /// application/octet-stream.
        /// </summary>
        public static string GetMimeType(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return "application/octet-stream";
            }
            if (!extension.StartsWith("."))
            {
                extension = "." + extension;
            }
            string mimeType;
            return MimeTypes.TryGetValue(extension, out mimeType) ? mimeType : "application/octet-stream";
        }
    }

    public interface IResponseFilter : IDisposable
    {
        /// <summary>
        /// Called once; returning false leaves the response unfiltered.
        /// </summary>
        bool InitFilter();

        /// <summary>
        /// Filters one chunk. dataIn holds the unread input (null once the input is complete);
        /// dataOut.Length is the room for output. Called until the input is complete and read and
        /// the filter returns Done or Error.
        /// </summary>
        FilterStatus Filter(Stream dataIn, out long dataInRead, Stream dataOut, out long dataOutWritten);
    }

    public enum FilterStatus
    {
        NeedMoreData,
        Done,
        Error
    }

    public interface ISchemeHandlerFactory
    {
        IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request);
    }
}
