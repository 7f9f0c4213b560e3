using log4net;
using Valvavel.WinPlayer.Contracts;
using Valvavel.WinPlayer.Logger;
using Valvavel.WinPlayer.Services.Definitions;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;

namespace Valvavel.WinPlayer.Services
{
    /// <summary>
    /// This service is mainly used as a streaming service for the media pieces.
    /// To access other services on the internal Winplayer service, see PlayerService
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class MediaStreamingService : IMediaStreamingServices
    {
        private ILog log = WinPlayerLogManager.GetLogger(typeof(MediaStreamingService));
        private WebServerSetup wSetup;
        private string localWwwFolder;

        private ServiceHost host;

        /// <summary>
        /// Starts a new webserver, either with the mime types map or with an empty one
        /// </summary>
        /// <param name="localWwwFolder">Path to the folder where the media lies</param>
        /// <param name="mimeTypesFile">Path to the mime types file</param>
        public MediaStreamingService(string localWwwFolder, string mimeTypesFile)
        {
            this.localWwwFolder = localWwwFolder;

            FileInfo f = new FileInfo(mimeTypesFile);
            if (f.Exists)
            {
                wSetup = WebServerSetup.Load();
            }
            else
            {
                wSetup = new WebServerSetup();
            }
        }

        /// <summary>
        /// Just returns the master policy that makes it possible to access all files on the server
        /// </summary>
        public Stream GetPolicy()
        {
            string rez = "<?xml version=\"1.0\"?><!DOCTYPE cross-domain-policy SYSTEM \"http://www.macromedia.com/xml/dtds/cross-domain-policy.dtd\"><cross-domain-policy><allow-access-from domain=\"*\" /></cross-domain-policy>";
            WebOperationContext.Current.OutgoingResponse.ContentType = "application/xml";
            return new MemoryStream(System.Text.Encoding.UTF8.GetBytes(rez));
        }

        /// <summary>
        /// The actual file transaction
        /// </summary>
        /// <param name="filename">The file (will only open files within the specific www-folder)</param>
        public Stream GetMedia(string filename)
        {
            string filepath = null;

            // First, use path directly. Handle / for /media
            filepath = Path.Combine(localWwwFolder, filename.Replace("/", "\\"));

            // Get file info and check if it exists
            FileInfo f = new FileInfo(filepath);

            log.Debug(WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri.OriginalString);

            // Check the security level (deny if directory is not the www-folder or is backwards, e.g. "../../../test.txt")
            if (IsSubdir(localWwwFolder, f.FullName))
            {
                if (f.Exists)
                {
                    log.Debug("Will open this file and stream it to the client:" + f.FullName);
                    // Update the content length
                    WebOperationContext.Current.OutgoingResponse.ContentLength = f.Length;

                    // Get the content mime type
                    string contentType = wSetup[f.Extension];
                    if (contentType == null)
                    {
                        // Found no contenttype, use browser standard
                        contentType = "text/html";
                    }

                    // Set the content type
                    WebOperationContext.Current.OutgoingResponse.Headers[HttpResponseHeader.ContentType] = contentType;

                    string lastmod = f.LastWriteTime.ToUniversalTime().ToString("r");
                    WebOperationContext.Current.OutgoingResponse.Headers[HttpResponseHeader.LastModified] = lastmod;

                    WebOperationContext.Current.OutgoingResponse.Headers.Add("Accept-Ranges", "bytes");

                    if (WebOperationContext.Current.IncomingRequest.Headers.AllKeys.Contains("Range"))
                    {
                        // Supports TrickPlay/PTS, //partial stream
                        string range =
                        WebOperationContext.Current.IncomingRequest.Headers[HttpRequestHeader.Range];
                        range = range.Replace("bytes=", "");
                        string[] parts = range.Split(new char[] { '-' });
                        
                        long rfrom = 0;
                        long rto = f.Length - 1;
                        long end;
                        if (parts[0].Length > 0)
                        {
                            long.TryParse(parts[0], out rfrom);
                            if (parts.Length > 1 && long.TryParse(parts[1], out end))
                            {
                                rto = end;
                            }
                        }
                        else if (parts.Length > 1 && long.TryParse(parts[1], out end))
                        {
                            // Suffix range: the last N bytes
                            rfrom = Math.Max(0L, f.Length - end);
                        }
                        rto = Math.Min(rto, f.Length - 1);
                        rfrom = Math.Max(0L, Math.Min(rfrom, f.Length));
                        
                        Stream rez = File.OpenRead(f.FullName);

                        rez.Position = rfrom;
                        long theLength = f.Length - rfrom; // Calculate the actual data amount of data

                        if (rto >= 0)
                        {
                            if (rto < f.Length - 1)
                            {
                                // The stream should only be a part of the file
                                byte[] part = new byte[Math.Max(0L, rto - rfrom + 1)];
                                int total = 0;
                                int read;
                                while (total < part.Length && (read = rez.Read(part, total, part.Length - total)) > 0)
                                {
                                    total += read;
                                }
                                rez.Dispose();
                                rez = new MemoryStream(part, 0, total);
                            }
                            theLength = Math.Max(0L, rto - rfrom + 1);
                        }
                        if (theLength != f.Length)
                        {
                            // The user wants a partial content
                            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.PartialContent;
                            WebOperationContext.Current.OutgoingResponse.Headers[HttpResponseHeader.ContentRange] = "bytes " + rfrom + "-" + rto + "/" + f.Length;
                        }

                        // Update how many bytes we are returning
                        WebOperationContext.Current.OutgoingResponse.Headers[HttpResponseHeader.ContentLength] = theLength.ToString();

                        return rez;
                    }
                    else
                    {
                        // Not a partial range streaming. We are doing a binary read
                        WebOperationContext.Current.OutgoingResponse.Headers[HttpResponseHeader.ContentLength] = f.Length.ToString();
                        return f.Open(FileMode.Open, FileAccess.Read, FileShare.Read);
                    }
                }
                else
                {
                    // The file wasn't found on server. Send an error report
                    WebOperationContext.Current.OutgoingResponse.SetStatusAsNotFound();
                    log.Warn("Someone tried to access a file that didn't exist:" + filename + " (path: " + filepath + ")");
                }
            }
            else
            {
                // NOT A SUB DIRECTORY!!!! HACKER ATTEMPT!
                OutgoingWebResponseContext response = WebOperationContext.Current.OutgoingResponse;
                response.StatusCode = HttpStatusCode.Forbidden;
                response.StatusDescription = "You do not have access to that file.";

                log.Warn("WARNING! Someone tried to access a file (" + f.FullName + ") in a directory that is not the www-folder (" + localWwwFolder + "). Is someone trying to hack this server?");

            }

            return null;
        }


        #region private methods
        /// <summary>
        /// Checks if a given subdir is indeed a subdir of a given maindir, to eliminate back-tracking through the filesystem
        /// </summary>
        /// <param name="maindir">Where the subdir should be within</param>
        /// <param name="subdir">The subdir name</param>
        private bool IsSubdir(string maindir, string subdir)
        {
            return subdir.StartsWith(Path.GetFullPath(maindir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
        }
        #endregion

        public void Start(string uri)
        {
            host = new ServiceHost(this, new Uri[] { new Uri(uri) });
            log.Info("Opening host at " + uri + " for folder \"" + localWwwFolder + "\" now...");

            WebHttpBinding bind = new WebHttpBinding();
            bind.TransferMode = TransferMode.Buffered;
            bind.CloseTimeout = new TimeSpan(0, 1, 0);
            bind.ReceiveTimeout = new TimeSpan(1, 0, 0);
            bind.SendTimeout = new TimeSpan(1, 0, 0);

            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IMediaStreamingServices), bind, string.Empty);
            endpoint.Behaviors.Add(new WebHttpBehavior());
            host.Open();
            log.Info("Host opened!");
        }

        public void Stop()
        {
            host.Close();
        }
    }
}
