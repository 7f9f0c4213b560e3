/*
 * Applies a JSON settings message to the player's in-memory settings one field at a time, copying
 * an incoming value only when it differs from the stored one. Changes are logged, and for volume,
 * background, screensaver, mouse cursor and topmost an EventHub event is raised when a listener is
 * attached, so the running player can react at once. Server address and HTTPS changes are taken
 * only after TestConnection succeeds for the new combination. Every accepted change sets one of
 * three flags, which together decide whether SaveSettings runs and whether a RESIZE event is sent
 * at the end; the method returns only the explicitSave flag.
 */
namespace Valvavel.PlayerContracts.Configuration
{
    using log4net;
    using log4net.Core;
    using log4net.Repository.Hierarchy;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using System;
    using System.Configuration;
    using System.ServiceModel;
    using WatchGuard.Core;

    public partial class PlayerConfiguration
    {

        /// <summary>
        /// Returns the explicitSave flag. It is true when a verified server or HTTPS change was
        /// taken, or when useExternalWebView was switched off, unless SaveSettings then reports
        /// failure, in which case false is returned. Text that cannot be parsed also gives false,
        /// because the outer catch falls through to the final return while the flag is still false.
        /// The local restart flag is never returned; it only decides whether the file is saved.
        /// </summary>
        private bool InternalUpdateSettingsLocked(string text)
        {
            // true if restart is needed for some changes
            bool restart = false;
            //Only do quick changes from the webpage

            //Deserialize string to object
            bool explicitSave = false; // only save settings file to disc if explicit save is needed
            // Set by IFrameMode, CustomBrowserSwitches and ForceFocus changes. It forces a save
            // and, unless explicitSave is also set, a single RESIZE event at the end.
            bool resizePlayer = false;
            try
            {
                // JsonConvert returns a dynamic JSON object, so every member access below is
                // resolved at run time. A member that is absent comes back as null, and casting
                // that null to bool or int throws; the surrounding per-field catch swallows this
                // and the setting keeps its current value. Text that is not valid JSON throws here
                // and lands in the outer catch.
                dynamic obj = JsonConvert.DeserializeObject(text);

                // Each block below follows the same pattern: compare, log, assign, and for some
                // fields raise an EventHub event. Each block sits in its own try, so one bad or
                // missing field does not stop the fields after it.
                PlayerSettings settings = PlayerSettings;

                try { //Change restart Day
                    // Strings are compared by value. A change only sets restart, which here means
                    // nothing more than that the file will be saved.
                    if (settings.Settings.restartDays != (string)obj.restartDays)
                    {
                        restart = true;
                        log.Info($"restartDays changed from {settings.Settings.restartDays} to "+ obj.restartDays);
                        settings.Settings.restartDays = (string)obj.restartDays;
                    }
                }catch { }
                try
                { //Change restart time
                    if (settings.Settings.restartTime != (string)obj.restartTime)
                    {
                        restart = true;
                        log.Info($"RestartTime changed from {settings.Settings.restartTime} to "+ obj.restartTime);
                        settings.Settings.restartTime = (string)obj.restartTime;
                    }
                }
                catch { }
                try
                {
                    // Example: a stored volume of 50 and an incoming 80 sets the value to 80 and,
                    // if something listens on EventHub, raises VOLUME.
                    if (settings.Settings.volume != (int)obj.volume)
                    {
                        restart = true;
                        log.Info($"Volume changed from {settings.Settings.volume} to "+ obj.volume);
                        settings.Settings.volume = (int)obj.volume;
                        // The event is raised after the new value is stored, so a listener that
                        // reads the settings back sees 80, not 50.
                        if(Valvavel.WinPlayer.EventHub.Instance.HasListener)
                            Valvavel.WinPlayer.EventHub.Instance.Invoke(this, CHANGE_EVENTS.VOLUME); //Call update Volume
                    }
                }
                catch { }
                try
                {
                    if (settings.Settings.Background != (string)obj.Background)
                    {
                        restart = true; 
                        log.Info($"Changed background color on Player from {settings.Settings.Background} to "+ obj.Background);
                        settings.Settings.Background = (string)obj.Background;
                        // BCKCOLOR is raised after the new background string is stored; with no
                        // listener, the change only reaches the saved settings.
                        if (Valvavel.WinPlayer.EventHub.Instance.HasListener)
                        { 
                            log.Debug("Invoke background change");
                            Valvavel.WinPlayer.EventHub.Instance.Invoke(this, CHANGE_EVENTS.BCKCOLOR);
                        }

                    }
                }
                catch { }

                try
                {
                    // No event is raised for this flag; the change is only stored and saved.
                    if (settings.Settings.SuppressExplorer != (bool)obj.SuppressExplorer)
                    {
                        restart = true; 
                        log.Info($"Changed SupressExplorer on Player from {settings.Settings.SuppressExplorer} to "+ obj.SuppressExplorer);
                        settings.Settings.SuppressExplorer = (bool)obj.SuppressExplorer;
                    }
                }
                catch { }

                try
                {
                    if (settings.Settings.SuppressScreensaver != (bool)obj.SuppressScreensaver)
                    {
                        restart = true;
                        log.Info($"Changed SuppressScreensaver on Player from {settings.Settings.SuppressScreensaver} to "+ obj.SuppressScreensaver);
                        settings.Settings.SuppressScreensaver = (bool)obj.SuppressScreensaver;
                        // TURN_ON_MONITOR is raised only when the flag goes from false to true;
                        // switching it off stores the value without any event.
                        if (settings.Settings.SuppressScreensaver && Valvavel.WinPlayer.EventHub.Instance.HasListener)
                        {
                            log.Debug("Invoke turn on display(s)");
                            Valvavel.WinPlayer.EventHub.Instance.Invoke(this, CHANGE_EVENTS.TURN_ON_MONITOR);
                        }
                    }
                }
                catch { }
                try
                {
                    // DisplayTimeout is stored and saved with no event.
                    if (settings.Settings.DisplayTimeout != (int)obj.DisplayTimeout)
                    {
                        restart = true;
                        log.Info($"DisplayTimeout changed from {settings.Settings.DisplayTimeout} to " + obj.DisplayTimeout);
                        settings.Settings.DisplayTimeout = (int)obj.DisplayTimeout;
                    }
                }
                catch { }

                //{ OBS! If not exists, default is used }
                try
                {
                    // Unlike the blocks above, a failure here is logged as a warning instead of
                    // being swallowed. A missing hideTaskbar member makes the bool cast throw and
                    // leads to that warning, with the stored value left unchanged.
                    if (settings.Settings.hideTaskbar != (bool)obj.hideTaskbar)
                    {
                        restart = true;
                        log.Info($"hideTaskbar changed from {settings.Settings.hideTaskbar} to "+ obj.hideTaskbar);
                        settings.Settings.hideTaskbar = (bool)obj.hideTaskbar;
                    }
                }
                catch (Exception e)
                {
                    log.Warn("Failed to set \"hideTaskbar\". Possible wrong server version?", e);
                }

                try
                {
                    // This change is not written to the log. The event follows the new value: true
                    // raises SHOW_MOUSE and false raises HIDE_MOUSE.
                    if (settings.Settings.showMouse != (bool)obj.showMouse)
                    {
                        restart = true;
                        settings.Settings.showMouse = (bool)obj.showMouse;
                        if (Valvavel.WinPlayer.EventHub.Instance.HasListener)
                        {
                            if (settings.Settings.showMouse)
                                Valvavel.WinPlayer.EventHub.Instance.Invoke(this, CHANGE_EVENTS.SHOW_MOUSE);
                            else
                                Valvavel.WinPlayer.EventHub.Instance.Invoke(this, CHANGE_EVENTS.HIDE_MOUSE);
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Warn("Failed to set \"showMouse\". Possible wrong server version.", e);
                }

                    { //Https and/or server url changes
                        try
                        {
                            // A missing or non-boolean UseHttps throws here and skips the whole
                            // HTTPS-only check.
                            bool useHttps = (bool)obj.UseHttps;
                            // The inner test limits this branch to messages whose server equals
                            // the stored one or is empty. A different non-empty server is left to
                            // the next block, so the two blocks never both apply to one message.
                            if (settings.Settings.UseHttps != useHttps)
                            {
                                //A new server url is verified together with https below
                                if (settings.Settings.server == (string)obj.server || string.IsNullOrEmpty((string)obj.server))
                                {
                                    log.Info($"Use https changed from {settings.Settings.UseHttps} to {obj.UseHttps}");

                                    //Do a reachability check in isolation
                                    if (TestConnection(settings.Settings.server, useHttps))
                                    {
                                        //set new settings
                                        log.Info("Verified change of Use Https. Add changes to config ");
                                        // UseHttps changes only after TestConnection passes with
                                        // the stored server and the new flag; explicitSave then
                                        // makes the method return true.
                                        settings.Settings.UseHttps = (bool)obj.UseHttps;
                                        explicitSave = true;
                                    }
                                    else
                                    {
                                        // On a failed check the old HTTPS setting stays, and this
                                        // block marks nothing for saving.
                                        log.Warn($"Could not validate connection with serverUrl={settings.Settings.server} useHttps=" + useHttps);
                                    }
                                }
                            }
                        }
                        catch { }
                        // The server change also needs UseHttps in the message, because that cast
                        // comes first and a missing value throws before the server is even
                        // compared.
                        try
                        {
                            //Server url
                            bool useHttps = (bool)obj.UseHttps;
                            // Example: stored server A with HTTPS off, incoming server B with
                            // UseHttps true. The previous block skips because the servers differ,
                            // and this one tests B over HTTPS; only if that test passes are both
                            // the server and the HTTPS flag replaced.
                            if (!string.IsNullOrEmpty((string)obj.server) && settings.Settings.server != (string)obj.server)
                            {
                                log.Info($"Server Url changed from {settings.Settings.server} to {obj.server}");
                                if (TestConnection((string)obj.server, useHttps))
                                {
                                    log.Info("Server url change verified");
                                    // Server and HTTPS are set together, so the stored pair is
                                    // always the pair that was tested.
                                    settings.Settings.server = (string)obj.server;
                                    settings.Settings.UseHttps = useHttps;
                                    explicitSave = true;
                                }
                                else
                                {
                                    log.Warn("Failed to verify new server url. Will not update");
                                }

                            }
                        }
                        catch { }

                    }

                    // The log level lives on settings.FileLogLevel rather than settings.Settings.
                    // The null check keeps a missing logLevel from being treated as a change to an
                    // empty level.
                    try
                    {
                        //Watchguard log level
                        if (obj.logLevel != null && settings.FileLogLevel != (string)obj.logLevel)
                        {
                            log.Info($"Log level changed from {settings.FileLogLevel} to " + obj.logLevel);
                            settings.FileLogLevel = (string)obj.logLevel;
                            restart = true;

                            //Change log level at runtime
                            try
                            {
                                // The match is exact and case-sensitive: DEBUG, ERROR and WARN map
                                // to their log4net levels, and any other text, such as INFO or
                                // debug, sets the root logger to Info. Afterwards the repository's
                                // configuration-changed event is raised so log4net listeners learn
                                // of the new root level.
                                switch (settings.FileLogLevel)
                                {
                                    case "DEBUG":
                                        ((Hierarchy)LogManager.GetRepository()).Root.Level = Level.Debug;
                                        break;
                                    case "ERROR":
                                        ((Hierarchy)LogManager.GetRepository()).Root.Level = Level.Error;
                                        break;
                                    case "WARN":
                                        ((Hierarchy)LogManager.GetRepository()).Root.Level = Level.Warn;
                                        break;
                                    default:
                                        ((Hierarchy)LogManager.GetRepository()).Root.Level = Level.Info;
                                        break;
                                }
                                ((Hierarchy)LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
                            }
                            catch (Exception e)
                            {
                                // A failure to switch the level at run time only logs a warning;
                                // the new value is already stored, and WatchGuard is still
                                // restarted below.
                                log.Warn("Failed to change log level at runtime. Player needs to be restarted for changes to take effect.", e);
                            }

                            log.Info("Restart watchguard to set new loglevel");
                            // WatchGuard is restarted with the storage and level read through
                            // Instance.PlayerSettings rather than the local settings variable,
                            // even when the run-time switch above failed.
                            WatchGuardConnection.RestartWatchGuard(Instance.PlayerSettings.WatchGuardLogsStorage, Instance.PlayerSettings.FileLogLevel);
                        }
                    }
                    catch { }
                    //Read clear cache at startup setting
                    try
                    {
                        //Clear cache at startup
                        if (settings.Settings.clearCacheAtStartup != (bool)obj.clearCacheAtStartup)
                        {
                            // The cache option is only stored and saved; nothing acts on it while
                            // running.
                            restart = true;
                            log.Info("clearCacheAtStartup changed from " + settings.Settings.clearCacheAtStartup + " to " + obj.clearCacheAtStartup);
                            settings.Settings.clearCacheAtStartup = (bool)obj.clearCacheAtStartup;
                        }
                    }
                    catch { }



                    try
                    {
                        // The VLC, web view and browser settings from here on raise no event; only
                        // some of them also drive explicitSave or resizePlayer.
                        if (settings.Settings.useVLCForVideo != (bool)obj.useVLCForVideo)
                        {
                            restart = true;
                            log.Info($"useVLCForVideo changed from {settings.Settings.useVLCForVideo} to {obj.useVLCForVideo}");
                            settings.Settings.useVLCForVideo = (bool)obj.useVLCForVideo;
                        }
                    }
                    catch { }

                    
                    try
                    {
                        if (settings.Settings.useExternalWebView != (bool)obj.useExternalWebView)
                        {
                            restart = true;
                            log.Info($"useExternalWebView changed from "+ settings.Settings.useExternalWebView + " to " + obj.useExternalWebView);
                            settings.Settings.useExternalWebView = (bool)obj.useExternalWebView;

                            // Switching the external web view off, but not on, also sets
                            // explicitSave, so this change alone makes the method return true even
                            // without a server change.
                            if (!settings.Settings.useExternalWebView)
                            {
                                //Restart app require login again due to new sessionid (localstorage)
                                explicitSave = true;
                            }
                        }
                    }
                    catch { }
                    try
                    {
                        if (settings.Settings.useVLCForStreaming != (bool)obj.useVLCForStreaming)
                        {
                            restart = true;
                            log.Info($"useVLCForStreaming changed from {settings.Settings.useVLCForStreaming} to {obj.useVLCForStreaming}");
                            settings.Settings.useVLCForStreaming = (bool)obj.useVLCForStreaming;
                        }
                    }
                    catch { }

                try
                {
                    // A string path comparison; with no event, the new path is only stored and
                    // saved.
                    if (settings.Settings.customVLCPath != (string)obj.customVLCPath)
                    {
                        restart = true;
                        log.Info($"Changed customVLCPath color on Player from {settings.Settings.customVLCPath} to "+ obj.customVLCPath);
                        settings.Settings.customVLCPath = (string)obj.customVLCPath;
                    }
                }
                catch { }

                try
                {
                    if (settings.Settings.useVLCSettings != (bool)obj.useVLCSettings)
                    {
                        restart = true;
                        log.Info($"useVLCSettings changed from {settings.Settings.useVLCSettings} to {obj.useVLCSettings}");
                        settings.Settings.useVLCSettings = (bool)obj.useVLCSettings;
                    }
                }
                catch { }

                try
                {
                    if (settings.Settings.IFrameMode != (string)obj.IFrameMode)
                    {
                        restart = true;
                        log.Info($"Changed IFrameMode on Player from {settings.Settings.IFrameMode} to "+ obj.IFrameMode);
                        settings.Settings.IFrameMode = (string)obj.IFrameMode;

                        // IFrameMode, CustomBrowserSwitches and ForceFocus set resizePlayer
                        // instead of raising an event themselves, so the resize is sent once at
                        // the end, after the save.
                        resizePlayer = true;
                    }
                }
                catch { }

                try
                {
                    if (settings.Settings.CustomBrowserSwitches != (string)obj.CustomBrowserSwitches)
                    {
                        restart = true;
                        log.Info($"Changed CustomBrowserSwitches on Player from {settings.Settings.CustomBrowserSwitches} to "+ obj.CustomBrowserSwitches);
                        settings.Settings.CustomBrowserSwitches = (string)obj.CustomBrowserSwitches;

                        resizePlayer = true;
                    }
                }
                catch { }

            try
            {
                // TopMost raises TOP_MOST straight away when a listener exists, after the new flag
                // is stored.
                if (settings.Settings.TopMost != (bool)obj.TopMost)
                {
                    restart = true;
                    log.Info($"Changed TopMost on Player from {settings.Settings.TopMost} to "+ obj.TopMost);
                    settings.Settings.TopMost = (bool)obj.TopMost;
                    if (Valvavel.WinPlayer.EventHub.Instance.HasListener)
                    {
                        log.Debug("Invoke Update TopMost");
                        Valvavel.WinPlayer.EventHub.Instance.Invoke(this, CHANGE_EVENTS.TOP_MOST);
                    }
                }
            }
            catch { }

            try
            {
                if (settings.Settings.ForceFocus != (bool)obj.ForceFocus)
                {
                    restart = true;
                    log.Info($"Changed ForceFocus on Player from {settings.Settings.ForceFocus} to "+ obj.ForceFocus);
                    settings.Settings.ForceFocus = (bool)obj.ForceFocus;

                    // ForceFocus joins the resize path rather than raising its own event.
                    resizePlayer = true;
                }
            }
            catch { }

            try
            {
                if (settings.Settings.IncognitoBrowser != (bool)obj.IncognitoBrowser)
                {
                    restart = true;
                    log.Info($"Changed IncognitoBrowser on Player from {settings.Settings.IncognitoBrowser} to " + obj.IncognitoBrowser);
                        settings.Settings.IncognitoBrowser = (bool)obj.IncognitoBrowser;
                    }
                }
                catch { }

            try
            {
                if (settings.Settings.ValidateUrlLoad != (bool)obj.ValidateUrlLoad)
                {
                    restart = true;
                    log.Info($"Changed ValidateUrlLoad on Player from {settings.Settings.ValidateUrlLoad} to " + obj.ValidateUrlLoad);
                    settings.Settings.ValidateUrlLoad = (bool)obj.ValidateUrlLoad;
                }
            }
            catch { }

            try
            {
                if (settings.Settings.UrlLoadTimeout != (int)obj.UrlLoadTimeout)
                {
                    restart = true; 
                    log.Info($"Changed UrlLoadTimeout on Player from {settings.Settings.UrlLoadTimeout} to " + obj.UrlLoadTimeout);
                    // Last field read from the message; after it all three flags are final.
                    settings.Settings.UrlLoadTimeout = (int)obj.UrlLoadTimeout;
                }
            }
            catch { }

            // The file is saved once for the whole message, and only when at least one flag is
            // set, so a message whose values all match the stored ones writes nothing. If
            // SaveSettings reports failure, the method returns false at once and no RESIZE event
            // is sent.
            if (restart || resizePlayer || explicitSave)
                {
                    log.Info("Save changes to playersettings file");
                    if (!SaveSettings())
                    {
                        return false;
                    }
                }
                // When explicitSave is also set, the log below treats the player as about to
                // restart, so RESIZE is skipped; otherwise RESIZE is raised when a listener
                // exists.
                if (resizePlayer)
                {
                    //Just resize player (but dont do begin init)
                    log.Info($"Resize player to ({settings.Settings.PosX},{settings.Settings.PosY})({settings.Settings.Width},{settings.Settings.Height})");
                    if (!explicitSave)
                    { 
                        log.Info("Invoke player to update position and size");
                        if (Valvavel.WinPlayer.EventHub.Instance.HasListener)
                        {
                            Valvavel.WinPlayer.EventHub.Instance.Invoke(this, CHANGE_EVENTS.RESIZE);
                        }
                    }
                    else
                    {
                        log.Info("Player will be restarted. No need to change position while running");
                    }
                }
                }
                catch (Exception e)
                {
                    // Reached mainly when the text is not valid JSON or when a step outside the
                    // per-field catches throws; the method then returns whatever explicitSave held
                    // at that point.
                    log.Warn("Failed to read player.config from server", e);
                }

                // Only explicitSave reaches the caller; restart and resizePlayer affect saving and
                // events but are not reported.
                return explicitSave; 
        }
    }
}
