/*
 * Supervises the player processes on a Windows machine. Start tunes the registry, hosts this
 * object as a WCF service, prepares the upgrade scripts and then blocks in a polling loop until
 * Stop clears the running flag. Players register, send keep-alives and unregister over WCF, and
 * the loop restarts players that died or stopped reporting and kills stray player and subprocess
 * instances. A separate WatchGuard process polls GetWatchGuardEvents: the queued events carry its
 * instructions, and each poll also serves as its heartbeat. LOCK serializes the loop's checks with
 * registration and restart, while the event, player and stray-process lists are each locked on
 * their own object.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.ServiceModel;
using GuardianService.Contract;
using Valvavel.PlayerContracts;
using log4net;
using System.ServiceProcess;
using System.Management;
using System.Threading;
using System.Diagnostics;
using Newtonsoft.Json;
using Valvavel.PlayerContracts.Configuration;
using GuardianService.Managers;
using Valvavel.WinPlayer.Utils;
using Valvavel.PlayerContracts.Utils;
using System.Configuration.Install;
using System.Linq;
using GuardianService.Contract.Entities.Events;
using Microsoft.Win32;
using System.Text;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace GuardianService.Core
{
    /// <summary>
    /// WCF serves every call with the one GuardianCore instance given to ServiceHost in Start,
    /// which requires Single instancing. Multiple concurrency lets those calls run on several
    /// threads at once, alongside the Run loop, so shared lists and flags are reached from more
    /// than one thread.
    /// </summary>
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, InstanceContextMode = System.ServiceModel.InstanceContextMode.Single)]
    class GuardianCore : IPlayerGuardianServices
    {
        protected static ILog log = LogManager.GetLogger(typeof(GuardianCore));

        private ServiceHost host;
        private bool running = true;
        private bool showingTaskbar = true;
        /// <summary>
        /// Queue of instructions for the WatchGuard process. Writers lock the list itself, and
        /// GetWatchGuardEvents drains it on each poll.
        /// </summary>
        private List<WatchGuardEventDTO> WatchGuardEvents = new List<WatchGuardEventDTO>(); 
        private List<Player> players = new List<Player>();
        /// <summary>
        /// Process ids of WinPlayer instances found unregistered in one CheckPlayerProcesses pass.
        /// They are judged again, and killed if still unregistered, on the next pass, and
        /// StopPlayer also adds ids here.
        /// </summary>
        private List<int> rougeProcesses = new List<int>();
        /// <summary>
        /// Maps a child process id to its parent player process id. CheckPlayerProcesses kills a
        /// child whose parent is no longer a registered, running player.
        /// </summary>
        private Dictionary<int, int> rougeChildProcesses = new Dictionary<int, int>();
        /// <summary>
        /// Per player identifier, the nextReboot value of its last scheduled restart. It is used to
        /// keep scheduled restarts at least six hours apart.
        /// </summary>
        private Dictionary<string, DateTime> lastScheduledRestart = new Dictionary<string, DateTime>();
        /// <summary>
        /// A registered player whose last keep-alive is older than these two minutes is restarted
        /// by KeepPlayersAlive.
        /// </summary>
        private TimeSpan playerTimeout = new TimeSpan(0,2,0);
        /// <summary>
        /// MinValue means no poll has ever been seen, so CheckWatchGuard reports the WatchGuard as
        /// not running until the first GetWatchGuardEvents call.
        /// </summary>
        private DateTime watchGuardLastSeen = DateTime.MinValue;
        /// <summary>
        /// The WatchGuard counts as alive while its last poll is at most five seconds old; the same
        /// span paces the loop's WatchGuard check.
        /// </summary>
        private TimeSpan watchGuardTimeout = new TimeSpan(0, 0, 5);
        /// <summary>
        /// Declares the Windows Error Reporting function that excludes an executable from error
        /// reporting.
        /// </summary>
        [DllImport("wer.dll", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = false)]
        private static extern int WerAddExcludedApplication(string pwzExeName, bool bAllUsers);
        private bool useHideTaskbar = false;
        /// <summary>
        /// When true, the Run loop skips all its checks and keeps pushing their deadlines forward.
        /// Registration, restart and upgrade set it while they change the player list.
        /// </summary>
        private bool pauseCheck = false;
        /// <summary>
        /// Upgrade gate used with Interlocked: 0 means idle and 1 means an upgrade is running. It
        /// is an int because Interlocked.CompareExchange has no bool overload.
        /// </summary>
        private int upgradeInProgress = 0;
        private bool supressingExplorer = false;
        private bool useSupressExplorer = false;
        /// <summary>
        /// Windows Installer upgrade code used by UninstallPlayer to enumerate installed products
        /// of the player.
        /// </summary>
        private const string UPGRADE_CODE = "{B05B8BC2-6FAF-4038-84CF-F7EFCABDF765}";
        /// <summary>
        /// msiexec gets ten minutes (600000 ms) per attempt before RunWindowsInstaller gives up on
        /// it.
        /// </summary>
        private const int MSI_OPERATION_TIMEOUT_MS = 10 * 60 * 1000;
        private const int MSI_BUSY_RETRY_COUNT = 5;
        private const int MSI_BUSY_RETRY_DELAY_MS = 30 * 1000;
        /// <summary>
        /// Exit code 1618 means another Windows Installer operation holds the installer, and it is
        /// the only code that is retried. Exit codes 1641 and 3010 are treated as success with a
        /// restart pending.
        /// </summary>
        private const int MSI_ERROR_INSTALL_ALREADY_RUNNING = 1618;
        private const int MSI_SUCCESS_REBOOT_INITIATED = 1641;
        private const int MSI_SUCCESS_REBOOT_REQUIRED = 3010;
        private NodeManager _nodeManager = null;
        private string _playerInstallationDir;

        /// <summary>
        /// Held by the Run loop around all periodic checks and by RegisterPlayer and RestartPlayer.
        /// A restart therefore never overlaps a check pass. Monitor locks are reentrant, so
        /// RestartPlayer can take it again when called from the loop.
        /// </summary>
        private object LOCK = new object();
        private DateTime LastPlayerAliveTime = DateTime.Now;
        /// <summary>
        /// Grace period after a re-registration in which a player that has sent no keep-alive yet
        /// is not restarted.
        /// </summary>
        private TimeSpan TimeBeforePlayerRestart = new TimeSpan(0, 5, 0);

        /// <summary>
        /// Script names resolved next to this assembly by ExecuteCommand. CheckCommandFiles creates
        /// them if absent.
        /// </summary>
        static string PreUninstall = "PreUninstall.cmd";
        static string PostUninstall = "PostUninstall.cmd";
        static string PostUpgrade = "PostUpgrade.cmd";
        /// <summary>
        /// Process names without the .exe extension, as GetProcessesByName expects.
        /// KillErrorReporting closes these processes while any player is registered.
        /// </summary>
        static List<string> ErrorReportingProcesses = new List<string>() { "dw20", "dwwin", "drwatson", "drwtsn32", "WerFault", "MusNotification", "MusNotificationUx" };

        /// <summary>
        /// Entry point of the service core. It runs the whole start-up sequence and then blocks
        /// inside Run until Stop sets running to false, so the caller must invoke it on its own
        /// thread.
        /// </summary>
        internal void Start()
        {
            // Sets process-wide Json.NET defaults, so every JsonConvert call, including settings
            // parsing in RegisterPlayer and UpdateSettings, reads and writes dates as ISO 8601 in
            // UTC.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling = DateTimeZoneHandling.Utc
            };

            log.Info("Starting Guardian Core...");
            try
            {
                log.Info("Version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString());
            }
            catch { }

            // Enables SystemDefaultTlsVersions and SchUseStrongCrypto for the .NET 2.0 and 4.0
            // runtimes in both the 64-bit and WOW6432Node views. These well-known values make
            // older runtimes use the operating system's TLS versions and strong crypto. A value
            // that already exists is left as is.
            CheckAndSetLocalMachineRegistry(@"SOFTWARE\WOW6432Node\Microsoft\.NETFramework\v2.0.50727\", "SystemDefaultTlsVersions", 1, RegistryValueKind.DWord);
            CheckAndSetLocalMachineRegistry(@"SOFTWARE\WOW6432Node\Microsoft\.NETFramework\v2.0.50727\", "SchUseStrongCrypto", 1, RegistryValueKind.DWord);
            CheckAndSetLocalMachineRegistry(@"SOFTWARE\Microsoft\.NETFramework\v2.0.50727\", "SystemDefaultTlsVersions", 1, RegistryValueKind.DWord);
            CheckAndSetLocalMachineRegistry(@"SOFTWARE\Microsoft\.NETFramework\v2.0.50727\", "SchUseStrongCrypto", 1, RegistryValueKind.DWord);

            CheckAndSetLocalMachineRegistry(@"SOFTWARE\WOW6432Node\Microsoft\.NETFramework\v4.0.30319\", "SystemDefaultTlsVersions", 1, RegistryValueKind.DWord);
            CheckAndSetLocalMachineRegistry(@"SOFTWARE\WOW6432Node\Microsoft\.NETFramework\v4.0.30319\", "SchUseStrongCrypto", 1, RegistryValueKind.DWord);
            CheckAndSetLocalMachineRegistry( @"SOFTWARE\Microsoft\.NETFramework\v4.0.30319\", "SystemDefaultTlsVersions", 1, RegistryValueKind.DWord);
            CheckAndSetLocalMachineRegistry(@"SOFTWARE\Microsoft\.NETFramework\v4.0.30319\", "SchUseStrongCrypto", 1, RegistryValueKind.DWord);


            try
            {
                RegistryKey rk = Registry.LocalMachine;
                // Sets the Windows Store policy value that blocks offers to upgrade the operating
                // system. Failures, such as missing rights, are ignored.
                rk.CreateSubKey(@"SOFTWARE\Policies\Microsoft\WindowsStore\").SetValue("DisableOSUpgrade", 1, RegistryValueKind.DWord);
            }
            catch { }

            try
            {
                // The main address used for registrering uri.
                string baseAddress = Constants.GuardianUrl;
                // The actual service implementation.
                host = new ServiceHost(this, new Uri[] { new Uri(baseAddress) });
                log.Info("Trying to host at: " + baseAddress);

                // The binding comes from GuardianConnection for this address. The timeouts below
                // override its defaults.
                System.ServiceModel.Channels.Binding pipeBinding = GuardianConnection.CreateBinding(baseAddress);
                // The 25-minute send and receive windows leave room for calls such as
                // UpgradePlayer, which sleep between steps and wait up to ten minutes per msiexec
                // attempt.
                pipeBinding.SendTimeout = new TimeSpan(0, 25, 0);
                pipeBinding.ReceiveTimeout = new TimeSpan(0, 25, 0);
                pipeBinding.OpenTimeout = new TimeSpan(0, 5, 0);
                pipeBinding.CloseTimeout = new TimeSpan(0, 5, 0);
                
                // The empty relative address puts the endpoint at the base address itself, so
                // clients connect to Constants.GuardianUrl directly.
                host.AddServiceEndpoint(typeof(IPlayerGuardianServices), pipeBinding, String.Empty);
                host.Open();
                log.Info("Host opened at " + baseAddress);

            }
            catch (Exception ex)
            {
                // A hosting failure is only logged. Start continues and the loop still supervises
                // processes, but no player can register or poll.
                log.Error("Failed to host WCF with exception: " + ex);
            }

            // Turns off both the legacy and the current Windows error reporting through their
            // registry values. KillErrorReporting also closes any dialog that still appears.
            DisableErrorReporting();

            // Must precede CheckIfUpgraded, because that method may run PostUpgrade.cmd, which
            // CheckCommandFiles writes when it is missing.
            CheckCommandFiles();
            CheckIfUpgraded();

            ScriptUtils.SetupScripts();

            // NodeManager is used statically here and in Stop and the upgrade path. Each Stop in
            // the upgrade path is paired with a Start on the abort route.
            NodeManager.Start();

            log.Info("Guardian Core started");
            // Blocks here until Stop sets running to false, so the log line above marks the end of
            // start-up rather than the end of Start.
            Run();

        }

        /// <summary>
        /// Creates the key path under HKLM if needed and writes the value only when that name is
        /// absent. An administrator's existing value, even a different one, is kept. Errors are
        /// logged, never thrown.
        /// </summary>
        private void CheckAndSetLocalMachineRegistry(string path, string key, object val, RegistryValueKind kind)
        {
            try
            {
                RegistryKey registry = Registry.LocalMachine;
                var subkey = registry.CreateSubKey(path);
                // Checks by value name only, so an existing value of 0 stays 0.
                if (!subkey.GetValueNames().Contains(key))
                {
                    log.Info($@"Add Registry LocalMachine {path}{key}={val}");
                    subkey.SetValue(key, val, kind);
                }
            }
            catch (Exception ex)
            {
                log.Error($@"Failed to check or/and set registry for {path} -> {key}={val}", ex);
            }
            
        }
        /// <summary>
        /// Each key is opened for writing and changed only if it exists. When OpenSubKey returns
        /// null, the SetValue call throws and the empty catch skips that key.
        /// </summary>
        private void DisableErrorReporting()
        {
            try
            {
                // DoReport=0 is the legacy reporting switch.
                Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\PCHealth\ErrorReporting\", true).SetValue("DoReport", 0, RegistryValueKind.DWord);
            }
            catch {}

            try
            {
                // Disabled=1 is the Windows Error Reporting switch.
                Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\Windows Error Reporting\", true).SetValue("Disabled", 1, RegistryValueKind.DWord);
            }
            catch {}
        }

        /// <summary>
        /// Detects a finished Guardian upgrade and runs PostUpgrade.cmd once per upgrade. The
        /// upgrade counts as finished when the Guardian executable in the installation directory
        /// and its copy in the Guardian subfolder both exist and have equal size and last write
        /// time. The "upgraded" marker file next to this assembly records that the script already
        /// ran, and UpgradePlayerInternal deletes the marker so the next upgrade runs the script
        /// again.
        /// </summary>
        private void CheckIfUpgraded()
        {
            lock (WatchGuardEvents)
            {
                // Queues a STATUS request for the WatchGuard before the file comparison.
                WatchGuardEvents.Add(new WatchGuardEventDTO(WatchGuardEventTypes.STATUS, "*"));
            }

            Thread.Sleep(200);

            try
            {
                // Upgrade might have been interrupted or corrupted if the running Player executable
                // is no longer the same file as the staged Guardian copy.
                var currentPlayerExe = new FileInfo(Path.Combine(PlayerInstallationDir, "Valvavel Player Guardian.exe"));
                // PlayerInstallationDir is the parent of the service's folder, so the staged copy
                // lives in the Guardian subfolder of that parent.
                var stagedGuardianExe = new FileInfo(Path.Combine(Path.Combine(PlayerInstallationDir, "Guardian"), "Valvavel Player Guardian.exe"));
                if (!currentPlayerExe.Exists || !stagedGuardianExe.Exists)
                {
                    log.Info("Not upgraded: " + currentPlayerExe.FullName + " and " + stagedGuardianExe.FullName + " are not both there");
                    return;
                }
                // Size is compared first because it is cheap. A difference means the copy step did
                // not complete, and PostUpgrade is not run.
                if (currentPlayerExe.Length != stagedGuardianExe.Length)
                {
                    log.Error("Upgrade must have failed since sizes does not match between " + currentPlayerExe.FullName + " and " + stagedGuardianExe.FullName);
                    return;
                }

                // The staged executable and current executable timestamps should match after a completed upgrade.
                if (currentPlayerExe.LastWriteTime != stagedGuardianExe.LastWriteTime)
                {
                    log.Error("Upgrade must have failed since last write time does not match between " + currentPlayerExe.FullName + " and " + stagedGuardianExe.FullName);
                    return;
                }

                log.Info("Player Guardian Service is upgraded");
                // check if post upgrade has been run
                var upgradeLock = new FileInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName), "upgraded"));
                // Creating the marker after the script means a script that throws leaves no
                // marker, and the script runs again on the next start.
                if (!upgradeLock.Exists)
                {
                    log.Info("Run postupgrade script");
                    ExecuteCommand(PostUpgrade);
                    upgradeLock.Create();
                }
            }
            catch (Exception ex)
            {
                log.Error("Failed to check if Guardian is upgraded with exception: " + ex);
            }

        }

        /// <summary>
        /// Ensures the three scripts run by ExecuteCommand exist beside this assembly. The
        /// uninstall scripts are created empty, so running them does nothing until someone fills
        /// them. An existing file is never overwritten.
        /// </summary>
        private void CheckCommandFiles()
        {
            var guardianDirInfo = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));

            var preUninstall = new FileInfo(Path.Combine(guardianDirInfo.FullName, PreUninstall));
            if (!preUninstall.Exists)
            {
                // FileInfo.Create makes a zero-length file.
                preUninstall.Create();
            }

            var postUninstall = new FileInfo(Path.Combine(guardianDirInfo.FullName, PostUninstall));
            if (!postUninstall.Exists)
            {
                postUninstall.Create();
            }

            var postUpgrade = new FileInfo(Path.Combine(guardianDirInfo.FullName, PostUpgrade));
            if (!postUpgrade.Exists)
            {
                // The default PostUpgrade.cmd appends the date and time to postupgrade.log and
                // commits the Enhanced Write Filter overlay on drive C, so upgraded files survive
                // a reboot on write-filtered systems. ExecuteCommand sets the working directory to
                // the script's folder, so the log is written there.
                using (FileStream fs = postUpgrade.Create())
                using (var sw = new StreamWriter(fs))
                {
                    sw.WriteLine("Rem Default behaviour created by Guardian");
                    sw.WriteLine("date /t >> postupgrade.log");
                    sw.WriteLine("time /t >> postupgrade.log");
                    sw.WriteLine("ewfmgr c: -commit >> postupgrade.log");
                    sw.Flush();
                }
            }
        }

        /// <summary>
        /// Main supervision loop. It wakes every 100 ms and runs each check whose deadline has
        /// passed. Deadlines are measured from when a check finishes, so a slow check delays its
        /// own next run rather than piling runs up. Intervals: keep-alive 5 s, taskbar 0.5 s, error
        /// reporting 30 s, stray processes 30 s, WatchGuard 5 s.
        /// </summary>
        private void Run()
        {
            TimeSpan playerCheckDuration = new TimeSpan(0, 0, 5);
            TimeSpan navbarCheckDuration = new TimeSpan(0, 0, 0, 0, 500);
            TimeSpan errorReportCheckDuration = new TimeSpan(0, 0, 30);
            TimeSpan playerprocesscheckDuration = new TimeSpan(0, 0, 30);
            DateTime nextPlayerCheck = DateTime.Now.Add(playerCheckDuration);
            DateTime nextNavbarCheck = DateTime.Now.Add(navbarCheckDuration);
            DateTime nextErrorReportCheck = DateTime.Now.Add(errorReportCheckDuration);
            DateTime nextPlayerProcessCheck = DateTime.Now.Add(playerprocesscheckDuration);
            DateTime nextWatchGuardCheck = DateTime.Now.Add(watchGuardTimeout);

            while (running)
            {
                // While pauseCheck is set, no check runs and the deadlines below are kept one
                // interval in the future. After a pause, each check therefore waits a full
                // interval again. The WatchGuard deadline is not pushed.
                if (!pauseCheck)
                {
                    // Holding LOCK for the whole pass keeps RegisterPlayer and RestartPlayer,
                    // which take the same lock, from interleaving with a check.
                    lock (LOCK)
                    {
                        if (DateTime.Now >= nextPlayerCheck)
                        {
                            KeepPlayersAlive();
                            nextPlayerCheck = DateTime.Now.Add(playerCheckDuration);
                        }

                        if (DateTime.Now >= nextNavbarCheck)
                        {
                            // Check Windows taskbar 
                            lock (WatchGuardEvents)
                            {
                                // CheckTaskbar appends to WatchGuardEvents without locking, so the
                                // caller takes the list lock for it.
                                CheckTaskbar();
                            }
                            nextNavbarCheck = DateTime.Now.Add(navbarCheckDuration);
                        }

                        if (DateTime.Now >= nextErrorReportCheck)
                        {
                            KillErrorReporting();
                            nextErrorReportCheck = DateTime.Now.Add(errorReportCheckDuration);
                        }

                        if (DateTime.Now >= nextPlayerProcessCheck)
                        {
                            CheckPlayerProcesses();
                            // Reschedules with errorReportCheckDuration, which is 30 s, the same
                            // value as playerprocesscheckDuration.
                            nextPlayerProcessCheck = DateTime.Now.Add(errorReportCheckDuration);
                        }

                        // CheckWatchGuard may call StopWatchGuard, which sleeps for one to about
                        // six seconds while LOCK is held.
                        if (DateTime.Now >= nextWatchGuardCheck )
                        {
                            CheckWatchGuard();
                            nextWatchGuardCheck = DateTime.Now.Add(watchGuardTimeout);
                        }
                    }
                }
                else
                {
                    nextPlayerCheck = DateTime.Now.Add(playerCheckDuration);
                    nextNavbarCheck = DateTime.Now.Add(navbarCheckDuration);
                    nextErrorReportCheck = DateTime.Now.Add(errorReportCheckDuration);
                    nextPlayerProcessCheck = DateTime.Now.Add(errorReportCheckDuration);
                  
                }

                // The 100 ms sleep bounds how quickly Stop ends the loop and how finely the
                // deadlines above are met.
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Hunts stray player processes in three steps. Children in rougeChildProcesses are killed
        /// when their parent is gone. WinPlayer ids collected on the previous pass are killed if
        /// still unregistered and not in config mode. Current WinPlayer and WinPlayer.subprocess
        /// instances are then examined. Example: unregistered WinPlayer 500 is only recorded on
        /// pass one and killed on pass two 30 s later, unless it registers in between or its
        /// command line has /config or /url.
        /// </summary>
        private void CheckPlayerProcesses()
        {
            // clean the rouge list
            if (log.IsDebugEnabled)
            {
                log.Debug("Check player processes");
            }

            // clean the list of rougeChildProcesses
            lock (rougeChildProcesses)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Check potential rouge child processes");
                }

                // Iterates over a copy of the keys, because the catch below removes entries while
                // looping.
                foreach (int key in rougeChildProcesses.Keys.ToList())
                {
                    try
                    {
                        // GetProcessById throws ArgumentException when the child is gone. The
                        // catch then drops the entry. A child that is killed here stays in the map
                        // until the next pass finds it gone.
                        Process p = Process.GetProcessById(key);
                        {
                            bool killProcess = false;

                            // main process dead?
                            if (!players.Exists(a => a.IsRegistered && a.ProcessId == rougeChildProcesses[key]))
                            {
                                if (log.IsDebugEnabled)
                                {
                                    log.Debug("Main process is no longer active. Remove child process");
                                }

                                // The parent id is no longer a registered player, for example
                                // after UnRegisterPlayer removed it, so the child is killed even
                                // if the parent process still runs.
                                killProcess = true;
                            }
                            else
                            {
                                // check parent is dead
                                try
                                {
                                    // Used only for its exception: a parent id with no running
                                    // process throws, and that child is killed.
                                    Process.GetProcessById(rougeChildProcesses[key]);
                                }
                                catch
                                {
                                    log.Debug("Parent process is dead. Remove child process");
                                    killProcess = true;
                                }
                            }
                            if (killProcess)
                            {
                                p.Kill();
                            }
                        }
                    }
                    catch
                    {
                        if (log.IsDebugEnabled)
                        {
                            log.Debug("Childprocess " + key + " is already removed. No need to handle");
                        }

                        // This catch also fires if Kill itself throws, so the entry is removed in
                        // that case too.
                        rougeChildProcesses.Remove(key);
                    }
                }
            }

            // Judges the ids recorded on the previous pass or added by StopPlayer, then clears the
            // list. The collection step below then refills it for the next pass.
            lock (rougeProcesses)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Check rouge parent processes");
                }

                foreach (int key in rougeProcesses)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("Check status for process " + key);
                    }

                    // A player that registered after being recorded is left alone.
                    if (players.Exists(a => a.IsRegistered && a.ProcessId == key))
                    {
                        if (log.IsInfoEnabled)
                        {
                            log.Info("Process seems to be ok. do nothing");
                        }
                    }
                    else
                    {
                        string cmdLine = GetCommandLine(key);
                        // GetCommandLine wraps the text in spaces, and for a process that is gone
                        // it returns just a space. Such an id fails both tests and goes to the
                        // kill attempt, whose exception is logged as already dead.
                        if (cmdLine.Contains("/config") || cmdLine.Contains("/url"))
                        {
                            log.Info("Player is started in config mode. Skip control.");
                        }
                        else
                        {
                            // rouge process. Kill it!
                            if (log.IsInfoEnabled)
                            {
                                log.Info("process " + key + " is rouge. Killing it now");
                            }

                            Process p;
                            try
                            {
                                p = Process.GetProcessById(key);
                                p.Kill();

                                if (log.IsInfoEnabled)
                                {
                                    log.Info("Process is killed");
                                }
                            }
                            catch (Exception ex)
                            {
                                if (log.IsDebugEnabled)
                                {
                                    log.Debug("Failed to kill process " + key + ". Probably already dead");
                                }

                            } 
                        }
                    }
                }
                // Cleared only after every recorded id was judged, so each id gets exactly one
                // second chance.
                rougeProcesses.Clear();
            }

            // Clean chrome
            List<int> chromeProcesses = new List<int>();

            if (log.IsDebugEnabled)
            {
                log.Debug("Collect possibly processes");
            }

            // WinPlayer instances that are not registered players become candidates for the next
            // pass. Registered ones start in chromeProcesses and are taken out once a live
            // renderer subprocess pointing at them is found.
            Process[] procs = Process.GetProcessesByName("WinPlayer");

            // Add all winplayer parent processes
            for (int b = 0; b < procs.Length; b++)
            {
                Process p = procs[b];
                if (log.IsDebugEnabled)
                {
                    log.Debug("examine process " + p.Id + " Title=" + p.MainWindowTitle);
                }

                // Compares against player process ids, so a registered player whose process id
                // changed on restart is matched through the new id stored by RegisterPlayer.
                if (!players.Exists(a => a.IsRegistered && a.ProcessId == p.Id))
                {
                    if (log.IsInfoEnabled)
                    {
                        log.Info("Found potental rouge process " + p.Id);
                    }

                    // Only recorded now; the kill decision waits for the next pass.
                    rougeProcesses.Add(p.Id);
                }
                else
                {
                    // Registered instance: it stays in chromeProcesses and is killed at the end
                    // unless a renderer subprocess claims it.
                    chromeProcesses.Add(p.Id);
                }
            }

            // Each subprocess must name its parent with a PARENT_PROCESS_PARAM argument in the
            // form param=pid. A subprocess without the argument, with an unparsable pid, or with a
            // dead parent is killed.
            foreach (Process p in Process.GetProcessesByName("WinPlayer.subprocess"))
            {
                if (!p.HasExited)
                {
                    string cmd = GetCommandLine(p.Id);
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("examine process " + p.Id + " CommandLine=" + cmd);
                    }

                    // Splits on single spaces and takes the first token that starts with the
                    // parent parameter. Example: a token equal to the parameter followed by
                    // "=4321" yields the text 4321 after the second split.
                    string parentArgument = cmd.Split(" ".ToCharArray()).FirstOrDefault(a => a.StartsWith(Valvavel.PlayerContracts.Constants.PARENT_PROCESS_PARAM));

                    int parentProcess = 0;
                    if (!String.IsNullOrEmpty(parentArgument))
                    {
                        // TryParse leaves parentProcess at 0 when the text is not a number, and
                        // that case takes the kill branch below.
                        if (int.TryParse(parentArgument.Split("=".ToCharArray())[1], out parentProcess))
                        {
                            try
                            {
                                Process.GetProcessById(parentProcess);
                                // parent is running. Do nothing
                                if (log.IsDebugEnabled)
                                {
                                    log.Debug("Found running parent. Leave process " + p.Id + " running");
                                }

                                // A live renderer subprocess proves its WinPlayer parent is
                                // rendering, so the parent is spared from the final sweep.
                                // Non-renderer subprocesses keep the process alive but do not
                                // spare the parent.
                                if (cmd.Contains("--type=renderer"))
                                {
                                    chromeProcesses.Remove(parentProcess);
                                }

                            }
                            catch
                            {
                                if (log.IsDebugEnabled)
                                {
                                    log.Debug("Parent not running any more. Kill it");
                                }

                                p.Kill();
                            }
                        }
                        else
                        {
                            // The parent argument is present but its pid is not a number.
                            log.Error("Totally lost subprocess. Kill it and let god sort them out.");
                            p.Kill();
                        }
                    }
                    else
                    {
                        // No parent argument at all. HasExited is checked again because the
                        // process may have exited since the test above.
                        if (!p.HasExited)
                        {
                            p.Kill();
                        }
                    }
                }
            }

            // Kill rouge render processes

            foreach (int p in chromeProcesses)
            {
                // Each id still here is a registered WinPlayer for which no live renderer
                // subprocess named it as parent. Kill errors, such as an already exited process,
                // are ignored.
                log.Warn("Process with id " + p + " is missing render process. kill it");
                try
                {
                    Process.GetProcessById(p).Kill();
                }
                catch { }
            }
        }

        /// <summary>
        /// Reads a process's command line through WMI. The result always starts and ends with a
        /// space, so callers can use Contains on it; an unknown id yields a single space. Any WMI
        /// failure other than NotImplementedException propagates to the caller.
        /// </summary>
        private static string GetCommandLine(int id)
        {
            StringBuilder builder = new StringBuilder("");
            // The leading space means a search for " /config" would also match a first argument.
            builder.Append(" ");

            try
            {
                // The id is an int, so the WQL text is built from digits only.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + id))
                {


                    foreach (ManagementObject ob in searcher.Get())
                    {
                        builder.Append(ob["CommandLine"]);
                        builder.Append(" ");
                    }
                }
            }
            catch (NotImplementedException)
            {
                // Mono has no WMI: there the command line is in /proc, with its arguments
                // separated by zeros. A process that is gone has none, as with WMI.
                string cmdline = Path.Combine("/proc", id.ToString(), "cmdline");
                if (File.Exists(cmdline))
                {
                    builder.Append(File.ReadAllText(cmdline).Replace('\0', ' '));
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Turns the registered-player count into at most one WatchGuard event per change of state.
        /// The showingTaskbar and supressingExplorer flags remember what was last requested, so
        /// nothing is queued while the state holds. The caller holds the WatchGuardEvents lock.
        /// </summary>
        private void CheckTaskbar()
        {
            // Explorer suppression takes precedence over taskbar hiding. While it is enabled, the
            // taskbar events are not sent at all.
            if (useSupressExplorer)
            {
                if (players.Count(c => c.IsRegistered) > 0)
                {
                    if (!supressingExplorer)
                    {
                        log.Info("stop explorer");
                        WatchGuardEvents.Add(new WatchGuardEventDTO(WatchGuardEventTypes.EXPLORER_STOP, "*"));
                        supressingExplorer = true;
                    }
                }
                else
                {
                    if (supressingExplorer)
                    {
                        log.Info("start explorer");
                        WatchGuardEvents.Add(new WatchGuardEventDTO(WatchGuardEventTypes.EXPLORER_START, "*"));
                        supressingExplorer = false;
                    }
                }
            }
            else
            {
                if (supressingExplorer)
                {
                    log.Info("start explorer");
                    WatchGuardEvents.Add(new WatchGuardEventDTO(WatchGuardEventTypes.EXPLORER_START, "*"));
                    supressingExplorer = false;
                }

                // useHideTaskbar and useSupressExplorer are recomputed by KeepPlayersAlive every 5
                // s from the registered players' settings.
                if (useHideTaskbar)
                {

                    if (players.Count(c => c.IsRegistered) > 0)
                    {
                        if (showingTaskbar)
                        {
                            
                            log.Info("Hide taskbar");
                            WatchGuardEvents.Add(new WatchGuardEventDTO(WatchGuardEventTypes.HIDE_TASKBAR, "*"));
                            showingTaskbar = false;
                        }
                    }
                    else
                    {
                        if (!showingTaskbar)
                        {
                            log.Info("show taskbar");
                            WatchGuardEvents.Add(new WatchGuardEventDTO(WatchGuardEventTypes.SHOW_TASKBAR, "*"));
                            showingTaskbar = true;
                        }
                    }
                }
                else
                {
                    if (!showingTaskbar)
                    {
                        log.Info("show taskbar");
                        WatchGuardEvents.Add(new WatchGuardEventDTO(WatchGuardEventTypes.SHOW_TASKBAR, "*"));
                        showingTaskbar = true;
                    }
                }
            }
        }

        /// <summary>
        /// Runs only while at least one player is registered. Each matching process gets a polite
        /// CloseMainWindow, two seconds to exit, then Kill with up to ten seconds of waiting. This
        /// runs under LOCK, so one found process can hold registration off for about 12 s.
        /// </summary>
        private void KillErrorReporting()
        {
            try
            {
                // Count over players enumerates the list without its lock; the outer catch logs
                // any exception from that.
                if (players.Count(c => c.IsRegistered) > 0)
                {
                    
                    foreach (String p in ErrorReportingProcesses)
                    {
                        Process[] procs = System.Diagnostics.Process.GetProcessesByName(p);
                        foreach (Process pp in procs)
                        {
                            log.Info("Trying to kill Error Reporting process...");
                            try
                            {
                                // Processes without a main window ignore CloseMainWindow and are
                                // killed after the two-second wait.
                                pp.CloseMainWindow();
                                Thread.Sleep(2000);
                                if (!pp.HasExited)
                                {
                                    pp.Kill();
                                    pp.WaitForExit(10000);
                                }
                            }
                            catch (Win32Exception ex)
                            {
                                log.Warn("Failed to kill Error Reporting process with exception: " + ex);
                            }
                            catch (InvalidOperationException ex)
                            {
                                log.Warn("Failed to kill Error Reporting process with exception: " + ex);
                            }
                            catch { }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Failed to kill error reporting process with exception: " + ex);
            }
        }

        /// <summary>
        /// Walks the registered players and restarts at most one per pass. The restart targets a
        /// player whose process is gone, whose keep-alive is more than two minutes old, that never
        /// sent a keep-alive within five minutes of re-registering, or whose scheduled reboot time
        /// has come. It also collects the taskbar and explorer flags from player settings; a break
        /// ends the pass early, so only players seen before it contribute.
        /// </summary>
        private void KeepPlayersAlive()
        {
            bool hideTaskBar = false;
            bool supressExplorer = false;
            // FindAll returns a new list, so RestartPlayer removing a player from players does not
            // disturb this loop.
            foreach (Player player in players.FindAll(a => a.IsRegistered))
            {
                try
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("Check if player " + player.Identifier + " with process id " + player.ProcessId + " i still avlive");
                    }

                    if (Process.GetProcessById(player.ProcessId).HasExited)
                    {
                        throw new ArgumentException("Process " + player.ProcessId + " has exited");
                    }

                    // The first test catches a stale keep-alive: at 10:05:00, a last keep-alive at
                    // 10:02:30 is older than 10:03:00, so the player restarts. The second covers a
                    // player re-registered with LastPlayerAliveTime set to MaxValue: registered at
                    // 10:00 with no keep-alive yet, it restarts once 10:05 has passed.
                    if (DateTime.Now.Add(playerTimeout.Negate()) > player.LastPlayerAliveTime || 
                        ((player.LastPlayerAliveTime == DateTime.MaxValue) && player.RegisterTime.Add(TimeBeforePlayerRestart) < DateTime.Now))
                    {
                        log.Warn("Player " + player.Identifier + " has not reported in time, will try to restart player now");
                        RestartPlayer(player.Identifier);
                        // RestartPlayer changes players and can take several seconds, so the pass
                        // stops and the remaining players wait for the next check in 5 s.
                        break;
                    }
                    else
                    {
                        // check if it is time to run a scheduled player restart
                        if (player.nextReboot <= DateTime.Now)
                        {
                            // check is we have performed a shheduled reboot last 6h
                            if (lastScheduledRestart.ContainsKey(player.Identifier))
                            {
                                // Example: a restart recorded for 08:00 and nextReboot reached at
                                // 10:00 gives 14:00 > 10:00, so the reboot is moved six hours
                                // later instead of being run.
                                if (lastScheduledRestart[player.Identifier].AddHours(6) > DateTime.Now)
                                {
                                    log.Warn("Schedule reeboot are not allowed to run more often than every 6 th hour");
                                    // Moving nextReboot forward means this player is not
                                    // reconsidered until that new time.
                                    player.nextReboot = player.nextReboot.AddHours(6);
                                    break;
                                }
                            }
                            log.Info("Do scheduled restart");
                            RestartPlayer(player.Identifier);
                            // A restart that stopped the player is done; a failed one is tried again.
                            if (!players.Contains(player))
                            {
                                lastScheduledRestart.Remove(player.Identifier);
                                // Stores the scheduled time, not the actual restart time, as the
                                // reference for the six-hour spacing.
                                lastScheduledRestart.Add(player.Identifier, player.nextReboot);
                            }
                            break;
                        }
                        else if (player.Settings != null)
                        {
                            // Settings comes from the JSON the player sent. A player whose JSON
                            // failed to parse has null Settings and contributes no flags.
                            if (player.Settings.Settings.hideTaskbar)
                            {
                                hideTaskBar = true;
                            }
                            if (player.Settings.Settings.SuppressExplorer)
                            {
                                supressExplorer = true;
                            }
                        }
                    }
                }
                catch(ArgumentException)
                {
                    log.Warn("PLayer with identifier " + player.Identifier + " seems to have died. Try and restart it");
                    RestartPlayer(player.Identifier);
                    break;
                }

            }
            // Written on every pass, so when the last player asking for a hidden taskbar or
            // suppressed explorer goes away, CheckTaskbar reverses the change within half a
            // second.
            useHideTaskbar = hideTaskBar;
            useSupressExplorer = supressExplorer;
        }

        /// <summary>
        /// Shuts the core down. Clearing running lets Run, and thus Start, return within one 100 ms
        /// tick, and StopWatchGuard tells the WatchGuard to exit. The two-second sleep gives
        /// in-flight WCF calls time before the host is closed.
        /// </summary>
        internal void Stop()
        {
            log.Info("Stopping Guardian Core...");
            NodeManager.Stop();
            // Set before StopWatchGuard so a running ExecuteCommand wait also breaks out early.
            running = false;
            StopWatchGuard();
            Thread.Sleep(2000);
            if (host != null)
            {
                host.Close();
            }
            log.Info("Guardian Core stopped");
        }

        /// <summary>
        /// Asks the WatchGuard to quit through a STOP event, then waits one second for it to poll.
        /// With several WatchGuard processes all are killed. With one, it gets five more seconds to
        /// exit before being killed. With none, nothing else happens.
        /// </summary>
        private void StopWatchGuard()
        {
            log.Info("Stopping WatchGuard...");
            lock (WatchGuardEvents)
            {
                // Any events already queued stay ahead of STOP in the list, so a WatchGuard that
                // polls receives them together.
                WatchGuardEvents.Add(new WatchGuardEventDTO(WatchGuardEventTypes.STOP, "*"));
            }
            Thread.Sleep(1000);
            Process[] procs = System.Diagnostics.Process.GetProcessesByName("WatchGuard");
            if (procs.Length > 1)
            {
                // something is wrong!
                log.Info("Found multiple watchguard processes. This should not happen normaly.");
                foreach (Process w in procs)
                {

                    log.Info("Trying to kill WatchGuard process...");
                    try
                    {
                        log.Info("Found WatchGuard process, will kill it now");

                        w.Kill();
                        w.WaitForExit(10000);
                    }
                    catch (Win32Exception ex)
                    {
                        log.Warn("Failed to kill WatchGuard process with exception: " + ex.ToString());
                    }
                    catch (InvalidOperationException ex)
                    {
                        log.Warn("Failed to kill WatchGuard process with exception: " + ex.ToString());
                    }
                    catch (Exception ex)
                    {
                        log.Warn("Failed to kill WatchGuard process with exception", ex);
                    }

                }
            }
            else if (procs.Length == 1)
            {
                // check watchguard process
                log.Info("Found watchguard process. Wait for it to exit");
                Process process = procs[0];

                try
                {
                    // WaitForExit(5000) returns after five seconds even if the process still runs.
                    // Refresh makes the following HasExited check read current state.
                    process.WaitForExit(5000);

                    process.Refresh();
                    if (!process.HasExited)
                    {
                        log.Info("Watchguard did not stop correctly. Will no kill process");

                        process.Kill();
                    }
                }
                catch (Win32Exception ex)
                {
                    log.Warn("Failed to kill WatchGuard process with exception: " + ex.ToString());
                }
                catch (InvalidOperationException ex)
                {
                    log.Warn("Failed to kill WatchGuard process with exception: " + ex.ToString());
                }
                catch (Exception ex)
                {
                    log.Warn("Failed to kill WatchGuard process with exception", ex);
                }
            }
            log.Info("WatchGuard stopped");
        }

        #region IPlayerGuardianServices Members


        /// <summary>
        /// Overload for players that send no settings; the new player is then stored with null
        /// Settings.
        /// </summary>
        public void RegisterPlayer(string identifier, string username, int processId)
        {
            RegisterPlayer(identifier, username, processId, null);
        }
        /// <summary>
        /// Adds a new player or re-registers a known identifier. LOCK plus pauseCheck keep the Run
        /// loop from judging the player half-updated. A known player gets its new process id, is
        /// marked registered and on, and has LastPlayerAliveTime set to MaxValue, which gives it
        /// the five-minute grace in KeepPlayersAlive until its first KeepAlive. Every failure is
        /// logged, never thrown to the WCF caller.
        /// </summary>
        public void RegisterPlayer(string identifier, string username, int processId, string settings)
        {
            lock (LOCK)
            {
                try
                {
                    // The finally resets pauseCheck even if registration throws.
                    pauseCheck = true;
                    log.Info("Registering new Player " + identifier + " wtih process Id " + processId);

                    LastPlayerAliveTime = DateTime.Now;

                    // Identifiers are matched exactly, including case, and an existing entry is
                    // reused whether or not it is still registered.
                    Player player = players.FirstOrDefault(a => a.Identifier == identifier);
                    if (player == null)
                    {
                        player = new Player();
                        player.Identifier = identifier;
                        player.ProcessId = processId;
                        player.UserName = username;
                        if (settings != null)
                        {
                            try
                            {
                                log.Info("Load settings");
                                player.Settings = JsonConvert.DeserializeObject<PlayerSettings>(settings);
                                log.Info("next scheduled reboot " + player.nextReboot);
                            }
                            catch (Exception ex)
                            {
                                log.Warn("Failed to parse settings from string: " + settings);
                                log.Warn("Got following exception: ", ex);
                            }
                        }
                        players.Add(player);

                        log.Info("Player registered successfully");    
                    }
                    else
                    {
                        player.ProcessId = processId;
                        // MaxValue marks that no keep-alive has arrived since this registration;
                        // KeepAlive replaces it with the real time.
                        player.LastPlayerAliveTime = DateTime.MaxValue;
                        player.IsRegistered = true;
                        player.RegisterTime = DateTime.Now;
                        player.On = true;
                        try
                        {
                            log.Info("Recieved new settings from call");
                            // For a re-registration, settings that are null or fail to parse leave
                            // the previous Settings in place, since the assignment never happens
                            // when deserialization throws.
                            player.Settings = JsonConvert.DeserializeObject<PlayerSettings>(settings);
                            log.Info("next scheduled reboot " + player.nextReboot);
                        }
                        catch (Exception ex)
                        {
                            log.Warn("Failed to parse settings from string: " + settings);
                            log.Warn("Got following exception: ", ex);

                        }
                    }

                    CheckDisplayState();

                }
                catch (Exception ex) 
                {
                    log.Warn("Failed to register player " + identifier,ex);
                }
                finally
                {
                    pauseCheck = false;
                }

                log.Info("Register done");

            }
        }

        /// <summary>
        /// True only for a known identifier whose entry is still registered. An entry kept by
        /// RestartPlayer but unregistered returns false.
        /// </summary>
        public bool IsRegistered(string identifier)
        {
            return (players.FirstOrDefault(a => a.Identifier == identifier && a.IsRegistered) != null);
        }

        /// <summary>
        /// Records the time of the latest keep-alive. Unknown or unregistered identifiers are
        /// ignored silently, so a player must register before its keep-alives count.
        /// </summary>
        public void KeepAlive(string identifier)
        {
            Player p = players.FirstOrDefault(a => a.Identifier == identifier && a.IsRegistered);
            if (p != null)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("KeepAlive recieved from " + identifier);
                }

                p.LastPlayerAliveTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Removes one player, or every player for "*", and restores the taskbar when no registered
        /// player remains. The WatchGuard is then also stopped, unless keepwatchguard is set or the
        /// removed player was already unregistered. Exceptions are swallowed and only reset
        /// pauseCheck.
        /// </summary>
        public void UnRegisterPlayer(string identifier, bool keepwatchguard = false)
        {
            try
            {
                // we should not stop watchguard, since we are to restart the player
                bool restartwatchguard = false;

                // The "*" case recurses over a snapshot from ToList, because each call removes its
                // player from players.
                if (identifier == "*")
                {
                    log.Info("Unregister all players");

                    players.ToList().ForEach(a => UnRegisterPlayer(a.Identifier, keepwatchguard));
                }
                else
                {
                    Player player = players.FirstOrDefault(a => a.Identifier == identifier);
                    if (player != null)
                    {
                        // An entry that is still listed but not registered is treated as
                        // mid-restart, and the WatchGuard is kept for the player that will come
                        // back.
                        if (!player.IsRegistered)
                        {
                            log.Info("Player " + player.Identifier + " is already unregistered because of restart. Forece watchguard to remain.");
                            restartwatchguard = true;
                        }
                        else
                        {
                            log.Info("Unregistering player " + identifier);
                            player.IsRegistered = false;
                        }
                        bool lockTaken = false;
                        try
                        {
                            // Uses Monitor with lockTaken so the lock on players is released only
                            // if it was really acquired.
                            Monitor.Enter(players, ref lockTaken);
                            try
                            {
                                if (players.Contains(player))
                                {
                                    players.Remove(player);
                                }
                            }
                            catch { }
                        }
                        finally
                        {
                            if (lockTaken)
                            {
                                Monitor.Exit(players);
                            }
                        }
                    }
                }

                // Reached for "*" and for unknown identifiers as well, so any call that leaves no
                // registered player shows the taskbar again.
                if (players.Count(a => a.IsRegistered) == 0)
                {
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(WatchGuardEvents, ref lockTaken);
                        // Setting showingTaskbar here keeps CheckTaskbar from queuing a second
                        // SHOW_TASKBAR.
                        WatchGuardEvents.Add(new WatchGuardEventDTO(WatchGuardEventTypes.SHOW_TASKBAR, "*"));
                        showingTaskbar = true;
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(WatchGuardEvents);
                        }
                    }

                    // StopWatchGuard sends STOP and may kill the process, so restarts pass
                    // keepwatchguard or rely on restartwatchguard to keep the WatchGuard for the
                    // coming player.
                    if (!restartwatchguard && !keepwatchguard)
                    {
                        log.Info("No more players are running. Stopping Watchguard");
                        StopWatchGuard();
                    }
                }
            }
            catch
            {
                // The catch only clears pauseCheck and hides the exception from the caller.
                pauseCheck = false;
            }
        }

        /// <summary>
        /// Restarts one player through the WatchGuard. It queues PLAYER_RESTART with the player's
        /// window bounds, stops and unregisters the player while keeping the WatchGuard, sweeps
        /// stray processes, queues START for the player's file, and requests a STATUS one second
        /// later. Nothing happens unless the player is known and the WatchGuard has polled within
        /// the last five seconds.
        /// </summary>
        public void RestartPlayer(string identifier)
        {
            // Also reached from KeepPlayersAlive while Run holds LOCK; the lock is reentrant, so
            // the same thread proceeds.
            lock (LOCK)
            {
                try
                {
                    log.Info("Restarting the player " + identifier);

                    Player player = players.FirstOrDefault(a => a.Identifier == identifier);
                    // CheckWatchGuard may itself stop a WatchGuard that went silent, and then
                    // returns false.
                    if (player != null && CheckWatchGuard())
                    {
                        try
                        {
                            pauseCheck = true;
                            lock (WatchGuardEvents)
                            {
                                // Reads the bounds through Settings. A player with null Settings
                                // throws here, and the inner catch logs the failed restart without
                                // stopping the player.
                                WatchGuardEvents.Add(new WatchGuardEventDTO(WatchGuardEventTypes.PLAYER_RESTART, "*") { Left = player.Settings.Settings.PlayerBounds.X, Top = player.Settings.Settings.PlayerBounds.Y, Width = player.Settings.Settings.PlayerBounds.Width, Height = player.Settings.Settings.PlayerBounds.Height });

                            }
                            
                            Thread.Sleep(2000);
                            // StopPlayer unregisters the player with keepWatchGuard true, kills
                            // its process and records the old pid in rougeProcesses.
                            StopPlayer(player, true);
                            Thread.Sleep(500);
                            // Running the sweep now sends the old pid through the stray-process
                            // check at once: it is no longer a registered player, so it is killed
                            // if it is still alive.
                            CheckPlayerProcesses();
                            // StartPlayer passes the settings FileName as the event's identifier
                            // field, so the WatchGuard gets the file to start.
                            StartPlayer(player.Settings.FileName);
                            // The STATUS request is queued from a pool thread after one second, so
                            // RestartPlayer can return and release LOCK first.
                            ThreadPool.QueueUserWorkItem((object o) =>
                            {
                                Thread.Sleep(1000);
                                lock (WatchGuardEvents)
                                {
                                    WatchGuardEvents.Add(new WatchGuardEventDTO(WatchGuardEventTypes.STATUS, "*"));
                                }
                            });
                            
                        }
                        catch (Exception ex)
                        {
                            log.Error("Failed restart the Player with the following exception: " + ex);
                        }
                    }
                    else
                    {
                        log.Warn("Could not restart player. Watchguard not running properly.");
                    }
                }
                catch
                {

                }
                finally
                {
                    pauseCheck = false;
                }
            }
        }

        /// <summary>
        /// Queues a START event for the WatchGuard, which does the actual starting. The 200 ms
        /// pause gives the WatchGuard a window to poll before the caller continues.
        /// </summary>
        private void StartPlayer(string identifier)
        {
            log.Info("Starting Player " + identifier);
            lock (WatchGuardEvents)
            {
                WatchGuardEvents.Add(new WatchGuardEventDTO(WatchGuardEventTypes.START, identifier));
            }
            Thread.Sleep(200);
        }

        /// <summary>
        /// Replaces a known player's settings from JSON without touching its registration. Unknown
        /// identifiers are ignored, and a parse failure is logged and keeps the old settings.
        /// </summary>
        public void UpdateSettings(string identifier, string settings)
        {
            Player player = players.FirstOrDefault(a => a.Identifier == identifier);
            if (player != null)
            {
                try
                {
                    log.Info("Recieved new settings from call");
                    player.Settings = JsonConvert.DeserializeObject<PlayerSettings>(settings);
                }
                catch (Exception ex)
                {
                    log.Warn("Failed to parse settings from string: " + settings);
                    log.Warn("Got following exception: ", ex);
                }
            }
        }

        /// <summary>
        /// Entry for upgrades. The int gate lets exactly one upgrade run. A second request made
        /// meanwhile returns at once with a warning instead of waiting, and the gate reopens in
        /// finally even when the upgrade throws.
        /// </summary>
        public void UpgradePlayer(string identifier, FileInfo newVersionMsi)
        {
            if (newVersionMsi == null)
            {
                log.Error("Cannot upgrade player because no MSI file was provided.");
                return;
            }

            // CompareExchange sets the gate to 1 only if it was 0, and returns the old value; a
            // non-zero result means another upgrade owns it.
            if (Interlocked.CompareExchange(ref upgradeInProgress, 1, 0) != 0)
            {
                log.Warn("Ignoring player upgrade request because another upgrade is already in progress. Requested MSI: " + newVersionMsi.FullName);
                return;
            }

            try
            {
                UpgradePlayerInternal(identifier, newVersionMsi);
            }
            finally
            {
                Interlocked.Exchange(ref upgradeInProgress, 0);
            }
        }

        /// <summary>
        /// Performs the upgrade with the WatchGuard's help. It refuses a 32-bit MSI for an
        /// installation in the 64-bit Program Files folder. Otherwise it stops players and
        /// NodeManager, runs PreUninstall, removes the installed product, runs PostUninstall and
        /// installs the new MSI. It then deletes the "upgraded" marker, starts the players and
        /// launches the Guardian installer. A failed uninstall restarts NodeManager and the current
        /// player.
        /// </summary>
        private void UpgradePlayerInternal(string identifier, FileInfo newVersionMsi)
        {
            log.Info("Check current installed folder " + PlayerInstallationDir);
            // The trailing backslash keeps the 32-bit folder from matching. In a 64-bit process
            // ProgramFiles is "C:\Program Files", and "C:\Program Files (x86)\App" does not start
            // with "C:\Program Files\".
            if (PlayerInstallationDir.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\", StringComparison.OrdinalIgnoreCase))
            {
                log.Info("This installation is in default 64-bit folder. Downgrading to 32-bit player is not possible.");
                var newVersionMsiUtils = new MSIUtils(newVersionMsi);
                if (!newVersionMsiUtils.Is64Bit)
                {
                    log.Warn("Requested upgrade is an downgrade to " + newVersionMsiUtils.GetMsiBuildVersion() + " which is a 32-bit version not supported when trying to install to default x64 program folder. Upgrade will abort.");
                    return;
                }
            }

            // Without a WatchGuard seen in the last five seconds, no one would act on the events,
            // so the upgrade is refused.
            if (CheckWatchGuard())
            {
                try
                {
                    lock (WatchGuardEvents)
                    {
                        // SHOW_TASKBAR plus the flag reset returns the desktop before the players
                        // go down.
                        WatchGuardEvents.Add(new WatchGuardEventDTO(WatchGuardEventTypes.PLAYER_RESTART, "*"));
                        WatchGuardEvents.Add(new WatchGuardEventDTO(WatchGuardEventTypes.SHOW_TASKBAR, "*"));
                        showingTaskbar = true;
                    }

                    Thread.Sleep(2000);

                    log.Info("New version msi: " + newVersionMsi.FullName);

                    newVersionMsi.Refresh();

                    if (newVersionMsi.Exists)
                    {
                        // Paused before stopping players so KeepPlayersAlive does not restart them
                        // during the uninstall.
                        pauseCheck = true;

                        // With no argument, StopPlayer stops every player in parallel.
                        StopPlayer();
                        NodeManager.Stop();
                        Thread.Sleep(3000);

                        ExecuteCommand(PreUninstall);
                        Thread.Sleep(2000);
                        // An uninstall failure leaves the old version installed, so the old player
                        // is brought back and the new MSI file is kept for another try.
                        if (!UninstallPlayer())
                        {
                            log.Error("Player uninstall failed. Aborting upgrade and restarting the current player. The new MSI is retained at " + newVersionMsi.FullName);
                            NodeManager.Start();
                            StartPlayer("*");
                            Thread.Sleep(1000);
                            lock (WatchGuardEvents)
                            {
                                WatchGuardEvents.Add(new WatchGuardEventDTO(WatchGuardEventTypes.STATUS, "*"));
                            }
                            return;
                        }
                        Thread.Sleep(3000);
                        ExecuteCommand(PostUninstall);
                        Thread.Sleep(2000);
                        // InstallPlayer deletes the MSI only after msiexec reports success.
                        if (!InstallPlayer(newVersionMsi))
                        {
                            log.Error("Player installation failed. The new MSI is retained at " + newVersionMsi.FullName);
                            return;
                        }
                        Thread.Sleep(2000);
                        // Remove upgraded flag

                        FileInfo upgradeLock = new FileInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName), "upgraded"));
                        
                        // Deleting the marker lets CheckIfUpgraded run PostUpgrade.cmd again after
                        // the Guardian itself is replaced.
                        if (upgradeLock.Exists)
                        {
                            upgradeLock.Delete();
                        }

                        StartPlayer("*");
                        Thread.Sleep(5000);
                        // The Guardian installer launched next can stop this service, in which
                        // case the code after it does not run.
                        pauseCheck = false;
                        // and upgrade Guardian

                        CheckGuardianInstallation();
                    }

                    // Reached when the MSI no longer exists, or when the Guardian installer
                    // returned without stopping this service.
                    log.Warn("Player upgrade completed (we should never arrive here)");
                    Thread.Sleep(12000);

                }
                catch (Exception ex)
                {
                    log.Error("Failed to upgrade player with following exception: " + ex);
                }
                finally
                {
                    pauseCheck = false;
                }
            }
            else
            {
                log.Warn("Could not upgrade player. Watchguard is not wunning correctly.");
            }
        }

        /// <summary>
        /// Runs the Guardian installer from the installation directory silently and waits up to a
        /// minute. The service is expected to be replaced during that wait; returning from the wait
        /// is logged as an error. A missing installer is only logged.
        /// </summary>
        private void CheckGuardianInstallation()
        {
            try
            {
                log.Info("Checking Guardian Installation...");
                FileInfo guardianInstaller = new FileInfo(Path.Combine(PlayerInstallationDir, @"ValvavelPlayerGuardianInstaller.exe"));
                if (guardianInstaller.Exists)
                {
                    // Start Guardian Installer
                    Process process = new Process();
                    process.StartInfo.Verb = "runas";
                    process.StartInfo.FileName = guardianInstaller.FullName;
                    // "/s" is passed to the installer as its only argument.
                    process.StartInfo.Arguments = "/s";
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;

                    log.Info("Starting Guardian Installation using following command: " + process.StartInfo.FileName + " with argument: " + process.StartInfo.Arguments);

                    process.Start();
                    log.Info("Will now wait for the process to exit...");
                    // WaitForExit(60000) returns after a minute whether or not the installer
                    // finished.
                    process.WaitForExit(60000);

                    log.Error("Failed to upgrade Guardian Service. We should not arrive to this code since the upgrade script should shut down this service");
                }
                else
                {
                    log.Error("Could not find file: " + guardianInstaller.FullName);
                }
            }
            catch (Exception ex)
            {
                log.Error("Failed to upgrade the Guardian with following exception: " + ex);
            }
        }

        /// <summary>
        /// Lazily finds and caches the player installation directory as the parent of the folder
        /// holding the service executable. Example: a service at C:\App\Guardian\svc.exe gives
        /// C:\App. If the service lookup throws, it uses the parent of this assembly's folder
        /// instead. Both routes assume the Guardian lives one level below the installation
        /// directory.
        /// </summary>
        public string PlayerInstallationDir
        {
            get
            {
                if (_playerInstallationDir == null)
                {
                    try
                    {
                        // The lookup is by the service's display name through WMI; see
                        // ServiceName.
                        _playerInstallationDir = new DirectoryInfo(ServicePath(Valvavel.PlayerContracts.Constants.ServiceName)).Parent.FullName;
                    }
                    catch(Exception ex)
                    {
                        log.Debug("Failed to get service path with exception: Trying executing assembly instead" + ex);
                        // Fallback for a Guardian not registered as a service, for example when
                        // run directly.
                        _playerInstallationDir = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).Parent.FullName;
                    }
                    log.Debug("Player installation dir = " + _playerInstallationDir);
                }
                return _playerInstallationDir;
            }
        }

        /// <summary>
        /// Restarts Windows at once with shutdown.exe. /f closes applications without prompting and
        /// /t 0 sets no delay. The identifier is not used.
        /// </summary>
        public void RestartComputer(string identifier)
        {
            log.Info("Restarting the computer...");

            try
            {
                Process process = new Process();
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.Verb = "runas";
                process.StartInfo.FileName = "shutdown.exe";
                process.StartInfo.Arguments = "/r /f /t 0"; // Restart immediately
                log.Info("Using following command: " + process.StartInfo.Arguments);
                process.Start();
                process.WaitForExit();
                log.Info("Restarting initiated... waiting for computer to reboot.");
            }
            catch (Exception ex)
            {
                log.Error("Failed to restart the computer with exception: " + ex);
            }
        }

        /// <summary>
        /// Powers Windows off at once with the same forced, zero-delay flags as RestartComputer.
        /// The identifier is not used.
        /// </summary>
        public void ShutdownComputer(string identifier)
        {
            log.Info("Shutting down the computer...");

            try
            {
                Process process = new Process();
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.Verb = "runas";
                process.StartInfo.FileName = "shutdown.exe";
                process.StartInfo.Arguments = "/s /f /t 0"; // shutdown immediately
                log.Info("Using following command: " + process.StartInfo.Arguments);
                process.Start();
                process.WaitForExit();
                log.Info("Shutting down initiated... waiting for computer to shutdown.");
            }
            catch (Exception ex)
            {
                log.Error("Failed to shutdown the computer with exception: " + ex);
            }
        }

        /// <summary>
        /// Installs the MSI silently into the current installation directory through
        /// RunWindowsInstaller. It writes a verbose log to installation.log in the Guardian
        /// subfolder and deletes the MSI after success. It returns false, without throwing, when
        /// the file is missing or msiexec fails.
        /// </summary>
        private bool InstallPlayer(FileInfo newVersionMsi)
        {
            log.Info("Installing new Player...");
            try
            {
                newVersionMsi.Refresh();

                if (!newVersionMsi.Exists)
                {
                    log.Error("New MSI file does not exist: " + newVersionMsi.FullName);
                    return false;
                }

                string installationLogPath = Path.Combine(Path.Combine(PlayerInstallationDir, "Guardian"), "installation.log");

                log.Info("Logging the installation to: " + installationLogPath);
                // /i installs, /L*v writes a verbose log, /qn hides all UI and /norestart
                // suppresses any restart. TARGETDIR and INSTALLDIR both pin the current folder.
                // The paths are quoted because they may contain spaces.
                String cmdLine = "/i \"" + newVersionMsi.FullName + "\" /L*v \"" + installationLogPath + "\" /qn /norestart TARGETDIR=\"" + PlayerInstallationDir + "\" INSTALLDIR=\"" + PlayerInstallationDir + "\" KEEP_GUARDIAN=1";
                log.Info("Installing player with arguments " + cmdLine);

                if (!RunWindowsInstaller("Player installation", cmdLine))
                {
                    return false;
                }

                try
                {
                    log.Debug("Deleting MSI file after successful installation...");
                    // A failed delete is only a warning; the installation still counts as
                    // successful.
                    newVersionMsi.Delete();
                }
                catch (Exception ex)
                {
                    log.Warn("Player was installed, but the downloaded MSI could not be deleted: " + newVersionMsi.FullName, ex);
                }

                log.Info("New Player installed");
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Failed to install new Player with exception: " + ex);
                return false;
            }
        }

        /// <summary>
        /// Removes every installed product that shares UPGRADE_CODE, one msiexec /x call each. No
        /// installed product counts as success, so a first-time install can proceed. The first
        /// failing removal stops the loop and returns false.
        /// </summary>
        private bool UninstallPlayer()
        {
            log.Info("Uninstalling Player...");
            try
            {
                // Creates the Windows Installer automation object from its COM ProgID.
                WindowsInstaller.Installer player = (WindowsInstaller.Installer)Activator.CreateInstance(Type.GetTypeFromProgID("WindowsInstaller.Installer"));
                List<string> productCodes = new List<string>();
                // The product codes are copied out first, so the enumeration is finished before
                // any product is removed.
                foreach (string productCode in player[UPGRADE_CODE])
                {
                    productCodes.Add(productCode);
                }

                if (productCodes.Count == 0)
                {
                    log.Info("No installed player product was found for upgrade code " + UPGRADE_CODE + ". Continuing with installation.");
                    return true;
                }

                foreach (string productCode in productCodes)
                {
                    string uninstallLogPath = Path.Combine(Path.Combine(PlayerInstallationDir, "Guardian"), "uninstallation.log");
                    log.Info("Logging the uninstallation to: " + uninstallLogPath);
                    // /x with a product code uninstalls that product. The flags match
                    // InstallPlayer's, and KEEP_GUARDIAN=1 is passed here as well.
                    String cmdLine = "/x \"" + productCode + "\" /L*v \"" + uninstallLogPath + "\" /qn /norestart KEEP_GUARDIAN=1";
                    log.Info("Uninstalling product " + productCode + " with arguments: " + cmdLine);

                    if (!RunWindowsInstaller("Player uninstallation", cmdLine))
                    {
                        return false;
                    }
                }

                log.Info("Player uninstallation completed");
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Failed to uninstall player with exception: " + ex);
                return false;
            }
        }

        /// <summary>
        /// Runs msiexec with the given arguments for up to five attempts. Only exit code 1618,
        /// installer busy, is retried, after 30 s each. Example: 1618, 1618 then 0 returns true
        /// after one minute of waiting, while five 1618s in a row return false. Exit codes 0, 1641
        /// and 3010 return true, and every other code, a start failure or a ten-minute timeout
        /// returns false.
        /// </summary>
        private bool RunWindowsInstaller(string operation, string arguments)
        {
            for (int attempt = 1; attempt <= MSI_BUSY_RETRY_COUNT; attempt++)
            {
                int exitCode;

                try
                {
                    using (Process process = new Process())
                    {
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.CreateNoWindow = true;
                        
                        process.StartInfo.FileName = "msiexec.exe";
                        process.StartInfo.Arguments = arguments;

                        process.Start();

                        // On timeout msiexec is left running and the method returns at once, so no
                        // second installer operation is started on top of it.
                        if (!process.WaitForExit(MSI_OPERATION_TIMEOUT_MS))
                        {
                            log.Error(operation + " did not finish within " + (MSI_OPERATION_TIMEOUT_MS / 1000 / 60) + " minutes. The msiexec process " + process.Id + " is still running; the upgrade is being aborted and no overlapping MSI operation will be started.");
                            return false;
                        }

                        exitCode = process.ExitCode;
                    }
                }
                catch (Exception ex)
                {
                    log.Error(operation + " failed to start or wait for msiexec.", ex);
                    return false;
                }

                // 1641 and 3010 mean success with a restart pending; they count as success and are
                // logged as warnings.
                if (exitCode == 0 || exitCode == MSI_SUCCESS_REBOOT_INITIATED || exitCode == MSI_SUCCESS_REBOOT_REQUIRED)
                {
                    if (exitCode != 0)
                    {
                        log.Warn(operation + " completed successfully with MSI exit code " + exitCode + ", indicating that a restart is required.");
                    }
                    else
                    {
                        log.Info(operation + " completed successfully with MSI exit code 0.");
                    }

                    return true;
                }

                // On the fifth attempt the condition fails, so a fifth 1618 falls through to the
                // error below.
                if (exitCode == MSI_ERROR_INSTALL_ALREADY_RUNNING && attempt < MSI_BUSY_RETRY_COUNT)
                {
                    log.Warn(operation + " returned MSI exit code 1618 because another installation is in progress. Waiting " + (MSI_BUSY_RETRY_DELAY_MS / 1000) + " seconds before retry " + (attempt + 1) + " of " + MSI_BUSY_RETRY_COUNT + ".");
                    Thread.Sleep(MSI_BUSY_RETRY_DELAY_MS);
                    continue;
                }

                log.Error(operation + " failed with MSI exit code " + exitCode + ".");
                return false;
            }

            return false;
        }

        /// <summary>
        /// Stops one player, or all of them when player is null. It unregisters the player, passing
        /// keepWatchGuard on, then kills its process and waits up to five seconds for exit. The pid
        /// goes to rougeProcesses for the next sweep, and the player is removed from players.
        /// </summary>
        private void StopPlayer(Player player=null, bool keepWatchGuard=true)
        {
            log.Info("Stopping the Player...");
            if (player == null)
            {
                // Stops the players in parallel from a snapshot, since each call removes its own
                // entry from players.
                System.Threading.Tasks.Parallel.ForEach<Player>(players.ToList(), (a) => StopPlayer(a, keepWatchGuard));
                return;
            }
            log.Info("Check for player " + player.Identifier + " to stop by itself");
            Process p=null;
            DateTime d = DateTime.Now;
            
            // UnRegisterPlayer runs first, so once the process is killed the sweep no longer sees
            // it as a registered player.
            try
            {
                // un-register player but do not stop watchguard

                UnRegisterPlayer(player.Identifier, keepWatchGuard);
                try
                {
                    // GetProcessById throws ArgumentException when no process has that id; the
                    // handler below logs this as a stopped player.
                    p = Process.GetProcessById(player.ProcessId);
                    try
                    {
                        if (!p.HasExited)
                        {
                            p.Kill();
                            p.Refresh();
                        }

                        d = DateTime.Now;
                        DateTime timeout = d.AddSeconds(5);
                        log.Info("Waiting for process " + player.ProcessId + " to die");
                        // Polls every 100 ms until the process exits or five seconds pass; Refresh
                        // makes HasExited read current state.
                        while (p != null && (!p.HasExited && DateTime.Now < timeout))
                        {
                            Thread.Sleep(100);
                            p.Refresh();
                        }

                        if ((p == null) || p.HasExited)
                        {
                            log.Info("Process has excited");
                        }
                        else
                        {
                            log.Warn("Failed to kill process");
                        }
                    }
                    catch
                    {
                        log.Warn("Failed to kill process");
                        // win32 error messages becauses process is already dead
                    }
                }
                catch (ArgumentException aex)
                {
                    // The "is not running" text is the message GetProcessById uses when the id is
                    // unknown.
                    if (aex.Message.Contains("is not running"))
                    {
                        log.Info("Player has stopped.");
                    }
                    else
                    {
                        log.Info("Failed to locate process. " + player.ProcessId, aex);
                    }
                }
                catch (Exception ex)
                {
                    log.Warn("Failed to stop player " + player.ProcessId, ex);
                }

            }
            catch (Exception ex)
            {
                log.Error("Failed to stop player process " + player.ProcessId + "  with following exception: ", ex);
            }
            // The pid is recorded whenever the process was found, so the next CheckPlayerProcesses
            // pass kills it if it is still alive and unregistered.
            if (p != null)
            {
                // check rouge later if process has stopped
                lock (rougeProcesses)
                {
                    rougeProcesses.Add(player.ProcessId);
                }
            }

            // Usually already removed by UnRegisterPlayer; the Contains check makes the second
            // removal harmless.
            lock (players)
            {
                try
                {
                    if (players.Contains(player))
                    {
                        players.Remove(player);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Folder of the service executable, built from the path returned by ServiceName.
        /// </summary>
        public static string ServicePath(string serviceName)
        {
            return Path.GetDirectoryName(ServiceName(serviceName));
            
        }
        /// <summary>
        /// Finds the executable path of the Windows service whose display name matches, through a
        /// WMI query on Win32_Service. With several matches the last one wins. If none match, an
        /// event log entry and an error are written before continuing.
        /// </summary>
        public static string ServiceName(string serviceName)
        {

            string exepath = null;

            // Escapes backslashes, then quotes, for the WQL string literal. Example: My "Svc"
            // becomes My \"Svc\". Backslashes go first so the ones added for quotes are not
            // doubled again. A null name becomes an empty string.
            string escapedServiceName = (serviceName ?? String.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT PathName from Win32_Service where DisplayName =\"" + escapedServiceName + "\""))
            {
                foreach (ManagementObject service in searcher.Get())
                {
                    exepath = service["PathName"].ToString();
                }
            }

            if (exepath == null)
            {
                try
                {
                    EventLog.WriteEntry("Valvavel Player", "Could not find service named: " + serviceName);
                    log.Error("Could not find service named: " + serviceName);
                }
                catch { };
            }

            // Drops the first and last character, which are the quotes around a quoted PathName:
            // "C:\App\svc.exe" with quotes becomes C:\App\svc.exe. With no match, exepath is still
            // null here and the call throws, which PlayerInstallationDir catches.
            exepath = exepath.Substring(1, exepath.Length - 2);
            return exepath;
        }

        /// <summary>
        /// Runs the given program with the given arguments and waits for it with no time limit, so
        /// the WCF call returns only when the program ends. Failures are logged, not returned. The
        /// identifier is not used.
        /// </summary>
        public void RunElevated(string identifier, string fileName, string arguments)
        {
            log.Info("Running elevated command...");

            try
            {
                Process process = new Process();
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.Verb = "runas";
                process.StartInfo.FileName = fileName;
                process.StartInfo.Arguments = arguments;
                log.Info("Using following command: " + process.StartInfo.Arguments);
                process.Start();
                process.WaitForExit();
                log.Info("Elevated command finished.");
            }
            catch (Exception ex)
            {
                log.Error("Failed to run elevated command with exception: " + ex);
            }
        }

        /// <summary>
        /// Runs a .cmd script through cmd /c with its folder as working directory. Relative names
        /// resolve beside this assembly. It waits at most ten seconds, or until Stop clears
        /// running, and then kills a script that is still running. Failures are logged and never
        /// thrown.
        /// </summary>
        private void ExecuteCommand(string file)
        {
            FileInfo fi = null;
            // Absolute paths are used as given; the script names held in this class are relative.
            if (Path.IsPathRooted(file))
            {
                fi = new FileInfo(file);
            }
            else
            {
                fi = new FileInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName),file));
            }

            log.Info("Run " + fi.FullName);
            ProcessStartInfo pi = new ProcessStartInfo("cmd.exe");

            // The path is quoted so folders with spaces work.
            pi.Arguments = "/c \"" + fi.FullName + "\"";
            // Output the script writes with relative paths, such as postupgrade.log, lands in the
            // script's own folder.
            pi.WorkingDirectory = fi.Directory.FullName;
            pi.ErrorDialog = false;
            pi.RedirectStandardOutput = false;
            pi.RedirectStandardError = false;
            pi.RedirectStandardInput = false;
            pi.UseShellExecute = true;
            pi.CreateNoWindow = true;
            pi.WindowStyle = ProcessWindowStyle.Hidden;
            Process p = new Process();
            p.StartInfo = pi;

            p.ErrorDataReceived += new DataReceivedEventHandler(proc_ErrorDataReceived);
            p.OutputDataReceived += new DataReceivedEventHandler(proc_OutputDataReceived);


            bool started = false;
            try
            {
                started = p.Start();
                // The loop checks every 100 ms, so a script is given about ten seconds.
                DateTime timeout = DateTime.Now.AddSeconds(10);
                while (!p.WaitForExit(100))
                {
                    if (p.HasExited || timeout < DateTime.Now || !running)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Warn("Failed to execute script " + file + ". Check script for errors");
                log.Warn("", ex);
                // we are killing the process anyway.
            }
            p.ErrorDataReceived -= new DataReceivedEventHandler(proc_ErrorDataReceived);
            p.OutputDataReceived -= new DataReceivedEventHandler(proc_OutputDataReceived);
            
            // Only a process that really started is killed. A script that ended on its own is left
            // alone.
            if (started && !p.HasExited)
            {
                try
                {
                    log.Warn("Kill " + fi.FullName + ". It has not terminated correctly");
                    p.Kill();
                }
                catch (Exception ex)
                {
                    // got exception if process is already killed;
                    log.Warn("Failed to kill screensaver command");
                    log.Warn("", ex);
                }
            }
        }

        /// <summary>
        /// Writes a line of the script's standard output to the debug log.
        /// </summary>
        void proc_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            log.Debug(e.Data);
        }

        void proc_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            log.Warn(e.Data);
        }

        /// <summary>
        /// Last judged WatchGuard state. It starts false, so restarts and upgrades are refused
        /// until a first poll arrives.
        /// </summary>
        private bool watchGuardRunning = false;


        /// <summary>
        /// Decides from the poll time whether the WatchGuard is alive. A poll within five seconds
        /// marks it running. Silence longer than that stops a WatchGuard that was running, and it
        /// stays marked not running until it polls again.
        /// </summary>
        public bool CheckWatchGuard()
        {
            // Example: last poll at 12:00:00, so at 12:00:04 it is running, and at 12:00:05 or
            // later the WatchGuard counts as silent.
            if ((watchGuardLastSeen.Add(watchGuardTimeout) <= DateTime.Now))
            {
                if (watchGuardRunning)
                {
                    StopWatchGuard();
                    watchGuardRunning = false;
                }
            }
            else
            {
                watchGuardRunning = true;
            }
            return watchGuardRunning;
        }

        /// <summary>
        /// Polled by the WatchGuard. Each call refreshes its heartbeat and returns, then clears,
        /// all queued events in order. An empty queue yields an empty list, never null.
        /// </summary>
        public List<WatchGuardEventDTO> GetWatchGuardEvents()
        {
            // The time is set before taking the lock, so a poll counts as a heartbeat even while
            // another thread holds the list.
            watchGuardLastSeen = DateTime.Now;

            lock (WatchGuardEvents)
            {
                // A new list is returned, so the caller owns it while the shared queue is cleared.
                List<WatchGuardEventDTO> list = new List<WatchGuardEventDTO>();
                if (WatchGuardEvents.Count > 0)
                {
                    list.AddRange(WatchGuardEvents);
                    WatchGuardEvents.Clear();
                }
                return list;
            }
        }


        /// <summary>
        /// Queues a STATUS event for the WatchGuard. The identifier is not used.
        /// </summary>
        public void HideBlankScreen(string identifier)
        {
            lock (WatchGuardEvents)
            {
                WatchGuardEvents.Add(new WatchGuardEventDTO(WatchGuardEventTypes.STATUS, "*"));
            }
        }


        /// <summary>
        /// Records whether a known player's display is on and calls CheckDisplayState. Unknown
        /// identifiers are ignored.
        /// </summary>
        public void SetDisplayState(string identifier, bool on)
        {
            Player player = players.FirstOrDefault(p => p.Identifier == identifier);
            if (player != null)
            {
                player.On = on;
                CheckDisplayState();
            }
        }

        private void CheckDisplayState()
        {
        }

        #endregion

        /// <summary>
        /// Returns the address held by NodeManager, which Start starts.
        /// </summary>
        public string GetNodeAddress()
        {
            return NodeManager.NodeAddress;
        }
    }
}
