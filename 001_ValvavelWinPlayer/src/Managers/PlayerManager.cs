using log4net;
using Valvavel.PlayerContracts.Configuration;
using Valvavel.Utils.Tools;
using Valvavel.WinPlayer.Utils;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;

namespace Valvavel.WinPlayer.Managers
{
    public class PlayerManager
    {
        private static PlayerManager _instance = null;

        private static ILog _log = LogManager.GetLogger(typeof(PlayerManager));

        private PlayerManager()
        { }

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
                WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                using (var client = new WebClient())
                {
                    client.Headers.Add("user-agent", PlayerConfiguration.Instance.UserAgent);

                    string sUrl = (useHttps ? "https://" : "http://") + server;

                    if (!sUrl.EndsWith("/"))
                        sUrl += "/";

                    sUrl += @"go/reg/win_player_config.xml";

                    _log.Debug("Requesting new package config from server at url " + sUrl);

                    var task = client.DownloadFileTaskAsync(new Uri(sUrl), newPackageConfig);

                    task.Wait(TimeSpan.FromSeconds(10));

                    if (!task.IsCompleted)
                    {
                        throw new Exception("No respone in 10 seconds");
                    }

                    return File.ReadAllText(newPackageConfig);
                }         
            }
            catch (Exception ex)
            {
                _log.Warn("Failed to get package info from server with error: " + ex);

                return "";
            }

        }

        public string GetServerPlayerPackageXml()
        {
            return GetServerPlayerPackageXml(
                PlayerConfiguration.Instance.PlayerSettings.Settings.server,
                PlayerConfiguration.Instance.PlayerSettings.Settings.UseHttps,
                Path.Combine(PlayerConfiguration.Instance.PlayerSettings.TempStorage, Guid.NewGuid().ToString() + ".xml"));
        }

        public string GetLocalPlayerPackageXml()
        {
            //Read xml from local package
            var fiPlayerXml = new FileInfo(Path.Combine(PlayerConfiguration.Instance.PlayerSettings.FileStorage, "win_player_config.xml"));
            if (fiPlayerXml.Exists)
            {
                return File.ReadAllText(fiPlayerXml.FullName);
            }
            else
            {
                return "";
            }
        }

        public bool UpdatePlayerPackage()
        {
            try
            {
                //Download package config to temp
                string sTempPkFile = Path.Combine(PlayerConfiguration.Instance.PlayerSettings.TempStorage, Guid.NewGuid().ToString() + ".xml");

                GetServerPlayerPackageXml(
                    PlayerConfiguration.Instance.PlayerSettings.Settings.server,
                    PlayerConfiguration.Instance.PlayerSettings.Settings.UseHttps,
                    Path.Combine(PlayerConfiguration.Instance.PlayerSettings.TempStorage, sTempPkFile));

                var fiOldPackageFile = new FileInfo(Path.Combine(PlayerConfiguration.Instance.PlayerSettings.FileStorage, "win_player_config.xml"));

                _log.Info("Updating package from server");

                    string sTempFile = Path.Combine(PlayerConfiguration.Instance.PlayerSettings.TempStorage, Guid.NewGuid().ToString() + ".zip");

                    WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    using (var wc = new WebClient())
                    {
                        wc.Headers.Add("user-agent", PlayerConfiguration.Instance.UserAgent);

                        string sUrl = PlayerConfiguration.Instance.PlayerSettings.ServerUrl;
                        if (!sUrl.EndsWith("/"))
                            sUrl += "/";

                        sUrl += @"go/reg/Player.zip";

                        _log.Debug("Requesting new package from server at url " + sUrl);

                        wc.DownloadFile(sUrl, sTempFile);
                    }

                    //Unpack package zip to player base folder

                    var diPlayerStorage = new DirectoryInfo(PlayerConfiguration.Instance.PlayerSettings.PlayerStorage);
                    if (diPlayerStorage.Exists)
                    {
                        diPlayerStorage.Delete(true);
                    }

                    System.IO.Compression.ZipFile.ExtractToDirectory(sTempFile, diPlayerStorage.FullName);
                    Files.AllowAllUsersAccess(diPlayerStorage);

                    //Delete package zip
                    var fiPackageZip = new FileInfo(sTempFile);
                    fiPackageZip.Delete();

                    if (fiOldPackageFile.Exists)
                    {
                        fiOldPackageFile.Delete();
                    }


                    var fiNewPackage = new FileInfo(sTempPkFile);
                    fiNewPackage.MoveTo(fiOldPackageFile.FullName);

                    Files.AllowAllUsersAccess(fiOldPackageFile);

                return true;
            }
            catch (Exception ex)
            {
                _log.Warn("Failed to download package with error: " + ex);

                return false;
            }
        }

        public void InternalTakeScreenshot(object obj)
        {
            try
            {
                var destinationUrl = obj as string;

                _log.Info("Create a screenshot and send it to server");

                //Take screenshot with service and send it to location
                var fileTmp = new FileInfo(Path.Combine(
                                PlayerConfiguration.Instance.PlayerSettings.TempStorage, 
                                Guid.NewGuid().ToString().Substring(0,5) + "_screenshot.png"));

                if (PlayerUtils.TakeScreenshot(fileTmp))
                {
                    //Send to server
                    WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    using (var wc = new WebClient())
                    {
                        wc.UploadData(destinationUrl, File.ReadAllBytes(fileTmp.FullName));
                    }

                    fileTmp.Delete();
                }
            }
            catch(Exception ex)
            {
                _log.Warn("Failed to take screenshot with error: " + ex);
            }
        }

        public bool TakeScreenshot(string destination)
        {
            ThreadPool.QueueUserWorkItem(InternalTakeScreenshot, destination);

            return true;
        }

        public bool TestConnection(string server, bool useHttps)
        {
            var newPackageConfig = GetServerPlayerPackageXml(server, useHttps, Path.Combine(PlayerConfiguration.Instance.PlayerSettings.TempStorage, Guid.NewGuid().ToString() + ".xml"));

            try
            {
                if (newPackageConfig == null)
                {
                    return false;
                }

                var xDoc = XDocument.Parse(newPackageConfig);

                var version = xDoc.Descendants("ver").First().Value;

                _log.Info("Found server version " + version);

                return version != null;

            }
            catch (Exception ex)
            {
                _log.Warn("Failed to test connection to server " + server + " with error " + ex);

                return false;
            }
        }
    }
}
