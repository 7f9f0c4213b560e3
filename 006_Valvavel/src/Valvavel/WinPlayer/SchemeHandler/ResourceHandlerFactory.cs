using System;
using System.Linq;
using System.Text;
using Xilium.CefGlue;
using System.IO;
using System.Net;
using Valvavel.WinPlayer.Services.Definitions;
using Valvavel.WinPlayer.Logger;
using Screensaver;

namespace Valvavel.WinPlayer.SchemeHandler
{
    internal sealed class ResourceHandlerFactory : CefSchemeHandlerFactory
    {
        private WebServerSetup _mimetypes;
        private DisplayManager _displayManager;

        public ResourceHandlerFactory()
        {
            _mimetypes = WebServerSetup.Load();            
            _displayManager = DisplayManager.Instance;

        }
        protected override CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
        {   
            return new ResourceHandler(_mimetypes, _displayManager);
        }
    }

    internal class ResourceHandler : CefResourceHandler
    {
        private int pos;
        private FileInfo _file;
        private Stream _fileStream;
        private byte[] responseData;
        private WebHeaderCollection _responseHeaders;

        private WebServerSetup _mimeTypes;
        private DisplayManager _display;
        
        protected log4net.ILog _log = WinPlayerLogManager.GetLogger(typeof(PlayerHandler));
        private string _localFolder = PlayerContracts.Configuration.PlayerConfiguration.Instance.PlayerSettings.PlayerStorage;
        private Managers.FileManager _fileManager = Managers.FileManager.Instance;

        public ResourceHandler(WebServerSetup mimeTypes, DisplayManager display)
        {
            _mimeTypes = mimeTypes;
            _display = display;
        }

        protected override bool ProcessRequest(CefRequest request, CefCallback callback)
        {
            try
            {
                if (request.Method == "GET")
                {
                    System.Net.WebRequest.DefaultWebProxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                    using (WebClient myWebClient = new WebClient())
                    {
                        myWebClient.Headers.Add(request.GetHeaderMap());
                        responseData = myWebClient.DownloadData(request.Url);
                        _responseHeaders = myWebClient.ResponseHeaders;
                    }
                }
                else
                {
                    System.Net.WebRequest.DefaultWebProxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                    using (WebClient myWebClient = new WebClient())
                    {
                        myWebClient.Headers.Add(request.GetHeaderMap());
                        byte[] data = new byte[0];
                        if(request.PostData != null && request.PostData.Count > 0)
                            data = request.PostData.GetElements().SelectMany(e => e.GetBytes() ?? new byte[0]).ToArray();
                        responseData = myWebClient.UploadData(request.Url, request.Method, data);
                        _responseHeaders = myWebClient.ResponseHeaders;
                    }
                }
                
                callback.Continue();
                return true;
            }
            catch (Exception ex)
            {
                _log.Warn("Failed to load resource", ex);
                callback.Cancel();
                return false;
            }
        }

        protected override void GetResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl)
        {
            try
            {

                responseLength = -1;
                if (_responseHeaders.Count > 0)
                {
                    response.Status = 200;
                    var headers = new System.Collections.Specialized.NameValueCollection(StringComparer.InvariantCultureIgnoreCase);

                    foreach(var key in _responseHeaders.AllKeys)
                    {
                        var localKey = key.ToLower();
                     
                        //Always Add content length and mime type to match
                        switch (localKey)
                        {
                            case "x-frame-options":                                
                                continue;
                            case "content-type":
                                response.MimeType = _responseHeaders[key];
                                headers.Add(key, _responseHeaders[key]);
                                continue;
                            case "content-length":
                                headers.Add(key, _responseHeaders[key]);
                                responseLength = long.Parse(_responseHeaders[key]);
                                continue;
                        }

                        //Add rest of the headers
                        headers.Add(key, _responseHeaders[key]);
                    }

                    headers.Add("Cache-Control", "private");

                    response.SetHeaderMap(headers);

                    _log.Debug("Prepare header for request ");
                }
                else
                {
                    responseLength = 0;
                }

                redirectUrl = null;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to prepare header ", ex);
                responseLength = 0;
                redirectUrl = null;
            }
        }

        protected override bool ReadResponse(Stream response, int bytesToRead, out int bytesRead, CefCallback callback)
        {
            try
            {
                if (bytesToRead == 0 || pos >= responseData.Length)
                {
                    bytesRead = 0;
                    
                    return false;
                }

                int count = Math.Min(bytesToRead, responseData.Length - pos);
                response.Write(responseData, pos, count);

                pos += count;
                bytesRead = count;

                return true;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to stream data ", ex);
                bytesRead = 0;
                return false;
            }
        }

        protected override bool CanGetCookie(CefCookie cookie)
        {
            return false;
        }

        protected override bool CanSetCookie(CefCookie cookie)
        {
            return false;
        }

        protected override void Cancel()
        {
            try
            {
                if (_fileStream != null)
                    _fileStream.Close();
            }
            catch (Exception ex)
            {
                _log.Error("Failed to cancel ", ex);
            }
        }
    }
}
