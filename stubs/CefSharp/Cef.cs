/*
 * Stand-in for CefSharp's global start-up and shut-down (Cef, CefSettings, CefSharpSettings,
 * BrowserRefCounter). No Chromium runs here: Initialize keeps the settings, the registered schemes
 * and the command-line switches, and serves the remote-debugging port (DevToolsServer.cs).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CefSharp.Enums;
using CefSharp.Internals;

namespace CefSharp
{
    public static class Cef
    {
        private static CefSettingsBase _settings;
        private static DevToolsServer _devTools;
        private static bool _waitForBrowsersToClose;

        public static bool? IsInitialized { get; private set; }

        internal static CefSettingsBase Settings
        {
            get { return _settings; }
        }

        public static bool Initialize(CefSettingsBase settings)
        {
            _settings = settings;
            if (settings.RemoteDebuggingPort > 0)
            {
                try
                {
                    _devTools = new DevToolsServer(settings.RemoteDebuggingPort, settings.UserAgent);
                }
                catch (Exception ex)
                {
                    // Chromium keeps running when its DevTools server cannot listen, and says so.
                    Console.Error.WriteLine("Cannot start http server for devtools on port " + settings.RemoteDebuggingPort + ": " + ex.Message);
                }
            }
            // Chromium writes its log at the severity asked for; Disable writes none.
            if (settings.LogSeverity != LogSeverity.Disable && !string.IsNullOrEmpty(settings.LogFile))
            {
                File.AppendAllText(settings.LogFile, "[" + settings.LogSeverity + "] DevTools listening on 127.0.0.1:" + settings.RemoteDebuggingPort + Environment.NewLine);
            }
            IsInitialized = true;
            return true;
        }

        public static ResultCode GetExitCode()
        {
            return ResultCode.NormalExit;
        }

        public static void EnableWaitForBrowsersToClose()
        {
            _waitForBrowsersToClose = true;
        }

        public static void WaitForBrowsersToClose(int timeoutInMiliseconds)
        {
            if (!_waitForBrowsersToClose)
            {
                return;
            }
            var watch = Stopwatch.StartNew();
            while (BrowserRefCounter.Instance.Count > 0 && watch.ElapsedMilliseconds < timeoutInMiliseconds)
            {
                Thread.Sleep(10);
            }
        }

        public static void Shutdown()
        {
            ShutdownWithoutChecks();
        }

        public static void ShutdownWithoutChecks()
        {
            if (_devTools != null)
            {
                _devTools.Stop();
                _devTools = null;
            }
            IsInitialized = false;
        }

        internal static ISchemeHandlerFactory GetSchemeHandlerFactory(string scheme)
        {
            if (_settings == null)
            {
                return null;
            }
            foreach (var customScheme in _settings.CefCustomSchemes)
            {
                if (string.Equals(customScheme.SchemeName, scheme, StringComparison.OrdinalIgnoreCase))
                {
                    return customScheme.SchemeHandlerFactory;
                }
            }
            return null;
        }
    }

    public static class CefSharpSettings
    {
        public static bool ShutdownOnExit { get; set; }
        public static bool SubprocessExitIfParentProcessClosed { get; set; }
        public static bool WcfEnabled { get; set; }
    }

    public abstract class CefSettingsBase
    {
        private readonly List<CefCustomScheme> _customSchemes = new List<CefCustomScheme>();

        protected CefSettingsBase()
        {
            CefCommandLineArgs = new CommandLineArgDictionary();
        }

        public string BrowserSubprocessPath { get; set; }
        public bool MultiThreadedMessageLoop { get; set; }
        public bool WindowlessRenderingEnabled { get; set; }
        public string UserAgent { get; set; }
        public LogSeverity LogSeverity { get; set; }
        public string LogFile { get; set; }
        public string CachePath { get; set; }
        public bool PersistSessionCookies { get; set; }
        public string RootCachePath { get; set; }
        public string Locale { get; set; }
        public int RemoteDebuggingPort { get; set; }
        public CommandLineArgDictionary CefCommandLineArgs { get; private set; }

        public IEnumerable<CefCustomScheme> CefCustomSchemes
        {
            get { return _customSchemes; }
        }

        public void RegisterScheme(CefCustomScheme scheme)
        {
            _customSchemes.Add(scheme);
        }
    }

    public class CefCustomScheme
    {
        public string SchemeName { get; set; }
        public ISchemeHandlerFactory SchemeHandlerFactory { get; set; }
    }

    public enum LogSeverity
    {
        Default = 0,
        Verbose = 1,
        Info = 2,
        Warning = 3,
        Error = 4,
        Fatal = 5,
        Disable = 99
    }
}

namespace CefSharp.WinForms
{
    public class CefSettings : CefSettingsBase
    {
    }
}

namespace CefSharp.Enums
{
    public enum ResultCode
    {
        NormalExit = 0
    }
}

namespace CefSharp.Internals
{
    public class CommandLineArgDictionary : Dictionary<string, string>
    {
    }

    public interface IBrowserRefCounter
    {
        int Count { get; }
    }

    /// <summary>
    /// Counts the browsers that were created and are not closed yet.
    /// </summary>
    public class BrowserRefCounter : IBrowserRefCounter
    {
        private static readonly BrowserRefCounter _instance = new BrowserRefCounter();

        public static IBrowserRefCounter Instance
        {
            get { return _instance; }
        }

        private int _count;

        public int Count
        {
            get { return _count; }
        }

        internal static void Add()
        {
            Interlocked.Increment(ref _instance._count);
        }

        internal static void Remove()
        {
            Interlocked.Decrement(ref _instance._count);
        }
    }
}
