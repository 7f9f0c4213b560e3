/*
 * Drives the install, upgrade and removal of a Windows service from a console entry point. Main
 * reads the first argument: "/u" removes the service and its folder, "/s" upgrades it, and no
 * argument installs it if it is not already registered. Install and upgrade both copy the service
 * executable, its libraries and WatchGuard.exe from this program's folder into a "Guardian"
 * subfolder, and they register the copied executable, so that folder must be filled before the
 * service is installed. Every step logs through the static log field, so InitLogger must run
 * before anything else. After an install or upgrade, the service's failure actions are read back
 * through sc.exe and rewritten when they lack a restart.
 */
using log4net;
using Valvavel.PlayerContracts;
using ServiceTools;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Guardian = Valvavel.PlayerContracts.Constants;

namespace GuardianInstaller
{
    class Program
    {
        /// <summary>
        /// Set only by InitLogger. If the logger setup throws, it stays null.
        /// </summary>
        static ILog log = null;

        /// <summary>
        /// Builds a log4net configuration from the embedded resource template, writes it next to
        /// the running executable and loads it. The log file goes to the same folder. The [LOG_DIR]
        /// and [LOG_LEVEL] placeholders are replaced before writing, so the log level is always
        /// INFO.
        /// </summary>
        static void InitLogger()
        {
            try
            {
                FileInfo logFile = null;
                DirectoryInfo logDir = null;
                // The log folder is the folder that holds the running executable.
                logDir = new DirectoryInfo(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location));
                if(!logDir.Exists)
                {
                    logDir.Create();
                }

                logFile = new FileInfo(Path.Combine(logDir.FullName, @"log.config"));
                // A config file left by an earlier run is deleted first. If it cannot be deleted,
                // a new subfolder with a random GUID suffix is used instead, so both the config
                // and, through [LOG_DIR], the log file land in that fresh folder.
                if (logFile.Exists)
                {
                    try
                    {
                        logFile.Delete();                        
                    }
                    catch (Exception)
                    {
                        logDir = new DirectoryInfo(Path.Combine(logDir.FullName, @"TempLogFolder_" + Guid.NewGuid().ToString()));
                        if (!logDir.Exists)
                        {
                            logDir.Create();
                        }
                        logFile = new FileInfo(Path.Combine(logDir.FullName, @"log.config"));
                    }
                }
                String logConfigString = GuardianInstaller.Properties.Resources.log;
                logConfigString = logConfigString.Replace(@"[LOG_DIR]", logDir.FullName);
                logConfigString = logConfigString.Replace(@"[LOG_LEVEL]", "INFO");
                // The event log entry is best effort. Writing it can fail, for example when the
                // event source is not registered and cannot be created, and that must not stop the
                // logging setup.
                try
                {
                    EventLog.WriteEntry("Valvavel Player 10 Guardian Installer", "Logging initated to " + logFile.FullName);
                }
                catch { }
                // Create makes the file or truncates it. The writer is closed before Configure so
                // that log4net reads the complete XML.
                FileStream fs = logFile.Create();
                StreamWriter writer = new StreamWriter(fs);
                writer.Write(logConfigString);
                writer.Close();
                fs.Close();
                log4net.Config.XmlConfigurator.Configure(logFile);
                log = LogManager.GetLogger(typeof(Program));
                log.Info("Logger initalized and started with Log level: INFO");
            }
            catch (Exception ex)
            {
                // If any step fails, this event log entry is the only trace, and log stays null.
                try
                {
                    EventLog.WriteEntry("Valvavel Player 10 Guardian Installer", "Failed to start logging with exception: " + ex);
                }
                catch { }
                // What can we do...                 
            }
        }

        /// <summary>
        /// Chooses the action from the first argument: "/u" uninstalls, "/s" upgrades silently with
        /// the second argument selecting the source version, and anything else installs. Example:
        /// the arguments "/s 9" call UpgradeGuardianService(9), while "/s" alone or "/s 10" call it
        /// with 10.
        /// </summary>
        static void Main(string[] args)
        {
            InitLogger();

            if (args != null && args.Length > 0)
            {
                log.Info("Got following arguments:");
                foreach (var arg in args)
                    log.Info(arg);
            }
            else
                log.Info("No arguments");

            log.Info($"Service name: {Valvavel.PlayerContracts.Constants.ServiceName}");

            if (args.Length > 0 && args[0] == "/u")
            {
                // Uninstall
                UninstallGuardian();
                return;
            }
            else if (args.Length > 0 && args[0] == "/s")
            {
                // Silent install, so we're just upgrading
                if(args.Length > 1 && args[1] == "9")
                {
                    UpgradeGuardianService(9);
                }
                else
                {
                    UpgradeGuardianService(10);
                }
                // Runs after the service has been removed and registered again, so the failure
                // actions are checked against the new registration.
                CheckRecoveryPlan();
                return;
            }

            // Default install
            log.Info($"Installing new Guardian Service...");
            bool isInstalled = false;
            // An exception while querying counts as not installed, so the install path runs.
            try {
                isInstalled = ServiceInstaller.ServiceIsInstalled(Valvavel.PlayerContracts.Constants.ServiceName);
            } catch {}

            if (!isInstalled)
            {
                InstallGuardian();
            }
            else
            {
                // Even when nothing is installed, the recovery plan is still checked and repaired.
                CheckRecoveryPlan();
                log.Info($"Guardian Service is already installed, will do nothing.");
            }
        }

        /// <summary>
        /// Removes the old service, named according to fromVersion. It then refreshes the files in
        /// the Guardian folder and registers the new executable under the current service name. Any
        /// exception ends the rest of the upgrade and is only logged, not rethrown, so Main still
        /// goes on to CheckRecoveryPlan.
        /// </summary>
        static void UpgradeGuardianService(int fromVersion)
        {
            try
            {

                log.Info("Upgrading Guardian Service...");

                string myApplicationPath = Assembly.GetEntryAssembly().Location;
                System.IO.DirectoryInfo guardianDir = new DirectoryInfo(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(myApplicationPath), "Guardian"));
                
                UninstallService(fromVersion);

                bool watchguardSuccess = false;
                var counter = 0;
                // Makes up to five tries, two seconds apart. Each try kills any running WatchGuard
                // and renames its file to a unique .old name, so the later copy has a free path. A
                // missing WatchGuard.exe also makes MoveTo throw, which uses all five tries (about
                // ten seconds). After the fifth failure the upgrade continues anyway.
                while (!watchguardSuccess && counter < 5)
                {
                    // We must stop the watchguard so we can copy a new exe file
                    try
                    {
                        StopWatchGuard();
                        System.IO.FileInfo wgFile = new FileInfo(Path.Combine(guardianDir.FullName, "WatchGuard.exe"));
                        wgFile.MoveTo(Path.Combine(guardianDir.FullName, "WatchGuard-" + Guid.NewGuid().ToString() + ".old"));
                        watchguardSuccess = true;
                    }
                    catch (Exception)
                    {
                        log.Warn("Failed to stop and rename watchguard.exe. Wait and try again");
                        Thread.Sleep(2000);
                        counter++;
                    }
                }

                log.Info("Will now copy and replace the Guardian Service exe file");
                String guardianServiceFilePath = CopyGuardianExe(guardianDir);

                CopyDependencies(guardianDir);

                System.Threading.Thread.Sleep(1000);
                log.Info("Will now install and start the Guardian Service");

                // Registration uses the copy inside the Guardian folder, not the file next to this
                // installer, which is why the files had to be copied first.
                ServiceInstaller.InstallAndStart(Valvavel.PlayerContracts.Constants.ServiceName, Valvavel.PlayerContracts.Constants.ServiceName, guardianServiceFilePath);

                // Since we're copying the guardian service to a different folder, we need to put the watchguard.exe too
                System.IO.FileInfo watchGuardFile = new FileInfo(Path.Combine(Path.GetDirectoryName(myApplicationPath), "WatchGuard.exe"));
                // The new WatchGuard.exe, when it is there, is copied only after the service has been
                // started, and it overwrites any file of the same name.
                if (watchGuardFile.Exists)
                    watchGuardFile.CopyTo(Path.Combine(guardianDir.FullName, watchGuardFile.Name), true);
            }
            catch (Exception ex)
            {
                log.Error($"Failed to upgrade with exception: {ex}");
            }
        }

        /// <summary>
        /// Stops and unregisters the service, then checks that it is gone. A fromVersion of 9
        /// targets the older service name; any other value targets the current one.
        /// </summary>
        static void UninstallService(int fromVersion)
        {
            log.Info($"Uninstall Guardian Service...");
            var serviceName = Valvavel.PlayerContracts.Constants.ServiceName;
            if (fromVersion == 9) {
                serviceName = "Valvavel Player Guardian";
                log.Info($"Uninstalling Player 9 guardian because this is an upgrade");
            }

            if (ServiceInstaller.ServiceIsInstalled(serviceName))
            {

                log.Info($"Stopping Guardian Service...");
                ServiceInstaller.StopService(serviceName);
                // Waits five seconds for the stop to settle. Any process still running under the
                // service executable's image name is then killed, and kill failures are ignored.
                Thread.Sleep(5000);
                try {
                    foreach (Process p in Process.GetProcessesByName("Valvavel Player Guardian")) {
                        p.Kill();
                    }
                }
                catch {}
                log.Info($"Uninstalling Guardian Service...");
                ServiceInstaller.Uninstall(serviceName);
                // Waits twenty seconds before checking. If the service is still registered, the
                // failure is only logged, and the caller cannot tell because the method returns
                // nothing.
                Thread.Sleep(20000);
                if (ServiceInstaller.ServiceIsInstalled(serviceName))
                {
                    log.Error($"Failed to uninstall Guardian Service");
                    return;
                }                              

                log.Info($"Successfully uninstalled Guardian Service");
            }
            else
            {
                log.Info($"Guardian Service was not found installed on this computer. Will not stop it or uninstall it.");
            }
        }


        /**
        * Checks if the service is installed, or not, for a max amout of time.
        * Parameters:
        *  string serviceName - The name of the service
        *  TimeSpan timeOut - How long you want to try this for. Example: new TimeSpan(0, 0, 2, 0) will try it for 2 minutes.
        *  bool checkExists - If true it will CheckExists, if false, If will check that the service does not exists.
        */
        private static void CheckServiceInstalled(string serviceName, TimeSpan timeOut, bool checkExists)
        {
            // Polls once a second until the installed state equals checkExists or the deadline
            // passes. Either way it returns without reporting which one happened; a two-minute
            // timeout allows at most about 120 checks.
            DateTime timeOutDateTime = DateTime.Now.Add(timeOut);
            while (timeOutDateTime > DateTime.Now)
            {
                if (ServiceInstaller.ServiceIsInstalled(serviceName) == checkExists)
                {
                    break;
                }
                System.Threading.Thread.Sleep(1000);
            }
        }

        /**
        * Checks the current service status for a max amount of time
        * Parameters:
        *  string serviceName - The name of the service
        *  TimeSpan timeOut - How long you want to try this for. Example: new TimeSpan(0, 0, 2, 0) will try it for 2 minutes.
        *  bool CheckRunning - if true, the method will exit when the service is started, false when stopped.
        */
        private static void CheckServiceStatus(string serviceName, TimeSpan timeOut, bool CheckRunning)
        {
            // Each round queries the status once, because the condition for the other mode
            // short-circuits. As in CheckServiceInstalled, the caller gets no sign of whether the
            // deadline or the state ended the wait.
            DateTime timeOutDateTime = DateTime.Now.Add(timeOut);
            while (timeOutDateTime > DateTime.Now)
            {
                if ((CheckRunning && ServiceInstaller.GetServiceStatus(serviceName) == ServiceState.Running) || ((!CheckRunning) && ServiceInstaller.GetServiceStatus(serviceName) == ServiceState.Stopped))
                {
                    break;
                }
                System.Threading.Thread.Sleep(1000);
            }

        }

        /// <summary>
        /// Removes the current service, kills WatchGuard, then clears the Guardian folder next to
        /// this executable. Failures are logged and never rethrown.
        /// </summary>
        static void UninstallGuardian()
        {
            try
            {
                log.Info($"Uninstalling Guardian...");
                UninstallService(10);

                StopWatchGuard();
                Thread.Sleep(500);

                // Try and delete the Guardian folder (if the deep delete in the InstallPlayer.exe did not execute)
                string myApplicationPath = Assembly.GetEntryAssembly().Location;
                System.IO.DirectoryInfo guardianDir = new DirectoryInfo(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(myApplicationPath), "Guardian"));                
                try
                {
                    
                    if (guardianDir.Exists)
                    {
                        log.Info($"Deleting guardian directory: {guardianDir.FullName}");
                        // Try and delete the guardian directory
                        bool successDelete = true;                        
                        foreach (var file in guardianDir.GetFiles())
                        {
                            // Files whose extension ends in CMD, in any letter case, are kept, and
                            // keeping one means the folder itself is also left in place. For
                            // example, a folder holding only a .dll and a .cmd loses the .dll but
                            // keeps the .cmd and the folder. A file that cannot be deleted throws
                            // and stops the loop, which the warning below reports.
                            if (!file.Extension.ToUpper().EndsWith("CMD"))
                                file.Delete();
                            else // We found our command line batch file, so we will not be able to delete the directory
                                successDelete = false;
                        }
                        if(successDelete)
                            guardianDir.Delete(true);
                    }
                    else
                    {
                        log.Error($"Could not find Guardian Service directory: {guardianDir.FullName}");
                    }
                }
                catch (Exception ex)
                {
                    log.Warn($"Failed to remove guardian directory", ex);
                }                
            }
            catch (Exception ex)
            {
                log.Error("Failed to uninstall: " + ex);
            }             
        }

        /// <summary>
        /// Kills every process named WatchGuard and waits up to ten seconds for each to exit. A
        /// Win32Exception (the process cannot be terminated) or an InvalidOperationException (it
        /// has already exited) is logged, and the loop moves on to the next process. Any other
        /// exception reaches the caller.
        /// </summary>
        private static void StopWatchGuard()
        {
            // Kill any watchguard instance...
            log.Info($"Stopping the WatchGuard...");
            foreach (Process p in Process.GetProcessesByName("WatchGuard"))
            {
                log.Info($"Trying to kill WatchGuard process...");
                try
                {
                    p.Kill();
                    p.WaitForExit(10000);
                }
                catch (System.ComponentModel.Win32Exception e)
                {
                    log.Warn("Failed to kill WatchGuard process with exception: " + e.ToString());
                }
                catch (InvalidOperationException ee)
                {
                    log.Warn("Failed to kill WatchGuard process with exception: " + ee.ToString());
                }
            }
        }


        /// <summary>
        /// Fresh install: stops WatchGuard, fills the Guardian folder, then registers and starts
        /// the copied service executable. There is no outer catch here, so an exception from the
        /// file copies ends the program.
        /// </summary>
        static void InstallGuardian()
        {
            log.Info($"Installing guardian...");

            // Kill any watchguard instance...
            StopWatchGuard();                              
                       
            string myApplicationPath = Assembly.GetEntryAssembly().Location;
            System.IO.DirectoryInfo guardianDir = new DirectoryInfo(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(myApplicationPath), "Guardian"));
            // Create does nothing if the folder already exists, so a rerun reuses it.
            guardianDir.Create();

            String guardianServiceFilePath = CopyGuardianExe(guardianDir);   
            
            CopyDependencies(guardianDir);           

            // WatchGuard.exe is copied when it is there; as in the upgrade, the service is installed
            // without it.
            System.IO.FileInfo watchGuardFile = new FileInfo(Path.Combine(Path.GetDirectoryName(myApplicationPath), "WatchGuard.exe"));
            if (watchGuardFile.Exists)
                watchGuardFile.CopyTo(Path.Combine(guardianDir.FullName, watchGuardFile.Name), true);

            log.Info($"Installing Guardian Service and starting it...");            
                        
            // Makes up to five install attempts, five seconds apart. Success breaks out of the
            // loop; after the fifth failure the loop ends with only the logged errors.
            int counter = 5;
            int i = 0;
            while (i < counter)
            {
                try
                {
                    ServiceInstaller.InstallAndStart(Guardian.ServiceName, Guardian.ServiceName, guardianServiceFilePath);                       
                }
                catch (Exception ex)
                {
                    log.Error("Failed to install service", ex);
                    Thread.Sleep(5000);
                    i++;
                    continue;
                }
                break;     
            }

            // Runs whether or not the installation succeeded.
            CheckRecoveryPlan();
        }

        /// <summary>
        /// Copies five fixed libraries from this executable's folder into dir. A file that fails to
        /// copy is logged and skipped, so a missing library does not stop the install or upgrade.
        /// </summary>
        private static void CopyDependencies(DirectoryInfo dir)
        {
            List<string> extraFiles = new List<string>();
            extraFiles.Add("log4net.dll");
            extraFiles.Add("PlayerContracts.dll");
            extraFiles.Add("Newtonsoft.Json.dll");
            extraFiles.Add("Microsoft.Deployment.WindowsInstaller.dll");
            extraFiles.Add("Microsoft.Deployment.WindowsInstaller.Linq.dll");

            foreach (var f in extraFiles)
            {
                var sourceFileInfo = new System.IO.FileInfo(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), f));
                try
                {
                    // Use our own copy file using file stream to circumvent windows permission problems when copying the .NET executables or dependencies 
                    CopyFile(sourceFileInfo.FullName, Path.Combine(dir.FullName, sourceFileInfo.Name));                    
                }
                catch (Exception ex)
                {
                    log.Warn($"Failed to copy critical dependency file {f}");
                    log.Warn("", ex);
                }
            }
        }

        /// <summary>
        /// The source is opened first, with FileShare.ReadWrite, so a file that another process has
        /// open for writing can still be read. Only then is the destination deleted, so a missing
        /// source throws before the old destination is touched.
        /// </summary>
        static void CopyFile(string source, string destination)
        {
            using (FileStream sourceStream = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {

                if (File.Exists(destination))
                {                    
                    File.Delete(destination);
                }

                using (FileStream destinationStream = new FileStream(destination, FileMode.Create))
                {

                    byte[] buffer = new byte[65536]; // Read 64kb's at a time
                    int bytesRead;
                    // Copies in 64 KB chunks until Read returns 0. For example, a 150000-byte file
                    // takes reads of 65536, 65536 and 18928 bytes.
                    while ((bytesRead = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        destinationStream.Write(buffer, 0, bytesRead);
                    }
                }                
            }
        }

        /// <summary>
        /// Copies the service executable into dir, overwriting any existing copy, and returns the
        /// target path used for service registration.
        /// </summary>
        static String CopyGuardianExe(DirectoryInfo dir)
        {
            string guardianExePath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "Valvavel Player Guardian.exe");
            var sourceFile = new FileInfo(guardianExePath);

            var targetFilePath = Path.Combine(dir.FullName, sourceFile.Name);
            log.Info($"Copying exefile from {sourceFile.FullName} to {targetFilePath}");
            try
            {
                sourceFile.CopyTo(targetFilePath, true);
            }
            catch (Exception)
            {
                // When the overwrite fails, the existing target is moved aside under a unique name
                // ending in .old and the copy is retried. An exception from this second attempt is
                // not caught here.
                log.Warn("Failed to copy exe file, will try to rename the old file");
                var FILE = new FileInfo(targetFilePath);
                FILE.MoveTo(targetFilePath + "_" + Guid.NewGuid().ToString() + ".old");
                sourceFile.CopyTo(targetFilePath, true);
            }

            return targetFilePath;
        }

        #region Recovery Plan

        /// <summary>
        /// Stored the result from sc.exe.
        /// </summary>
        private static String result = "";


        /// <summary>
        /// Checks the recovery plan and set it correctly if it fails.
        /// </summary>
        public static void CheckRecoveryPlan()
        {
            // The qfailure query passes 5000 as sc's buffer size argument, and the plan counts as
            // correct if the output contains RESTART anywhere. Otherwise new failure actions are
            // written: restart after 60000, 120000 and 600000 ms (1, 2 and 10 minutes) for the
            // first three failures, with the failure count reset after 86400 seconds (one day).
            // That write counts as successful when sc's output contains SUCCESS.
            if (!RunServiceConfig("qfailure", "5000", "RESTART"))
            {
                // Recovery in service settings can be configured using sc, for more information, run "sc failure /?" in command prompt
                RunServiceConfig("failure", "reset= 86400 actions= restart/60000/restart/120000/restart/600000", "SUCCESS");
            }
        }

        /// <summary>
        /// Runs the sc.exe with the given command and argument parameters. The string result from sc.exe will be 
        /// saved in the result field.
        /// </summary>
        /// <param name="command">The command toss to sc.exe.</param>
        /// <param name="arguments">The arguments for the specified command.</param>
        /// 
        private static bool RunServiceConfig(string command, string arguments, string matchString = "SUCCESS")
        {
            // result is shared with process_OutputDataReceived and cleared before each run, so
            // each call matches only its own output.
            result = "";
            using (Process p = new Process())
            {
                try
                {
                    ProcessStartInfo startInfo = p.StartInfo;
                    startInfo.FileName = "sc";
                    startInfo.RedirectStandardOutput = true;
                    startInfo.UseShellExecute = false;

                    // Output lines arrive through this handler after BeginOutputReadLine, and the
                    // handler is detached in finally whatever happens.
                    p.OutputDataReceived += new DataReceivedEventHandler(process_OutputDataReceived);

                    // Quotes the service name. For example, the command qfailure with the argument
                    // 5000 gives qfailure "<service name>" 5000.
                    startInfo.Arguments = string.Format("{0} \"{1}\" {2}", command, Valvavel.PlayerContracts.Constants.ServiceName, arguments);
                    log.Info($"Run sc with arguments {startInfo.Arguments}");

                    startInfo.CreateNoWindow = true;
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    p.Start();
                    p.BeginOutputReadLine();
                    log.Info("Read output from command");

                    // The parameterless WaitForExit also waits until the redirected output has
                    // been fully read, so result is complete when it is used below.
                    p.WaitForExit();
                    var exitCode = p.ExitCode;
                    p.Close();
                }
                catch (Exception ex)
                {
                    // A failure to run sc is only logged, and the match below then runs on
                    // whatever result holds.
                    log.Error("Failed to run command sucessfully. Got Error ", ex);
                }
                finally
                {
                    // A new delegate for the same static method compares equal, so this removes
                    // the handler attached above.
                    p.OutputDataReceived -= new DataReceivedEventHandler(process_OutputDataReceived);
                }
            }
            log.Info(result);
            // A leading "!" inverts the match
            if (matchString.StartsWith("!")) {
                 // Example: "!FAILED" loses its mark and returns true only when the output does
                 // not contain FAILED.
                 matchString = matchString.Substring(1);
                 return !result.Contains(matchString);
            }
            // A plain, case-sensitive substring match on the joined output.
            return result.Contains(matchString);
        }

        /// <summary>
        /// Is called when sc.exe outputs any data.
        /// </summary>
        /// <param name="sender">the object.</param>
        /// <param name="e">Event handler.</param>
        private static void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Lines are appended without separators, so "a" followed by "b" gives "ab", and a
            // match string could span a line break. The final callback at the end of the stream
            // carries null Data, which appends nothing.
            result += e.Data;
        }

        #endregion Recovery Plan
    }
}
