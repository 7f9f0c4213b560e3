/*
 * Keeps one guardian process running and reaches it through a cached service proxy. Start and
 * restart both take a shared system-wide named mutex, so only one caller across processes checks,
 * kills or launches the guardian at a time. Restart kills under the lock, releases it, then calls
 * the start path, which takes the lock again. The proxy property opens a channel on first use and
 * caches it, and a factory fault clears the cache so the next access reconnects.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using WatchGuard.Contract;

namespace WatchGuard.Core
{
	public class WatchGuardConnection
	{
        private static bool createdNew = false;
        /// <summary>
        /// Created unowned; the "Global\\" prefix makes the mutex visible across sessions.
        /// </summary>
        public static Mutex mu = new Mutex(false, "Global\\Watchguard");
        protected static ILog log = LogManager.GetLogger(typeof(WatchGuardConnection));

        public static List<int> PortNumbers = new int[] {80, 34890, 34892, 34895, 34900}.ToList<int>();
		private static IPlayerWatchGuardServices _playerWatchGuardServicesInstance;

        // VALVAVEL_WATCHGUARD_PORT, where set, is dialled first, and so is where WatchGuard hosts.
        static WatchGuardConnection()
        {
            string port = Environment.GetEnvironmentVariable("VALVAVEL_WATCHGUARD_PORT");
            if (!string.IsNullOrEmpty(port))
            {
                PortNumbers.Insert(0, int.Parse(port));
            }
        }

        private WatchGuardConnection()
		{
		}

		public static void StartWatchGuardIfNotRunning(string logDir, string logLevel)
		{
            // Waits at most 500 ms; if another holder keeps the lock, nothing is checked or
            // started and only a debug line is logged.
            if (mu.WaitOne(500))
            {
                try
                {
                    bool isRunning = false;
                    // A failure while listing processes leaves isRunning false, so a launch is
                    // attempted anyway.
                    try {
                        isRunning = Process.GetProcessesByName("WatchGuard").Length > 0;
                    } catch {
                    }

                    if (!isRunning)
                    {
                        // The executable is expected in a Guardian subfolder beside the assembly
                        // running this code.
                        string watchgPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Path.Combine("Guardian", "WatchGuard.exe"));
                        if (!File.Exists(watchgPath))
                        {
                            log.Error("Could not find watchguard program. Chesk installation.");
                            return;
                        }
                        log.Info("Starting WatchGuard: " + watchgPath);

                        Process process = new Process();
                        // logDir is quoted so a path with spaces stays one argument; logLevel
                        // follows as the second.
                        process.StartInfo = new ProcessStartInfo(watchgPath, @"""" + logDir + @""" " + logLevel);
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.RedirectStandardError = false;
                        process.StartInfo.RedirectStandardInput = false;
                        process.StartInfo.RedirectStandardOutput = false;
                        process.Start();
                        // Pauses 500 ms with the mutex still held, so the next holder's process
                        // check runs at least that long after the launch.
                        Thread.Sleep(500);
                    }
                }
                catch (Win32Exception ex)
                {
                    log.Warn("Failed to check or start watchguard with error: ", ex);
                }
                catch (Exception ex)
                {
                    log.Warn("Failed to check if watchguard is running with exception: ", ex);
                }
                finally
                {
                    mu.ReleaseMutex();
                }
            }
            else {
                log.Debug("Failed to get WatchGuard mutex");
            }
		}

		public static void RestartWatchGuard(string logDir, string logLevel)
		{
            log.Info("Find and kill all watchguard before restart");
            // If the lock is not obtained within 500 ms, nothing is killed, but the start path
            // below still runs.
            if (mu.WaitOne(500))
            {
                Process[] proccessesByName = null;
                try {
                    proccessesByName = Process.GetProcessesByName("WatchGuard");

                    if (proccessesByName != null && proccessesByName.Length != 0)
                    {
                        for (int i = 0; i < proccessesByName.Length; i++) {
                            Process process = proccessesByName[i];
                            process.Kill();
                        }
                    }

                    DateTime endTime = DateTime.Now.AddSeconds(5);
                    // Polls every 100 ms for up to 5 seconds until no process with that name
                    // remains; any exception ends the wait silently.
                    while (proccessesByName.Length > 0 && DateTime.Now < endTime) {
                        System.Threading.Thread.Sleep(100);
                        proccessesByName = Process.GetProcessesByName("WatchGuard");
                    }
                }
                catch{
                }
                mu.ReleaseMutex();
            }
            // Runs outside the lock because the start path takes the mutex itself, and it launches
            // only when no guardian is found.
            StartWatchGuardIfNotRunning(logDir, logLevel);
		}

		public static IPlayerWatchGuardServices PlayerWatchGuardServicesInstance
		{
			get
			{
				// Only a null cache causes a connection attempt; a cached channel is returned
				// without checking its state.
				if (_playerWatchGuardServicesInstance == null)
				{
                    foreach (int portNumber in PortNumbers) {
                        try
                        {
                            string WatchGuardUri = "http://localhost:" + portNumber + "/WatchGuard";

                            ChannelFactory<IPlayerWatchGuardServices> watchgFactory = new ChannelFactory<IPlayerWatchGuardServices>
                            (new BasicHttpBinding(), new EndpointAddress(WatchGuardUri));
                            watchgFactory.Faulted += new EventHandler(serviceProxy_Faulted);
                            watchgFactory.Open();

                            _playerWatchGuardServicesInstance = watchgFactory.CreateChannel();
                            log.Info("Connection succeeded at " + WatchGuardUri);
                            // The first successful open ends the loop; failures are logged at
                            // debug level and the next entry is tried.
                            break;
                        }
                        catch (Exception ex)
                        {
                            log.Debug("Failed to connect with exception: " + ex);
                        }
                    }
                    // Every attempt failed, so callers get an exception rather than null.
                    if (_playerWatchGuardServicesInstance == null) {
                        throw new Exception("Failed to connect to remote address");
                    }
				}
				return _playerWatchGuardServicesInstance;
			}
		}

		private static void serviceProxy_Faulted(object sender, EventArgs e)
		{
			log.Warn("Connection failed: " + e);
			log.Info("Will remove this faulting connection.");
			// Clearing the field makes the next property access build a new factory and channel.
			_playerWatchGuardServicesInstance = null;
		}
	}
}
