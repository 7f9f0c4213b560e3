/*
 * Answers requests for a custom browser scheme in a CEF-hosted player, either with a local file or
 * with a JSON body built by a command. ProcessRequest takes the command from the last URL segment
 * and runs it. Many commands read a JSON POST body and call the configuration, file, display,
 * guardian or player managers. The result is left in instance fields: _file for a file to stream,
 * or responseData plus an optional mimeType for a generated answer. CEF then calls
 * GetResponseHeaders once and ReadResponse repeatedly, and both read those fields, so one instance
 * serves one request and the calls must come in that order. The end of the file in ReadResponse,
 * or a call to Cancel, closes any open file stream.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Screensaver;
using Valvavel.PlayerContracts;
using Valvavel.PlayerContracts.Configuration;
using Valvavel.Utils.Tools;
using Valvavel.WinPlayer.Contracts;
using Valvavel.WinPlayer.Definitions;
using Valvavel.WinPlayer.Handlers;
using Valvavel.WinPlayer.Managers;
using Valvavel.WinPlayer.Services.Definitions;
using Valvavel.WinPlayer.Utils;
using Xilium.CefGlue;
using Path = System.IO.Path;

namespace Valvavel.WinPlayer.SchemeHandler {
    internal sealed class PlayerHandler : CefResourceHandler {
        static log4net.ILog _log = log4net.LogManager.GetLogger(typeof(PlayerHandler));
        /// <summary>
        /// Read offset into responseData for generated answers. It only grows in ReadResponse and
        /// is never reset, so the buffer is served once.
        /// </summary>
        private int pos;
        /// <summary>
        /// Byte offset into _file. Zero means the stream is not open yet, so the first ReadResponse
        /// call opens it.
        /// </summary>
        private long _filePos;
        /// <summary>
        /// Set only when a request maps to a file. A non-null value makes GetResponseHeaders and
        /// ReadResponse stream this file and ignore responseData.
        /// </summary>
        private System.IO.FileInfo _file;
        private string _localFolder = PlayerConfiguration.Instance.PlayerSettings.PlayerStorage;
        /// <summary>
        /// Open only between the first file read and the end of the file, a zero-byte read request,
        /// or Cancel.
        /// </summary>
        private System.IO.Stream _fileStream;
        /// <summary>
        /// UTF-8 JSON body for command answers. File requests leave it unset, and so does
        /// getlocalplayerpackagexml when the package text is empty.
        /// </summary>
        private byte[] responseData;
        /// <summary>
        /// Set only by some commands. When it is empty, GetResponseHeaders leaves the MIME type,
        /// status and headers at CEF's defaults.
        /// </summary>
        private string mimeType;
        /// <summary>
        /// Looked up by the lower-case file extension including its dot, e.g. ".html", to give the
        /// MIME type of a streamed file.
        /// </summary>
        private readonly WebServerSetup _mimeTypes;
        private readonly Screensaver.DisplayManager _display;
        /// <summary>
        /// Host window used for resizing, display state, background and info queries.
        /// </summary>
        private readonly Valvavel.WinPlayer.Contracts.IApplication _application;
        private readonly FileManager _fileManager = FileManager.Instance;

        public PlayerHandler(WebServerSetup mimeTypes, Screensaver.DisplayManager display, Valvavel.WinPlayer.Contracts.IApplication application) {
            _application = application;
            _mimeTypes = mimeTypes;
            _display = display;
        }

      /// <summary>
      /// Each branch either sets _file, or sets responseData and stop. The request continues only
      /// when the file exists or stop is true; otherwise it is cancelled. Any exception lands in
      /// the outer catch and cancels the request. This includes a POST command sent without a body,
      /// or a JSON field that can't be converted.
      /// </summary>
      protected override bool ProcessRequest(CefRequest request, CefCallback callback) {
            try {
                CefPostData data = null;
                CefPostDataElement[] elements = null;
                string result = null;
                bool stop = false;

                _log.Debug("Process url " + request.Url);
                // LocalPath drops the host and any query string, so only the path decides the
                // command.
                Uri localpath = new Uri(request.Url);
                string localUrl = localpath.LocalPath;
                // Only the last segment counts, lower-cased. For "/api/SendHeartbeat?x=1" the
                // command is "sendheartbeat", which becomes "sendheartbeat.json" below.
                string command = localUrl.Substring(localUrl.LastIndexOf("/") + 1).ToLower();

                // if command contains no point add .json
                if (command.IndexOf(".") < 0)
                    command += ".json";
                // Names without a dot were given ".json" above, so "/Restart" matches
                // "restart.json". A name that matches no case falls through to the file lookup in
                // default.
                switch (command) {
                    case "test.html":
                        // Pages come from the Content folder under the running directory.
                        // test.html raises the same SHOW_CONFIG event as config.html, and only
                        // when a listener exists.
                        _file = new System.IO.FileInfo(Path.Combine(PlayerConfiguration.Instance.PlayerSettings.RunningDir.FullName, Path.Combine("Content", "test.html")));
                        if (EventHub.Instance.HasListener)
                            EventHub.Instance.Invoke(this, CHANGE_EVENTS.SHOW_CONFIG);
                        break;
                    case "init.html":
                        _file = new System.IO.FileInfo(Path.Combine(PlayerConfiguration.Instance.PlayerSettings.RunningDir.FullName, Path.Combine("Content", "init.html")));
                        if (EventHub.Instance.HasListener)
                            EventHub.Instance.Invoke(this, CHANGE_EVENTS.SHOW_INIT);
                        break;
                    case "config.html":
                        _file = new System.IO.FileInfo(Path.Combine(PlayerConfiguration.Instance.PlayerSettings.RunningDir.FullName, Path.Combine("Content", "config.html")));
                        if (EventHub.Instance.HasListener)
                            EventHub.Instance.Invoke(this, CHANGE_EVENTS.SHOW_CONFIG);
                        break;
                    case "getsystemreport.json":
                        _log.Info("Get systemreport");
                        // No mimeType is set here, so the headers keep CEF's defaults, as in most
                        // JSON commands below.
                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(PlayerConfiguration.Instance.SystemReport));
                        stop = true;
                        break;
                    case "getdefaultsettings.json":
                        _log.Info("Get default settings");
                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(PlayerConfiguration.Instance.PlayerSettings.Settings));
                        stop = true;
                        break;
                    case "getconfig.json":
                        _log.Info("Get config");
                        // Returns the whole PlayerSettings object, while getdefaultsettings
                        // returns only its Settings part.
                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(PlayerConfiguration.Instance.PlayerSettings));
                        mimeType = "application/json";
                        stop = true;
                        break;

                    case "sendheartbeat.json":
                        // Tells the guardian the page is still alive. The answer is always true.
                        GuardianHandler.Instance.StillActive();
                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(true));
                        stop = true;
                        break;
                    case "restart.json":
                        _log.Info("Got restart command. Restart player");
                        // The restart is handed to the guardian, and the true answer is still
                        // built and streamed by this handler.
                        GuardianHandler.Instance.RestartPlayer();
                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(true));
                        stop = true;
                        break;
                    case "saveconfig.json": {
                            data = request.PostData;
                            // Only the first POST data element is read and decoded as UTF-8 JSON.
                            // The other POST commands below repeat this pattern.
                            elements = data.GetElements();
                            result = Encoding.UTF8.GetString(elements[0].GetBytes());
                            // Only server, Name and UseHttps under Settings, and the top-level
                            // AutoStart and ShowConfig, are copied. Other posted fields are
                            // ignored.
                            dynamic config = JsonConvert.DeserializeObject(result);
                            PlayerConfiguration.Instance.PlayerSettings.Settings.server = config.Settings.server;
                            PlayerConfiguration.Instance.PlayerSettings.Settings.Name = config.Settings.Name;
                            PlayerConfiguration.Instance.PlayerSettings.Settings.UseHttps = config.Settings.UseHttps;
                            PlayerConfiguration.Instance.PlayerSettings.AutoStart = config.AutoStart;
                            PlayerConfiguration.Instance.PlayerSettings.ShowConfig = config.ShowConfig;
                            // allowExternalVlc is optional. If reading or assigning it throws, the
                            // error is swallowed, the setting keeps its value, and saving goes on.
                            try {
                                PlayerConfiguration.Instance.PlayerSettings.Settings.allowExternalVlc = config.Settings.allowExternalVlc;
                            } catch {
                            }

                            _log.Info("Saving configuration to file");
                            // Saved only after all fields are copied. If a copy above throws,
                            // nothing is written to the file, but fields already assigned stay
                            // changed in memory.
                            PlayerConfiguration.Instance.SaveSettings();
                            responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(true));
                            stop = true;
                            mimeType = "application/json";
                        }
                        break;
                    case "exit.json":
                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(true));
                        stop = true;
                        mimeType = "application/json";

                        // Quit runs on a pool thread after 500 ms, so this request can return and
                        // stream its true answer before the application shuts down.
                        ThreadPool.QueueUserWorkItem(o => { Thread.Sleep(500); PlayerConfiguration.Instance.Application.Quit(); });
                        break;
                    case "testconnection.json": {
                            bool success = false;

                            data = request.PostData;
                            elements = data.GetElements();
                            result = Encoding.UTF8.GetString(elements[0].GetBytes());
                            dynamic config = JsonConvert.DeserializeObject(result);
                            // Uses the server and UseHttps values from the posted form, not the
                            // saved settings, so a connection can be checked before saving.
                            string server = (string)config.Settings.server;
                            bool https = (bool)config.Settings.UseHttps;
                            success = PlayerManager.Instance.TestConnection(server, https);

                            responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(success));
                            mimeType = "application/json";
                            stop = true;
                            break;
                        }

                    case "setdisplaystate.json":
                        data = request.PostData;
                        elements = data.GetElements();

                        result = Encoding.UTF8.GetString(elements[0].GetBytes());
                        // Expects a body like {"state": true}.
                        dynamic state = JsonConvert.DeserializeObject(result);
                        bool displayOn = state.state;
                        // Turning on enables the display, disables the screensaver, runs
                        // MonitorOn.cmd, then asks the application to validate its size.
                        if (displayOn) {
                            _log.Debug("Set display to on");
                            DisplayManager.Instance.EnableDisplay();

                            ScreensaverControl.DisableScreensaver();
                            ScriptUtils.RunScript("MonitorOn.cmd", _log);

                            _application.ValidateSize();

                        } else {
                            _log.Debug("set display to off");
                            // With SuppressScreensaver set, the screensaver and display are left
                            // untouched. MonitorOff.cmd still runs in both cases.
                            if (!PlayerConfiguration.Instance.PlayerSettings.Settings.SuppressScreensaver) {
                                _log.Debug("Enable screensaver");
                                ScreensaverControl.EnableScreensaver();
                                _log.Debug("set display to off");
                                DisplayManager.Instance.DisableDisplay();
                            } else {
                                _log.Info("Supress screensaver enabled. Screen will remain on");
                            }
                            ScriptUtils.RunScript("MonitorOff.cmd", _log);
                        }
                        // Reached in both branches, after the display and script steps, so the
                        // application always learns the requested state.
                        _application.SetDisplayState(displayOn);
                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(true));
                        stop = true;
                        break;
                    case "setvolume.json": {
                            data = request.PostData;
                            elements = data.GetElements();
                            try {
                                result = Encoding.UTF8.GetString(elements[0].GetBytes());
                                dynamic state2 = JsonConvert.DeserializeObject(result);
                                // The level goes through ToString before int.Parse, so both 30 and
                                // "30" work. Any parse or volume error answers false instead of
                                // cancelling the request.
                                int level = int.Parse(state2.level.ToString());
                                AudioUtils.SetVolume(level);
                                responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(true));
                            } catch (Exception ex) {
                                _log.Warn("Failed to set audio level ", ex);
                                responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(false));
                            }

                            stop = true;
                            break;
                        }
                    case "takescreenshot.json":
                        data = request.PostData;
                        elements = data.GetElements();

                        result = Encoding.UTF8.GetString(elements[0].GetBytes());
                        dynamic destination = JsonConvert.DeserializeObject(result);
                        // Expects {"destination": ...}. The answer is TakeScreenshot's result, and
                        // the info line is logged after the attempt.
                        string dest = destination.destination;
                        bool success2 = PlayerManager.Instance.TakeScreenshot(dest);
                        _log.Info("Create a screenshot and send it to server");
                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(success2));
                        if (!success2)
                            _log.Warn("Failed to take screenshot");
                        stop = true;
                        break;
                    case "setscreenbackground.json":
                        data = request.PostData;
                        elements = data.GetElements();

                        result = Encoding.UTF8.GetString(elements[0].GetBytes());
                        dynamic color = JsonConvert.DeserializeObject(result);
                        // The color string is passed on unchanged, and the answer is the
                        // application's bool result.
                        string c = color.color;
                        bool setBackground = PlayerConfiguration.Instance.Application.SetScreenBackground(c);
                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(setBackground));
                        stop = true;
                        break;
                    case "updatesettings.json":
                        data = request.PostData;
                        elements = data.GetElements();

                        result = Encoding.UTF8.GetString(elements[0].GetBytes());
                        dynamic jsonData = JsonConvert.DeserializeObject(result);
                        // The new settings arrive as a JSON string inside the jsonData field, not
                        // as a nested object.
                        string settings = jsonData.jsonData;
                        bool updated = PlayerConfiguration.Instance.InternalUpdateSettings(settings);
                        // The guardian is updated whether or not anything changed. A restart
                        // follows only if InternalUpdateSettings returned true, and the answer is
                        // true either way.
                        GuardianHandler.Instance.UpdateSettings();
                        if (updated) {
                            _log.Info("Got restart command. Restart player");
                            GuardianHandler.Instance.RestartPlayer();
                        }
                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(true));
                        stop = true;
                        break;


                    case "getmediaurl.json":
                        // Default base for media URLs.
                        string mediaUrl = "http://media/";
                        if (PlayerConfiguration.Instance.PlayerSettings.WCFForMedia)
                            mediaUrl = PlayerConfiguration.Instance.PlayerSettings.MediaUrl.Substring(0, PlayerConfiguration.Instance.PlayerSettings.MediaUrl.IndexOf("media/"));
                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(mediaUrl));
                        stop = true;
                        break;


                    case "getfiles.json":
                        // The answer is the media file list serialized as a JSON array.
                        List<MediaFile> files = _fileManager.GetMediaFiles();
                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(files));
                        stop = true;
                        break;



                    case "getlocalfileurl.json":
                        data = request.PostData;
                        elements = data.GetElements();
                        result = Encoding.UTF8.GetString(elements[0].GetBytes());
                        dynamic media = JsonConvert.DeserializeObject(result);
                        string urlPath = (string)media.media;
                        string filename = urlPath.Substring(urlPath.LastIndexOf("/") + 1);
                        string localpath2 = Path.Combine(PlayerConfiguration.Instance.PlayerSettings.MediaStorage, filename);
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(localpath2);
                        // The command variable is reused here to hold the resulting file URL,
                        // which becomes the answer.
                        command = Parsing.FilePathToFileUrl(fileInfo.FullName);
                        _log.Debug("converted " + urlPath + " to " + command);

                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(command));
                        stop = true;
                        break;
                    case "deletefile.json":
                        data = request.PostData;
                        elements = data.GetElements();
                        result = Encoding.UTF8.GetString(elements[0].GetBytes());
                        dynamic deleteData = JsonConvert.DeserializeObject(result);
                        string f = (string)deleteData.filename;

                        // stop also holds the delete result. When DeleteMediaFile returns false,
                        // stop stays false, no file is set, and the request is cancelled instead
                        // of answering false.
                        stop = _fileManager.DeleteMediaFile(f);
                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(stop));

                        break;
                    case "getfilesize.json":
                        data = request.PostData;
                        elements = data.GetElements();
                        result = Encoding.UTF8.GetString(elements[0].GetBytes());
                        dynamic getfilesizeData = JsonConvert.DeserializeObject(result);
                        // Like deletefile and existsfile, this reads the lower-case "filename"
                        // field. The text-file commands below use "fileName".
                        string file = (string)getfilesizeData.filename;
                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(_fileManager.GetMediaFileSize(file)));
                        stop = true;
                        break;
                    case "existsfile.json":
                        data = request.PostData;
                        elements = data.GetElements();
                        result = Encoding.UTF8.GetString(elements[0].GetBytes());
                        dynamic existsData = JsonConvert.DeserializeObject(result);
                        string existingFile = (string)existsData.filename;
                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(_fileManager.MediaFileExists(existingFile)));
                        stop = true;
                        break;
                    case "movefile.json":
                        data = request.PostData;
                        elements = data.GetElements();
                        result = Encoding.UTF8.GetString(elements[0].GetBytes());
                        dynamic moveData = JsonConvert.DeserializeObject(result);
                        string source = (string)moveData.source;
                        string dest2 = (string)moveData.destination;
                        string size = (string)moveData.size;
                        long fsize = 0;
                        // The size is posted as a string. If it is missing or not a number,
                        // TryParse leaves fsize at 0 and the move still runs.
                        long.TryParse(size, out fsize);
                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(_fileManager.MoveMediaFile(source, dest2, fsize)));
                        stop = true;
                        break;
                    case "downloadfile.json":
                        data = request.PostData;
                        elements = data.GetElements();
                        result = Encoding.UTF8.GetString(elements[0].GetBytes());
                        dynamic downloadData = JsonConvert.DeserializeObject(result);
                        string s = (string)downloadData.source;
                        string d = (string)downloadData.destination;
                        string siz = (string)downloadData.size;

                        // Unlike movefile, the size string is passed on unparsed.
                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(_fileManager.DownloadMediaFile(s, d, siz)));
                        stop = true;
                        break;
                    case "readtextfromfile.json":
                        data = request.PostData;
                        elements = data.GetElements();
                        result = Encoding.UTF8.GetString(elements[0].GetBytes());
                        dynamic textFileData = JsonConvert.DeserializeObject(result);
                        // This command reads "fileName" with a capital N.
                        string textFile = (string)textFileData.fileName;
                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(_fileManager.ReadTextFromFile(textFile)));
                        stop = true;
                        break;
                    case "writetexttofile.json":
                        data = request.PostData;
                        elements = data.GetElements();

                        result = Encoding.UTF8.GetString(elements[0].GetBytes());
                        dynamic writeTextData = JsonConvert.DeserializeObject(result);
                        string textFilename = (string)writeTextData.fileName;
                        string text = (string)writeTextData.text;
                        _fileManager.WriteTextToFile(textFilename, text);
                        // Compared case-insensitively, after the file is written. A write to
                        // player.cache also feeds the same text to InternalUpdatePlayerConfig.
                        if (textFilename.ToLower().Equals("player.cache")) {
                            PlayerConfiguration.Instance.InternalUpdatePlayerConfig(text);
                        }
                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(true));

                        stop = true;
                        break;

                    case "getversion.json":
                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(PlayerConfiguration.Instance.Version));

                        stop = true;
                        break;
                    case "getlocalplayerpackagexml.json":
                        string localPackage = PlayerManager.Instance.GetLocalPlayerPackageXml();

                        // If the package text is null or empty, no body is set, but stop is still
                        // true, so the request continues.
                        if (!string.IsNullOrEmpty(localPackage))
                            responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(localPackage));

                        stop = true;
                        break;
                    case "getserverplayerpackagexml.json":
                        // Uses the saved server settings, not posted values. Each call gets its
                        // own GUID-named .xml path in TempStorage.
                        string filesFromServer = PlayerManager.Instance.GetServerPlayerPackageXml(PlayerConfiguration.Instance.PlayerSettings.Settings.server, PlayerConfiguration.Instance.PlayerSettings.Settings.UseHttps, Path.Combine(PlayerConfiguration.Instance.PlayerSettings.TempStorage, Guid.NewGuid() + ".xml"));

                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(filesFromServer));

                        stop = true;
                        break;
                    case "updateplayerpackage.json":
                        // The answer is whatever UpdatePlayerPackage returns, serialized to JSON.
                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(PlayerManager.Instance.UpdatePlayerPackage()));

                        stop = true;
                        break;
                    case "runscript.json":
                        data = request.PostData;
                        elements = data.GetElements();

                        result = Encoding.UTF8.GetString(elements[0].GetBytes());
                        dynamic scriptData = JsonConvert.DeserializeObject(result);
                        // The script name comes from the "name" field. Any error while running it
                        // answers false instead of cancelling.
                        string script = scriptData.name;
                        try {
                            _log.Info("run script " + script);
                            ScriptUtils.RunScript(script, _log);
                            responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(true));
                        } catch (Exception ex) {
                            _log.Warn("Failed to move window with error", ex);
                            responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(false));
                        }
                        stop = true;
                        break;
                    case "movewindow.json":
                        data = request.PostData;
                        elements = data.GetElements();

                        result = Encoding.UTF8.GetString(elements[0].GetBytes());
                        dynamic moveWin = JsonConvert.DeserializeObject(result);
                        // x, y, w and h are read as strings and parsed as integers. A value that
                        // isn't an integer, or a Resize error, answers false.
                        string x = moveWin.x;
                        string y = moveWin.y;
                        string w = moveWin.w;
                        string h = moveWin.h;
                        try {
                            _application.Resize(int.Parse(x), int.Parse(y), int.Parse(w), int.Parse(h));
                            responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(true));
                        } catch (Exception ex) {
                            _log.Warn("Failed to move window with error", ex);
                            responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(false));
                        }

                        
                        stop = true;
                        break;
                    case "getinfo.json":
                        data = request.PostData;
                        elements = data.GetElements();

                        result = Encoding.UTF8.GetString(elements[0].GetBytes());
                        dynamic getInfoData = JsonConvert.DeserializeObject(result);
                        string name = getInfoData.name;
                        string info = "";

                        // The name is matched case-insensitively. Any other name still answers
                        // with the text "Unknown name", not with an error.
                        switch (name.ToLower()) {
                            case "form":
                                info = _application.GetFormInfo();
                                break;
                            case "browser":
                                info = _application.GetBrowserInfo();
                                break;
                            default:
                                info = "Unknown name";
                                break;
                        }
                        _log.Info("GetInfo(" + name + "): ) " + info);
                        responseData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(info));
                        stop = true;
                        break;
                    default:
                        // Any other path is treated as a request for a file below the player
                        // storage folder.
                        _log.Debug("Handle request " + localUrl);
                        string[] parts = localUrl.Split("/".ToCharArray());
                        List<string> newParts = new List<string>();
                        // The lookup starts at the parent of PlayerStorage, so the URL path must
                        // begin with the storage folder's own name.
                        string storage = new System.IO.DirectoryInfo(PlayerConfiguration.Instance.PlayerSettings.PlayerStorage).Parent.FullName;

                        // Empty segments, and any segment containing "..", are skipped. For
                        // "/Player/../x/a.html" this gives parent\Player\x\a.html.
                        foreach (string part in parts) {
                            if (!string.IsNullOrEmpty(part) && !part.Contains("..")) {
                                storage = Path.Combine(storage, part);
                            }
                        }
                        _log.Debug("computed part = " + storage);
                        // Only paths strictly below PlayerStorage are served. With PlayerStorage
                        // "C:\App\Player", "/Player/index.html" maps to "C:\App\Player\index.html"
                        // and is accepted. "/Other/a.js" is rejected, _file stays null, and the
                        // request is cancelled.
                        if (IsSubdir(PlayerConfiguration.Instance.PlayerSettings.PlayerStorage, storage))
                            _file = new System.IO.FileInfo(storage);

                        break;
                }

                // A command answer continues even when no file exists, because stop was set. A
                // file path continues only if the file is there.
                if ((_file != null && _file.Exists) || stop) {
                    callback.Continue();
                    return true;
                }

                callback.Cancel();
                return false;
            } catch (Exception e) {
                _log.Error("Failed to prepare " + request.Url + " for streaming", e);
                callback.Cancel();
                return false;
            }
        }

        /// <summary>
        /// This is a plain string prefix test, with a directory separator required after maindir.
        /// For "C:\P", the path "C:\P\a" passes, but "C:\P2\a" and "C:\P" itself fail.
        /// </summary>
        private bool IsSubdir(string maindir, string subdir) {
            return subdir.StartsWith(maindir + System.IO.Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Runs once after ProcessRequest. The length it reports tells CEF how many bytes
        /// ReadResponse will supply.
        /// </summary>
        protected override void GetResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl) {
            try {
                if (_file != null) {
                    _log.Debug("Prepare header for streaming file " + _file.FullName);
                    // The MIME type comes from the extension table, so a file's type depends only
                    // on its extension.
                    response.MimeType = _mimeTypes[_file.Extension.ToLower()];
                    response.Status = (int)HttpStatusCode.OK;
                    NameValueCollection headers = new NameValueCollection(StringComparer.InvariantCultureIgnoreCase);
                    headers.Add("Cache-Control", "private");
                    response.SetHeaderMap(headers);
                    // The length is taken from the FileInfo when the header is built. ReadResponse
                    // reads until _filePos reaches this same _file.Length.
                    responseLength = _file.Length;
                } else if (responseData.LongLength > 0) {
                    _log.Debug("Prepare header for request ");
                    responseLength = responseData.LongLength;
                    if (!string.IsNullOrEmpty(mimeType)) {
                        response.MimeType = mimeType;
                        response.Status = (int)HttpStatusCode.OK;
                        NameValueCollection headers = new NameValueCollection(StringComparer.InvariantCultureIgnoreCase);
                        headers.Add("Cache-Control", "private");
                        response.SetHeaderMap(headers);
                    }
                } else {
                    // An empty body reports length zero, so ReadResponse has nothing to supply.
                    responseLength = 0;
                }

                // No redirect is ever issued by this handler.
                redirectUrl = null;
            } catch (Exception e) {
                _log.Error("Failed to prepare header ", e);
                responseLength = 0;
                redirectUrl = null;
            }
        }

        /// <summary>
        /// Called by CEF until it returns false. A file is copied from an open stream in chunks; a
        /// command answer is copied from responseData.
        /// </summary>
        protected override bool ReadResponse(System.IO.Stream response, int bytesToRead, out int bytesRead, CefCallback callback) {
            try {
                if (_file != null) {
                    // Ends the stream when CEF asks for nothing or the whole file was sent,
                    // closing the stream if it is still open.
                    if (bytesToRead == 0 || _filePos >= _file.Length) {
                        bytesRead = 0;
                        if (_fileStream != null) {
                            _fileStream.Close();
                            _fileStream.Dispose();
                            _fileStream = null;
                        }
                        return false;
                    }
                    // The stream is opened lazily on the first read, when the offset is still
                    // zero.
                    if (_filePos == 0) {
                        _fileStream = new System.IO.FileStream(_file.FullName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    }

                    // A new buffer the size of the request is made on each call. Only count bytes
                    // of it are written, since Read may return fewer.
                    byte[] data = new byte[bytesToRead];

                    int count = _fileStream.Read(data, 0, bytesToRead);
                    response.Write(data, 0, count);
                    _filePos += count;
                    bytesRead = count;

                    // Closes as soon as the last byte is sent. For a 10000-byte file read in
                    // 4096-byte requests, calls return 4096, 4096 and 1808, then the next call
                    // returns false.
                    if (_filePos == _file.Length) {
                        _fileStream.Close();
                        _fileStream.Dispose();
                        _fileStream = null;
                    }
                    return true;
                }
                // A finished or empty body ends the response with false.
                if (bytesToRead == 0 || pos >= responseData.Length) {
                    bytesRead = 0;
                    return false;
                }
                // Sends at most what is left. A 10-byte body read in 4-byte requests gives 4, 4
                // and 2, and then false.
                int remaining = Math.Min(bytesToRead, responseData.Length - pos);
                response.Write(responseData, pos, remaining);
                pos += remaining;
                bytesRead = remaining;
                return true;
            } catch (Exception e) {
                _log.Error("Failed to stream data ", e);
                bytesRead = 0;
                return false;
            }
        }

        /// <summary>
        /// Returning false keeps CEF from sending cookies with these requests.
        /// </summary>
        protected override bool CanGetCookie(CefCookie cookie) {
            return false;
        }

        /// <summary>
        /// Returning false keeps CEF from storing cookies from these responses.
        /// </summary>
        protected override bool CanSetCookie(CefCookie cookie) {
            return false;
        }

        /// <summary>
        /// Only the file stream is closed. The offsets and response fields are left as they are.
        /// </summary>
        protected override void Cancel() {
            try {
                if (_fileStream != null) {
                    _fileStream.Close();
                }
            } catch (Exception e) {
                _log.Error("Failed to cancel ", e);
            }
        }

       
    }
}
