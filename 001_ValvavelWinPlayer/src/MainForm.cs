/*
 * The player's window: a borderless form at the player's bounds holding the main browser, which
 * opens the start page through the player's handlers. Video and url layers are added on top of it
 * at absolute positions. It applies the settings events, runs scripts in the main page and tells
 * the page of inactivity triggers, downloads and display changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using log4net;
using Valvavel.PlayerContracts;
using Valvavel.PlayerContracts.Configuration;
using Valvavel.WinPlayer.Events;
using Valvavel.WinPlayer.Handlers;
using Valvavel.WinPlayer.JObjects;
using Valvavel.WinPlayer.Logger;
using Valvavel.WinPlayer.Managers;
using Valvavel.WinPlayer.Url;
using Valvavel.WinPlayer.Utils;

namespace Valvavel.WinPlayer
{
    public class MainForm : Form
    {
        private static readonly ILog _log = WinPlayerLogManager.GetLogger(typeof(MainForm));

        /// <summary>
        /// The url layers' browsers, disposed with the form when the player stops.
        /// </summary>
        private readonly HashSet<UrlControl> embeddedBrowsers = new HashSet<UrlControl>();

        public ChromiumWebBrowser Browser { get; private set; }

        public MainForm()
        {
            Settings settings = PlayerConfiguration.Instance.PlayerSettings.Settings;
            Text = PlayerConfiguration.Application_Name;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Bounds = settings.PlayerBounds;
            TopMost = settings.TopMost;
            SetBackground();
            if (!settings.showMouse)
            {
                Cursor.Hide();
            }

            Browser = new ChromiumWebBrowser(PlayerConfiguration.Instance.PlayerSettings.StartUrl)
            {
                Dock = DockStyle.Fill,
                RequestHandler = new RequestHandler(),
                LifeSpanHandler = new LifeSpanHandler(),
                JsDialogHandler = new JsDialogHandler(),
                MenuHandler = new MenuHandler(),
                KeyboardHandler = new KeyboardHandler(),
                LoadHandler = new LoadHandler(),
                DisplayHandler = new DisplayHandler(),
                DownloadHandler = new DownloadHandler()
            };
            Browser.FrameLoadEnd += Browser_FrameLoadEnd;
            Controls.Add(Browser);
            WinPlayerLogManager.SetBrowser(Browser);
            System.Windows.Forms.Application.AddMessageFilter(KeyboardMessageFilter.Instance);
            KeyboardMessageFilter.Instance.KeyPress += KeyboardMessageFilter_KeyPress;

            ActivityManager.Instance.TriggerEvent += ActivityManager_TriggerEvent;
            FileManager.Instance.DownloadProgress += FileManager_DownloadProgress;
            ValvavelAPI.Instance.DisplayStatus += ValvavelAPI_DisplayStatus;
        }

        private void Browser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            if (e.Frame.IsMain)
            {
                ValvavelAPI.AddWrappers(e.Frame);
            }
        }

        private void KeyboardMessageFilter_KeyPress(object sender, KeyUpEventArgs args)
        {
            ActivityManager.Instance.ResetTimer();
        }

        private void ActivityManager_TriggerEvent(TriggerCallBackEventArg arg)
        {
            ExecuteJavascriptInMainBrowser($"valvavel.triggerCallback('{HttpUtility.JavaScriptStringEncode(arg.TriggerName)}', {arg.Active.ToString().ToLower()});");
        }

        private void FileManager_DownloadProgress(JavascriptDownloadCallBackEventArg arg)
        {
            ExecuteJavascriptInMainBrowser($"valvavel.downloadCallback('{HttpUtility.JavaScriptStringEncode(arg.Source)}', {arg.Completion}, '{arg.Status}');");
        }

        private void ValvavelAPI_DisplayStatus(DisplayEventArg arg)
        {
            ExecuteJavascriptInMainBrowser($"valvavel.displayStatusCallback('{arg.Status}');");
        }

        private void SetBackground()
        {
            string background = PlayerConfiguration.Instance.PlayerSettings.Settings.Background;
            if (!string.IsNullOrEmpty(background))
            {
                BackColor = ColorTranslator.FromHtml(background);
            }
        }

        /// <summary>
        /// Applies a settings event. It comes on a pool thread, so the work is queued to the form's
        /// thread.
        /// </summary>
        public void Changed(CHANGE_EVENTS e)
        {
            if (IsDisposed || !IsHandleCreated)
            {
                return;
            }
            BeginInvoke((MethodInvoker)(() =>
            {
                _log.Info("Settings event " + e);
                Settings settings = PlayerConfiguration.Instance.PlayerSettings.Settings;
                switch (e)
                {
                    case CHANGE_EVENTS.RESIZE:
                        Bounds = settings.PlayerBounds;
                        break;
                    case CHANGE_EVENTS.HIDE_MOUSE:
                        Cursor.Hide();
                        break;
                    case CHANGE_EVENTS.SHOW_MOUSE:
                        Cursor.Show();
                        break;
                    case CHANGE_EVENTS.BCKCOLOR:
                        SetBackground();
                        break;
                    case CHANGE_EVENTS.NAVIGATE:
                        Browser.Load(PlayerConfiguration.Instance.PlayerSettings.StartUrl);
                        break;
                    case CHANGE_EVENTS.VOLUME:
                        AudioUtils.SetVolume(settings.volume);
                        break;
                    case CHANGE_EVENTS.RESTART:
                        GuardianHandler.Instance.RestartPlayer();
                        break;
                    case CHANGE_EVENTS.TURN_ON_MONITOR:
                        Screensaver.DisplayManager.Instance.TurnMonitorOn();
                        break;
                    case CHANGE_EVENTS.TOP_MOST:
                        TopMost = settings.TopMost;
                        break;
                }
            }));
        }

        public void ExecuteJavascriptInMainBrowser(string script)
        {
            if (Browser != null && Browser.IsBrowserInitialized)
            {
                Browser.GetMainFrame().ExecuteJavaScriptAsync(script);
            }
        }

        public void RegisterEmbeddedBrowser(UrlControl browser)
        {
            lock (embeddedBrowsers)
            {
                embeddedBrowsers.Add(browser);
            }
        }

        public void UnregisterEmbeddedBrowser(UrlControl browser)
        {
            lock (embeddedBrowsers)
            {
                embeddedBrowsers.Remove(browser);
            }
        }

        /// <summary>
        /// After a screen change the form is put back on the player's bounds.
        /// </summary>
        public void ValidateSize()
        {
            BeginInvoke((MethodInvoker)(() =>
            {
                Rectangle bounds = PlayerConfiguration.Instance.PlayerSettings.Settings.PlayerBounds;
                if (Bounds != bounds)
                {
                    _log.Info("Player bounds " + Bounds + " differ from " + bounds + ". Resize");
                    Bounds = bounds;
                }
            }));
        }

        public void SendKey(string key)
        {
            Invoke((MethodInvoker)(() =>
            {
                Browser.Focus();
                SendKeys.SendWait(key);
            }));
        }

        /// <summary>
        /// Puts the mouse at a point of the form.
        /// </summary>
        public void MoveMouse(int x, int y)
        {
            Cursor.Position = new Point(Left + x, Top + y);
        }

        /// <summary>
        /// Closes the browsers and the form, which ends Application.Run.
        /// </summary>
        public void Stop()
        {
            lock (embeddedBrowsers)
            {
                foreach (UrlControl browser in embeddedBrowsers)
                {
                    browser.Dispose();
                }
                embeddedBrowsers.Clear();
            }
            Browser.Dispose();
            Close();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            ActivityManager.Instance.TriggerEvent -= ActivityManager_TriggerEvent;
            FileManager.Instance.DownloadProgress -= FileManager_DownloadProgress;
            ValvavelAPI.Instance.DisplayStatus -= ValvavelAPI_DisplayStatus;
            KeyboardMessageFilter.Instance.KeyPress -= KeyboardMessageFilter_KeyPress;
            System.Windows.Forms.Application.RemoveMessageFilter(KeyboardMessageFilter.Instance);
            base.OnFormClosed(e);
            // Closing the window ends the player as its exit call does.
            WinPlayer.Instance.Stop();
        }
    }
}
