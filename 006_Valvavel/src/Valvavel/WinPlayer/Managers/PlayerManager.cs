using System;
using System.Linq;
using System.Xml.Linq;
using System.Net;
using System.IO;
using System.Threading;
using Valvavel.Utils.Tools;
using log4net;
using Valvavel.WinPlayer.Utils;
using System.IO.Compression;

namespace Valvavel.WinPlayer.Managers
{
    public class PlayerManager
    {
        private static log4net.ILog _log = log4net.LogManager.GetLogger(typeof(PlayerManager));

        private static PlayerManager _instance = null;

        private PlayerManager()
        {
        }

        public static PlayerManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PlayerManager();
                }
                return _instance;
            }
        }

        public string GetServerPlayerPackageXml(string server, bool useHttps, string newPackageConfig)
        {
            try
            {
                // Set the default network credentials for proxy communication
                System.Net.WebRequest.DefaultWebProxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;

                using (WebClient client = new WebClient())
                {
                    client.Headers.Add("user-agent", PlayerContracts.Configuration.PlayerConfiguration.Instance.UserAgent);                    
                    string strUrl = (useHttps ? "https://" : "http://") + server;
                    if (!strUrl.EndsWith("/"))
                    {
                        strUrl += "/";
                    }
                    strUrl += "go/reg/win_player_config.xml";
                    _log.Debug("Requesting new package config from server at url " + strUrl);
                    client.DownloadFile(strUrl, newPackageConfig);
                }

                string serverPackageConfig = System.IO.File.ReadAllText(newPackageConfig);
                return serverPackageConfig;
            }
            catch (Exception ex)
            {
                _log.Warn("Failed to get package info from server with error: " + ex);
                return "";
            }
        }

        public string GetServerPlayerPackageXml()
        {
            return this.GetServerPlayerPackageXml(PlayerContracts.Configuration.PlayerConfiguration.Instance.PlayerSettings.Settings.server, PlayerContracts.Configuration.PlayerConfiguration.Instance.PlayerSettings.Settings.UseHttps, Path.Combine(PlayerContracts.Configuration.PlayerConfiguration.Instance.PlayerSettings.TempStorage, Guid.NewGuid().ToString() + ".xml"));
        }

        public string GetLocalPlayerPackageXml()
        {
            FileInfo localPlayerConfig = new FileInfo(Path.Combine(PlayerContracts.Configuration.PlayerConfiguration.Instance.PlayerSettings.FileStorage, "win_player_config.xml"));
            if (localPlayerConfig.Exists)
            {
                return File.ReadAllText(localPlayerConfig.FullName);
            }
            return null;
        }

        public bool UpdatePlayerPackage()
        {
            try
            {
                //copy temp config from server to local folder if successfully downloaded package
                string tempPlayerConfigName = Path.Combine(PlayerContracts.Configuration.PlayerConfiguration.Instance.PlayerSettings.TempStorage, Guid.NewGuid() + ".xml");
                GetServerPlayerPackageXml(
                    PlayerContracts.Configuration.PlayerConfiguration.Instance.PlayerSettings.Settings.server,
                    PlayerContracts.Configuration.PlayerConfiguration.Instance.PlayerSettings.Settings.UseHttps,
                    Path.Combine(PlayerContracts.Configuration.PlayerConfiguration.Instance.PlayerSettings.TempStorage, tempPlayerConfigName));
                FileInfo localPlayerConfig = new FileInfo(Path.Combine(PlayerContracts.Configuration.PlayerConfiguration.Instance.PlayerSettings.FileStorage, "win_player_config.xml"));
                _log.Info("Updating package from server");
                string playerPackage = Path.Combine(PlayerContracts.Configuration.PlayerConfiguration.Instance.PlayerSettings.TempStorage, Guid.NewGuid() + ".zip");
                // Set the default network credentials for proxy communication
                System.Net.WebRequest.DefaultWebProxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                using (WebClient client = new WebClient())
                {
                    client.Headers.Add("user-agent", PlayerContracts.Configuration.PlayerConfiguration.Instance.UserAgent);
                    string strUrl = PlayerContracts.Configuration.PlayerConfiguration.Instance.PlayerSettings.ServerUrl;
                    if (!strUrl.EndsWith("/"))
                    {
                        strUrl += "/";
                    }
                    strUrl += "go/reg/Player.zip";
                    _log.Debug("Requesting new package from server at url " + strUrl);
                    client.DownloadFile(strUrl, playerPackage);
                }
                {
                    var playerDir = new DirectoryInfo(PlayerContracts.Configuration.PlayerConfiguration.Instance.PlayerSettings.PlayerStorage);
                    if (playerDir.Exists)
                    {
                        playerDir.Delete(true);
                    }
                    ZipFile.ExtractToDirectory(playerPackage, playerDir.FullName);
                    Files.AllowAllUsersAccess(playerDir);
                    var file = new FileInfo(playerPackage);
                    file.Delete();
                    if (localPlayerConfig.Exists)
                    {
                        localPlayerConfig.Delete();
                    }
                    new FileInfo(tempPlayerConfigName).MoveTo(localPlayerConfig.FullName);
                    Files.AllowAllUsersAccess(localPlayerConfig);
                    return true;
                }
            }
            catch(Exception ex)
            {
                _log.Warn("Failed to download package with error: " + ex);
                return false;
            }
        }

        public void InternalTakeScreenshot(object obj)
        {
            try
            {
                string screenshotServer = obj as string;
                _log.Info("Create a screenshot and send it to server");
                FileInfo screenshot = new FileInfo(Path.Combine(PlayerContracts.Configuration.PlayerConfiguration.Instance.PlayerSettings.TempStorage, Guid.NewGuid().ToString().Substring(0, 5) + "_screenshot.png"));
                if (PlayerUtils.TakeScreenshot(screenshot))
                {
                    // Set the default network credentials for proxy communication
                    System.Net.WebRequest.DefaultWebProxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                    using (WebClient myWebClient = new WebClient())
                    {
                        // Send screenshot file
                        myWebClient.UploadData(screenshotServer, File.ReadAllBytes(screenshot.FullName));
                    }
                    screenshot.Delete();
                }
            }
            catch (Exception ex)
            {
                _log.Warn("Failed to take screenshot with error: " + ex);
            }
        }

        /// <summary>
        /// This function takes a screenshot in a separate thread and doesn't block the external process while it finish
        /// </summary>
        public bool TakeScreenshot(string destination)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(this.InternalTakeScreenshot), destination);
            return true;
        }

        public bool TestConnection(string server, bool useHttps)
        {
            string playerConfig = GetServerPlayerPackageXml(server, useHttps, Path.Combine(PlayerContracts.Configuration.PlayerConfiguration.Instance.PlayerSettings.TempStorage, Guid.NewGuid() + ".xml"));
            try
            {
                if (playerConfig == null)
                {
                    return false;
                }
                var doc = XDocument.Parse(playerConfig);
                var ver = doc.Descendants("ver").First().Value;
                _log.Info("Found server version " + ver);
                return ver != null;
            }
            catch (Exception ex)
            {
                _log.Warn("Failed to test connection to server " + server + " with error " + ex);
                return false;
            }
        }
    }
}
