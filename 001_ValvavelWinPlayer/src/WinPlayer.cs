/*
 * Hosts the player process as a lazily created singleton. Start reads the command-line log level
 * and configuration, clears caches, configures log4net, takes a machine-wide profile lock, picks a
 * DevTools port and initializes Chromium with it. It then creates the main form, starts the log
 * and Guardian handlers, resolves the DevTools websocket URL and blocks in the WinForms message
 * loop. Video commands go to a VlcPlayer that is created on first use, and URL commands go to the
 * UrlPlayer made in Start. Quit runs Stop and then the form's Stop. StopCef separately waits for
 * browsers under a watchdog thread that ends the process after
 * CefShutdownWatchdogTimeoutMilliseconds.
 */
using log4net;
using log4net.Config;
using log4net.Repository.Hierarchy;
using System;
using System.IO;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Valvavel.PlayerContracts.Configuration;
using Valvavel.Utils.Tools;
using Valvavel.WinPlayer.Url;
using Valvavel.WinPlayer.Logger;
using Valvavel.WinPlayer.Handlers;
using Valvavel.WinPlayer.Vlc;
using Valvavel.WinPlayer.Managers;
using Valvavel.WinPlayer.Properties;
using Valvavel.WinPlayer.Schemes;
using Newtonsoft.Json;
using Valvavel.WinPlayer.Contracts;
using Valvavel.WinPlayer.Utils;
using System.Collections.Generic;
using System.Globalization;
using Valvavel.PlayerContracts;
using Valvavel.WinPlayer.Events;
using Valvavel.PlayerContracts.Utils;
using CefSharp.WinForms;
using System.Linq;
using CefSharp.Internals;
using CefSharp;

namespace Valvavel.WinPlayer
{

    public partial class WinPlayer : IApplication
    {
        /// <summary>
        /// Created only after Chromium initializes successfully in Start; until then the methods
        /// below that check it for null do nothing.
        /// </summary>
        private MainForm _form;
        /// <summary>
        /// Stays null until CheckVlcPlayer finds libvlccore.dll and constructs a VlcPlayer; once
        /// set it is reused for every later video call.
        /// </summary>
        VlcPlayer vlcPlayer;
        /// <summary>
        /// Assigned near the end of Start, so the URL methods silently do nothing before then.
        /// </summary>
        UrlPlayer urlPlayer;
        /// <summary>
        /// Written only by WarmupRemotingAddress when a non-empty debugger URL is found; otherwise
        /// it stays null and RemotingUrl returns null.
        /// </summary>
        private string _remotingAddress;
        private string _nodeAddress;
        private IDisposable _browserProfileLock;
        /// <summary>
        /// One value serves three limits: the profile lock wait in Start, the browser close wait in
        /// StopCef and the watchdog deadline in WaitForExit, so changing it moves all three.
        /// </summary>
        private const int CefShutdownWatchdogTimeoutMilliseconds = 5000;

        public string NodeAddress
        {
            get
            {
                // Fetched from GuardianHandler on first read and cached; a null answer is not
                // cached, so the next read asks again.
                if (_nodeAddress == null)
                {
                    _nodeAddress = GuardianHandler.Instance.GetNodeAddress();
                }
                return _nodeAddress;
            }
        }

        public string RemotingUrl
        {
            get
            {
                return _remotingAddress;
            }
        }

        static WinPlayer _instance = null;
        private static readonly ILog _log = WinPlayerLogManager.GetLogger(typeof(WinPlayer));
        private volatile bool runWaitThread;

        public static WinPlayer Instance
        {
            get
            {
                // Created on first access; that first construction also replaces the process-wide
                // Json.NET defaults below.
                if (_instance == null)
                {
                    _instance = new WinPlayer();
                }
                return _instance;
            }
        }

        private WinPlayer()
        {
            // Affects every JsonConvert call in the process that passes no settings of its own:
            // dates are written in ISO form and read back as local time.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings()
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling = DateTimeZoneHandling.Local
            };
        }

        /// <summary>
        /// Polls the local DevTools /json/version endpoint up to 10 times, 500 ms apart, and
        /// returns the webSocketDebuggerUrl value. A port of zero or less returns null at once, and
        /// so does running out of attempts. Each attempt may also spend up to 1 s per timeout, so a
        /// dead endpoint costs roughly 15 s or more before null comes back.
        /// </summary>
        private string GetRemotingAddress()
        {
            int port = PlayerConfiguration.Instance.PlayerSettings.RemoteDebugPort;
            if (port <= 0)
            {
                return null;
            }

            string url = $"http://127.0.0.1:{port}/json/version";
            for (int attempt = 0; attempt < 10; attempt++)
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
                    // No proxy, so the loopback request is not routed through a system proxy;
                    // KeepAlive off gives each attempt a fresh connection.
                    request.Proxy = null;
                    request.Timeout = 1000;
                    request.ReadWriteTimeout = 1000;
                    request.KeepAlive = false;
                    using (WebResponse response = request.GetResponse())
                    using (Stream stream = response.GetResponseStream())
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        // Takes the first quoted value of the webSocketDebuggerUrl field from the
                        // raw body; a reply without that field falls through to the sleep and
                        // another attempt.
                        Match match = Regex.Match(reader.ReadToEnd(), "\"webSocketDebuggerUrl\"\\s*:\\s*\"(?<url>[^\"]+)\"");
                        if (match.Success)
                        {
                            return match.Groups["url"].Value;
                        }
                    }
                }
                catch (WebException wex)
                {
                    // Only the tenth failure is logged, so failures while Chromium is still
                    // starting stay quiet; the error body is logged too when the server sent one.
                    if (attempt == 9)
                    {
                        _log.Warn("Failed to get remoting address from remote debugging endpoint. status=" + wex.Status, wex);
                        if (wex.Response != null)
                        {
                            try
                            {
                                using (Stream stream = wex.Response.GetResponseStream())
                                using (StreamReader reader = new StreamReader(stream))
                                {
                                    _log.Warn("Remote debugging endpoint response: " + reader.ReadToEnd());
                                }
                            }
                            catch (Exception responseEx)
                            {
                                _log.Warn("Failed to read remote debugging endpoint error response.", responseEx);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (attempt == 9)
                    {
                        _log.Warn("Failed to get remoting address from remote debugging endpoint.", ex);
                    }
                }

                // Reached after a failed attempt or an unmatched reply; a match has already
                // returned.
                System.Threading.Thread.Sleep(500);
            }

            return null;
        }

        /// <summary>
        /// Any exception is logged and dropped, and a null or empty result leaves _remotingAddress
        /// as it was, so startup continues without it.
        /// </summary>
        private void WarmupRemotingAddress()
        {
            try
            {
                string remotingAddress = GetRemotingAddress();
                if (!string.IsNullOrEmpty(remotingAddress))
                {
                    _remotingAddress = remotingAddress;
                    _log.Info("Resolved remoting address: " + remotingAddress);
                }
                else
                {
                    _log.Warn("Failed to resolve remoting address during startup warmup.");
                }
            }
            catch (Exception ex)
            {
                _log.Warn("Failed to warm up remoting address.", ex);
            }
        }

        /// <summary>
        /// Startur spelaren. 
        /// Initierar Chrome browsern
        /// Startar grafiksystemet 
        /// </summary>
        public void Start(string[] args)
        {
            bool ok = true;
            // CEF log level defaults to Disable and changes only when a /log: argument carries
            // text after the prefix.
            LogSeverity logLevel = LogSeverity.Disable;

            string logArg = new List<string>(args).FirstOrDefault(a => a.StartsWith("/log:"));
            if (logArg != null && logArg.Length > 5)
            {
                // Only the first /log: argument counts; for example /log:verbose gives "verbose",
                // parsed case-insensitively. An unknown name makes TryParse set the enum's zero
                // value, not Disable.
                Enum.TryParse<LogSeverity>(logArg.Substring(5), true, out logLevel);
            }

            var configuration = PlayerConfiguration.Instance;
            // Init runs only when nothing loaded the configuration earlier, so an earlier load is
            // not redone with these arguments.
            if (!configuration.Loaded)
            {
                configuration.Init(args);
            }
            // The program the Guardian has WatchGuard start again.
            configuration.PlayerSettings.FileName = Application.ExecutablePath;
            // Sets the TLS protocols process-wide before any web request this process makes,
            // including the DevTools polling.
            SetSupportedTlsVersions();


            // ClearCache runs only when the configuration requests it, while ClearTemp runs on
            // every start. Both come before InitLogger, so their swallowed failures leave no
            // trace.
            if (ok && configuration.ClearCache)
            {
                ClearCache();
            }
            ClearTemp();

            InitLogger();
            _log.Info("Logger initialized");

            _log.Info("Starting Valvavel Player " + PlayerConfiguration.Instance.Version);

            var playerIdentifier = PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier;
            // Makes the identifier usable in a kernel object name, for example site\screen:1
            // becomes site_screen_1; a blank identifier uses "default".
            string safeLockName = string.IsNullOrWhiteSpace(playerIdentifier)
                ? "default"
                : playerIdentifier.Replace('\\', '_').Replace('/', '_').Replace(':', '_');

            // The Global\ prefix makes the name machine-wide across sessions. A null result means
            // the lock was not obtained within the timeout, and startup ends with an exception
            // instead of sharing the browser profile.
            _browserProfileLock = NetworkUtils.TryAcquireLock("Global\\Valvavel.WinPlayer.BrowserProfile." + safeLockName, CefShutdownWatchdogTimeoutMilliseconds);
            if (_browserProfileLock == null)
            {
                _log.Warn("Another player instance is already using browser profile for identifier " + playerIdentifier + ". Startup aborted so Guardian can recover the old process.");
                throw new InvalidOperationException("Browser profile already in use by another player instance.");
            }


            // The lock object from AcquireRemoteDebugPortLock is held until Chromium has been
            // initialized with the chosen port.
            using (NetworkUtils.AcquireRemoteDebugPortLock())
            {
                int remoteDebugPort = NetworkUtils.GetFreePort(9000);
                // The port is saved to the settings before Chromium uses it, because
                // InitializeChromium and GetRemotingAddress both read it back from there; if
                // saving fails, startup throws.
                if (!PlayerConfiguration.Instance.UpdateSettings(s => s.RemoteDebugPort = remoteDebugPort, false))
                {
                    throw new InvalidOperationException("Could not set remoting port.");
                }

                _log.Info("Selected remoting port " + PlayerConfiguration.Instance.PlayerSettings.RemoteDebugPort + " for process " + System.Diagnostics.Process.GetCurrentProcess().Id);

                ok = InitializeChromium(PlayerConfiguration.Instance.PlayerSettings.RemoteDebugPort, logLevel);
            }


            if (ok)
            {
                _form = new MainForm();
                PlayerConfiguration.Instance.Application = this;

            }

            // A Chromium failure waits 10 s, asks the Guardian to restart the player and exits
            // without ever running the message loop.
            if (!ok)
            {
                _log.Warn("Failed to start webkit browser. Send Restart command to Guardian");
                System.Threading.Thread.Sleep(10000);
                GuardianHandler.Instance.RestartPlayer();
                System.Windows.Forms.Application.Exit();
                return;
            }

            // The Guardian handler starts only if the log handler started; either failure exits
            // without the restart request used for the Chromium failure.
            ok = LogHandler.Instance.Start();
            if (ok)
            {
                _log.Info("Starting Guardian handler");
                ok = GuardianHandler.Instance.Start();
            }
            if (!ok)
            {
                _log.Error("Failed to intialize a critcial step. Can´t recover from this. Stopping player");
                System.Windows.Forms.Application.Exit();
                return;
            }

            // Restored by Stop when the player shuts down.
            AudioUtils.SaveAudioState();
            _log.Info("Starting player main form");

            // Removed again in Stop; events are passed to the form through Instance_Changed.
            EventHub.Instance.Changed += Instance_Changed;

            //Add url player
            urlPlayer = new UrlPlayer(_form);

            // A foreground thread joined at once, so Start waits here until the address is
            // resolved or all 10 attempts are spent.
            Thread remotingWarmupThread = new Thread(WarmupRemotingAddress) { IsBackground = false };
            remotingWarmupThread.Start();
            remotingWarmupThread.Join();

            // Blocks until the form closes, so Start returns only then.
            System.Windows.Forms.Application.Run(_form);
        }

        /// <summary>
        /// Builds CefSettings in layers: fixed values and switches first, then
        /// CustomBrowserSwitches, then customArguments.json, and each later layer overwrites keys
        /// set by an earlier one. It returns the result of Cef.Initialize, and false sends Start
        /// into its restart path.
        /// </summary>
        private bool InitializeChromium(int remoteDebugPort, LogSeverity logLevel)
        {
            CefSettings settings = new CefSettings();


            // GetFullPath resolves against the current directory, not the executable's folder; the
            // diagnostics below log both so a mismatch shows up.
            settings.BrowserSubprocessPath = Path.GetFullPath("WinPlayer.subprocess.exe");

            settings.MultiThreadedMessageLoop = true;
            settings.WindowlessRenderingEnabled = false;
            settings.UserAgent = PlayerConfiguration.Instance.UserAgent;
            settings.LogSeverity = logLevel;
            settings.LogFile = Path.Combine(PlayerConfiguration.Instance.PlayerSettings.LogsStorage, "cef.log");
            settings.CachePath = PlayerConfiguration.Instance.PlayerSettings.CacheStorage;
            settings.PersistSessionCookies = true;
            settings.RootCachePath = PlayerConfiguration.Instance.PlayerSettings.CacheStorage;
            settings.Locale = CultureInfo.CurrentCulture.Name;
            settings.RemoteDebuggingPort = remoteDebugPort;
            _log.Info("Remoting port is " + settings.RemoteDebuggingPort);

            settings.CefCommandLineArgs.Add("remote-allow-origins", string.Format("http://localhost:{0}", settings.RemoteDebuggingPort));

            // The switch name comes from the IFrameMode setting and always gets the value "1".
            settings.CefCommandLineArgs.Add(PlayerConfiguration.Instance.PlayerSettings.Settings.IFrameMode, "1");

            settings.CefCommandLineArgs.Add("autoplay-policy", "no-user-gesture-required");

            settings.CefCommandLineArgs.Add("allow-running-insecure-content", "1");

            settings.CefCommandLineArgs.Add("disable-features", "RendererCodeIntegrity");

            settings.CefCommandLineArgs.Add("disable-web-security", "1");

            settings.CefCommandLineArgs.Add("allow-insecure-localhost", "1");

            settings.CefCommandLineArgs.Add("disable-frame-embedding-restrictions", "1");

            // Semicolon-separated entries; a leading "--" is dropped, and the text after the first
            // "=" is the value, otherwise "1". For example "--disable-gpu;lang=sv" gives
            // disable-gpu=1 and lang=sv, and "a=b=c" gives a=b=c with key a. Keys already present
            // are overwritten, and a failing entry is logged and skipped.
            if (!string.IsNullOrEmpty(PlayerConfiguration.Instance.PlayerSettings.Settings.CustomBrowserSwitches))
            {
                string[] switches = PlayerConfiguration.Instance.PlayerSettings.Settings.CustomBrowserSwitches.Split(";".ToCharArray());
                foreach (string browserSwitch in switches)
                {
                    try
                    {
                        string key = browserSwitch;
                        string value = "1";
                        if (key.StartsWith("--")){
                            key = key.Substring(2);
                        }
                        if (key.Contains("="))
                        {
                            var splitParts = key.Split("=".ToCharArray(), 2);
                            key = splitParts[0];
                            value = splitParts[1];
                        }
                        if (settings.CefCommandLineArgs.ContainsKey(key))
                        {
                            settings.CefCommandLineArgs[key] = value;
                            continue;
                        }

                        settings.CefCommandLineArgs.Add(key, value);
                    }catch (Exception ex)
                    {
                        _log.Info("Failed to apply command line " + browserSwitch, ex);
                    }
                    
                }
            }

            // Entries in this JSON object of string pairs are applied last, so they win over every
            // switch set above.
            var customSetingsFile = Path.Combine(PlayerConfiguration.Instance.PlayerSettings.FileStorage, "customArguments.json");
            if (File.Exists(customSetingsFile))
            {
                try
                {
                    // A file holding just null gives a null dictionary; reading Keys then throws,
                    // and the catch logs it and applies nothing more.
                    var objectDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(customSetingsFile));
                    foreach (var key in objectDictionary.Keys)
                    {
                        if (settings.CefCommandLineArgs.ContainsKey(key))
                        {
                            settings.CefCommandLineArgs[key] = objectDictionary[key];
                        }
                        else
                        {
                            settings.CefCommandLineArgs.Add(key, objectDictionary[key]);
                        }
                    }
                }catch(Exception ex)
                {
                    _log.Warn("Failed to parse and use customArguments.json Will not use any custom arguments", ex);
                }
            }
            else
            {
                try
                {
                    // A missing file is created as an empty JSON object, so this start uses no
                    // extra arguments.
                    Dictionary<string, string> defaultValues = new Dictionary<string, string>();

                    File.WriteAllText(customSetingsFile, JsonConvert.SerializeObject(defaultValues));
                }catch(Exception ex)
                {
                    _log.Warn("Failed to create default customArguments.json file.", ex);
                }
            }

            // The folder schemes for content, player and media files.
            foreach (string scheme in new[] { "media", "player" })
            {
                // Each scheme gets its own handler factory instance.
                settings.RegisterScheme(new CefCustomScheme { SchemeName = scheme, SchemeHandlerFactory = new WinPlayerXFolderSchemeHandlerFactory() });
            }

            // Chromium is not shut down automatically on exit, because StopCef does it explicitly;
            // subprocesses are told to end if this process disappears.
            CefSharpSettings.ShutdownOnExit = false;
            CefSharpSettings.SubprocessExitIfParentProcessClosed = true;
            CefSharpSettings.WcfEnabled = false;

            // Called before Cef.Initialize and paired with the Cef.WaitForBrowsersToClose call in
            // StopCef.
            Cef.EnableWaitForBrowsersToClose();

            // Logged before Initialize, so the log shows which paths and files were present even
            // when startup fails.
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string currentDirectory = Environment.CurrentDirectory;
            string executablePath = Application.ExecutablePath;
            string browserSubprocessPath = settings.BrowserSubprocessPath;
            string libcefPath = Path.Combine(baseDirectory, "libcef.dll");
            string localStatePath = Path.Combine(baseDirectory, "Local State");

            _log.Info("CEF startup diagnostics begin");
            _log.Info("ExecutablePath=" + executablePath);
            _log.Info("BaseDirectory=" + baseDirectory);
            _log.Info("CurrentDirectory=" + currentDirectory);
            _log.Info("Is64BitProcess=" + Environment.Is64BitProcess);
            _log.Info("BrowserSubprocessPath=" + browserSubprocessPath);
            _log.Info("BrowserSubprocessExists=" + File.Exists(browserSubprocessPath));
            _log.Info("libcefPath=" + libcefPath);
            _log.Info("libcefExists=" + File.Exists(libcefPath));
            _log.Info("CachePath=" + settings.CachePath);
            _log.Info("RootCachePath=" + settings.RootCachePath);
            _log.Info("RemoteDebuggingPort=" + settings.RemoteDebuggingPort);
            _log.Info("LocalStateFileExists=" + File.Exists(localStatePath));
            _log.Info("CEF startup diagnostics end");

            _log.Info("Starting Chromium browser");

            bool ok = Cef.Initialize(settings);
            _log.Info("Cef.Initialize returned " + ok);
            if (!ok)
            {
                // The exit code is logged only on failure, for diagnosis.
                _log.Warn("Cef.GetExitCode() returned " + Cef.GetExitCode());
            }
            
            return ok;
        }

        private void SetSupportedTlsVersions()
        {
            // Overwrites the process-wide protocol set rather than adding to it.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        internal string GetStartUrl()
        {
            
            return PlayerConfiguration.Instance.PlayerSettings.PlayerUrl;
        }

        /// <summary>
        /// Deletes every top-level entry in the cache folder except one named Local Storage,
        /// compared case-insensitively. The entries are copied into a list first so deletion does
        /// not disturb the enumeration. Any exception ends the rest of the loop without a message.
        /// </summary>
        private void ClearCache()
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(PlayerConfiguration.Instance.PlayerSettings.CacheStorage);
                foreach (var file in new List<FileSystemInfo>(di.EnumerateFileSystemInfos()))
                {
                    if (!file.Name.Equals("Local Storage", StringComparison.CurrentCultureIgnoreCase))
                    {
                        Files.DeleteFileSystemInfo(file, false);
                    }
                }
                    
            }
            catch { }

        }

        /// <summary>
        /// Three steps each have their own try so one failing does not skip the next. A failure
        /// while deleting one incognito folder does stop the remaining ones.
        /// </summary>
        private void ClearTemp()
        {
            try
            {
                Files.DeleteFileSystemInfo(new DirectoryInfo(PlayerConfiguration.Instance.PlayerSettings.TempStorage), true);
            }
            catch { }

            try
            {
                var dirs = Directory.GetDirectories(PlayerConfiguration.Instance.PlayerSettings.CacheStorage, "browser_incognito_*");
                foreach (var incognitoDir in dirs)
                {
                    Directory.Delete(incognitoDir, true);
                }
            }
            catch
            {
            }

            CleanTmp();
        }

        /// <summary>
        /// Removes *.tmp files from the top level of the media folder only, since GetFiles does not
        /// recurse; the first failure stops the loop and is logged once.
        /// </summary>
        public void CleanTmp()
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(PlayerConfiguration.Instance.PlayerSettings.MediaStorage);
                foreach (var file in di.GetFiles("*.tmp"))
                {
                    file.Delete();
                    _log.Debug("Delete file " + file.FullName);
                }
            }
            catch (Exception ex)
            {
                _log.Warn("Failed to delete tmp file with error ", ex);
            }
        }



        /// <summary>
        /// Runs on whatever thread raised the EventHub event and forwards the change to the form.
        /// </summary>
        private void Instance_Changed(object sender, CHANGE_EVENTS e)
        {
            if (_form != null)
            {
                _form.Changed(e);
            }
        }

        internal void StopAllUrls()
        {
            if (urlPlayer != null)
            {
                urlPlayer.StopAll();
            }
        }

        private void Intance_cefBrowserEvent(CefMessage message)
        {
            Quit();
        }

        public void Quit()
        {
            // Off the UI thread, Shutdown is marshalled through Invoke; a disposed form or one
            // without a handle makes Quit return without doing anything.
            if (_form != null && _form.InvokeRequired)
            {
                if (_form.IsDisposed)
                    return;

                if (!_form.IsHandleCreated)
                    return;

                try
                {
                    _form.Invoke(new System.Action(Shutdown));
                }
                catch
                {
                    // When Invoke throws, Shutdown runs on the calling thread instead.
                    Shutdown();
                }
            }
            else
            {
                Shutdown();
            }
        }

        /// <summary>
        /// Player services stop before the form does.
        /// </summary>
        private void Shutdown()
        {
            Stop();
            _form.Stop();
        }

        /// <summary>
        /// Order: audio restore, Guardian, activity manager, event unsubscription, log handler,
        /// then the log4net event handlers. Chromium is not touched here; StopCef handles it.
        /// </summary>
        public void Stop()
        {
            AudioUtils.RestoreAudioState();

            GuardianHandler.Instance.Stop();

            ActivityManager.Instance.Stop();

            EventHub.Instance.Changed -= Instance_Changed;

            LogHandler.Instance.Stop();

            // The repository may not be a Hierarchy, and then the cast gives null. Any failure
            // here is ignored.
            try
            {
                var h = LogManager.GetRepository() as Hierarchy;
                h.ConfigurationChanged -= Hierarchy_ConfigurationChanged;
                h.ConfigurationReset -= Hierarchy_ConfigurationReset;
            }
            catch
            {
            }
        }

        /// <summary>
        /// This always returns true, even when a step throws, so logger problems never stop the
        /// player.
        /// </summary>
        private bool InitLogger()
        {
            try
            {
                DirectoryInfo logDirectory = new DirectoryInfo(PlayerConfiguration.Instance.PlayerSettings.LogsStorage);

                if (!logDirectory.Exists)
                {
                    logDirectory.Create();

                    // Access is widened only when this call creates the folder.
                    Files.AllowAllUsersAccess(logDirectory);
                }

                FileInfo file = new FileInfo(Path.Combine(logDirectory.FullName, "log.config"));

                // The [LOG_DIR] and [LOG_LEVEL] placeholders in the template are filled in before
                // log4net reads the file, which is rewritten on every start.
                var log = Resources.log;
                log = log.Replace("[LOG_DIR]", logDirectory.FullName);
                log = log.Replace("[LOG_LEVEL]", PlayerConfiguration.Instance.PlayerSettings.FileLogLevel);
                File.WriteAllText(file.FullName, log);

                XmlConfigurator.Configure(file);

                try
                {
                    // The cast yields null when the repository is not a Hierarchy; the resulting
                    // exception is swallowed and the handlers are not attached.
                    var h = LogManager.GetRepository() as Hierarchy;
                    h.ConfigurationChanged += Hierarchy_ConfigurationChanged;
                    h.ConfigurationReset += Hierarchy_ConfigurationReset;
                }
                catch
                {
                }
            }
            catch (Exception)
            {
            }

            return true;
        }

        /// <summary>
        /// Does nothing unless CEF is initialized. The watchdog starts before the wait, and the
        /// wait uses the same 5000 ms limit. So when the browsers take the full wait, the watchdog
        /// reaches its deadline at about the same time and ShutdownWithoutChecks has almost no time
        /// left.
        /// </summary>
        public void StopCef()
        {
            if (Cef.IsInitialized != true)
            {
                return;
            }
            
            // Set before the watchdog starts so it sees the pending shutdown, and cleared only
            // after CEF shutdown completes.
            runWaitThread = true;
            Thread thread = new Thread(WaitForExit)
            {
                IsBackground = true,
                Name = "CEF shutdown watchdog"
            };
            thread.Start();

            try
            {
                WinPlayerLogManager.DisableBrowserLogging();
                _log.Info("Waiting for Chromium browser instances to close");
                Cef.WaitForBrowsersToClose(CefShutdownWatchdogTimeoutMilliseconds);
                // Browsers still counted after the wait count as a failure, which goes to the
                // catch and a forced exit.
                var browserCount = BrowserRefCounter.Instance.Count;
                if (browserCount != 0)
                {
                    throw new InvalidOperationException("CEF still has " + browserCount + " browser instance(s) after the shutdown wait.");
                }
                _log.Info("Chromium browser instances closed; starting graceful native CEF shutdown");
                Cef.ShutdownWithoutChecks();
                _log.Info("CEF shutdown completed");
                runWaitThread = false;
            }
            catch (Exception e)
            {
                _log.Error("CEF shutdown failed unexpectedly. Forcing process exit.", e);
                // Exits with code 0 even on this failure path.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Polls every 50 ms. For example, if runWaitThread is cleared at 1200 ms, the loop ends by
        /// about 1250 ms and the process keeps running; if it is still set at 5000 ms, the process
        /// exits.
        /// </summary>
        private void WaitForExit()
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (runWaitThread && watch.ElapsedMilliseconds < CefShutdownWatchdogTimeoutMilliseconds)
            {
                System.Threading.Thread.Sleep(50);
            }
            if (runWaitThread)
            {
                try
                {
                    _log.Warn("CEF shutdown did not complete within timeout. Forcing process exit.");
                }
                catch
                {
                }
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Returns true at once once a player exists. Otherwise it tries customVLCPath, then the
        /// fixed default install folder, and in each case only when libvlccore.dll is there. Any
        /// exception, including one from the VlcPlayer constructor, is swallowed and gives false,
        /// so the next call tries again.
        /// </summary>
        public bool CheckVlcPlayer()
        {
            if (vlcPlayer != null)
            {
                return true;
            }
            try
            {
                // An empty setting or an error while checking the file makes the custom path
                // unusable.
                bool usableCustomPath = !string.IsNullOrEmpty(PlayerConfiguration.Instance.PlayerSettings.Settings.customVLCPath);
                if (usableCustomPath)
                {
                    try
                    {
                        usableCustomPath = File.Exists(Path.Combine(PlayerConfiguration.Instance.PlayerSettings.Settings.customVLCPath, "libvlccore.dll"));
                    }
                    catch
                    {
                        usableCustomPath = false;
                    }
                }

                if (usableCustomPath)
                {
                    vlcPlayer = new VlcPlayer(_form, new DirectoryInfo(PlayerConfiguration.Instance.PlayerSettings.Settings.customVLCPath));
                }
                else
                {
                    // Also logged when customVLCPath is simply empty.
                    _log.Debug("Failed to find VLC in custom path " + PlayerConfiguration.Instance.PlayerSettings.Settings.customVLCPath);

                    DirectoryInfo vlcPath = new DirectoryInfo(@"c:\program files\VideoLAN\VLC");
                    if (File.Exists(Path.Combine(vlcPath.FullName, "libvlccore.dll")))
                    {
                        _log.Info("Found VLC in default installation PATH " + vlcPath.FullName);
                        vlcPlayer = new VlcPlayer(_form, vlcPath);
                    }
                    else
                    {
                        // The ?? "" avoids passing null to Path.Combine, which would throw.
                        _log.Warn("Path to VLC is not correct. Can´t run VLC from path " + Path.Combine(PlayerConfiguration.Instance.PlayerSettings.Settings.customVLCPath ?? "", "libvlccore.dll"));
                        _log.Warn("Found no VLC in default folder. Check if VLC is installed on computer and make sure to set customVLCPath correct if needed,");
                    }
                }


            }
            catch
            {

            }
            
            return vlcPlayer != null;

        }
        
        private void Hierarchy_ConfigurationReset(object sender, EventArgs e)
        {
            _log.Info("Logger configuration reset");
        }



        /// <summary>
        /// Each video call below first makes sure a VlcPlayer exists, which may create one even for
        /// a stop or pause, and returns false when none can be made.
        /// </summary>
        internal bool PlayVideo(dynamic dataObject)
        {
            if (CheckVlcPlayer())
            {
                return vlcPlayer.PlayVideo(dataObject);
            }
            return false;
                }

        internal bool StopVideo(dynamic dataObject)
        {
            if (CheckVlcPlayer())
            {
                return vlcPlayer.StopVideo(dataObject);
            }
            return false;
                }

        internal bool PauseVideo(dynamic dataObject)
        {
            if (CheckVlcPlayer())
            {
                return vlcPlayer.PauseVideo(dataObject);
            }
            return false;
                }

        /// <summary>
        /// Returns whatever the VLC player returns, or a boxed false when none is available.
        /// </summary>
        internal dynamic StopVideoLayer(dynamic dataObject)
        {
            if (CheckVlcPlayer())
            {
                return vlcPlayer.StopVideoLayer(dataObject);
            }
            return false;
        }

        internal bool PrepareVideo(dynamic dataObject)
        {
            if (CheckVlcPlayer())
            {
                return vlcPlayer.PrepareVideo(dataObject);
            }
            return false;
            
        }

        /// <summary>
        /// Returns true even when no VLC player is available.
        /// </summary>
        internal bool StopAllVideos()
        {
            if (CheckVlcPlayer())
            {
                vlcPlayer.StopAll();
            }

            return true;
        }

        private void Hierarchy_ConfigurationChanged(object sender, EventArgs e)
        {

            _log.Info("Logger configuration changed");
        }

        /// <summary>
        /// Always returns true, even without a form; a string ColorTranslator.FromHtml cannot parse
        /// throws to the caller.
        /// </summary>
        public bool SetScreenBackground(string color)
        {
            if (_form != null)
            {
                // Alpha is forced to 255, for example "#336699" gives the opaque color with red
                // 51, green 102 and blue 153.
                var backColor = System.Drawing.Color.FromArgb(255, System.Drawing.ColorTranslator.FromHtml(color));
                if (_form.InvokeRequired)
                {
                    _form.Invoke(new System.Action(() => _form.BackColor = backColor));
                }
                else
                {
                    _form.BackColor = backColor;
                }
            }
            
            return true;
        }

        internal void PrepareUrl(dynamic dataObject)
        {
            if (urlPlayer != null)
            {
                urlPlayer.PrepareUrl(dataObject);
            }
        }

        /// <summary>
        /// Always returns true. Invoke is used even on the UI thread, where it runs synchronously,
        /// and any exception from it or SetSize is swallowed.
        /// </summary>
        public bool Resize(int x, int y, int w, int h)
        {
            if (_form == null || _form.IsDisposed || !_form.IsHandleCreated)
            {
                return true;
            }

            try
            {
                _form.Invoke(new System.Action<int, int, int, int>(SetSize), x, y, w, h);
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Expects to run on the UI thread; suspending layout groups the four position and size
        /// changes.
        /// </summary>
        public void SetSize(int x, int y, int w, int h)
        {
            _form.SuspendLayout();
            _form.Left = x;
            _form.Top = y;
            _form.Width = w;
            _form.Height = h;
            _form.ResumeLayout();
        }

        internal void PlayUrl(dynamic dataObject)
        {
            if (urlPlayer != null)
            {
                urlPlayer.PlayUrl(dataObject);
            }
        }

        /// <summary>
        /// Formats "(left,top),(width,height)", for example "(0,0),(1920,1080)"; gives an empty
        /// string when there is no form.
        /// </summary>
        public string GetFormInfo()
        {
            StringBuilder sb = new StringBuilder();

            if (_form != null)
            {
                sb.Append("(" + _form.Left + "," + _form.Top + "),(" + _form.Width + "," + _form.Height + ")");
            }


            return sb.ToString();
        }

        /// <summary>
        /// Same format as GetFormInfo for the form's Browser, followed by its Dock value; empty
        /// when the form or Browser is missing.
        /// </summary>
        public string GetBrowserInfo()
        {
            StringBuilder sb = new StringBuilder();

            if (_form != null)
            {
                if (_form.Browser != null)
                {
                    sb.Append("(" + _form.Browser.Left + "," + _form.Browser.Top + "),(" + _form.Browser.Width + "," + _form.Browser.Height + ")");
                    sb.Append(" DOCK = " + _form.Browser.Dock);
                }
                
            }
            return sb.ToString();
        }

        internal void StopUrl(dynamic dataObject)
        {
            if (urlPlayer != null)
            {
                urlPlayer.StopUrl(dataObject);
            }
        }

        public void ValidateSize()
        {
            if (_form != null)
            {
                _form.ValidateSize();
            }
        }

        internal void StopUrlLayer(dynamic dataObject)
        {
            if (urlPlayer != null)
            {
                urlPlayer.StopUrlLayer(dataObject);
            }
        }

        public void SendKey(string key)
        {
            if (_form != null)
            {
                _form.SendKey(key);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread so the caller is not held for the 40 ms pause between
        /// MoveMouse(0, 10) and MoveMouse(0, 0).
        /// </summary>
        public void SimulateMouseMove()
        {
            System.Threading.ThreadPool.QueueUserWorkItem(InternalMoveMouse);

            
        }

        private void InternalMoveMouse(object state)
        {
            if (_form != null)
            {
                _form.MoveMouse(0, 10);
                System.Threading.Thread.Sleep(40);
                _form.MoveMouse(0, 0);
            }
        }
    }
}
