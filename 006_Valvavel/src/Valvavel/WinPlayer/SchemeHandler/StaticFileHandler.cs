/*
 * Streams a file from the configured media storage folder to CEF as the response to a scheme
 * request. CEF calls ProcessRequest first, which maps the URL to a file and accepts the request
 * only if that file exists. GetResponseHeaders then reports status 200, the file length and a mime
 * type chosen by extension. ReadResponse is called repeatedly: it opens the stream on the first
 * read and closes it once pos reaches the file length. _file, _fileStream and pos carry state
 * between these calls, and pos is never reset, so an instance streams its file once.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using Valvavel.PlayerContracts.Configuration;
using Valvavel.Utils.Logging;
using Valvavel.Utils.Streaming.Definitions;
using Valvavel.WinPlayer.Logger;
using Xilium.CefGlue;

namespace Valvavel.WinPlayer.SchemeHandler
{
    internal sealed class StaticFileHandler : CefResourceHandler
    {
        /// <summary>
        /// Counts the bytes already written to CEF. The stream is opened when this is 0, and
        /// reading stops when it reaches _file.Length.
        /// </summary>
        private long pos = 0;
        /// <summary>
        /// Keyed by lowercase extension including the leading dot, as FileInfo.Extension returns
        /// it.
        /// </summary>
        private WebServerSetup _mimeTypes;
        private FileInfo _file;
        private Stream _fileStream;

        protected log4net.ILog _log = WinPlayerLogManager.GetLogger(typeof(StaticFileHandler));

        public StaticFileHandler(WebServerSetup mimeTypes)
        {
            this._mimeTypes = mimeTypes;
        }

        protected override bool ProcessRequest(CefRequest request, CefCallback callback)
        {
            try
            {
                _log.Debug("Process url " + request.Url);
                var uri = new Uri(request.Url);
                var path = uri.LocalPath;
                // Only the last URL segment is kept, so /videos/clip.mp4 gives clip.mp4 and any
                // folders in the URL are dropped before the name is joined to MediaStorage.
                var filename = Path.GetFileName(path.Substring(path.LastIndexOf("/") + 1));
                filename = Path.Combine(PlayerConfiguration.Instance.PlayerSettings.MediaStorage, filename);
                _file = new FileInfo(filename);
                _log.Debug("Prepare to stream file " + _file.FullName);

                if (_file.Exists)
                {
                    // The file is only checked for existence here; it is opened on the first
                    // ReadResponse call.
                    callback.Continue();
                    return true;
                }

                // File does not exist ...
                callback.Cancel();
                // A malformed URL or other exception ends the same way in the catch below.
                return false;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to prepare " + request.Url + " for streaming", ex);
                callback.Cancel();
                return false;
            }
        }

        protected override void GetResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl)
        {
            try
            {
                _log.Debug("Prepare header for streaming file " + _file.FullName);
                redirectUrl = null;
                responseLength = 0;

                if (_file != null)
                {
                    try
                    {
                        response.Status = 200;
                        // If reading the length throws, the length stays 0 and the header step
                        // continues.
                        responseLength = this._file.Length;
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Failed to set response.Status or responseLength", ex);
                    }

                    try
                    {
                        // For example, ".MP4" is lowered to ".mp4". Any exception from the lookup
                        // falls back to text/plain.
                        response.MimeType = this._mimeTypes[this._file.Extension.ToLower()];
                    }
                    catch
                    {
                        _log.Warn("Failed to set correct mime type");
                        response.MimeType = "text/plain";
                    }

                    try
                    {
                        // Setup headers
                        var headers = new NameValueCollection(StringComparer.InvariantCultureIgnoreCase);
                        headers.Add("Cache-Control", "private");
                        response.SetHeaderMap(headers);
                    }
                    catch (Exception)
                    {
                        _log.Error("Failed to set headers");
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    _log.Error("Failed to prepare header for file " + _file, ex);
                }
                catch
                {
                    _log.Error("Failed to prepare header for file ", ex);
                }
                
                // Out parameters must be assigned on every path, so the catch sets them again.
                redirectUrl = null;
                responseLength = 0;
            }
        }

        protected override bool ReadResponse(Stream response, int bytesToRead, out int bytesRead, CefCallback callback)
        {
            try
            {
                //// Prevent restreaming!
                if (bytesToRead == 0 || pos >= _file.Length)
                {
                    // Returning false with zero bytes tells CEF the response is complete. The
                    // stream is released here too, in case it is still open.
                    bytesRead = 0;
                    if (_fileStream != null)
                    {
                        _fileStream.Close();
                        _fileStream.Dispose();
                        _fileStream = null;
                    }

                    return false;
                }

                if (pos == 0)
                {
                    // Opened only on the first read, when pos is still 0.
                    _fileStream = new FileStream(this._file.FullName, FileMode.Open, FileAccess.Read);
                }

                // Read may return fewer bytes than requested, so only length bytes are written and
                // counted. For a 1000-byte file with 4096 requested, one read gives 1000, pos
                // becomes 1000 and the stream closes; the next call returns false.
                byte[] buffer = new byte[bytesToRead];
                int length = _fileStream.Read(buffer, 0, bytesToRead);
                response.Write(buffer, 0, length);
                pos += length;
                bytesRead = length;

                // check if we are finished writing more file content
                if (pos == _file.Length)
                {
                    _fileStream.Close();
                    _fileStream.Dispose();
                    _fileStream = null;
                }

                return true;
            }
            catch (Exception ex)
            {
                // On an error the stream is released and the method reports zero bytes with false,
                // which ends the response.
                _log.Error("Failed to stream file " + this._file.FullName, ex);
                if (_fileStream != null)
                {
                    _fileStream.Dispose();
                    _fileStream = null;
                }

                bytesRead = 0;
                return false;
            }
        }

        /// <summary>
        /// Cookies are refused in both directions.
        /// </summary>
        protected override bool CanGetCookie(CefCookie cookie)
        {
            // No cookie for the moment ...
            return false;
        }

        protected override bool CanSetCookie(CefCookie cookie)
        {
            // No cookie for the moment ...
            return false;
        }

        protected override void Cancel()
        {
            try
            {
                if (_fileStream != null)
                {
                    // Only closes the stream; _fileStream keeps its reference.
                    _fileStream.Close();
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to cancel ", ex);
            }
        }
    }
}
