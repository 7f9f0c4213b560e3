/*
 * Entry point of the Windows player. It suppresses the Windows fault error box, reads an optional
 * mode switch and prepares PlayerConfiguration for that mode. It then runs a WinPlayer and stops
 * it once Start returns. Progress and failures go to the Windows event log through Log, and the
 * process exits with 0 after a normal stop and 1 after an exception.
 */
using Newtonsoft.Json;
using Valvavel.PlayerContracts;
using Valvavel.PlayerContracts.Client.JsInterface;
using Valvavel.PlayerContracts.Commands;
using Valvavel.PlayerContracts.Configuration;
using Valvavel.WinPlayer.Managers;
using Valvavel.WinPlayer.ProcessHandlers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Xilium.CefGlue;
using IDataObject = System.Windows.Forms.IDataObject;
using IPlayer = Valvavel.PlayerContracts.IPlayer;

namespace Valvavel.WinPlayer
{
    static class Program
    {
        /// <summary>
        /// Flags for the Win32 SetErrorMode call; the values can be combined with |.
        /// </summary>
        [FlagsAttribute]
        public enum ErrorModes : uint
        {
            SYSTEM_DEFAULT = 0x0,
            SEM_FAILCRITICALERRORS = 0x0001,
            SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
            SEM_NOGPFAULTERRORBOX = 0x0002,
            SEM_NOOPENFILEERRORBOX = 0x8000
        }

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        static extern ErrorModes SetErrorMode(ErrorModes uMode);

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        [STAThread]
        static int Main(string[] args)
        {
            /* Possible CMD arguments:
             * /config - Start player with edit settings window
             * /auto - Auto start player only if autostart up is true
             */

            /*
             * Set errormodes for suppress error messages.
             * Important to add to not repeat on unhandled exceptions
             */
            var previousMode = SetErrorMode(ErrorModes.SEM_NOGPFAULTERRORBOX);
            // The first call returns the prior mode. OR-ing that mode back keeps its bits while
            // adding SEM_NOGPFAULTERRORBOX, so a prior 0x0001 becomes 0x0003.
            SetErrorMode(previousMode | ErrorModes.SEM_NOGPFAULTERRORBOX);

            Log("Starting win player 10");
            try
            {


                var argList = new List<string>();
                argList.AddRange(args);



                if (argList.Count > 0)
                {
                    // /config is matched anywhere in the arguments, ignoring case, while /auto,
                    // /url and /test count only as the first argument; config.Init runs only in
                    // these branches.
                    if (argList.Exists(a => a.ToLower().Equals("/config")))
                    {
                        Log("Start player in config mode");
                        var config = PlayerConfiguration.Instance;
                        config.Init(args);
                        config.PlayerSettings.ShowConfig = true;
                        config.SaveSettings();
                    }
                    else if (args[0].ToLower().Equals("/auto"))
                    {
                        Log("Start player if autostart is set to true");
                        var config = PlayerConfiguration.Instance;
                        config.Init(args);
                        if (!config.PlayerSettings.AutoStart)
                        {
                            // Exits with code 0 before any window is created when autostart is
                            // off.
                            System.Environment.Exit(0);
                        }
                    }
                    else if (args[0].ToLower().Equals("/url") && args.Length >= 2)
                    {
                        Log("Start player with external link for testing");
                        var config = PlayerConfiguration.Instance;
                        config.Init(args);
                        // /url needs a second argument, which becomes TestUrl; /url on its own
                        // matches no branch and the player starts normally.
                        config.PlayerSettings.TestUrl = args[1];
                    }
                    else if (args[0].ToLower().Equals("/test"))
                    {
                        Log("Start player in test mode");
                        var config = PlayerConfiguration.Instance;
                        config.Init(args);
                        config.PlayerSettings.TestUrl = "test.html";
                    }
                }


                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                var player = new WinPlayer();
                Log("Start player window");
                player.Start(args);
                player.Stop();
                Log("Stop player");
                return 0;
            }
            catch (Exception ex)
            {
                // Any exception that escapes setup or the player is written as an Error entry and
                // gives exit code 1.
                Log(ex.ToString(), 0, EventLogEntryType.Error);
                return 1;
            }


        }

        /// <summary>
        /// Writes under the "Valvavel WinPlayer" source and falls back to the "Application" source
        /// if that fails; a second failure is ignored, so this method never throws.
        /// </summary>
        static void Log(string message, int code, EventLogEntryType type)
        {
            //Log event to Windows Event log. If process is started with user without 
            //enough privileges, log to application log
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
        /// Shorthand for an Information entry with event id 0.
        /// </summary>
        public static void Log(string message)
        {
            Log(message, 0, EventLogEntryType.Information);
        }
    }
}
