/*
 * The Windows screensaver through user32: whether it is enabled, switching it on or off, whether
 * one is running now, and closing a running one.
 */
using System;
using System.Runtime.InteropServices;

namespace Valvavel.WinPlayer.Utils
{
    public static class ScreenSaver
    {
        private const int SPI_GETSCREENSAVEACTIVE = 16;
        private const int SPI_SETSCREENSAVEACTIVE = 17;
        private const int SPI_GETSCREENSAVERRUNNING = 114;
        private const int SPIF_SENDWININICHANGE = 2;
        private const uint DESKTOP_READOBJECTS = 0x0001;
        private const uint DESKTOP_WRITEOBJECTS = 0x0080;
        private const int WM_CLOSE = 16;

        private delegate bool EnumDesktopWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool SystemParametersInfo(int uAction, int uParam, ref int lpvParam, int flags);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr OpenDesktop(string hDesktop, int Flags, bool Inherit, uint DesiredAccess);

        [DllImport("user32.dll")]
        private static extern bool CloseDesktop(IntPtr hDesktop);

        [DllImport("user32.dll")]
        private static extern bool EnumDesktopWindows(IntPtr hDesktop, EnumDesktopWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern int PostMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        public static bool GetScreenSaverActive()
        {
            int active = 0;
            SystemParametersInfo(SPI_GETSCREENSAVEACTIVE, 0, ref active, 0);
            return active != 0;
        }

        public static void SetScreenSaverActive(bool active)
        {
            int nullVar = 0;
            SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, active ? 1 : 0, ref nullVar, SPIF_SENDWININICHANGE);
        }

        public static bool GetScreenSaverRunning()
        {
            int running = 0;
            SystemParametersInfo(SPI_GETSCREENSAVERRUNNING, 0, ref running, 0);
            return running != 0;
        }

        public static void KillScreenSaver()
        {
            // A secure screensaver runs on its own desktop; otherwise it is the foreground window.
            IntPtr hDesktop = OpenDesktop("Screen-saver", 0, false, DESKTOP_READOBJECTS | DESKTOP_WRITEOBJECTS);
            if (hDesktop != IntPtr.Zero)
            {
                EnumDesktopWindows(hDesktop, (hWnd, lParam) =>
                {
                    if (IsWindowVisible(hWnd))
                        PostMessage(hWnd, WM_CLOSE, 0, 0);
                    return true;
                }, IntPtr.Zero);
                CloseDesktop(hDesktop);
            }
            else
            {
                PostMessage(GetForegroundWindow(), WM_CLOSE, 0, 0);
            }
        }
    }
}
