/*
 * Keeps the display and the computer awake or lets them sleep, turns the monitors on and off and
 * nudges the mouse, through the Windows calls for each; the screensaver goes through
 * ScreensaverControl.
 */
using System;
using System.Runtime.InteropServices;
using log4net;
using Valvavel.WinPlayer.Utils;

namespace Valvavel.WinPlayer.Screensaver
{
    public class DisplayManager
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DisplayManager));
        private static DisplayManager _instance;

        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;
        private const int HWND_BROADCAST = 0xFFFF;
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MONITORPOWER = 0xF170;
        private const int MONITOR_ON = -1;
        private const int MONITOR_OFF = 2;
        private const uint MOUSEEVENTF_MOVE = 0x0001;

        private readonly ScreensaverControl screensaver = new ScreensaverControl();

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern void mouse_event(uint dwFlags, int dx, int dy, uint dwData, UIntPtr dwExtraInfo);

        private DisplayManager()
        {
        }

        public static DisplayManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DisplayManager();
                }
                return _instance;
            }
        }

        public void EnableScreensaver()
        {
            screensaver.EnableScreensaver();
        }

        public void DisableScreensaver()
        {
            screensaver.DisableScreensaver();
        }

        public void EnableDisplay()
        {
            SetThreadExecutionState(ES_CONTINUOUS | ES_DISPLAY_REQUIRED);
        }

        public void DisableDisplay()
        {
            SetThreadExecutionState(ES_CONTINUOUS);
        }

        public void TurnMonitorOn()
        {
            SendMessage(new IntPtr(HWND_BROADCAST), WM_SYSCOMMAND, new IntPtr(SC_MONITORPOWER), new IntPtr(MONITOR_ON));
        }

        public void TurnMonitorOff()
        {
            SendMessage(new IntPtr(HWND_BROADCAST), WM_SYSCOMMAND, new IntPtr(SC_MONITORPOWER), new IntPtr(MONITOR_OFF));
        }

        public void KeepAwake()
        {
            SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
        }

        public void LetSleep()
        {
            SetThreadExecutionState(ES_CONTINUOUS);
        }

        /// <summary>
        /// Moves the mouse by the given pixels and back, which counts as user input.
        /// </summary>
        public void MoveMouse(int pixels)
        {
            log.Debug("Move mouse " + pixels + " pixels");
            mouse_event(MOUSEEVENTF_MOVE, pixels, 0, 0, UIntPtr.Zero);
            mouse_event(MOUSEEVENTF_MOVE, -pixels, 0, 0, UIntPtr.Zero);
        }
    }
}
