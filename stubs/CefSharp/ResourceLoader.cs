/*
 * Stand-in for Chromium's network stack: runs one request through a browser's handlers in CEF's
 * order (request handler, resource request handler, resource handler or scheme handler factory or
 * a plain fetch, response filter) and gives the response or the error it ended with.
 */
using System;
using System.IO;
using System.Net;
using CefSharp.Callback;
using CefSharp.WinForms;

namespace CefSharp
{
    internal class LoadResult
    {
        public CefErrorCode ErrorCode;
        public string ErrorText;
        public int StatusCode;
        public string StatusText;
        public string MimeType;
        public string Charset;
        public byte[] Body;

        public bool Failed
        {
            get { return ErrorCode != CefErrorCode.None; }
        }

        public static LoadResult Error(CefErrorCode code, string detail)
        {
            return new LoadResult { ErrorCode = code, ErrorText = ErrorName(code) + (string.IsNullOrEmpty(detail) ? "" : " (" + detail + ")") };
        }

        private static string ErrorName(CefErrorCode code)
        {
            switch (code)
            {
                case CefErrorCode.Aborted:
                    return "net::ERR_ABORTED";
                case CefErrorCode.FileNotFound:
                    return "net::ERR_FILE_NOT_FOUND";
                case CefErrorCode.TimedOut:
                    return "net::ERR_TIMED_OUT";
                case CefErrorCode.ConnectionRefused:
                    return "net::ERR_CONNECTION_REFUSED";
                case CefErrorCode.NameNotResolved:
                    return "net::ERR_NAME_NOT_RESOLVED";
                case CefErrorCode.UnknownUrlScheme:
                    return "net::ERR_UNKNOWN_URL_SCHEME";
                default:
                    return "net::ERR_FAILED";
            }
        }
    }

    internal static class ResourceLoader
    {
        /// <summary>
        /// Size of the chunks a body is read and filtered in, and of the filter's output buffer.
        /// </summary>
        private const int BufferSize = 32 * 1024;

        public static LoadResult Run(ChromiumWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, string requestInitiator)
        {
            try
            {
                return RunHandlers(browserControl, browser, frame, request, isNavigation, requestInitiator);
            }
            catch (Exception ex)
            {
                // Chromium would not survive a handler that throws; here the request fails instead.
                Console.Error.WriteLine("CefSharp stand-in: request " + request.Url + " failed: " + ex);
                return LoadResult.Error(CefErrorCode.Failed, ex.Message);
            }
        }

        private static LoadResult RunHandlers(ChromiumWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, string requestInitiator)
        {
            IResourceRequestHandler resourceRequestHandler = null;
            bool disableDefaultHandling = false;
            if (browserControl.RequestHandler != null)
            {
                resourceRequestHandler = browserControl.RequestHandler.GetResourceRequestHandler(browserControl, browser, frame, request, isNavigation, false, requestInitiator, ref disableDefaultHandling);
            }

            IResourceHandler resourceHandler = null;
            if (resourceRequestHandler != null)
            {
                var beforeCallback = new RequestWaitCallback();
                var before = resourceRequestHandler.OnBeforeResourceLoad(browserControl, browser, frame, request, beforeCallback);
                if (before == CefReturnValue.Cancel || (before == CefReturnValue.ContinueAsync && !beforeCallback.Wait()))
                {
                    return LoadResult.Error(CefErrorCode.Aborted, "cancelled before load");
                }
                resourceHandler = resourceRequestHandler.GetResourceHandler(browserControl, browser, frame, request);
            }

            if (resourceHandler == null && !disableDefaultHandling)
            {
                string scheme = new Uri(request.Url).Scheme;
                var factory = Cef.GetSchemeHandlerFactory(scheme);
                if (factory != null)
                {
                    resourceHandler = factory.Create(browser, frame, scheme, request);
                }
                if (resourceHandler == null)
                {
                    LoadResult failure;
                    resourceHandler = Fetch(request, out failure);
                    if (resourceHandler == null)
                    {
                        return failure;
                    }
                }
            }

            if (resourceHandler == null)
            {
                return LoadResult.Error(CefErrorCode.Aborted, "no handler and default handling disabled");
            }

            using (resourceHandler)
            {
                var openCallback = new RequestWaitCallback();
                bool handleRequest;
                if (!resourceHandler.Open(request, out handleRequest, openCallback) || (!handleRequest && !openCallback.Wait()))
                {
                    return LoadResult.Error(CefErrorCode.Aborted, "cancelled by the resource handler");
                }

                var response = new Response();
                long responseLength;
                resourceHandler.GetResponseHeaders(response, out responseLength);
                byte[] body = Range(request, response, ReadBody(resourceHandler));

                if (resourceRequestHandler != null)
                {
                    var filter = resourceRequestHandler.GetResourceResponseFilter(browserControl, browser, frame, request, response);
                    if (filter != null)
                    {
                        using (filter)
                        {
                            if (filter.InitFilter())
                            {
                                body = RunFilter(filter, body);
                                if (body == null)
                                {
                                    return LoadResult.Error(CefErrorCode.Failed, "the response filter failed");
                                }
                            }
                        }
                    }
                }

                return new LoadResult
                {
                    StatusCode = response.StatusCode,
                    StatusText = response.StatusText,
                    MimeType = response.MimeType,
                    Charset = response.Charset,
                    Body = body
                };
            }
        }

        private static byte[] ReadBody(IResourceHandler resourceHandler)
        {
            var body = new MemoryStream();
            var buffer = new byte[BufferSize];
            while (true)
            {
                int bytesRead;
                bool more = resourceHandler.Read(new MemoryStream(buffer, true), out bytesRead);
                body.Write(buffer, 0, bytesRead);
                if (!more)
                {
                    return body.ToArray();
                }
            }
        }

        /// <summary>
        /// As Chromium serves a Range header (bytes=first-[last]) from a handler's whole response:
        /// the asked bytes, with 206.
        /// </summary>
        private static byte[] Range(IRequest request, Response response, byte[] body)
        {
            var range = System.Text.RegularExpressions.Regex.Match(request.Headers["Range"] ?? "", @"^bytes=(\d+)-(\d*)$");
            if (!range.Success || response.StatusCode != 200 || long.Parse(range.Groups[1].Value) >= body.Length)
            {
                return body;
            }
            long first = long.Parse(range.Groups[1].Value);
            long last = range.Groups[2].Value == "" ? body.Length - 1 : Math.Min(long.Parse(range.Groups[2].Value), body.Length - 1);
            response.StatusCode = 206;
            response.StatusText = "Partial Content";
            response.Headers["Content-Range"] = "bytes " + first + "-" + last + "/" + body.Length;
            var part = new byte[Math.Max(0, last - first + 1)];
            Array.Copy(body, first, part, 0, part.Length);
            return part;
        }

        /// <summary>
        /// Feeds the body to the filter in chunks of BufferSize, each call with an output buffer of
        /// BufferSize. Input it did not read is offered again (with the next chunk behind it when
        /// it read nothing); once the input is all read it is called with null input until it says
        /// Done or does nothing more. Returns null on Error.
        /// </summary>
        private static byte[] RunFilter(IResponseFilter filter, byte[] input)
        {
            var output = new MemoryStream();
            var outBuffer = new byte[BufferSize];
            int offset = 0;
            int window = BufferSize;
            while (true)
            {
                int available = Math.Min(window, input.Length - offset);
                Stream dataIn = available > 0 ? new MemoryStream(input, offset, available, false) : null;
                long dataInRead;
                long dataOutWritten;
                var status = filter.Filter(dataIn, out dataInRead, new MemoryStream(outBuffer, true), out dataOutWritten);
                if (status == FilterStatus.Error)
                {
                    return null;
                }
                offset += (int)dataInRead;
                output.Write(outBuffer, 0, (int)dataOutWritten);

                bool progress = dataInRead > 0 || dataOutWritten > 0;
                if (offset >= input.Length && status == FilterStatus.Done)
                {
                    break;
                }
                if (!progress && available == input.Length - offset)
                {
                    // It was offered all the input there is and did nothing more with it.
                    break;
                }
                window = progress ? BufferSize : window + BufferSize;
            }
            return output.ToArray();
        }

        /// <summary>
        /// What Chromium does with a request no handler took: http(s) from the network, file://
        /// from the disk.
        /// </summary>
        private static IResourceHandler Fetch(IRequest request, out LoadResult failure)
        {
            failure = null;
            var uri = new Uri(request.Url);
            if (uri.IsFile)
            {
                string path = uri.LocalPath;
                if (!File.Exists(path))
                {
                    failure = LoadResult.Error(CefErrorCode.FileNotFound, path);
                    return null;
                }
                return new ResourceHandler(ResourceHandler.GetMimeType(Path.GetExtension(path)), File.OpenRead(path), true);
            }
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                failure = LoadResult.Error(CefErrorCode.UnknownUrlScheme, uri.Scheme);
                return null;
            }

            var webRequest = (HttpWebRequest)WebRequest.Create(uri);
            webRequest.Method = request.Method;
            if (Cef.Settings != null && !string.IsNullOrEmpty(Cef.Settings.UserAgent))
            {
                webRequest.UserAgent = Cef.Settings.UserAgent;
            }
            string contentType = request.Headers != null ? request.Headers["Content-Type"] : null;
            if (!string.IsNullOrEmpty(contentType))
            {
                webRequest.ContentType = contentType;
            }
            if (request.PostData != null)
            {
                using (var requestStream = webRequest.GetRequestStream())
                {
                    foreach (var element in request.PostData.Elements)
                    {
                        requestStream.Write(element.Bytes, 0, element.Bytes.Length);
                    }
                }
            }

            HttpWebResponse webResponse;
            try
            {
                webResponse = (HttpWebResponse)webRequest.GetResponse();
            }
            catch (WebException ex)
            {
                webResponse = ex.Response as HttpWebResponse;
                if (webResponse == null)
                {
                    failure = LoadResult.Error(ErrorCodeOf(ex.Status), ex.Message);
                    return null;
                }
            }

            using (webResponse)
            {
                var body = new MemoryStream();
                using (var responseStream = webResponse.GetResponseStream())
                {
                    responseStream.CopyTo(body);
                }
                body.Position = 0;

                string mimeType = webResponse.ContentType ?? "";
                string charset = null;
                int semicolon = mimeType.IndexOf(';');
                if (semicolon >= 0)
                {
                    int charsetAt = mimeType.IndexOf("charset=", semicolon, StringComparison.OrdinalIgnoreCase);
                    if (charsetAt >= 0)
                    {
                        charset = mimeType.Substring(charsetAt + "charset=".Length).Trim().Trim('"');
                    }
                    mimeType = mimeType.Substring(0, semicolon);
                }

                var handler = new ResourceHandler(mimeType.Trim(), body, true, charset)
                {
                    StatusCode = (int)webResponse.StatusCode,
                    StatusText = webResponse.StatusDescription
                };
                handler.Headers.Add(webResponse.Headers);
                return handler;
            }
        }

        private static CefErrorCode ErrorCodeOf(WebExceptionStatus status)
        {
            switch (status)
            {
                case WebExceptionStatus.NameResolutionFailure:
                    return CefErrorCode.NameNotResolved;
                case WebExceptionStatus.ConnectFailure:
                    return CefErrorCode.ConnectionRefused;
                case WebExceptionStatus.Timeout:
                    return CefErrorCode.TimedOut;
                default:
                    return CefErrorCode.Failed;
            }
        }
    }
}
