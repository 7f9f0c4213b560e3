/*
 * Applies window and identity settings received from the server to the shared player settings,
 * checks whether a server answers with a player package description, and provides in-process and
 * cross-process locking helpers. InternalUpdatePlayerConfig runs while AcquireSettingsLock is held
 * and passes the JSON to the locked variant. The locked variant does one of two things: if the
 * server identifier differs, it wipes the settings storage and requests a restart; otherwise it
 * merges the maximize and bounds values, saves them and raises a resize event. TestConnection
 * downloads the package XML into a uniquely named temp file, looks for a ver element and deletes
 * the file afterwards. ConfigurationFileLock holds a named mutex for the lifetime of a using block
 * and shares the three-second timeout.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;
using AldeVel.Models.Settings;
using log4net;
using Newtonsoft.Json;
using Valvavel.WinPlayer;
using Valvavel.WinPlayer.Utils;
using System.Drawing;
using System.Xml.Linq;

namespace Valvavel.PlayerContracts.Configuration
{
    public partial class PlayerConfiguration
    {
        /// <summary>
        /// Created once by the static initializer; readonly, so it is never replaced.
        /// </summary>
        private readonly static PlayerConfiguration _instance = new PlayerConfiguration();

        /// <summary>
        /// Motex for handling reading and writing of config.
        /// </summary>
        static ReaderWriterLock rwl = new ReaderWriterLock();
        /// <summary>
        /// Also the wait limit for ConfigurationFileLock: after three seconds without the mutex, a
        /// TimeoutException is raised.
        /// </summary>
        static TimeSpan timeout = new TimeSpan(0, 0, 3); // wait 3 seconds for lock

        /// <summary>
        /// Cached by RunningDir on first access; null means it has not been computed yet.
        /// </summary>
        static DirectoryInfo runningPath = null;

        public static string Application_Conffile = "player9.9.config";
        public static string Application9_8_Conffile = "player9.8.config";
        public static string Application9_conffile = "player9.config";
        public static string Application_Name = "Valvavel Player";
        public static string Company_Name = "Valvavel AB";

        /// <summary>
        /// The whole update runs inside the using block on the object from AcquireSettingsLock, so
        /// that object is disposed even if the update throws.
        /// </summary>
        public void InternalUpdatePlayerConfig(string text)
        {
            using (AcquireSettingsLock())
            {
                InternalUpdatePlayerConfigLocked(text);
            }
        }

        /// <summary>
        /// Updates player settings downloaded from server
        /// </summary>
        /// <param name="text">JSON containing RenderSettings</param>
        private void InternalUpdatePlayerConfigLocked(string text)
        {
            log.Info("Update player config with settings from playerDTO");
            try
            {
                // Null or empty text is skipped silently, and the settings stay as they are.
                if (!String.IsNullOrEmpty(text))
                {
                    // Untyped parse, so the members below are resolved at runtime. Any exception
                    // from a missing or mistyped member outside the inner try blocks ends in the
                    // outer catch.
                    dynamic playerDTO = JsonConvert.DeserializeObject(text);

                    // A different Identifier in settings indicates we got settings from a different server.
                    if (playerDTO.Identifier != Instance.PlayerSettings.Settings.Identifier)
                    {
                        log.Error("Identifier in PlayerSettings.config don´t match whats in PlayerDTO. Can be due to cached settings. Will Clear and Restart");

                        // Deletes every file directly in the settings storage, but not subfolders,
                        // so cached settings from the other server are gone. No new settings are
                        // applied on this path.
                        DirectoryInfo storage = new DirectoryInfo(Instance.PlayerSettings.SettingsStorage);
                        foreach (FileInfo file in storage.GetFiles())
                        {
                            file.Delete();
                        }
                        // Without a listener, the files are still deleted but nothing restarts the
                        // player.
                        if (EventHub.Instance.HasListener)
                        {
                            EventHub.Instance.Invoke(this, CHANGE_EVENTS.RESTART);
                        }
                        return;
                    } 

                    dynamic p = playerDTO.RenderProperties;
                    BaseSettings renderSettings = new BaseSettings(playerDTO.Settings.Data.Value);

                     PlayerSettings s = Instance.PlayerSettings;

                    // If the value is missing or not a boolean, the empty catch keeps the current
                    // Maximize value.
                    try
                    {
                        bool newMaximize = Boolean.Parse(renderSettings.GetValue("Maximize", "WinPlayer"));
                        if (s.Settings.Maximize != newMaximize)
                        {
                            log.Info("Changed Maximized from " + s.Settings.Maximize + " to " + newMaximize);
                            s.Settings.Maximize = newMaximize;
                        }
                    }
                    catch { }

                    // The bounds to apply are either the maximized screen area, or PosX and PosY
                    // from the render settings combined with Width and Height from
                    // RenderProperties.
                    Rectangle newBounds = new Rectangle();
                    if (s.Settings.Maximize)
                    {
                        newBounds = WPFScreen.GetMaximized();
                    }
                    else
                    {
                        try
                        {
                            int PosX = Int32.Parse(renderSettings.GetValue("PosX", "WinPlayer"));
                            int PosY = Int32.Parse(renderSettings.GetValue("PosY", "WinPlayer"));
                            newBounds = new Rectangle(PosX,PosY, Int32.Parse(p.Width.Value), Int32.Parse(p.Height.Value));
                        } 
                        catch
                        {
                            // If any of the four values fails to parse, the current bounds are
                            // used, so every comparison below is equal and changed stays false.
                            log.Warn("Failed to read Position from PlayerDTO due to bug in old server.");
                            newBounds = new Rectangle(s.Settings.PosX, s.Settings.PosY, s.Settings.Width, s.Settings.Height);
                        }
                    }

                    // Only the four bound comparisons set this; a change of Maximize alone does
                    // not. Example: stored bounds (0,0,1920,1080) and new bounds (100,0,1920,1080)
                    // differ only in PosX, so changed becomes true, the settings are saved and
                    // RESIZE is raised.
                    bool changed = false;
                    {
                        try
                        {
                            if (s.Settings.PosX != newBounds.X)
                            {
                                log.Info("Changed PosX from " + s.Settings.PosX + " to " + newBounds.X);
                                s.Settings.PosX = newBounds.X;
                                changed = true;
                            }
                        }
                        catch { }
                        try
                        {
                            if (s.Settings.PosY != newBounds.Y)
                            {
                                log.Info("Changed PosY from " + s.Settings.PosY + " to " + newBounds.Y);
                                s.Settings.PosY = newBounds.Y;
                                changed = true;
                            }
                        }
                        catch { }
                        try
                        {
                            if (s.Settings.Width != newBounds.Width)
                            {
                                changed = true;
                                log.Info("Changed Width from " + s.Settings.Width + " to " + newBounds.Width);
                                s.Settings.Width = newBounds.Width;
                            }
                        }
                        catch { }
                        try
                        {
                            if (s.Settings.Height != newBounds.Height)
                            {

                                changed = true;
                                log.Info("Changed Height from " + s.Settings.Height + " to " + newBounds.Height);
                                s.Settings.Height = newBounds.Height;
                            }
                        }
                        catch { }
                        if (changed)
                        {
                            // Save the new config first so we have the new values for next time also independent of restart and asynchronous events.
                            if (!SaveSettings())
                            {
                                // When saving fails, no resize event is raised, although the
                                // in-memory values have already been updated.
                                return;
                            }

                            if (s.Settings.Maximize)
                                log.Info("Maximize player to (" + s.Settings.PosX + "," + s.Settings.PosY + ")(" + s.Settings.Width + "," + s.Settings.Height + ")");
                            else
                                log.Info("Resize player to (" + s.Settings.PosX + "," + s.Settings.PosY + ")(" + s.Settings.Width + "," + s.Settings.Height + ")");
                            
                            // Listeners are notified only after SaveSettings returned true.
                            if (EventHub.Instance.HasListener)
                            {
                                EventHub.Instance.Invoke(this, CHANGE_EVENTS.RESIZE);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The update is abandoned with a warning, and no exception from this try block
                // reaches InternalUpdatePlayerConfig.
                log.Warn("Failed to updatePlayerConfig", e);
            }
        }


        /// <summary>
        /// Its Dispose releases the writer lock on rwl, so a using block around it releases the
        /// lock on every exit path.
        /// </summary>
        private sealed class SettingsLock : IDisposable
        {
            public void Dispose()
            {
                rwl.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Cross-process lock on a named mutex. The constructor either owns the mutex on return or
        /// throws, and Dispose releases it.
        /// </summary>
        private sealed class ConfigurationFileLock : IDisposable
        {
            private readonly Mutex mutex;

            public ConfigurationFileLock(string name)
            {
                try
                {
                    // First tries to open a mutex that already exists, requesting only the rights
                    // needed to wait on it and release it.
                    mutex = Mutex.OpenExisting(name, MutexRights.Modify | MutexRights.Synchronize);
                }
                catch (WaitHandleCannotBeOpenedException)
                {
                    // When none exists, it is created with a rule granting Modify and Synchronize
                    // to the Everyone group, so processes under other accounts can open it too.
                    MutexSecurity mutexSecurity = new MutexSecurity();
                    var rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                        MutexRights.Modify | MutexRights.Synchronize, AccessControlType.Allow);
                    mutexSecurity.AddAccessRule(rule);

                    try
                    {
                        bool mutexWasCreated;
                        // initiallyOwned is false, so ownership is taken only by the WaitOne
                        // below, the same path as for an opened mutex; mutexWasCreated is not
                        // read.
                        mutex = new Mutex(false, name, out mutexWasCreated, mutexSecurity);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // Thrown when a mutex of that name already exists but cannot be opened
                        // with the requested security; it is then opened with the limited rights
                        // instead.
                        mutex = Mutex.OpenExisting(name, MutexRights.Modify | MutexRights.Synchronize);
                    }
                }

                try
                {
                    try
                    {
                        if (!mutex.WaitOne(timeout))
                        {
                            throw new TimeoutException("Timed out waiting for configuration file lock.");
                        }
                    }
                    catch (AbandonedMutexException)
                    {
                        // The previous process terminated without properly releasing the mutex.
                        // We now own the mutex object, and that's what's important.
                    }
                }
                catch
                {
                    // Any failure, including the timeout, disposes the handle before rethrowing,
                    // so a failed constructor leaves no open handle behind.
                    mutex.Dispose();
                    throw;
                }
            }

            public void Dispose()
            {
                try
                {
                    // ReleaseMutex must run on the thread that acquired the mutex; the finally
                    // still closes the handle if the release throws.
                    mutex.ReleaseMutex();
                }
                finally
                {
                    mutex.Dispose();
                }
            }
        }

        public bool TestConnection(PlayerSettings settings)
        {
            return TestConnection(settings.Settings.server, settings.Settings.UseHttps);
        }
        private bool TestConnection(string server, bool useHttps)
        {
            // A new Guid name keeps concurrent tests from overwriting each other's download.
            string tempConfigFile = Path.Combine(Instance.PlayerSettings.TempStorage, Guid.NewGuid().ToString() + ".xml");
            string winPlayerConfig = GetServerPlayerPackageXml(server, useHttps, tempConfigFile);
            try
            {
                // A failed download returns an empty string, not null. XDocument.Parse then throws
                // on it, and the catch returns false.
                if (winPlayerConfig == null)
                {
                    return false;
                }
                // First throws when there is no ver element, which also ends in the catch and
                // returns false.
                var v = XDocument.Parse(winPlayerConfig).Descendants("ver").First().Value;
                log.Info("Found server version " + v);
                return v != null;
            }
            catch (Exception e)
            {
                log.Warn("Failed to test connection to server " + server + " with error " + e);
                return false;
            }
            finally
            {
                // The temp file is removed on every path; a failure to delete it is only logged.
                try
                {
                    if (File.Exists(tempConfigFile))
                    {
                        File.Delete(tempConfigFile);
                    }
                }
                catch (Exception e)
                {
                    log.Warn("Failed to delete temporary file " + tempConfigFile + " with error " + e);
                }
            }
        }


        private string GetServerPlayerPackageXml(String server, bool useHttps, String newPackageConfig)
        {
            try
            {
                // Makes the default proxy authenticate with the current user's credentials. This
                // is process-wide and affects every later WebRequest.
                WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                using (WebClient c = new WebClient())
                {
                    c.Headers.Add("user-agent", Instance.UserAgent);
                    // The URL is built from the scheme, the server value, exactly one slash and
                    // the fixed path; a server value that already ends in a slash gets no second
                    // one.
                    string url = (useHttps ? "https://" : "http://") + server;
                    if (!url.EndsWith("/"))
                    {
                        url += "/";
                    }
                    url += "go/reg/win_player_config.xml";
                    log.Debug("Requesting new package config from server at url " + url);
                    // The response is written to the given file and then read back as text;
                    // deleting the file is left to the caller.
                    c.DownloadFile(url, newPackageConfig);
                }

                return File.ReadAllText(newPackageConfig);
            }
            catch (Exception e)
            {
                log.Warn("Failed to get package info from server with error: " + e);
                // Every failure, from the network or the file, returns an empty string.
                return "";
            }
        }

        /// <summary>
        /// The directory of the executing assembly's file, computed on first access and then served
        /// from runningPath.
        /// </summary>
        public static DirectoryInfo RunningDir
        {
            get
            {
                if (runningPath == null)
                {
                    runningPath = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                }
                return runningPath;
            }
        }
    }
}
