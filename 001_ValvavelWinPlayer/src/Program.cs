/*
 * Entry point of a Windows Forms player. It turns off the system fault dialog, reads command-line
 * switches to adjust the shared PlayerConfiguration before any window opens, then runs the
 * WinPlayer singleton and calls StopCef once Start returns. Switches are checked in a fixed order:
 * /config (only without /auto), /auto, /url with a value after it, then /test; only the first
 * match acts. Each branch calls Init(args) on the configuration before reading or changing
 * settings. Progress and failures go to the event log, and the exit code is 0 on normal return or
 * 1 on any caught exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Valvavel.PlayerContracts.Configuration;

namespace Valvavel.WinPlayer
{
    static class Program
    {
        /// <summary>
        /// Values are bit flags combined with OR; only SEM_NOGPFAULTERRORBOX is used below.
        /// </summary>
        [Flags]
        public enum ErrorModes : uint
        {
            SYSTEM_DEFAULT = 0x0,
            SEM_FAILCRITICALERRORS = 0x0001,
            SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
            SEM_NOGPFAULTERRORBOX = 0x0002,
            SEM_NOOPENFILEERRORBOX = 0x8000
        }

        [DllImport("kernel32.dll")]
        static extern ErrorModes SetErrorMode(ErrorModes uMode);

        /// <summary>
        /// HandleProcessCorruptedStateExceptions lets the outer catch see corrupted-state
        /// exceptions such as access violations on .NET Framework, so they are logged and return 1
        /// instead of ending the process silently.
        /// </summary>
        [STAThread]
        [HandleProcessCorruptedStateExceptions]
        private static int Main(string[] args)
        {
            // set current directory to play correctly
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Use ErrorModes and import function to disable error boxes shown after crash    
            try
            {
                // SetErrorMode returns the previous mode, so the inner call reads the old flags
                // while setting one. The outer call then restores those flags with
                // SEM_NOGPFAULTERRORBOX added, so no existing setting is lost.
                SetErrorMode(SetErrorMode(ErrorModes.SEM_NOGPFAULTERRORBOX) | ErrorModes.SEM_NOGPFAULTERRORBOX);
            }
            catch (Exception)
            {
                // Without kernel32 (Mono on Linux) there are no such error boxes to turn off.
            }

            Log("Starting win player X");
            try
            {
                // The array is copied into a list so that Exists and FindIndex can search it with
                // predicates.
                List<string> arguments = new List<string>();
                arguments.AddRange(args);
                if (arguments.Count > 0)
                {
                    // Each argument is lower-cased before comparison, so "/CONFIG" also matches.
                    // If /auto is also given, the /auto branch runs instead.
                    if (arguments.Exists(a => a.ToLower().Equals("/config")) &&
                        !arguments.Exists(a => a.ToLower().Equals("/auto")))
                    {
                        Log("Start player in config mode");
                        PlayerConfiguration pc = PlayerConfiguration.Instance;
                        pc.Init(args);
                        // A false result from UpdateSettings becomes an exception, so the outer
                        // catch logs it and Main returns 1.
                        if (!pc.UpdateSettings(settings => {
                            settings.ShowConfig = true;
                        }, true))
                        {
                            throw new System.IO.IOException("Could not save configuration mode.");
                        }
                    }
                    else if (arguments.Exists(a => a.ToLower().Equals("/auto")))
                    {
                        Log("Start player if autostart is set to true");
                        PlayerConfiguration pc = PlayerConfiguration.Instance;
                        pc.Init(args);
                        if (!pc.PlayerSettings.AutoStart)
                        {
                            Log("Autostart is not set. exit player " + pc.PlayerSettings.Settings.Identifier);
                            // Environment.Exit ends the process here, so the window is never
                            // started and the exit code is 0.
                            Environment.Exit(0);
                        } else {
                            Log("Autostart is true. Start player " + pc.PlayerSettings.Settings.Identifier);
                        }
                    }
                    else if (arguments.Exists(a => a.ToLower().Equals("/url")) && args.Length >= 2 &&
                        arguments.FindIndex(a => a.ToLower().Equals("/url")) < arguments.Count - 1)
                    {
                        Log("Start player with external link for testing");
                        PlayerConfiguration pc = PlayerConfiguration.Instance;
                        pc.Init(args);
                        int index = arguments.FindIndex(a => a.ToLower().Equals("/url")) + 1;
                        string testUrl;
                        if (arguments.Exists(a => a.ToLower().Equals("/external")))
                        {
                            testUrl = "test_external.html";
                            // The value is added only when exactly three arguments are passed. For
                            // example, "/external /url page" finds /url at 1 and gives
                            // "test_external.html?url=page".
                            if (args.Length == 3)
                            {
                                // parameter /external passed
                                testUrl += "?url=" + arguments[index];
                            }
                        }
                        else
                        {
                            // Without /external, the argument after /url is used unchanged as the
                            // test URL.
                            testUrl = arguments[index];
                        }
                        if (!pc.UpdateSettings(settings => {
                            settings.UrlMode = true;
                            settings.TestUrl = testUrl;
                        }, false))
                        {
                            throw new InvalidOperationException("Could not set test URL.");
                        }
                    }
                    else if (arguments.Exists(a => a.ToLower().Equals("/test")))
                    {
                        Log("Start player in test mode");
                        PlayerConfiguration pc = PlayerConfiguration.Instance;
                        pc.Init(args);

                        // Unlike /url, this branch sets only TestUrl and leaves UrlMode untouched.
                        if (!pc.UpdateSettings(settings => {
                            settings.TestUrl = "test.html";
                        }, false))
                        {
                            throw new InvalidOperationException("Could not set test URL.");
                        }
                    }
                }

                // Visual style settings must be applied before any form is created, so they run
                // before the player instance is fetched.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                WinPlayer player = WinPlayer.Instance;

                Log("Start player window");
                player.Start(args);
                // StopCef runs only after Start has returned.
                player.StopCef();
                Log("Stop player");
                return 0;
            }
            catch(Exception ex)
            {
                // Any failure ends with exit code 1, after its cause is logged.
                Log(ex.ToString(), 0, EventLogEntryType.Error);
                return 1;
            }
        }

        /// <summary>
        /// It writes under the "Valvavel WinPlayer" source first. If that fails, for example
        /// because the source cannot be registered, it retries under "Application". A second
        /// failure is swallowed, so logging never throws into Main.
        /// </summary>
        private static void Log(string message, int code, EventLogEntryType type)
        {
            try
            {
                EventLog.WriteEntry("Valvavel WinPlayer", message, type, code);
            }
            catch
            {
                try
                {
                    EventLog.WriteEntry("Application", message, type, code);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Writes an informational entry to the event log.
        /// </summary>
        /// <param name="message"></param>
        public static void Log(string message)
        {
            // Informational entries always use event ID 0.
            Log(message, 0, EventLogEntryType.Information);
        }

    }
}
