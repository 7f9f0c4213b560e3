/*
 * Drives the player process. Start first passes the arguments to the CEF runtime, and the main
 * process then loads configuration, builds the main form, writes and loads a log4net config file,
 * and starts the log, Guardian and optional WCF handlers. It then subscribes to change events and
 * runs the form's message loop; a CEF subprocess skips all of that and only sets up the browser.
 * Shutdown comes from a CEF SHUTDOWN message or from Quit and is moved onto the form's thread. It
 * stops the form, then Stop tears down the browser and undoes what Start subscribed. The remaining
 * public methods are remote-control entry points that forward to the form.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using log4net;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using Valvavel.PlayerContracts;
using Valvavel.PlayerContracts.Configuration;
using Valvavel.Utils.Logger;
using Valvavel.Utils.Tools;
using Valvavel.WinPlayer.Contracts;
using Valvavel.WinPlayer.Handlers;
using Valvavel.WinPlayer.Logger;
using Valvavel.WinPlayer.Properties;
using Valvavel.WinPlayer.Utils;
using WinPlayer;

namespace Valvavel.WinPlayer
{
    public class WinPlayer : IApplication
    {
        /// <summary>
        /// Stays null in a CEF subprocess and until Start creates it; most members check for null
        /// before using it.
        /// </summary>
        private MainForm _form;

        private readonly ILog _log =
            WinPlayerLogManager.GetLogger(typeof (WinPlayer));

        public WinPlayer()
        {
            // Sets process-wide Json.NET defaults, so every JsonConvert call without its own
            // settings writes dates in ISO format and handles them as UTC.
            JsonConvert.DefaultSettings = () =>
                new JsonSerializerSettings
                {
                    DateFormatHandling = DateFormatHandling.IsoDateFormat,
                    DateTimeZoneHandling = DateTimeZoneHandling.Utc
                };
        }

        public void Start(string[] args)
        {
            // Starts as true so that a subprocess, which skips the setup block, goes straight on
            // to SetupBrowser.
            var result = true;

            // IsSubProcess is read only after Init has received the command-line arguments.
            CefRuntimeHandler.Intance.Init(args);

            if (!CefRuntimeHandler.Intance.IsSubProcess)
            {
                var config = PlayerConfiguration.Instance;

                // Configuration that is already loaded is kept and not initialised again from
                // args.
                if (!config.Loaded)
                    config.Init(args);

                _form = new MainForm();

                // The return value is not checked; InitLogger returns true even when configuring
                // the logger fails.
                InitLogger();

                _log.Info("Logger initialized");

                _log.Info("Starting Valvavel Player " +
                          PlayerConfiguration.Instance.Version);

                // Each later step runs only if every earlier one succeeded; the first failure
                // skips the rest and ends in the exit below.
                result = LogHandler.Instance.Start();

                if (result)
                {
                    _log.Info("Starting Guardian handler");
                    result = GuardianHandler.Instance.Start();
                }

                if(result)
                {
                    // Runs only after the Guardian handler has started, and before WCF starts.
                    ClearCacheAndTemp();
                }

                if (result)
                {
                    _log.Info("Starting WCF handler");
                    PlayerConfiguration.Instance.Application = this;

                    if (PlayerConfiguration.Instance.PlayerSettings.UseWCF)
                    {
                        // The WCF Changed subscription is added even when Start returns false.
                        result = WCFHandler.Instance.Start(this);
                        
                        WCFHandler.Instance.Changed +=
                            Instance_Changed;
                    }

                    // This subscription happens whether or not WCF is used, and Stop removes it
                    // in both cases.
                    EventHub.Instance.Changed +=
                        Instance_Changed;

                    // Any message from the CEF runtime leads to Quit.
                    CefRuntimeHandler.Intance.cefBrowserEvent += Intance_cefBrowserEvent;
                }
            }

            if (!result)
            {
                _log.Error(
                    "Failed to intialize a critcial step. Can´t recover from this. Stopping player");
                // Application.Exit does not return early by itself, so the method returns here
                // before the browser setup below.
                Application.Exit();
                return;
            }

            _log.Info("Starting webkit browser");
            // Runs in both the main process and a subprocess.
            result = CefRuntimeHandler.Intance.SetupBrowser(this);

            // A subprocess ignores a failed setup; because it also skips the block below, Start
            // just returns.
            if (!result && !CefRuntimeHandler.Intance.IsSubProcess)
            {
                _log.Warn(
                    "Failed to start webkit browser. Send Restart command to Guardian");
                // Waits 10 000 ms (10 s) before sending the restart request to Guardian and
                // exiting.
                Thread.Sleep(10000);
                GuardianHandler.Instance.RestartPlayer();
                Application.Exit();
                return;
            }
            
            if (!CefRuntimeHandler.Intance.IsSubProcess)
            {
                // The saved audio state is restored in Stop.
                AudioUtils.SaveAudioState();

                _log.Info("Starting player main form");
                // Blocks until the form closes or Application.Exit is called, for example from
                // Shutdown.
                Application.Run(_form);
            }
        }

        /// <summary>
        /// Called once per start, when result is still true after the Guardian handler has started;
        /// the cache directory is handled before the temp directory, and each gets true as the
        /// second argument.
        /// </summary>
        private void ClearCacheAndTemp()
        {
            var cacheDirectory =
                new DirectoryInfo(
                    PlayerConfiguration.Instance.PlayerSettings.CacheStorage);

            Files.DeleteFileSystemInfo(cacheDirectory, true);

            var tempDirectory =
                new DirectoryInfo(
                    PlayerConfiguration.Instance.PlayerSettings.TempStorage);

            Files.DeleteFileSystemInfo(tempDirectory, true);
        }

        /// <summary>
        /// Does nothing while _form is null. With WCF enabled, the change is queued to the thread
        /// pool so the raising thread returns at once; otherwise _form.Changed runs synchronously
        /// on the raising thread.
        /// </summary>
        private void Instance_Changed(object sender, CHANGE_EVENTS e)
        {
            if (_form != null)
            {
                if (PlayerConfiguration.Instance.PlayerSettings.UseWCF)
                {
                    ThreadPool.QueueUserWorkItem(o =>
                    {
                        _form.Changed(e);
                    });
                }
                else
                    _form.Changed(e);
            }
        }

        /// <summary>
        /// Every CefMessage value triggers Quit.
        /// </summary>
        private void Intance_cefBrowserEvent(Events.CefMessage message)
        {
            Quit();
        }

        /// <summary>
        /// From another thread, Invoke runs Shutdown on the form's thread and blocks until it
        /// finishes; on the form's thread, Shutdown runs directly.
        /// </summary>
        public void Quit()
        {
            if (_form != null && _form.InvokeRequired)
                _form.Invoke(new Action(Shutdown));
            else
                Shutdown();
        }

        /// <summary>
        /// The form stops before the handlers, and Application.Exit then ends the Application.Run
        /// loop in Start.
        /// </summary>
        private void Shutdown()
        {
            _form.Stop();

            Stop();

            Application.Exit();
        }

        public void Stop()
        {
            // Browser teardown runs in every process; the steps in the block below run only in the
            // main process.
            CefRuntimeHandler.Intance.TearDownBrowser();

            if (!CefRuntimeHandler.Intance.IsSubProcess)
            {
                AudioUtils.RestoreAudioState();

                CefRuntimeHandler.Intance.cefBrowserEvent -= Intance_cefBrowserEvent;

                GuardianHandler.Instance.Stop();

                // Unsubscribing mirrors Start: EventHub is removed in both branches, while WCF is
                // unsubscribed and stopped only when it is in use.
                if (PlayerConfiguration.Instance.PlayerSettings.UseWCF)
                {
                    WCFHandler.Instance.Changed -= Instance_Changed;
                    EventHub.Instance.Changed -= Instance_Changed;
                    WCFHandler.Instance.Stop();
                }
                else
                {
                    EventHub.Instance.Changed -= Instance_Changed;
                }
            }

            // The log handler stops after the Guardian and WCF handlers.
            LogHandler.Instance.Stop();

            // Removes the handlers that InitLogger added. Any exception is swallowed, including
            // the NullReferenceException that follows when the repository is not a Hierarchy.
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
        /// Builds a log4net config from the embedded template, writes it to log.config in the logs
        /// directory and configures log4net from that file. Any exception is swallowed, and the
        /// method returns true either way.
        /// </summary>
        private bool InitLogger()
        {
            try
            {
                FileInfo file = null;

                DirectoryInfo logDirectory = null;

                logDirectory =
                    new DirectoryInfo(PlayerConfiguration.Instance.PlayerSettings.LogsStorage);

                // Only a newly created directory gets access for all users; an existing one is
                // left unchanged.
                if (!logDirectory.Exists)
                {
                    logDirectory.Create();

                    Files.AllowAllUsersAccess(logDirectory);
                }

                file = new FileInfo(Path.Combine(logDirectory.FullName, "log.config"));

                // The file is written fresh on every start.
                if (file.Exists)
                {
                    File.Delete(file.FullName);
                }

                var log = Resources.log;

                // Replace changes every occurrence; with a LogsStorage of C:\Logs, each [LOG_DIR]
                // becomes the full path of that directory.
                log = log.Replace("[LOG_DIR]", logDirectory.FullName);

                // FileLogLevel is inserted as plain text in place of each [LOG_LEVEL].
                log = log.Replace("[LOG_LEVEL]", PlayerConfiguration.Instance.PlayerSettings.FileLogLevel);
                
                var fstream = file.Create();

                // Closing the writer flushes the text and closes the underlying stream, so log4net
                // reads complete contents below; the second Close has no further effect.
                var sw = new StreamWriter(fstream);
                sw.Write(log);
                sw.Close();
                fstream.Close();

                sw = null;
                fstream = null;

                // Configuration loads from the file on disk, which is why the file is written and
                // closed first.
                log4net.Config.XmlConfigurator.Configure(file);

                try
                {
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

        private void Hierarchy_ConfigurationReset(object sender, EventArgs e)
        {
            _log.Info("Logger configuration reset");
        }

        private void Hierarchy_ConfigurationChanged(object sender, EventArgs e)
        {
            _log.Info("Logger configuration changed");
        }

        /// <summary>
        /// ColorTranslator.FromHtml accepts HTML colour strings such as "#000000" (black) or named
        /// colours, and throws on strings it can't parse. The method returns true whenever it
        /// doesn't throw, even when _form is null.
        /// </summary>
        public bool SetScreenBackground(string color)
        {
            if (_form != null && _form.InvokeRequired)
                _form.Invoke(new Action(() => _form.BackColor = ColorTranslator.FromHtml(color)));
            else if (_form != null)
                _form.BackColor = ColorTranslator.FromHtml(color);

            return true;
        }

        /// <summary>
        /// Uses Invoke without checking InvokeRequired; a call from the form's thread then runs
        /// SetSize directly. For example, Resize(0, 0, 1920, 1080) puts the form at the origin with
        /// a size of 1920×1080.
        /// </summary>
        public bool Resize(int x, int y, int w, int h)
        {
            if (_form != null)
                _form.Invoke(new Action<int, int, int, int>(SetSize), x, y, w, h);
            return true;
        }

        /// <summary>
        /// Needs a non-null _form and the form's thread. Suspending layout lets the four property
        /// changes share one layout pass.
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

        /// <summary>
        /// Returns a string such as "(0,0),(1920,1080)" for left, top, width and height, or an
        /// empty string when there is no form; it reads the values without marshalling to the
        /// form's thread.
        /// </summary>
        public string GetFormInfo()
        {
            var info = new StringBuilder();

            if (_form != null)
            {
                info.Append("(" + _form.Left + "," + _form.Top + "),(" + _form.Width + "," + _form.Height + ")");
            }

            return info.ToString();
        }

        /// <summary>
        /// Gets the browser info. WCF interface
        /// </summary>
        /// <returns>A concated string</returns>
        public string GetBrowserInfo()
        {
            // Uses the same format as GetFormInfo and adds " DOCK = " followed by the browser's
            // Dock value; it returns an empty string when the form or the browser is null.
            var info = new StringBuilder();

            if (_form != null && _form.Browser != null)
            {
                info.Append("(" + _form.Browser.Left + "," + _form.Browser.Top + "),(" + _form.Browser.Width + "," +
                                _form.Browser.Height + ")");

                info.Append(" DOCK = " + _form.Browser.Dock);
            }

            return info.ToString();
        }

        /// <summary>
        /// Validates the size. WCF interface
        /// </summary>
        public void ValidateSize()
        {
            if (_form != null)
            {
                _form.ValidateSize();
            }
        }

        /// <summary>
        /// Sends the key. WCF interface.
        /// </summary>
        /// <param name="key">The key.</param>
        public void SendKey(string key)
        {
            if (_form != null)
            {
                _form.SendKey(key);
            }
        }

        /// <summary>
        /// Simulates the mouse move. WCF interface
        /// </summary>
        public void SimulateMouseMove()
        {
            // Queued to the thread pool, so the caller returns without waiting out the 40 ms
            // pause.
            ThreadPool.QueueUserWorkItem(InternalMoveMouse);
        }

        /// <summary>
        /// Runs on a pool thread: it calls MoveMouse with (0, 10), then calls it again with (0, 0)
        /// after 40 ms.
        /// </summary>
        private void InternalMoveMouse(object state)
        {
            if (_form != null)
            {
                _form.MoveMouse(0, 10);

                Thread.Sleep(40);

                _form.MoveMouse(0, 0);
            }
        }


        /// <summary>
        /// Forwards straight to the form from the calling thread, with no null check.
        /// </summary>
        public void SetDisplayState(bool state)
        {
            _form.SetDisplayState(state);
        }
    }
}
