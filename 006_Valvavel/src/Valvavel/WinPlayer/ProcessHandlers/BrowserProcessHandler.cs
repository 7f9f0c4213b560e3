/*
 * Adjusts the command line of each child process that CEF launches. It adds the current process id
 * under PARENT_PROCESS_PARAM. For processes that carry a plugin-path switch, it may point that
 * switch at the configured VLC folder before passing control to the base handler.
 */
using System;
using System.Collections.Generic;
using Xilium.CefGlue;
using System.IO;
using System.Drawing.Imaging;
using Valvavel.PlayerContracts;
using Valvavel.PlayerContracts.Configuration;

namespace  Valvavel.WinPlayer.ProcessHandlers
{
    /// <summary>
    /// Browser process handler class. Overide CefBrowserProcessHandler to handle different events in the browser process.
    /// </summary>
    internal sealed class BrowserProcessHandler : CefBrowserProcessHandler
    {

        
        public BrowserProcessHandler()
        {

        }

    
        protected override void OnBeforeChildProcessLaunch(CefCommandLine commandLine)
        {
            commandLine.AppendSwitch(Constants.PARENT_PROCESS_PARAM, System.Diagnostics.Process.GetCurrentProcess().Id.ToString());
            // The swap happens when external VLC is not allowed or a customVLCPath is set; with
            // allowExternalVlc true and no custom path, the original plugin-path stays.
            if (commandLine.HasSwitch("plugin-path"))
            {
                //add custom builtin VLC File
                if (!PlayerConfiguration.Instance.PlayerSettings.Settings.allowExternalVlc || (PlayerConfiguration.Instance.PlayerSettings.Settings.allowExternalVlc && !string.IsNullOrEmpty(PlayerConfiguration.Instance.PlayerSettings.Settings.customVLCPath)))
                {
                    var switches = commandLine.GetSwitches();
                    var arguments = commandLine.GetArguments();
                    // Reset clears switches and arguments, so both are appended again, including
                    // the parent process switch added above.
                    commandLine.Reset();
                    switches.Remove("plugin-path");
                    switches.Add("plugin-path", PlayerConfiguration.Instance.VlcPath.FullName);
                    foreach (string argument in arguments)
                    {
                        commandLine.AppendArgument(argument);
                    }
                    foreach (string key in switches.Keys)
                    {
                        commandLine.AppendSwitch(key, switches[key]);
                    }
                }
            }


            Console.WriteLine(@" CommandLineSwitches: {0}", commandLine);
            Console.WriteLine(@" Program == {0}", commandLine.GetProgram());
            base.OnBeforeChildProcessLaunch(commandLine);
            
        }
    }


}
