using CefSharp;
using CefSharp.Handler;
using log4net;
using Valvavel.PlayerContracts.Configuration;
using Valvavel.WinPlayer.Logger;
using Valvavel.WinPlayer.Properties;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Valvavel.WinPlayer.Handlers
{
    class ContentRequestHandler : ResourceRequestHandler
    {
        protected static ILog _log = LogManager.GetLogger(typeof(ContentRequestHandler)); 

        protected override IResponseFilter GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            if (request.Url.ToLower().EndsWith(".html") && request.Url.Contains("/content/"))
            {
                return new ValvavelAPIInjectionFilter(Resources.valvavelAPI, ValvavelAPIInjectionFilter.Locations.head);
            }

            return base.GetResourceResponseFilter(chromiumWebBrowser, browser, frame, request, response);
        }

        protected override IResourceHandler GetResourceHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
        {
            return GetHandler(chromiumWebBrowser, browser, frame, request);
        }

        /// <summary>
        /// Requests for content (files) are captured in order to serve the content (do not let CEF to make the web-requests).
        /// Supported paths: 
        /// /content/...
        /// /media/...
        /// </summary>
        /// <param name="request"></param>
        /// <returns>ResourceHandler for serving requests</returns>
        private IResourceHandler GetHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
        {
            Uri uri = new Uri(request.Url);

            string path = uri.AbsolutePath.Substring(uri.AbsolutePath.IndexOf("/", 3) + 1).ToLower();

            string filePath = path.Substring(path.IndexOf("/") + 1);
            path = path.IndexOf("/") < 0 ? "" : path.Substring(0, path.IndexOf("/"));

            if (path.Equals("content"))
            {
                _log.Debug("ContentHandler serves " + uri.ToString());
                return new GetContentHandler(filePath, request.Url);
            }
            else if (path.Equals("media"))
            {
                _log.Debug("MediaHandler serves " + uri.ToString());
                return new GetMediaHandler(filePath, request.Url);
            }

            _log.Warn("Failed to serve url " + uri.ToString());
            return ResourceHandler.ForErrorMessage("Resource not found", HttpStatusCode.NotFound);
        }
    }



    public abstract class GetContentBaseHandler : ResourceHandler
    {
        protected ILog _log;

        protected void FromString(string str)
        {
            MimeType = "text/html";
            Charset = "UTF-8";
            StatusCode = 200;
            StatusText = "OK";
            AutoDisposeStream = true;
            Stream = new MemoryStream(GetByteArray(str, Encoding.UTF8, true));
        }

        /// <summary>
        /// Create a response with status and a error message
        /// </summary>
        /// <param name="errMsg">error message to return as response content</param>
        /// <param name="statusCode">Status code of the http response</param>
        protected void FromErrorMessage(string errMsg, HttpStatusCode statusCode)
        {
            MimeType = "text/html";
            Charset = "UTF-8";
            StatusCode = (int)statusCode;
            StatusText = statusCode.ToString();
            AutoDisposeStream = true;
            Stream = new MemoryStream(GetByteArray(errMsg, Encoding.UTF8, true));
        }

        /// <summary>
        /// Checks if the path (second parameter) is a subdirectory to the base path (first parameter)
        /// </summary>
        /// <param name="basePath"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        protected bool IsSubdir(string basePath, string path)
        {
            try
            {
                var d1 = new DirectoryInfo(basePath);
                var d2 = new DirectoryInfo(Path.Combine(basePath, path));
                if (!d1.Exists)
                    return false;

                return d2.FullName.StartsWith(d1.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            }
            catch (Exception)
            {
                return false;
            }
        }


        protected async Task<Stream> OpenFileWithRetryAsync(string filePath, int maxAttempts, int delayMs)
        {
            Exception lastException = null;
            for (int attempt = 1; attempt <= maxAttempts; attempt++)
            {
                try
                {
                    return new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
                }
                catch (IOException ex)
                {
                    lastException = ex;
                    _log.Warn($"IOException opening file '{filePath}', attempt {attempt}/{maxAttempts}.", ex);
                }
                catch (UnauthorizedAccessException ex)
                {
                    lastException = ex;
                    _log.Warn($"UnauthorizedAccessException opening file '{filePath}', attempt {attempt}/{maxAttempts}.", ex);
                }

                if (attempt < maxAttempts)
                    await Task.Delay(delayMs);
            }
            throw lastException ?? new IOException("Failed to open file.");
        }


    }



    public class GetContentHandler : GetContentBaseHandler
    {
        string _path;
        string _url;
        public GetContentHandler(string path, string url)
        {
            // Decoded before any check, so that an encoded ..%2f is judged as the .. it is.
            _path = WebUtility.UrlDecode(path);
            _url = url;
            _log = LogManager.GetLogger(typeof(GetContentHandler));
        }


        /// <summary>
        /// Catch requests for downloaded MEDIA or CONTENT files
        /// </summary>
        /// <param name="request">Request with resource path</param>
        /// <returns>The media file as a FileStream</returns>
        public override CefReturnValue ProcessRequestAsync(IRequest request, ICallback callback)
        {
            //The response task must be executed async in order to return fast. Otherwise CEF seem to stall
            Task.Run(async () =>
            {
                using (callback)
                {

                var basePath = Path.Combine(PlayerConfiguration.RunningDir.FullName, "Content");
                var success = true;
                if (string.IsNullOrEmpty(basePath))
                {
                    FromErrorMessage("File Not Found - " + _url, HttpStatusCode.NotFound);
                    success = false;
                }
                if (success && !IsSubdir(basePath, _path))
                {
                    FromErrorMessage("Invalid file path - " + _url, HttpStatusCode.NotFound);
                    success = false;
                }
                var path = Path.GetFullPath(System.IO.Path.Combine(basePath, _path));

                //Check if the file exists in the new Content folder
                if (success && !System.IO.File.Exists(path))
                {

                    //Check if the file exists in the old downloaded content folder (for legacy widgets)
                    basePath = Path.Combine(PlayerConfiguration.Instance.PlayerSettings.FileStorage, "player");
                    if (!IsSubdir(basePath, _path))
                    {
                        FromErrorMessage("Invalid file path - " + _url, HttpStatusCode.NotFound);
                        success = false;
                    }
                    if (success)
                    {
                        path = Path.GetFullPath(System.IO.Path.Combine(basePath, _path));
                    }
                }


                if (success && path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) && System.IO.File.Exists(path))
                {

                    var mimeType = GetMimeType(System.IO.Path.GetExtension(path));
                    MimeType = mimeType;

                    StatusCode = 200;


                    AutoDisposeStream = true;

                    try
                    {
                        var fileStream = await OpenFileWithRetryAsync(path, 5, 200);
                        Stream = fileStream;
                    }
                    catch (Exception)
                    {
                        FromErrorMessage("File Not Found - " + path, HttpStatusCode.NotFound);
                    }
                }
                else
                {
                    FromErrorMessage("File Not Found - " + path, HttpStatusCode.NotFound);
                }

                callback.Continue();
                }
            });

            return CefReturnValue.ContinueAsync;
        }
    }

    public class GetMediaHandler : GetContentBaseHandler
    {
        string _path;
        string _url;

        /// <summary>
        /// Serve Media objects
        /// </summary>
        /// <param name="path">Path is relative to the media file storage set in the player settings</param>
        /// <param name="url">Original request for Media object, may be the URL or Content-ID</param>
        public GetMediaHandler(string path, string url)
        {
            _path = WebUtility.UrlDecode(path);
            _url = url;
            _log = LogManager.GetLogger(typeof(GetContentHandler));
        }


        /// <summary>
        /// Catch requests for downloaded MEDIA or CONTENT files
        /// </summary>
        /// <param name="request">Request with resource path</param>
        /// <returns>The media file as a FileStream</returns>
        public override CefReturnValue ProcessRequestAsync(IRequest request, ICallback callback)
        {
            //The response task must be executed async in order to return fast. Otherwise CEF seem to stall
            Task.Run(async () =>
            {
                using (callback)
                {
                var basePath = Path.Combine(PlayerConfiguration.Instance.PlayerSettings.FileStorage, "media");
                var success = true;
                if (!IsSubdir(basePath, _path))
                {
                    FromErrorMessage("Invalid file path - " + _url, HttpStatusCode.NotFound);
                    success = false;
                }
                var path = Path.GetFullPath(System.IO.Path.Combine(basePath, _path));


                if (success && System.IO.File.Exists(path))
                {

                    var mimeType = GetMimeType(System.IO.Path.GetExtension(path));
                    MimeType = mimeType;

                    StatusCode = 200;


                    AutoDisposeStream = true;

                    try
                    {
                        var fileStream = await OpenFileWithRetryAsync(path, 5, 200);
                        Stream = fileStream;
                    }
                    catch (Exception)
                    {
                        FromErrorMessage("File Not Found - " + path, HttpStatusCode.NotFound);
                    }
                }
                else
                {
                    FromErrorMessage("File Not Found - " + path, HttpStatusCode.NotFound);
                }

                callback.Continue();

                }
            });

            return CefReturnValue.ContinueAsync;
        }
    }


}
