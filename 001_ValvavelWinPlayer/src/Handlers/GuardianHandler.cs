/*
 * Keeps the player supervised by two outside services. A background thread, started only outside
 * URL mode, makes sure the watchdog service is running, registers the player with the guardian and
 * sends it a heartbeat every five seconds. The heartbeat goes out only while lastCheck, which
 * StillActive pushes forward, is at most fifteen seconds old. The upgrade, settings and restart
 * methods forward commands to the guardian, and a shared pause flag stops the periodic check while
 * an upgrade or restart is under way. One static writer lock with a five-second timeout serialises
 * the watchdog and guardian work.
 */
using System;

using System.Linq;
using System.Threading;
using System.IO;
using Valvavel.PlayerContracts.Configuration;
using log4net;
using System.Diagnostics;
using System.Security;

namespace Valvavel.WinPlayer.Handlers
{
    /// <summary>
    /// The guardian handler will start a thread if the player is running in normal mode. (It not need a thread in url mode, since it will be started by the node.)
    /// That thread will check watchguard is running and send a heartbeat to guardian every 5 seconds.
    /// 
    /// The guardian handler can also be used to send sommand to Guardian.
    /// </summary>
    public class GuardianHandler
    {
        /// <summary>
        /// Single shared instance, created on the first read of Instance; the getter takes no lock.
        /// </summary>
        private static GuardianHandler _instance = null;

        private bool _runningInternalTask = false;

        /// <summary>
        /// Stop clears this flag. The Run loop and its 100 ms sleep steps both test it, so the
        /// thread leaves soon after Stop and then unregisters the player.
        /// </summary>
        private bool running = true;
        /// <summary>
        /// Time of the last sign of life from the page. A heartbeat is sent only while lastCheck
        /// plus checkIntervalTimeout is not in the past, so with MinValue no heartbeat goes out
        /// until Start or StillActive sets it.
        /// </summary>
        private DateTime lastCheck = DateTime.MinValue;
        private Thread runThread;
        /// <summary>
        /// Pause between check rounds, measured from the end of one round to the start of the next.
        /// </summary>
        private TimeSpan runInterval = new TimeSpan(0, 0, 5);
        /// <summary>
        /// Set in the constructor to three run intervals: 3 × 5 s gives 15 s of silence from the
        /// page before heartbeats stop.
        /// </summary>
        private TimeSpan checkIntervalTimeout;
        /// <summary>
        /// Minimum gap of 30 000 ms between two logged guardian connection errors, so a guardian
        /// that stays down does not add a warning every five seconds.
        /// </summary>
        private long errorInterval = (long)new TimeSpan(0, 0, 30).TotalMilliseconds;
        /// <summary>
        /// Tick count of the last logged connection error. It starts at construction time, so a
        /// failure within the first 30 s after that is not logged.
        /// </summary>
        private long lastErrorPrint = Environment.TickCount;
        /// <summary>
        /// Static writer lock shared by every check and command, so the guarded parts of a watchdog
        /// check, a guardian check, a settings update and a restart never overlap.
        /// AcquireWriterLock throws ApplicationException when lockTimeout runs out.
        /// </summary>
        private static ReaderWriterLock rwl = new ReaderWriterLock();
        /// <summary>
        /// How long each method waits for the writer lock before it gives up and logs a timeout.
        /// </summary>
        private TimeSpan lockTimeout = new TimeSpan(0, 0, 5);
        /// <summary>
        /// While true, CheckGuardian neither registers nor sends heartbeats, and UpdateSettings
        /// sends nothing. UpgradePlayer and the restart commands set it and clear it again in their
        /// finally blocks.
        /// </summary>
        private bool pauseGuardianCheck = false;

        protected ILog localLogger = LogManager.GetLogger(typeof(GuardianHandler));
 
        private GuardianHandler()
        {
            Init();
            // Derived from runInterval after Init: 5 s in ticks times three gives 15 s.
            checkIntervalTimeout = new TimeSpan(runInterval.Ticks * 3);
                             
        }

        /// <summary>
        /// Builds the single instance on first access and returns that same instance on every later
        /// call.
        /// </summary>
        public static GuardianHandler Instance
        {

            get
            {
                if (_instance == null)
                {
                    _instance = new GuardianHandler();
                }
                return _instance;
            }
        }



        /// <summary>
        /// Sets the grace period before the first heartbeat cut-off, then starts the check thread
        /// unless URL mode is on. It always returns true.
        /// </summary>
        public bool Start()
        {

            // Config mode moves lastCheck an hour ahead, so heartbeats continue for about 1 h 15 s
            // even if StillActive is never called while the settings screen is open.
            if (PlayerConfiguration.Instance.PlayerSettings.ShowConfig)
            {
                localLogger.Info("Starting in config mode. Allow one hour before restarted by guardian");
                lastCheck = DateTime.Now.AddHours(1);
                
            }
            else
            {
                // In normal mode the page gets 2 min + 15 s to start calling StillActive before
                // heartbeats stop.
                localLogger.Info("Setup watchguard check every 2 minutes");
                lastCheck = DateTime.Now.AddMinutes(2);
            }

            // In URL mode no thread is started, so runThread stays null.
            if (!PlayerConfiguration.Instance.PlayerSettings.UrlMode)
            {
                runThread = new Thread(Run);
                localLogger.Info("starting wathguard thread");
                runThread.Start();
            }

           

            return true;
        }

        /// <summary>
        /// Asks the guardian for the node address when a connection exists. It falls back to the
        /// port in the local .env file when there is no guardian or the guardian returns null or an
        /// empty string.
        /// </summary>
        internal String GetNodeAddress()
        {
            String address = null;

            if (GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance != null)
            {
                address = GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance.GetNodeAddress();
                localLogger.Info("Got following node address from guardian " + address);
            }

            if (string.IsNullOrEmpty(address))
            {
                address = GetEnvAddress();
                localLogger.Info("Will use node address " + address);
            }

            return address;
        }


        const string EnvPortKey = "WEB_PORT";
        private string GetEnvAddress()
        {
            try
            {
                string envFile = System.IO.Path.Combine(PlayerConfiguration.RunningDir.FullName, "Snapshot", ".env");
               
                if (System.IO.File.Exists(envFile))
                {
                    var fileLines = System.IO.File.ReadAllLines(envFile);

                    foreach (string line in fileLines)
                    {
                        if (line.StartsWith(EnvPortKey + "="))
                        {
                            // Everything after the first '=' becomes the port text.
                            return "http://localhost:" + line.Substring(line.IndexOf("=") + 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                localLogger.Warn("Failed to detect node settings", ex);
            }

            localLogger.Info("Failed to detect runnig node. Will use standard http://localhost:4000");
            return "http://localhost:4000";
        }



        /// <summary>
        /// Thread based check to see if watchguard is running 
        /// and if guadian is not running this thread will register the player.
        /// If the KeepAlive for some reason fails the check will not send guardian the heartbeat
        /// and guardian will run thereby trying to restart the webpage.
        /// 
        /// This means that the player will keep running even thou watchguard and guardian stop.
        /// </summary>
        private void Run()
        {
            var nextRunCheck = DateTime.Now;
            

            localLogger.Info("Starting watchguard and guardian check thread");

            // Each round checks the watchdog, then the guardian. If a round throws, the exception
            // is logged and the next round starts at once without waiting the interval.
            while(running)
            {
                try
                {
                    CheckWatchGuard();
                    CheckGuardian();

                    // The next round is timed from the end of this one, so slow guardian calls
                    // make the period longer than five seconds.
                    nextRunCheck  = DateTime.Now.Add(runInterval);

                    // Sleeps in 100 ms steps instead of one 5 s sleep, so the thread notices
                    // quickly when Stop clears running.
                    while(running && nextRunCheck > DateTime.Now)
                    {
                        Thread.Sleep(100);
                    }

                }
                catch(Exception ex)
                {
                    localLogger.Warn("Error when guardian thread was trying to run", ex);
                }
            }

            // Runs once, after the loop ends, and tells the guardian that this player identifier
            // is going away. A failure is only logged.
            try
            {
                if (GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance != null)
                {
                    GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance.UnRegisterPlayer(PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier, false);
                }
            }
            catch (Exception ex)
            {
                localLogger.Warn("Failed to unregister player. Maybe guradian is not running.", ex);
            }
           }

        /// <summary>
        /// Starts the watchdog service if it is not running, passing the configured log storage and
        /// file log level. Any error from that call is swallowed, and only a lock timeout is
        /// logged.
        /// </summary>
        private void CheckWatchGuard()
        {

            try
            {
                rwl.AcquireWriterLock(lockTimeout);

                try
                {
                    WatchGuard.Core.WatchGuardConnection.StartWatchGuardIfNotRunning(PlayerConfiguration.Instance.PlayerSettings.WatchGuardLogsStorage, PlayerConfiguration.Instance.PlayerSettings.FileLogLevel);
        
                }
                catch
                {
                    //Failed to connect to watchguard. Guardian will check.
                }
            }
            catch (ApplicationException aex)
            {
                localLogger.Warn("Timeout while trying to acquire writer lock for check WatchGuard.");
                localLogger.Debug(aex);
            }
            finally
            {
                rwl.ReleaseLock();
            }
        }

        /// <summary>
        /// Method to be used if we want to force the heartbeatmessage to the guardian.
        /// </summary>
        public void StillActive()
        {


            //Cannot call wguard immediate to allow player to properly close any current communication.
            lastCheck = DateTime.Now;
        }

        /// <summary>
        /// One heartbeat round: registers the player if the guardian does not know it, then sends
        /// KeepAlive while the page is fresh. Any failure clears the guardian connection and marks
        /// the guardian as not running.
        /// </summary>
        private void CheckGuardian()
        {
            try
            {
                rwl.AcquireWriterLock(lockTimeout);

                try
                {
                    if (!pauseGuardianCheck)
                    {

                        //Check if guardiang is registered
                        if (!GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance.IsRegistered(PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier))
                        {
                            // Registration sends the identifier, the Windows account name, this
                            // process id and the serialised settings, then marks the guardian as
                            // running.
                            localLogger.Info("Register player " + PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier + " to Guardian");
                            GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance.RegisterPlayer(PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier,
                                                                                                                System.Security.Principal.WindowsIdentity.GetCurrent().Name,
                                                                                                                Process.GetCurrentProcess().Id,
                                                                                                                PlayerConfiguration.Instance.SettingsToString());
                            SystemValue.GuardianIsRunning = true;
                        }
                        // Freshness test: with lastCheck at 10:00:00, a round at 10:00:14 sends
                        // KeepAlive and a round at 10:00:16 sends nothing, only a debug line.
                        if (lastCheck.Add(checkIntervalTimeout) >= DateTime.Now)
                        {

                            GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance.KeepAlive(PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier);
                            // The running message is logged only on the change from not running to
                            // running.
                            if (!SystemValue.GuardianIsRunning)
                            {
                                localLogger.Info("Guardian is now running");
                            }
                            SystemValue.GuardianIsRunning = true;
                        }
                        else
                        {
                            localLogger.Debug("Player webpage has not sent heartbeat. Remove guardian check");
                        }
                    }
                    else
                    {
                        localLogger.Warn("Guardian check is paused. Do nothing.");
                    }
                   
                }
                catch (Exception ex)
                {
                    // Rate limit for the warning. With errorInterval at 30 000, a failure 10 000
                    // ticks after the last logged one is skipped, while one 31 000 ticks after is
                    // logged and resets the timer. The connection is cleared on every failure,
                    // logged or not.
                    if (Math.Abs(Environment.TickCount - lastErrorPrint) > errorInterval)
                    {

                        lastErrorPrint = Environment.TickCount;
                        localLogger.Warn("Failed to connect to guardian with error: ", ex);
                    }
                    GuardianService.Core.GuardianConnection.Clear();
                    
                    // The stop message is logged only on the change from running to stopped.
                    if (SystemValue.GuardianIsRunning)
                    {
                        localLogger.Warn("Guardian has stopped running.");
                    }
                    
                    SystemValue.GuardianIsRunning = false;
                }

            }
            catch (ApplicationException aex)
            {
                localLogger.Warn("Timeout while trying to acquire writer lock for check Guardian.");
                localLogger.Debug(aex);
            }
            finally
            {
                rwl.ReleaseLock();
            }
        }

        /// <summary>
        /// Signals the thread to end, then polls every 10 ms for up to five seconds while it
        /// finishes its loop and unregisters, then aborts it if it is still alive. Errors are
        /// swallowed, including the one from the null runThread that URL mode leaves, and the
        /// result is always true.
        /// </summary>
        public bool Stop()
        {
            running = false;
            try
            {
                DateTime max = DateTime.Now.AddSeconds(5);

                while(runThread.IsAlive && DateTime.Now <= max)
                {
                    Thread.Sleep(10);
                }

                if (runThread.IsAlive)
                {
                    try
                    {
                        runThread.Abort();
                    }
                    catch
                    {
                    }
                }

            }
            catch
            {
            }
            


            return true;
        }


        /// <summary>
        /// 1. Stop guardian check.
        /// 2. Send upgrade to guardian. 
        /// 3. Wait for guardian to stop player.
        /// 3 a. Run Guardian upgrade
        /// 4. Start guardian check again
        /// </summary>
        public bool UpgradePlayer(FileInfo upgradeFile)
        {
            // Heartbeats are paused while the watchdog is checked and the guardian gets the
            // upgrade file. The finally block lifts the pause as soon as the guardian call returns
            // or throws, and true is returned even when the request failed.
            try
            {
                localLogger.Info("Pause Guardian check");
                pauseGuardianCheck = true;
                //Lets make sure we try send to watchguard first
                CheckWatchGuard();
                if (GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance != null)
                {
                    GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance.UpgradePlayer(PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier, upgradeFile);
                }
            }
            catch (Exception ex)
            {
                localLogger.Warn("Failed with the upgrade " + ex.Message);
                localLogger.Debug("",ex);
            }
            finally
            {
                localLogger.Info("resume Guardian check");
                pauseGuardianCheck = false;
            }

            return true;
        }


        /// <summary>
        /// Sends the current serialised settings to the guardian on a thread-pool thread, so the
        /// remote call itself does not hold the writer lock. Nothing is sent while checks are
        /// paused or when there is no guardian connection, and failures are logged on the worker.
        /// </summary>
        public void UpdateSettings()
        {
            try
            {
                rwl.AcquireWriterLock(lockTimeout);

                try
                {
                    if (!pauseGuardianCheck)
                    {


                        if (GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance != null)
                        {
                            ThreadPool.QueueUserWorkItem((o) =>
                            {
                                try
                                {
                                    GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance.UpdateSettings(PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier, PlayerConfiguration.Instance.SettingsToString());
                                }
                                catch (Exception ex)
                                {
                                    localLogger.Warn("Failed to update settings with error", ex);
                                }
                            });

                        }

                    }
                    else
                    {
                        localLogger.Warn("Guardian check is paused. ");
                    }
                }
                catch
                {

                }

            }
            catch (ApplicationException aex)
            {
                localLogger.Warn("Timeout while trying to acquire writer lock for update settings");
                localLogger.Debug("", aex);
            }
            finally
            {
                rwl.ReleaseLock();
            }
        }

        /// <summary>
        /// Pauses heartbeats and queues the restart request on a thread-pool thread, which resumes
        /// the checks when the call returns or fails. Nothing happens when there is no guardian
        /// connection.
        /// </summary>
        public void RestartPlayer()
        {
            try
            {
                rwl.AcquireWriterLock(lockTimeout);

                try
                {
                    if (GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance != null)
                    {
                        localLogger.Info("Pause guardian check before doing restart.");
                        // The pause is set here, while the lock is still held, so no check round
                        // can run between this call and the start of the worker.
                        pauseGuardianCheck = true;
                        //Send restart command in own thread to prevent any deadlock
                        ThreadPool.QueueUserWorkItem((o) =>
                        {

                            pauseGuardianCheck = true;
                            try
                            {
                                localLogger.Info("Sending restart command to guardian");
                                GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance.RestartPlayer(PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier);

                            }
                            catch (Exception ex)
                            {
                                localLogger.Warn("Failed to restart player with error ", ex);

                            }
                            finally
                            {
                                localLogger.Info("Resume guardian check");
                                pauseGuardianCheck = false;
                            }
                        });
                    }


                }
                catch
                {

                }
            }
            catch (ApplicationException aex)
            {

                localLogger.Warn("Timeout while trying to acquire writer lock for restart player.");
                localLogger.Debug(aex);
            }
            finally
            {
                rwl.ReleaseLock();
            }

        }

        /// <summary>
        /// Same flow as RestartPlayer, except that the guardian is asked to restart the whole
        /// computer.
        /// </summary>
        public void RestartComputer()
        {
            try
            {
                rwl.AcquireWriterLock(lockTimeout);

                try
                {
                    if (GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance != null)
                    {
                        localLogger.Info("Pause guardian check before doing restart.");
                        pauseGuardianCheck = true;
                        //Send restart command in own thread to prevent any deadlock
                        ThreadPool.QueueUserWorkItem((o) =>
                        {

                            pauseGuardianCheck = true;
                            try
                            {
                                localLogger.Info("Sending computer restart command to guardian");
                                GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance.RestartComputer(PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier);

                            }
                            catch (Exception ex)
                            {
                                localLogger.Warn("Failed to restart computer with error " + ex);

                            }
                            finally
                            {
                                localLogger.Info("Resume guardian check");
                                pauseGuardianCheck = false;
                            }
                        });
                    }

                }
                catch
                {

                }
            }
            catch (ApplicationException aex)
            {

                localLogger.Warn("Timeout while trying to acquire writer lock for restart computer.");
                localLogger.Debug(aex);
            }
            finally
            {
                rwl.ReleaseLock();
            }
        }


        private void Init()
        {

        }



    }
}
