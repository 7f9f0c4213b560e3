/*
 * Answers browser requests on a custom scheme by serving files from disk. The first path segment
 * picks one of three root folders (content, player or media), and the rest of the path is
 * URL-decoded and resolved inside that folder. An existing file under that root is returned as a
 * stream with a MIME type taken from its extension. Every other request gets a 404 error handler.
 */
using CefSharp;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Valvavel.PlayerContracts.Configuration;
using System;
using System.IO;
using System.Timers;
using System.Web;

namespace Valvavel.WinPlayer.Schemes
{
    public class FolderResourceHandler : ResourceHandler
    {
        /// <summary>
        /// Hands every argument unchanged to CefSharp's ResourceHandler, so this subclass behaves
        /// exactly like its base.
        /// </summary>
        public FolderResourceHandler(string mimeType = "text/html", Stream stream = null, bool autoDisposeStream = false, string charset = null) : base(mimeType, stream, autoDisposeStream, charset)
        { }
    }

    public class WinPlayerXFolderSchemeHandlerFactory : ISchemeHandlerFactory
    {
        readonly string rootFolder;
        readonly string defaultPage;
        readonly string schemeName;
        readonly string hostName;
        /// <summary>
        /// Share mode for the opened file streams. The default Read | Delete lets other code read
        /// or delete a file while the browser is still streaming it.
        /// </summary>
        readonly FileShare resourceFileShare;

        public WinPlayerXFolderSchemeHandlerFactory(FileShare resourceFileShare = FileShare.Read | FileShare.Delete)
        {
            this.resourceFileShare = resourceFileShare;
        }

        IResourceHandler ISchemeHandlerFactory.Create(IBrowser browser, IFrame frame, string schemeName, IRequest request)
        {
            Uri url = new Uri(request.Url);
            // AbsolutePath always begins with "/", which is dropped here. For example,
            // "/media/clips/a.mp4" becomes "media/clips/a.mp4".
            string path = url.AbsolutePath.Substring(1);
            // A path without a second slash has no folder part, so it is answered as not found.
            if (path.IndexOf("/") < 0)
            {
                return ResourceHandler.ForErrorMessage("File Not Found - " + request.Url, System.Net.HttpStatusCode.NotFound);
            }
            // For "media/clips/a.mp4", relative is "media" and path becomes "clips/a.mp4".
            string relative = path.Substring(0, path.IndexOf("/"));
            path = path.Substring(path.IndexOf("/") + 1);
            string fileRootFolder=null;
            switch (relative)
            {
                case "content":
                    fileRootFolder = Path.Combine(PlayerConfiguration.RunningDir.FullName, "Content");
                    break;
                case "player":
                    fileRootFolder = Path.Combine(PlayerConfiguration.Instance.PlayerSettings.FileStorage, "player");
                    break;
                case "media":
                    fileRootFolder = Path.Combine(PlayerConfiguration.Instance.PlayerSettings.FileStorage, "media");
                    break;
            }
            // Any first segment other than the three cases leaves fileRootFolder null, and the
            // request gets a 404.
            if (string.IsNullOrEmpty(fileRootFolder))
            {
                return ResourceHandler.ForErrorMessage("File Not Found - " + request.Url, System.Net.HttpStatusCode.NotFound);
            }
            // GetFullPath resolves ".." segments, so a decoded path like "../x" ends up outside
            // the root folder.
            string file = Path.GetFullPath(Path.Combine(fileRootFolder, System.Net.WebUtility.UrlDecode(path)));

            // Adding the separator stops a sibling folder such as "media2" from passing a prefix
            // test against "media". A path that resolves outside the root, or to a missing file,
            // gets a 404.
            string rootPrefix = fileRootFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (file.StartsWith(rootPrefix, StringComparison.OrdinalIgnoreCase) && File.Exists(file))
            {
                return new FolderResourceHandler(
                    ResourceHandler.GetMimeType(Path.GetExtension(file)),
                    new FileStream(file, FileMode.Open, FileAccess.Read, resourceFileShare),
                    autoDisposeStream: true);

            }

            // This message shows the resolved file path, not the request URL.
            return ResourceHandler.ForErrorMessage("File Not Found - " + file, System.Net.HttpStatusCode.NotFound);
        }
    }
}
