/*
 * Polls the Guardian's events well within its watchGuardTimeout (the Guardian counts WatchGuard as
 * running only while it calls) and does each of them; hosts IPlayerWatchGuardServices, doing the
 * same acts, at the address WatchGuardConnection's proxy dials first. Only one WatchGuard can hold
 * that address, so a second one ends at once.
 */
using GuardianService.Contract;
using GuardianService.Contract.Entities.Events;
using GuardianService.Core;
using log4net;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using WatchGuard.Contract;

namespace WatchGuard.Core
{
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, InstanceContextMode = InstanceContextMode.Single)]
    class WatchGuardCore : IPlayerWatchGuardServices
    {
        protected static ILog log = LogManager.GetLogger(typeof(WatchGuardCore));

        private TimeSpan pollInterval = new TimeSpan(0, 0, 1);
        private bool running = true;
        private Form blankScreen;

        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string className, string windowName);
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int cmdShow);

        /// <summary>
        /// Hosts the service, then polls and shows the blank screen until STOP. False when the
        /// address is taken.
        /// </summary>
        internal bool Run()
        {
            string address = "http://localhost:" + WatchGuardConnection.PortNumbers[0] + "/WatchGuard";
            ServiceHost host = new ServiceHost(this, new Uri(address));
            try
            {
                host.AddServiceEndpoint(typeof(IPlayerWatchGuardServices), new BasicHttpBinding(), String.Empty);
                host.Open();
                log.Info("Host opened at " + address);
            }
            catch (Exception ex)
            {
                log.Info("Could not host at " + address + ", another WatchGuard must be running: " + ex.Message);
                return false;
            }

            blankScreen = new Form { FormBorderStyle = FormBorderStyle.None, BackColor = Color.Black, TopMost = true, ShowInTaskbar = false, StartPosition = FormStartPosition.Manual };
            // The window's handle is made on this thread, which runs its messages; the others invoke.
            IntPtr handle = blankScreen.Handle;
            new Thread(Poll) { IsBackground = true }.Start();
            Application.Run();

            running = false;
            try
            {
                host.Close();
            }
            catch (Exception ex)
            {
                log.Warn("Failed to close host with exception: " + ex.Message);
            }
            log.Info("WatchGuard stopped");
            return true;
        }

        private void Poll()
        {
            while (running)
            {
                try
                {
                    IPlayerGuardianServices guardian = GuardianConnection.PlayerGuardianServicesInstance;
                    if (guardian != null)
                    {
                        foreach (WatchGuardEventDTO e in guardian.GetWatchGuardEvents())
                        {
                            Handle(e);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Warn("Failed to get events from the Guardian: " + ex.Message);
                    GuardianConnection.Clear();
                }
                Thread.Sleep(pollInterval);
            }
        }

        private void Handle(WatchGuardEventDTO e)
        {
            log.Info("Event " + e.GetEvent() + " " + e.Identifier);
            switch (e.GetEvent())
            {
                case WatchGuardEventTypes.START:
                    StartPlayer(e.Identifier);
                    break;
                case WatchGuardEventTypes.PLAYER_RESTART:
                    ShowBlankScreen(new Rectangle(e.Left, e.Top, e.Width, e.Height));
                    break;
                case WatchGuardEventTypes.STATUS:
                    HideBlankScreen();
                    break;
                case WatchGuardEventTypes.SHOW_TASKBAR:
                    ShowTaskbar(true);
                    break;
                case WatchGuardEventTypes.HIDE_TASKBAR:
                    ShowTaskbar(false);
                    break;
                case WatchGuardEventTypes.EXPLORER_START:
                    RunProgram("explorer.exe");
                    break;
                case WatchGuardEventTypes.EXPLORER_STOP:
                    foreach (Process p in Process.GetProcessesByName("explorer"))
                    {
                        StopPlayer(p.Id);
                    }
                    break;
                case WatchGuardEventTypes.STOP:
                    StopWatchGuard();
                    break;
            }
        }

        /// <summary>
        /// Starts the program file named, or for "*" the player installed in the folder above
        /// this one.
        /// </summary>
        public void StartPlayer(string identifer)
        {
            if (identifer == "*")
            {
                identifer = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location)), "WinPlayer.exe");
            }
            RunProgram(identifer);
        }

        private void RunProgram(string fileName)
        {
            log.Info("Starting " + fileName);
            try
            {
                Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(fileName)) });
            }
            catch (Exception ex)
            {
                log.Error("Failed to start " + fileName + " with exception: " + ex.Message);
            }
        }

        public void StopPlayer(int processId)
        {
            log.Info("Stopping process " + processId);
            try
            {
                Process.GetProcessById(processId).Kill();
            }
            catch (Exception ex)
            {
                log.Warn("Failed to stop process " + processId + " with exception: " + ex.Message);
            }
        }

        public void ShowBlankScreen()
        {
            ShowBlankScreen(Rectangle.Empty);
        }

        private void ShowBlankScreen(Rectangle bounds)
        {
            blankScreen.BeginInvoke((Action)(() =>
            {
                blankScreen.Bounds = bounds.Width > 0 && bounds.Height > 0 ? bounds : Screen.PrimaryScreen.Bounds;
                blankScreen.Show();
                blankScreen.BringToFront();
            }));
        }

        public void HideBlankScreen()
        {
            blankScreen.BeginInvoke((Action)(() => blankScreen.Hide()));
        }

        public void StopWatchGuard()
        {
            log.Info("Stopping WatchGuard...");
            running = false;
            blankScreen.BeginInvoke((Action)(() => Application.ExitThread()));
        }

        private void ShowTaskbar(bool show)
        {
            try
            {
                ShowWindow(FindWindow("Shell_TrayWnd", null), show ? 5 : 0);
            }
            catch (Exception ex)
            {
                log.Info("No Windows taskbar to " + (show ? "show" : "hide") + ": " + ex.Message);
            }
        }
    }
}
