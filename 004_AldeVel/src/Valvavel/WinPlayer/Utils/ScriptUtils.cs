/*
 * Runs scripts such as the monitor on and off scripts by file name from the player's scripts
 * folder. RunScript resolves the file, then a new instance carrying the caller's logger picks a
 * runner by extension and starts it on a new thread, so RunScript returns before the script ends.
 * .ps1 files run in an in-process PowerShell instance, and .cmd files run in a hidden cmd.exe with
 * a one minute limit; their output goes to the log.
 */
using log4net;
using Valvavel.PlayerContracts.Configuration;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using System.Threading;

namespace Valvavel.WinPlayer.Utils
{
    public class ScriptUtils
    {
        private ScriptUtils _scriptUtils;

        private ILog _log;

        public const String MONITOR_ON = "MonitorOn.cmd";
        public const String MONITOR_OFF = "MonitorOff.cmd";

        private ScriptUtils() { }

        /// <summary>
        /// Always returns true, whether or not the script was found or started, and a missing file
        /// is silently skipped. The elevated flag only logs a message, and the script still runs
        /// with the player's own rights.
        /// </summary>
        public static bool RunScript(String name, bool elevated, ILog log)
        {
            if(elevated)
            {
                log.Info("Elevated script not implemented");
            }



            FileInfo command = null;

            // If the settings are loaded, the configured scripts folder is used; otherwise it
            // looks in the scripts folder beside the running directory, then in the scripts folder
            // under its parent.
            if(PlayerConfiguration.Instance.PlayerSettings != null)
            {
                command = new FileInfo(Path.Combine(PlayerConfiguration.Instance.PlayerSettings.ScriptsStorage, name));
            }
            else
            {
                command = new FileInfo(Path.Combine(PlayerConfiguration.RunningDir.FullName, "scripts", name));

                if(!command.Exists)
                { //Due to the sequence of which the player is started, the very first time the configuration cannot be loaded because the service is not setup
                    command = new FileInfo(Path.Combine(PlayerConfiguration.RunningDir.Parent.FullName, "scripts", name));
                }
            }


            if (command.Exists)
            {
                // A new instance per call holds the logger for the worker thread and its output
                // handlers.
                new ScriptUtils() { _log = log }.InternalRunScript(command);
            }
            return true;
        }

        private void InternalRunScript(FileInfo commandFile)
        {
            // The extension test ignores case, so Run.PS1 and Run.ps1 both go to PowerShell; any
            // other extension is logged and not run.
            if(commandFile.Extension.ToLower().Equals(".ps1"))
            {
                _log.Info("Run powershell Script");
                // These threads are not marked IsBackground, so a running script keeps the process
                // alive until it ends.
                Thread thread = new Thread(new ParameterizedThreadStart(InternalRunPowershellScript));
                thread.Start(commandFile);
            }
            else if (commandFile.Extension.ToLower().Equals(".cmd"))
            {
                _log.Info("Run command script");
                Thread thread = new Thread(new ParameterizedThreadStart(InternalRunCMDScript));
                thread.Start(commandFile);
            }
            else
            {
                _log.Warn("Not a valid command file");
            }

        }

        private void InternalRunPowershellScript(Object state)
        {
            try
            {
                FileInfo file = state as FileInfo;
                using (PowerShell PowerShellInstance = System.Management.Automation.PowerShell.Create())
                {
                
                // The file's text is added as script content, so it runs inside this process, and
                // Invoke blocks the worker thread with no time limit.
                PowerShellInstance.AddScript(File.ReadAllText(file.FullName));
                PowerShellInstance.Streams.Debug.DataAdded += Debug_DataAdded;
                PowerShellInstance.Streams.Information.DataAdded += Debug_DataAdded;
                PowerShellInstance.Streams.Verbose.DataAdded += Debug_DataAdded;

                // Output objects are logged only after the whole script has finished, while debug,
                // information and verbose records are logged as they arrive.
                foreach (PSObject result in PowerShellInstance.Invoke())
                {
                    _log.Info("SCRIPT: " + result);
                }
                }

            }
            catch(Exception e)
            {
                _log.Warn("Failed to setup script " + state.ToString() + " to run", e);
            }
        }

        private void Debug_DataAdded(object sender, DataAddedEventArgs e)
        {
            try
            {
                // The sender is the stream's data collection, which implements IList, and e.Index
                // points at the record just added; a failure here is ignored so that logging can't
                // break the script run.
                var myObject = (sender as System.Collections.IList)[e.Index];

                _log.Info("SCRIPT: " + myObject);
            }
            catch { }
        }

        private void InternalRunCMDScript(Object state)
        {
            try
            {
                FileInfo file = state as FileInfo;

                try
                {
                    // The path is quoted so that folders with spaces survive, and /c makes cmd.exe
                    // exit when the script ends.
                    ProcessStartInfo ProcessInfo = new ProcessStartInfo("cmd.exe", "/c \"" + file.FullName + "\"");
                    ProcessInfo.CreateNoWindow = true;
                    ProcessInfo.UseShellExecute = false;
                    // *** Redirect the output ***
                    ProcessInfo.RedirectStandardError = true;
                    ProcessInfo.RedirectStandardOutput = true;

                    Process process = new Process();
                    process.StartInfo = ProcessInfo;
                    process.OutputDataReceived += new DataReceivedEventHandler(ProcessOutputHandler);
                    process.ErrorDataReceived += new DataReceivedEventHandler(ProcessOutputHandler);

                    process.Start();

                    // Reading both streams asynchronously keeps their pipe buffers drained, so a
                    // script with a lot of output can't stall on a full pipe.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();

                    DateTime timeOut = DateTime.Now.AddMinutes(1);
                    // Polls every 100 ms until the process exits or one minute passes; a script
                    // still running after that is killed.
                    while (!process.HasExited && timeOut > DateTime.Now)
                    {
                        process.WaitForExit(100);
                    }

                    if(!process.HasExited)
                    {
                        try
                        {
                            process.Kill();
                        }
                        catch(Exception e)
                        {
                            _log.Warn("Failed to kill script process: ", e);
                        }
                    }

                    process.Close();
                }
                catch (Exception e)
                {
                    _log.Warn("Failed to run script" + state.ToString(), e);
                }
            }
            catch (Exception e)
            {
                _log.Warn("Failed to setup script " + state.ToString() + " to run", e);
            }
        }


        //The output from the process is sent though this event handler, this makes it aynchronous as the process is running.
        private void ProcessOutputHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            // Collect the process output.
            if (!String.IsNullOrEmpty(outLine.Data))
            { 
                _log.Info("Script OUTPUT: " + outLine.Data);
            }
        }

        /// <summary>
        /// Creates zero-byte MonitorOn.cmd and MonitorOff.cmd files in the scripts folder under the
        /// parent of this assembly's folder, but only if that folder exists. Existing files are
        /// left untouched, and an empty .cmd runs and does nothing.
        /// </summary>
        public static void SetupScripts()
        {
            DirectoryInfo runningPath = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

            DirectoryInfo scripts = new DirectoryInfo(Path.Combine(runningPath.Parent.FullName, "scripts"));
            if(scripts.Exists)
            {
                FileInfo monitorOn = new FileInfo(Path.Combine(scripts.FullName, MONITOR_ON));
                if (!monitorOn.Exists)
                    monitorOn.Create().Close();

                FileInfo monitorOff = new FileInfo(Path.Combine(scripts.FullName, MONITOR_OFF));
                if (!monitorOff.Exists)
                    monitorOff.Create().Close();
            }
        }
    }
}
