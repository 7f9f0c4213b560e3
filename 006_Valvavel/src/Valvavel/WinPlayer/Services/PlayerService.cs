/*
 * Hosts the player's internal WCF web endpoint, which serves files and controls the player.
 * GetMedia resolves a request under PlayerStorage. It swaps the three content pages for copies
 * under RunningDir\Content, falls back to MediaStorage by bare file name, and then streams the
 * whole file. The other operations mostly delegate to FileManager, PlayerManager, GuardianHandler,
 * PlayerConfiguration or the IApplication given to Start. The MIME map, file manager and display
 * manager are static, so they are shared by every instance. Only the constructor that takes a path
 * fills them, and it must run before GetMedia, the file operations or SetDisplayState are called.
 * Start must run before Stop and before any call that uses the application.
 */
using log4net;
using Valvavel.PlayerContracts;
using Valvavel.PlayerContracts.Configuration;
using Valvavel.Utils.Tools;
using Valvavel.WinPlayer;
using Valvavel.WinPlayer.Contract;
using Valvavel.WinPlayer.Contracts;
using Valvavel.WinPlayer.Definitions;
using Valvavel.WinPlayer.Handlers;
using Valvavel.WinPlayer.Logger;
using Valvavel.WinPlayer.Managers;
using Valvavel.WinPlayer.Services.Definitions;
using Valvavel.WinPlayer.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Threading;
using System.Xml.Linq;

namespace Valvavel.WinPlayer.Services
{
    /// <summary>
    /// This service is mainly used internally for the application.
    /// To just stream the medias, see MediaStreamingservice
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class PlayerService : IPlayerServices
    {
        /// <summary>
        /// _log goes through WinPlayerLogManager and is also handed to PlayerConfiguration.
        /// _internalLog comes straight from log4net's LogManager.
        /// </summary>
        private static ILog _log = WinPlayerLogManager.GetLogger(typeof(PlayerService));
        private static ILog _internalLog = LogManager.GetLogger(typeof(PlayerService));

        private ServiceHost _host;
        /// <summary>
        /// These static fields are assigned only by the constructor that takes a mimetypes path;
        /// the parameterless constructor leaves them as they were.
        /// </summary>
        private static WebServerSetup _wSetup = null;
        private static FileManager _fileManager = null;
        private static Screensaver.DisplayManager _displayManager = null;
        /// <summary>
        /// Set only by Start; SetDisplayState, MoveWindow and GetInfo dereference it.
        /// </summary>
        private IApplication _application;

        /// <summary>
        /// Event thrown if someone tries to access information about the status files 
        /// </summary>
        public event EventHandler<CHANGE_EVENTS> Changed;

        public PlayerService()
        {
        }

        /// <summary>
        /// Starts a new webserver, either with the mime types map or with an empty one
        /// </summary>
        /// <param name="mimetypesConfig">Path to the mime types file</param>
        public PlayerService(string mimetypesConfig)
        {
            // The file's existence only chooses between the two setups; Load reads its map from
            // the embedded resource, not from this path.
            FileInfo f = new FileInfo(mimetypesConfig);
            if (f.Exists)
            {
                _wSetup = WebServerSetup.Load();
            }
            else
            {
                _internalLog.Warn("Failed to load mimetype file. Will use empty instead");
                _wSetup = new WebServerSetup();
            }

            _fileManager = FileManager.Instance;
            _displayManager = Screensaver.DisplayManager.Instance;

            PlayerConfiguration.Instance.SetLogger(_log);
        }

        public void Start(string uri, IApplication application)
        {
            // Passing this instance to ServiceHost is what InstanceContextMode.Single on the class
            // allows, so every request hits this same object.
            _host = new ServiceHost(this, new Uri[] { new Uri(uri) });
            _application = application;

            _internalLog.Info("Opening host at " + uri + " for folder \"" + PlayerConfiguration.Instance.PlayerSettings.PlayerStorage + "\" now...");

            WebHttpBinding binding = new WebHttpBinding();
            binding.TransferMode = TransferMode.Buffered;
            // All three timeouts are one hour.
            binding.CloseTimeout = new TimeSpan(1, 0, 0);
            binding.ReceiveTimeout = new TimeSpan(1, 0, 0);
            binding.SendTimeout = new TimeSpan(1, 0, 0);

            // 209715200 bytes is 200 MiB; with Buffered transfer the whole message sits in memory,
            // and WCF needs MaxBufferSize to equal MaxReceivedMessageSize in that mode.
            binding.MaxBufferPoolSize = 209715200;
            binding.MaxBufferSize = 209715200;
            binding.MaxReceivedMessageSize = 209715200;

            // An empty relative address places the endpoint at the base URI given to the host.
            ServiceEndpoint endpoint = _host.AddServiceEndpoint(typeof(IPlayerServices), binding, string.Empty);
            endpoint.Behaviors.Add(new WebHttpBehavior());
            _host.Open();
            _internalLog.Info("Host opened!");
        }

        public void Stop()
        {
            _internalLog.Info("Stop playerservice host");
            // Any exception from Close is logged and swallowed, including the one raised when
            // Start never ran and _host is still null.
            try
            {
                _host.Close();
            }
            catch (Exception ex)
            {
                _internalLog.Info("Failed to stop playerservice nicely", ex);
            }
        }

        /// <summary>
        /// The actual file transaction
        /// </summary>
        /// <param name="filename">The file (will only open files within the player storage)</param>
        public Stream GetMedia(string filename)
        {
            // The request path has '/' turned into '\' and is combined under PlayerStorage, so
            // "sub/a.mp4" becomes PlayerStorage\sub\a.mp4.
            string filepath = null;

            // First, use path directly. Handle / for /media
            filepath = Path.Combine(PlayerConfiguration.Instance.PlayerSettings.PlayerStorage, filename.Replace("/", "\\"));

            // Get file info and check if it exists
            FileInfo f = new FileInfo(filepath);

            _internalLog.Debug(WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri.OriginalString);

            // Check the security level (deny if directory is not the www-folder or is backwards, e.g. "../../../test.txt")
            if (IsSubdir(PlayerConfiguration.Instance.PlayerSettings.PlayerStorage, f.FullName))
            {
                // Only the file name is compared, case-insensitively, so "x/INIT.html" is
                // intercepted too. init.html raises INIT, while config.html and test.html both
                // raise CONFIG. The event runs synchronously, before the file is opened.
                if (f.Name.ToLower().Equals("init.html"))
                {
                    // Intercept this call
                    f = new FileInfo(Path.Combine(PlayerConfiguration.Instance.PlayerSettings.RunningDir.FullName, Path.Combine("Content", "init.html")));
                    // Update Flash that some application data has changed
                    if (Changed != null)
                    {
                        Changed(this, CHANGE_EVENTS.INIT);
                    }
                }
                else if (f.Name.ToLower().Equals("config.html"))
                {
                    // Intercept this call
                    f = new FileInfo(Path.Combine(PlayerConfiguration.Instance.PlayerSettings.RunningDir.FullName, Path.Combine("Content", "config.html")));
                    // Update Flash that some application data has changed
                    if (Changed != null)
                    {
                        Changed(this, CHANGE_EVENTS.CONFIG);
                    }
                }
                else if (f.Name.ToLower().Equals("test.html"))
                {                    
                    // Intercept this call
                    f = new FileInfo(Path.Combine(PlayerConfiguration.Instance.PlayerSettings.RunningDir.FullName, Path.Combine("Content", "test.html")));
                    // Update Flash that some application data has changed
                    if (Changed != null)
                    {
                        Changed(this, CHANGE_EVENTS.CONFIG);
                    }
                }

                // The fallback keeps only the text after the last '/', so "a/b/clip.mp4" becomes
                // MediaStorage\clip.mp4. It also catches a missing replacement page under
                // RunningDir.
                if (!f.Exists)
                {
                    // Fall back to the media storage
                    filepath = Path.Combine(PlayerConfiguration.Instance.PlayerSettings.MediaStorage, filename.Substring(filename.LastIndexOf("/") + 1));
                    f = new FileInfo(filepath);
                }

                // A missing file yields 404, and the method then falls through to return null.
                if (!f.Exists)
                {
                    // The file wasn't found on server. Send an error report
                    WebOperationContext.Current.OutgoingResponse.SetStatusAsNotFound();
                    _internalLog.Warn("Someone tried to access a file that didn't exist:" + filename + " (path: " + filepath + ")");
                }
                else
                {

                    _internalLog.Debug("Will open this file and stream it to the client:" + f.FullName);
                    // Update the content length
                    WebOperationContext.Current.OutgoingResponse.ContentLength = f.Length;

                    // Get the content mime type
                    string contentType = _wSetup[f.Extension];
                    // The MimeTypes array is null when the setup came from Load, so reading its
                    // Length can throw; the try/catch keeps the diagnostic log line from failing
                    // the request.
                    if (contentType == null)
                    {
                        // Found no contenttype, use browser standard
                        _internalLog.Warn("Failed to identify content type");
                        try
                        {
                            _internalLog.Warn("Mimetypes count=" + _wSetup.MimeTypes.Length);
                        }
                        catch { }

                        contentType = "text/html";
                    }

                    _internalLog.Debug("Will open this file and stream it to the client:" + f.FullName + " with content type:" + contentType);

                    // Set the content type
                    WebOperationContext.Current.OutgoingResponse.Headers[HttpResponseHeader.ContentType] = contentType;

                    // "r" formats as RFC 1123 but does not convert the time itself, hence the
                    // ToUniversalTime call before it.
                    string lastmod = f.LastWriteTime.ToUniversalTime().ToString("r");
                    WebOperationContext.Current.OutgoingResponse.Headers[HttpResponseHeader.LastModified] = lastmod;

                    // Not a partial range streaming. We are doing a binary read
                    WebOperationContext.Current.OutgoingResponse.Headers[HttpResponseHeader.ContentLength] = f.Length.ToString();
                    // Range headers are not examined here; the whole file is always sent with a
                    // 200 status.
                    return f.Open(FileMode.Open, FileAccess.Read, FileShare.Read);
                }
            }
            else
            {
                // NOT A SUB DIRECTORY!!!! HACKER ATTEMPT!
                OutgoingWebResponseContext response = WebOperationContext.Current.OutgoingResponse;
                // A path that resolves outside PlayerStorage, e.g. through "..\\", gets 403 and a
                // null body.
                response.StatusCode = HttpStatusCode.Forbidden;
                response.StatusDescription = "You do not have access to that file.";

                _internalLog.Warn("WARNING! Someone tried to access a file (" + f.FullName + ") in a directory that is not the www-folder (" + PlayerConfiguration.Instance.PlayerSettings.PlayerStorage + "). Is someone trying to hack this server?");

            }

            return null;
        }


        /// <summary>
        /// The list comes from FileManager unchanged.
        /// </summary>
        public List<MediaFile> GetFiles()
        {
            List<MediaFile> _rez = _fileManager.GetMediaFiles();
            return _rez;
        }

        public bool DeleteFile(string filename)
        {
            return _fileManager.DeleteMediaFile(filename);
        }

        public bool ExistsFile(string filename)
        {
            return _fileManager.MediaFileExists(filename);
        }

        public bool MoveFile(string source, string destination, string size)
        {
            // TryParse leaves l at 0 on failure, so an empty or non-numeric size such as "abc" is
            // passed on as 0.
            long l = 0;
            long.TryParse(size, out l);
            return _fileManager.MoveMediaFile(source, destination, l);
        }

        public bool DownloadFile(string source, string destination, string size)
        {
            // Unlike MoveFile, the size string is forwarded unparsed.
            return _fileManager.DownloadMediaFile(source, destination, size);
        }

        public long GetFileSize(string source)
        {
            return _fileManager.GetMediaFileSize(source);
        }

        public string ReadTextFromFile(string fileName)
        {
            return _fileManager.ReadTextFromFile(fileName);
        }

        public void WriteTextToFile(string fileName, string text)
        {
            _fileManager.WriteTextToFile(fileName, text);
            // The file is written first. Only the exact name "player.cache", in any letter case,
            // also reloads the player config from the written text.
            if(fileName.ToLower().Equals("player.cache"))
            {
                // Update configurations from direct call. Might be used if communication with server fails
                PlayerConfiguration.Instance.InternalUpdatePlayerConfig(text);
            }
        }

        public List<SystemValue> GetSystemReport()
        {
            return PlayerConfiguration.Instance.SystemReport;
        }

        public Settings GetDefaultSettings()
        {
            return PlayerConfiguration.Instance.PlayerSettings.Settings;
        }

        public WPFScreen[] GetAllScreens()
        {
            return WPFScreen.AllScreens();
        }

        /// <summary>
        /// GuardianHandler is updated whether or not the settings changed. A restart follows only
        /// when InternalUpdateSettings returns true. The method returns false only on an exception,
        /// and true even when nothing was applied.
        /// </summary>
        public bool UpdateSettings(string jsonData)
        {
            try
            {
                _log.Debug("UPDATE SETTINGS from UpdateSettings(jsonData)");
                bool suc = PlayerConfiguration.Instance.InternalUpdateSettings(jsonData);

                // Update guardian as well
                GuardianHandler.Instance.UpdateSettings();

                if (suc)
                {
                    _log.Info("Restarting Player to activate changes");

                    // Update Player by killing it. Not pretty, but works for now
                    Restart();
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to update settings", ex);
                return false;
            }


            return true;
        }


        public bool SetVolume(int level)
        {
            // The level is passed to AudioUtils unchecked and the result is always true.
            AudioUtils.SetVolume(level);
            return true;
        }

        public bool SendHeartbeat()
        {
            // Reports liveness to the guardian; always returns true.
            GuardianHandler.Instance.StillActive();
            return true;
        }

        public bool SetDisplayState(bool state)
        {
            // Turning on enables the display, disables the screensaver, runs MonitorOn.cmd and has
            // the application re-check its size, in that order.
            if (state)
            {
                _log.Debug("Set display to on");
                _displayManager.EnableDisplay();
                ScreensaverControl.DisableScreensaver();
                ScriptUtils.RunScript("MonitorOn.cmd", _log);
                _application.ValidateSize();
            }
            else
            {
                // With SuppressScreensaver set, the display is left on, but MonitorOff.cmd still
                // runs below.
                if (!PlayerConfiguration.Instance.PlayerSettings.Settings.SuppressScreensaver)
                {
                    _log.Debug("Enable screensaver");
                    ScreensaverControl.EnableScreensaver();
                    _log.Debug("set display to off");
                    _displayManager.DisableDisplay();
                }
                else
                {
                    _log.Info("Supress screensaver enabled. Screen will remain on");
                }

                // Run this script after in case the enable/disable-scripts conflicts
                ScriptUtils.RunScript("MonitorOff.cmd", _log);
            }
            
            // The application is told the new state last, in both branches.
            _application.SetDisplayState(state);
            return true;
        }

        public bool SetScreenBackground(string color)
        {
            _log.Info("Set screen background to color " + color);
            // Goes through PlayerConfiguration.Instance.Application rather than the _application
            // given to Start.
            return PlayerConfiguration.Instance.Application.SetScreenBackground(color);
        }

        public bool PlayAudio(string jsonData)
        {
            // These four media operations do nothing and always report success.
            return true;

        }

        public bool PlayVideo(string jsonData)
        {
            return true;
        }

        public bool StopAudio()
        {
            return true;
        }

        public bool StopVideo()
        {
            return true;
        }

        #region private methods
        /// <summary>
        /// Checks if a given subdir is indeed a subdir of a given maindir, to eliminate back-tracking through the filesystem
        /// </summary>
        /// <param name="maindir">Where the subdir should be within</param>
        /// <param name="subdir">The subdir name</param>
        private bool IsSubdir(string maindir, string subdir)
        {
            // The separator suffix makes "C:\p2\a.mp4" fail for storage "C:\p", and a request for
            // the storage folder itself also fails.
            return subdir.StartsWith(maindir + Path.DirectorySeparatorChar);
        }
        #endregion

        public string GetVersion()
        {
            return PlayerConfiguration.Instance.Version;
        }

        public bool Exit(string password)
        {
            _log.Info("Exit application");
            // Quit is queued on the thread pool so this call can return true to the client before
            // the application shuts down.
            ThreadPool.QueueUserWorkItem(new WaitCallback(obj =>
            {
                PlayerConfiguration.Instance.Application.Quit();
            }));
            return true;
        }

        public bool TestConnection(PlayerSettings settings)
        {
            // Only the server address and the UseHttps flag from the given settings are used.
            bool res = TestConnection(settings.Settings.server, settings.Settings.UseHttps);

            return res;
        }

        private bool TestConnection(string server, bool useHttps)
        {
            // The package XML is fetched into a fresh GUID-named file in TempStorage, so repeated
            // tests write to different files.
            string s = PlayerManager.Instance.GetServerPlayerPackageXml(server, useHttps, Path.Combine(PlayerConfiguration.Instance.PlayerSettings.TempStorage, Guid.NewGuid() + ".xml"));
            try
            {
                if (s == null)
                {
                    return false;
                }
                var doc = XDocument.Parse(s);
                // First throws when there is no "ver" element; the catch turns that, and any parse
                // error, into false.
                string version = doc.Descendants("ver").First().Value;
                _internalLog.Info("Found server version " + version);
                return version != null;
            }
            catch (Exception ex)
            {
                _internalLog.Warn("Failed to test connection to server " + server + " with error " + ex);

                return false;
            }
        }

        public void SaveConfig(PlayerSettings settings)
        {
            // Only these seven fields are copied from the incoming settings; everything else in it
            // is ignored before SaveSettings persists the current configuration.
            PlayerConfiguration.Instance.PlayerSettings.Settings.server = settings.Settings.server;
            PlayerConfiguration.Instance.PlayerSettings.Settings.Name = settings.Settings.Name;
            PlayerConfiguration.Instance.PlayerSettings.Settings.UseHttps = settings.Settings.UseHttps;
            PlayerConfiguration.Instance.PlayerSettings.AutoStart = settings.AutoStart;
            PlayerConfiguration.Instance.PlayerSettings.ShowConfig = settings.ShowConfig;
            PlayerConfiguration.Instance.PlayerSettings.Settings.allowExternalVlc = settings.Settings.allowExternalVlc;
            PlayerConfiguration.Instance.PlayerSettings.Settings.maxReuseCount = settings.Settings.maxReuseCount;
            _log.Info("Saving configuration to file");
            PlayerConfiguration.Instance.SaveSettings();
        }

        public PlayerSettings GetConfig()
        {
            return PlayerConfiguration.Instance.PlayerSettings;
        }

        public string GetLocalFileUrl(string media)
        {
            string overridePath = media.Substring(media.LastIndexOf("/") + 1);
            overridePath = Path.Combine(PlayerConfiguration.Instance.PlayerSettings.MediaStorage, overridePath);
            FileInfo localFile = new FileInfo(overridePath);
            string filepath = Valvavel.Utils.Tools.Parsing.FilePathToFileUrl(localFile.FullName);

            _log.Debug("converted " + media + " to " + filepath);
            return filepath;
        }

        public bool Restart()
        {
            _log.Info("Got restart command. Restart player");
            // The restart itself is left to GuardianHandler; this always returns true.
            GuardianHandler.Instance.RestartPlayer();
            return true;
        }

        public string GetMediaUrl()
        {
            if (PlayerConfiguration.Instance.PlayerSettings.WCFForMedia)
            {
                return PlayerConfiguration.Instance.PlayerSettings.MediaUrl.Substring(0, PlayerConfiguration.Instance.PlayerSettings.MediaUrl.IndexOf("media/"));
            }
            return "http://media/";
        }

        public bool RunScript(string name)
        {
            _log.Info("run script " + name);
            ScriptUtils.RunScript(name, _log);
            return true;
        }

        public bool MoveWindow(int x, int y, int w, int h)
        {
            _application.Resize(x, y, w, h);
            return true;
        }

        public string GetInfo(string name)
        {
            string rez = "";
            // Matching is case-insensitive, so "Browser" works; a null name throws before the
            // switch.
            switch(name.ToLower())
            {
                case "form":
                    rez = _application.GetFormInfo();
                    break;
                case "browser":
                    rez = _application.GetBrowserInfo();
                    break;
                default:
                    rez = "Unknown name";
                    break;
            }
            _log.Info("GetInfo("+name+"): ) " + rez);
            return rez;
        }

        public bool TakeScreenshot(string destination)
        {
            // Screenshot, package XML and package update calls are forwarded to PlayerManager as
            // they are.
            return PlayerManager.Instance.TakeScreenshot(destination);
        }

        public string GetLocalPlayerPackageXml()
        {
            return PlayerManager.Instance.GetLocalPlayerPackageXml();
        }
        
        public string GetServerPlayerPackageXml()
        {
            return PlayerManager.Instance.GetServerPlayerPackageXml();
        }

        public bool UpdatePlayerPackage()
        {
            return PlayerManager.Instance.UpdatePlayerPackage();
        }
    }
}
