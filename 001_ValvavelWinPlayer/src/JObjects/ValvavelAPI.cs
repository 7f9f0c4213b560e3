/*
 * Exposes player operations through one lazily created object whose methods mostly forward to
 * other singletons. Configuration reads come back as JSON text, file and package work goes to
 * FileManager and PlayerManager, and restarts and heartbeats go to GuardianHandler. Screen control
 * pairs DisplayManager calls with the MonitorOn and MonitorOff scripts; the state field makes each
 * script run only when the tracked state changes. SetDisplayState then reports the result through
 * the DisplayStatus event. AddWrappers adds JavaScript helpers to a page's valvavel object that
 * parse its JSON text functions into objects.
 */
using CefSharp;
using Newtonsoft.Json;
using Valvavel.PlayerContracts.Configuration;
using Valvavel.WinPlayer.Events;
using Valvavel.WinPlayer.Handlers;
using Valvavel.WinPlayer.Logger;
using Valvavel.WinPlayer.Managers;
using Valvavel.WinPlayer.Utils;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace Valvavel.WinPlayer.JObjects
{
    public class ValvavelAPI
    {
        /// <summary>
        /// Set on the first read of Instance and returned on every later read.
        /// </summary>
        private static ValvavelAPI _instance = null;
        /// <summary>
        /// Null until the first screen call, then false after TurnOffScreen and true after
        /// TurnOnScreen. Two TurnOffScreen calls in a row therefore run MonitorOff.cmd only once.
        /// </summary>
        private bool? state = null;

        log4net.ILog log = WinPlayerLogManager.GetLogger(typeof(ValvavelAPI));

        private string _mediaUrl;

        /// <summary>
        /// Raised by SetDisplayState with ON or OFF after the screen has been switched.
        /// </summary>
        public event DisplayEvent DisplayStatus;

        #region Singleton

        private ValvavelAPI()
        {
        }

        public static ValvavelAPI Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ValvavelAPI();
                }
                return _instance;
            }
        }

        #endregion

        #region methods

        public string GetSystemReportString()
        {
            // Serializes the current system report to JSON with Newtonsoft, so the caller receives
            // text rather than an object.
            return JsonConvert.SerializeObject(PlayerConfiguration.Instance.SystemReport);
        }

        public string GetDefaultSettingsString()
        {
            // Serializes only the Settings part, while GetConfig below serializes the whole
            // PlayerSettings object.
            return JsonConvert.SerializeObject(PlayerConfiguration.Instance.PlayerSettings.Settings);
        }

        public string GetConfig()
        {
            return JsonConvert.SerializeObject(PlayerConfiguration.Instance.PlayerSettings);
        }

        public Boolean SendHeartbeat()
        {
            // Returns true whatever the guardian call does, unless that call throws.
            GuardianHandler.Instance.StillActive();

            return true;
        }

        public Boolean Restart() 
        {
            GuardianHandler.Instance.RestartPlayer();

            return true; 
        }

        public void TurnOffScreen()
        {
            // When SuppressScreensaver is set, the display is left on. The MonitorOff script below
            // still runs, depending only on state.
            if (!PlayerConfiguration.Instance.PlayerSettings.Settings.SuppressScreensaver)
            {
                log.Debug("Enable screensaver");
                Screensaver.DisplayManager.Instance.EnableScreensaver();

                log.Debug("set display to off");
                Screensaver.DisplayManager.Instance.DisableDisplay();

            }
            else
            {
                log.Info("Suppress screensaver enabled. Screen will remain on");
            }

            // Runs the script when state is null (no earlier call) or true (last call turned the
            // screen on).
            if (state == null || state == true) 
            {

                log.Info("Run Monitor_off script");
                // Set before the script runs, so a second call made while the script is running
                // does not start it again.
                state = false;

                ScriptUtils.RunScript("MonitorOff.cmd", false, log);

            }
        }

        public void TurnOnScreen()
        {

            log.Debug("Set display to on");
            Screensaver.DisplayManager.Instance.EnableDisplay();
            Screensaver.DisplayManager.Instance.DisableScreensaver();

            // Runs the script when state is null or false, the mirror of the check in
            // TurnOffScreen.
            if (state == null || state == false) 
            {
                log.Info("Run Monitor_on script");
                ScriptUtils.RunScript("MonitorOn.cmd", false, log);
                state = true;
            }

            // After turning on the screen, check if the window sizes still match the screen size
            WinPlayer.Instance.ValidateSize();
        }

        public void EnableSecreensaver()
        {
            Screensaver.DisplayManager.Instance.EnableScreensaver();
        }
        public void DisableScreenSaver()
        {
            Screensaver.DisplayManager.Instance.DisableScreensaver();
        }

        /// <summary>
        /// The parameter state hides the field of the same name, so this method neither reads nor
        /// changes the script tracking used by TurnOnScreen and TurnOffScreen.
        /// </summary>
        public void SetMonitor(bool state)
        {
            if (state)
            {
                log.Debug("Turn monitor ON");
                Screensaver.DisplayManager.Instance.TurnMonitorOn();
            }
            else
            {
                log.Debug("Turn monitor OFF");
                Screensaver.DisplayManager.Instance.TurnMonitorOff();
            }
        }

        public void KeepAwake()
        {
            Screensaver.DisplayManager.Instance.KeepAwake();
        }
        public void LetSleep()
        {
            Screensaver.DisplayManager.Instance.LetSleep();
        }

        internal void MoveMouse(int pixels)
        {
            Valvavel.WinPlayer.Screensaver.DisplayManager.Instance.MoveMouse(pixels);
        }

        /// <summary>
        /// Switches the screen first, then raises DisplayStatus with the matching value. It returns
        /// true on every path that does not throw.
        /// </summary>
        public Boolean SetDisplayState(bool state)
        {

            if (state)
            {
                TurnOnScreen();
            }
            else
            {
                TurnOffScreen();
            }

            Events.DisplayStatus displayStatus = Events.DisplayStatus.OFF;
            if (state)
            {
                displayStatus = Events.DisplayStatus.ON;
            }
          

            if (DisplayStatus != null)
            {
                // BeginInvoke runs the handlers asynchronously with an empty completion callback,
                // so this method returns without waiting for them.
                DisplayStatus.BeginInvoke(new DisplayEventArg(displayStatus), new AsyncCallback(endAsyncCall => { }), null);
            }
            return true;

        }

        public Boolean MonitorsOn
        {
            get;
            set;
        }

        /// <summary>
        /// Returns true whatever AudioUtils does, unless it throws.
        /// </summary>
        public bool SetVolume(int level)
        {
            AudioUtils.SetVolume(level);
            return true;
        }

        internal string MediaFileStatus(string fileName)
        {
            return FileManager.Instance.MediaFileStatus(fileName);
        }


        #region General Tasks


        public Boolean TakeScreenshot(String destination)
        {
            return PlayerManager.Instance.TakeScreenshot(destination);
        }

        /// <summary>
        /// Set screen background color eg #FF0080FF, #BB0080FF, #0080FF
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public Boolean SetScreenBackground(String color)
        {
            log.Info("Set screen background to color " + color);
            return PlayerConfiguration.Instance.Application.SetScreenBackground(color);
        }

        /// <summary>
        /// InternalUpdateSettings reports whether the change needs a restart. The guardian is
        /// updated in every case, and a restart first clears the player cache. Any exception along
        /// the way is logged and gives false.
        /// </summary>
        public Boolean UpdateSettings(String jsonData)
        {
            try
            {
                log.Debug("UPDATE SETTINGS from UpdateSettings(jsonData)");
                bool runUpdate = PlayerConfiguration.Instance.InternalUpdateSettings(jsonData);

                GuardianHandler.Instance.UpdateSettings();

                if (runUpdate)
                {
                    log.Info("Clear player cache and restart Player to activate changes");
                    FileManager.Instance.ClearPlayerCache();
                    Restart();
                }

            }
            catch (Exception e)
            {
                log.Warn("Failed to update settings with error", e);
                return false;
            }
            return true;
        }

        #endregion

        public Boolean PlayAudio(String jsonData)
        {
            return true;
        }

        public Boolean PlayVideo(String jsonData)
        {
            return true;
        }

        public Boolean StopAudio()
        {
            return true;
        }

        public Boolean StopVideo()
        {
            return true;
        }


        #region Files


        public String GetMediaUrl()
        {
            // The path is serialized as a JSON string, so identifier P1 yields the text "/P1/"
            // with the surrounding double quotes.
            return JsonConvert.SerializeObject("/" + PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier + "/");
        }

        public String GetMediaFilesString()
        {
            return JsonConvert.SerializeObject(FileManager.Instance.GetMediaFiles());
        }

        public String GetLocalFileUrl(String media)
        {
            // Strip media down to the filename with extension
            string filename = media.Substring(media.LastIndexOf("/") + 1);

            // concat basedir with filename
            filename = Path.Combine(PlayerConfiguration.Instance.PlayerSettings.MediaStorage, filename);
            string result = Valvavel.Utils.Tools.Parsing.FilePathToFileUrl(new FileInfo(filename).FullName);
            
            log.Debug("converted " + media + " to " + result);

            return result;
        }


        public Boolean CancelMediaDownload()
        {
            return FileManager.Instance.CancelMediaDownload();
        }

        public Boolean CompareFileAndMediaCheckSum(String fileName, String mediaCheckSum)
        {
            return FileManager.Instance.CompareFileAndMediaCheckSum(fileName, mediaCheckSum);
        }

        public Boolean DeleteMediaFile(String filename)
        {
            return FileManager.Instance.DeleteMediaFile(filename);
        }

        public Int64 GetMediaFileSize(String source)
        {
            return FileManager.Instance.GetMediaFileSize(source);
        }

        public Boolean MediaFileExists(String filename)
        {
            return FileManager.Instance.MediaFileExists(filename);
        }

        /// <summary>
        /// A null or non-numeric size fails TryParse and leaves sizeValue at 0. For example, "abc"
        /// passes 0 to MoveMediaFile.
        /// </summary>
        public Boolean MoveMediaFile(String source, String destination, String size = null)
        {
            Int64 sizeValue = 0;
            Int64.TryParse(size, out sizeValue);

            return FileManager.Instance.MoveMediaFile(source, destination, sizeValue);
        }

        public Boolean StartDownloadMediaFile(String source, String destination, Int64 size)
        {
            // FileManager takes the size as text, so the number is turned back into a string here.
            return FileManager.Instance.DownloadMediaFile(source, destination, size.ToString());
        }

        /// <summary>
        /// Read the contents of a textfile held in the player root directory.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public String ReadTextFromFile(String fileName)
        {
            return FileManager.Instance.ReadTextFromFile(fileName);
        }

        /// <summary>
        /// The file is written first. A name equal to player.cache in any letter case then also
        /// feeds the same text into the player configuration.
        /// </summary>
        public void WriteTextToFile(String fileName, String text)
        {
            FileManager.Instance.WriteTextToFile(fileName, text);
            if (fileName.ToLower().Equals("player.cache"))
            {
                PlayerConfiguration.Instance.InternalUpdatePlayerConfig(text);
            }
        }


        #endregion Files


        public String GetVersion()
        {
            return PlayerConfiguration.Instance.Version;
        }


        public Boolean Exit(String password)
        {
            log.Info("Exit application");
            // Quit is queued on the thread pool, so this method returns true before the
            // application has quit.
            ThreadPool.QueueUserWorkItem(obj =>
            {
                PlayerConfiguration.Instance.Application.Quit();
            });
            return true;
        }

        #region MANAGE PLAYER


        /// <summary>
        /// Only server and UseHttps are read from the deserialized settings. Everything else in the
        /// JSON is ignored here.
        /// </summary>
        public Boolean TestConnection(String settingsString)
        {
            String server;
            PlayerSettings playerSettings = JsonConvert.DeserializeObject<PlayerSettings>(settingsString);
            server = playerSettings.Settings.server;
            return TestConnection(server, playerSettings.Settings.UseHttps);
        }

        private Boolean TestConnection(String server, Boolean useHttps)
        {
            // A new GUID gives the downloaded package XML a unique file name in TempStorage, so
            // concurrent tests do not share a file.
            String xmlFile = PlayerManager.Instance.GetServerPlayerPackageXml(server, useHttps, Path.Combine(PlayerConfiguration.Instance.PlayerSettings.TempStorage, Guid.NewGuid().ToString() + ".xml"));
            try
            {
                if (xmlFile == null) return false;

                // First throws when no ver element exists, which the catch turns into false. Value
                // is never null, so any ver element, even an empty one, yields true.
                String version = XDocument.Parse(xmlFile).Descendants("ver").First().Value;
                log.Info("Found server version " + version);
                return (version != null);
            }
            catch (Exception e) { 
                log.Warn("Failed to test connection to server " + server + " with error " + e);
                return false; 
            }
        }

        public Boolean SaveConfig(String settingsString)
        {
            try
            {
                PlayerSettings settings = JsonConvert.DeserializeObject<PlayerSettings>(settingsString);

                log.Info("Saving configuration to file");
                // Copies only server, Name, UseHttps, AutoStart and ShowConfig onto the current
                // settings; all other current values stay as they are. Failed deserialization or
                // update is logged and gives false.
                return PlayerConfiguration.Instance.UpdateSettings(delegate(PlayerSettings current)
                {
                    current.Settings.server = settings.Settings.server;
                    current.Settings.Name = settings.Settings.Name;
                    current.Settings.UseHttps = settings.Settings.UseHttps;
                    current.AutoStart = settings.AutoStart;
                    current.ShowConfig = settings.ShowConfig;
                }, true);
            }
            catch (Exception e)
            {
                log.Warn("Failed to save config woth error", e);
                return false;
            }
        }


        #endregion


        public String GetLocalPlayerPackageXml()
        {
            return PlayerManager.Instance.GetLocalPlayerPackageXml();
        }

        public String GetServerPlayerPackageXml()
        {
            return PlayerManager.Instance.GetServerPlayerPackageXml();
        }

        public Boolean UpdatePlayerPackage()
        {
            return PlayerManager.Instance.UpdatePlayerPackage();
        }
        #endregion

        #region widget

        public bool UnpackWidget(string fileName)
        {
            return FileManager.Instance.UnpackWidget(fileName);
        }

        public Boolean UseEmbeddedVideo()
        {
            return true;
        }

        /// <summary>
        /// Each script defines a helper only when valvavel exists and the helper is missing, so
        /// calling this again does not replace helpers already set. The scripts are sent without
        /// waiting for a result.
        /// </summary>
        internal static void AddWrappers(IFrame mainFrame)
        {
            mainFrame.ExecuteJavaScriptAsync(@"if (valvavel && !valvavel.getSystemReport){ valvavel.getSystemReport = function () { return JSON.parse(valvavel.getSystemReportText());};}");
            mainFrame.ExecuteJavaScriptAsync(@"if (valvavel && !valvavel.getDefaultSettings){ valvavel.getDefaultSettings = function () { return JSON.parse(valvavel.getDefaultSettingsText());};}");
            mainFrame.ExecuteJavaScriptAsync(@"if (valvavel && !valvavel.getMediaFiles){ valvavel.getMediaFiles = function () { return JSON.parse(valvavel.getMediaFilesText());};}");
        }

        #endregion
    }


}
