using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Valvavel.PlayerContracts.Configuration;

namespace Valvavel.Tests
{
    /// <summary>
    /// WinPlayer.exe from the product folder, started as its user starts it, on a fresh settings
    /// folder, and reached through the browser's debug port.
    /// </summary>
    public class PlayerProcess : IDisposable
    {
        public static readonly string ProductFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));

        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "valvavel-player-" + Guid.NewGuid());
        public readonly Process Process;
        private readonly StringBuilder output = new StringBuilder();

        public PlayerProcess(string arguments, string settingsJson = null, string program = "WinPlayer.exe")
        {
            Directory.CreateDirectory(DataFolder);
            if (settingsJson != null)
            {
                File.WriteAllText(Path.Combine(DataFolder, PlayerConfiguration.Application_Conffile), settingsJson);
            }
            ProcessStartInfo start = new ProcessStartInfo("mono", program + " " + arguments)
            {
                WorkingDirectory = ProductFolder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables[PlayerConfiguration.DataFolderVariable] = DataFolder;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process = Process.Start(start);
            Process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            Process.BeginOutputReadLine();
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        public string Log
        {
            get
            {
                string file = Path.Combine(DataFolder, "logs", "Log.txt");
                using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return reader.ReadToEnd();
            }
        }

        public string Identifier
        {
            get { return JsonConvert.DeserializeObject<PlayerSettings>(File.ReadAllText(Path.Combine(DataFolder, PlayerConfiguration.Application_Conffile))).Settings.Identifier; }
        }

        /// <summary>
        /// Waits until the main page has loaded (the player then runs its wrappers in it) and gives
        /// the page's address.
        /// </summary>
        public string WaitForPage()
        {
            Match page = Until(() => Regex.Match(Output, @"ExecuteJavaScriptAsync \[([^\]]+)\]"));
            return page.Groups[1].Value;
        }

        public int Port
        {
            get { return int.Parse(Until(() => Regex.Match(File.Exists(Path.Combine(DataFolder, "logs", "Log.txt")) ? Log : "", @"Selected remoting port (\d+)")).Groups[1].Value); }
        }

        private static Match Until(Func<Match> find)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            Match match = find();
            while (!match.Success && DateTime.Now < end)
            {
                Thread.Sleep(100);
                match = find();
            }
            if (!match.Success)
                throw new TimeoutException("The player did not get there");
            return match;
        }

        /// <summary>
        /// Makes the main page's own request for path; gives the status and the body.
        /// </summary>
        public (int Status, string Body) Request(string path, string json = null)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers.Add("Content-Type", "application/json");
                try
                {
                    string url = "http://127.0.0.1:" + Port + "/page/" + path.Replace("<id>", Identifier);
                    return (200, json == null ? client.DownloadString(url) : client.UploadString(url, json));
                }
                catch (WebException e) when (e.Response is HttpWebResponse response)
                {
                    return ((int)response.StatusCode, new StreamReader(response.GetResponseStream()).ReadToEnd());
                }
            }
        }

        public bool WaitForExit()
        {
            return Process.WaitForExit(15000);
        }

        public void Dispose()
        {
            if (!Process.HasExited)
            {
                Process.Kill();
                // Bounded: a WatchGuard the player started keeps its output pipe open.
                Process.WaitForExit(15000);
            }
            Directory.Delete(DataFolder, true);
        }

        /// <summary>
        /// Asks the window manager's way to close the player's window: WM_DELETE_WINDOW to the X
        /// window named as the form.
        /// </summary>
        public void CloseWindow()
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            try
            {
                IntPtr window = Find(display, XDefaultRootWindow(display), PlayerConfiguration.Application_Name);
                XClientMessageEvent message = new XClientMessageEvent
                {
                    type = 33,
                    window = window,
                    message_type = XInternAtom(display, "WM_PROTOCOLS", false),
                    format = 32,
                    l0 = XInternAtom(display, "WM_DELETE_WINDOW", false)
                };
                XSendEvent(display, window, false, IntPtr.Zero, ref message);
                XFlush(display);
            }
            finally
            {
                XCloseDisplay(display);
            }
        }

        private static IntPtr Find(IntPtr display, IntPtr window, string name)
        {
            IntPtr text;
            if (XFetchName(display, window, out text) != 0 && text != IntPtr.Zero)
            {
                bool found = Marshal.PtrToStringAnsi(text) == name;
                XFree(text);
                if (found)
                    return window;
            }
            IntPtr root, parent, children;
            uint count;
            XQueryTree(display, window, out root, out parent, out children, out count);
            IntPtr result = IntPtr.Zero;
            for (int i = 0; i < count && result == IntPtr.Zero; i++)
            {
                result = Find(display, Marshal.ReadIntPtr(children, i * IntPtr.Size), name);
            }
            if (children != IntPtr.Zero)
                XFree(children);
            return result;
        }

        [StructLayout(LayoutKind.Sequential, Size = 192)]
        private struct XClientMessageEvent
        {
            public int type;
            public IntPtr serial;
            public int send_event;
            public IntPtr display;
            public IntPtr window;
            public IntPtr message_type;
            public int format;
            public IntPtr l0, l1, l2, l3, l4;
        }

        [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr display);
        [DllImport("libX11.so.6")] private static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")] private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out uint count);
        [DllImport("libX11.so.6")] private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
        [DllImport("libX11.so.6")] private static extern int XFree(IntPtr data);
        [DllImport("libX11.so.6")] private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref XClientMessageEvent message);
        [DllImport("libX11.so.6")] private static extern int XFlush(IntPtr display);
    }
}
