/*
 * Keeps the player known to an external guardian service from a background thread. Every five
 * seconds Run makes sure the WatchGuard is started, registers the player if the guardian does not
 * know it, and sends a keep-alive while the last heartbeat from StillActive is at most fifteen
 * seconds old. A static ReaderWriterLock, taken as writer with a one-second timeout, serialises
 * these checks with SetUrlPermissions, UpdateSettings and RestartPlayer. The pauseGuardianCheck
 * flag, set during upgrades and restarts, suspends registration and keep-alive. Stop ends the
 * loop, after which Run unregisters the player.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using log4net;
using Microsoft.Win32;
using Valvavel.WinPlayer.Logger;
using Valvavel.PlayerContracts;
using Valvavel.PlayerContracts.Configuration;
using Valvavel.WinPlayer.Contracts;
using Valvavel.WinPlayer.Events;
using Valvavel.WinPlayer.Audit;

namespace Valvavel.WinPlayer.Handlers
{
	public class GuardianHandler
	{
		protected ILog log = WinPlayerLogManager.GetLogger(typeof(GuardianHandler));
		protected ILog localLogger = LogManager.GetLogger(typeof(GuardianHandler));
		private static GuardianHandler _instance = null;
		private bool _runningInternalTask = false;
		private Thread runThread;
		private bool running = true;
		private DateTime lastCheck = DateTime.MinValue;
		private TimeSpan checkIntervalTimeout;
		private TimeSpan runInterval = new TimeSpan(0, 0, 5);
		static System.Threading.ReaderWriterLock rwl = new System.Threading.ReaderWriterLock();

		private bool pauseGuardianCheck = false;

		private TimeSpan lockTimeout = new TimeSpan(0, 0, 1);

		/// <summary>
		/// checkIntervalTimeout is three run intervals, 3 × 5 s = 15 s, so one heartbeat keeps
		/// keep-alives going for about three loop passes.
		/// </summary>
		private GuardianHandler()
		{
			Init();
			//This timeout should not be change.
			checkIntervalTimeout = new TimeSpan(runInterval.Ticks * 3);
		}

		public static GuardianHandler Instance {
			get {
				if (_instance == null) {
					_instance = new GuardianHandler();
				}

				return _instance;
			}
		}

		/// <summary>
		/// lastCheck is set in the future as a start-up grace period. Normally it is now + 2
		/// minutes, so keep-alives continue for 2 min 15 s without any heartbeat; in config mode it
		/// is now + 1 hour. Stop relies on runThread having been set here.
		/// </summary>
		public bool Start()
		{
			if (PlayerConfiguration.Instance.PlayerSettings.ShowConfig) {
				localLogger.Info("Starting in config mode. Allow one hour before restarted by guardian");
				lastCheck = DateTime.Now.AddHours(1);
			} else {
				lastCheck = DateTime.Now.AddMinutes(2);
			}
			runThread = new Thread(new ThreadStart(Run));
			runThread.Start();

			return true;
		}

		private void Run()
		{
			while (running)
			{
				try
				{
					localLogger.Debug("Will check Watchguard and Guardian");
					CheckWatchGuard();
					CheckGuardian();
					// Waiting in 100 ms slices up to the five-second interval lets Stop end the
					// loop within about 100 ms. Exceptions are logged and the loop continues.
					var compareCheck = DateTime.Now.Add(runInterval);
					while (running && compareCheck > DateTime.Now) {
						Thread.Sleep(100);
					}
				}
				catch (Exception e)
				{
					log.Warn("Error when guardian thread was trying to run", e);
				}
			}
			// Runs once after the loop ends; a failed unregistration is only logged.
			try {
				if (GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance != null) {
					GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance.UnRegisterPlayer(PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier, false);
				}
			} catch (Exception ex) {
				log.Warn("Failed to unregister player. Maybe guradian is not running.", ex);
			}
		}

		internal void SetUrlPermissions (string serviceUrl)
		{
			try {
				rwl.AcquireWriterLock(lockTimeout);
				try {
					Uri u = new Uri (serviceUrl);
					//Hardcoded for proper wildcard on net services
					string adaptFormServiceUrl = u.Scheme + @"://+:" + u.Port + u.LocalPath.Substring (0, u.LocalPath.Length - 1);
					log.Info ("Register url:" + adaptFormServiceUrl + " to guardian for registration");
					GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance.SetUrlPermissions (adaptFormServiceUrl, WindowsIdentity.GetCurrent().Name);
				} catch (Exception ex) {
					log.Warn ("Failed to register url ", ex);
				}
			}
			catch (ApplicationException ae)
			{
				log.Warn ("Timeout while trying to acquire writer lock set url permission.");
				log.Debug (ae);
			}
			finally {
				rwl.ReleaseLock();
			}
		}

		/// <summary>
		/// Failures from StartWatchGuardIfNotRunning are swallowed, so the next pass five seconds
		/// later simply tries again.
		/// </summary>
		private void CheckWatchGuard()
		{
			try {
				rwl.AcquireWriterLock(lockTimeout);
				try {
					WatchGuard.Core.WatchGuardConnection.StartWatchGuardIfNotRunning(PlayerConfiguration.Instance.PlayerSettings.WatchGuardLogsStorage, PlayerConfiguration.Instance.PlayerSettings.FileLogLevel);
				} catch {
					//ignore
				}
			}
			catch (ApplicationException ae)
			{
				log.Warn ("Timeout while trying to acquire writer lock for check WatchGuard.");
				log.Debug (ae);
			}
			finally {
				rwl.ReleaseLock();
			}
		}

		public void StillActive()
		{
			lastCheck = DateTime.Now;
		}

		/// <summary>
		/// Checks the guardian.
		/// We have two checks here with different use case for player.
		/// Issue 1 - First start - start check if there was no guardian running.
		/// Issue 2 - Config not running - stop running check if guardian was running before.
		/// </summary>
		private void CheckGuardian()
		{
			try {
				rwl.AcquireWriterLock(lockTimeout);
				try {
					if (!pauseGuardianCheck) {
						// Registration sends the identifier, the Windows user, this process id and
						// the serialised settings.
						if (!GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance.IsRegistered(PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier)) {
							log.Info("Register player " + PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier + " to Guardian");
							GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance.RegisterPlayer(PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier, WindowsIdentity.GetCurrent().Name, Process.GetCurrentProcess().Id, PlayerConfiguration.Instance.SettingsToString());
							SystemValue.GuardianIsRunning = true;
						}
						// Example: with a heartbeat at t = 0 s, keep-alives are sent on passes up
						// to t = 15 s; after that none are sent until StillActive runs again.
						if (lastCheck.Add(checkIntervalTimeout) >= DateTime.Now) {
							GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance.KeepAlive(PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier);
							if (!SystemValue.GuardianIsRunning) {
								log.Info("Guardian is now running");
							}
							SystemValue.GuardianIsRunning = true;
						} else {
							log.Debug("Player webpage has not sent heartbeat. Remove guardian check");
						}
					} else {
						log.Warn("Guardian check is paused. Do nothing.");
					}
				} catch (Exception) {
					GuardianService.Core.GuardianConnection.Clear();
					if (SystemValue.GuardianIsRunning) {
						log.Warn("Guardian has stopped running.");
					}
					SystemValue.GuardianIsRunning = false;
				}
			}
			catch (ApplicationException ae)
			{
				log.Warn ("Timeout while trying to acquire writer lock for check Guardian.");
				log.Debug (ae);
			}
			finally {
				rwl.ReleaseLock();
			}
		}

		/// <summary>
		/// Waits up to five seconds in 10 ms steps for Run to finish, then aborts the thread if it
		/// is still alive. Errors are ignored and the result is always true.
		/// </summary>
		public bool Stop()
		{
			running = false;
			try {
				DateTime killThemAll = DateTime.Now.AddSeconds(5);
				while (runThread.IsAlive && DateTime.Now <= killThemAll)
				{
					Thread.Sleep(10);
				}
				if (runThread.IsAlive) {
					try {
						runThread.Abort();
					} catch { }
				}
			} catch {
				//ignore
			}

			return true;
		}

		/// <summary>
		/// The pause flag is set outside the lock and reset in finally, so checks resume whether
		/// the upgrade succeeds or throws. Returns false only when it throws.
		/// </summary>
		public bool UpgradePlayer(FileInfo upgradeFile)
		{
			try {
				log.Info("Pause Guardian check");
				pauseGuardianCheck = true;
				if (GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance != null) {
					GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance.UpgradePlayer(PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier, upgradeFile);
				}
			} catch (Exception ex) {
				log.Warn("Failed to upgrade player with error", ex);
				return false;
			} finally {
				log.Info("resume Guardian check");
				pauseGuardianCheck = false;
			}
			return true;
		}

		public void UpdateSettings()
		{
			try {
				rwl.AcquireWriterLock(lockTimeout);
				try {
					if (!pauseGuardianCheck) {
						if (GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance != null) {
							// The guardian call runs on a thread-pool thread after the writer lock
							// is released, so the lock covers only the pause and null checks.
							ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object o) {
								try {
									GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance.UpdateSettings(PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier, PlayerConfiguration.Instance.SettingsToString());
								} catch (Exception ex) {
									log.Warn("Failed to update settings with error", ex);
								}
							}));
						}
					} else {
						log.Warn("Guardian check is paused. ");
					}
				} catch {
					//ignore
				}
			}
			catch (ApplicationException ae)
			{
				log.Warn ("Timeout while trying to acquire writer lock for update settings");
				log.Debug (ae);
			}
			finally {
				rwl.ReleaseLock();
			}
		}

		/// <summary>
		/// Unlike UpdateSettings, this ignores an existing pause. The worker's finally clears the
		/// flag once the guardian's RestartPlayer returns or throws, so checks stay paused for that
		/// call.
		/// </summary>
		public void RestartPlayer()
		{
			try {
				rwl.AcquireWriterLock(lockTimeout);
				try {
					if (GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance != null) {
						log.Info("Pause guardian check before doing restart.");
						pauseGuardianCheck = true;
						ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object o) {
							pauseGuardianCheck = true;
							try {
								GuardianService.Core.GuardianConnection.PlayerGuardianServicesInstance.RestartPlayer(PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier);
							} catch (Exception ex) {
								log.Warn("Failed to restart player with error " + ex.ToString());
							} finally {
								log.Info("Resume guardian check");
								pauseGuardianCheck = false;
							}
						}));
					}
				} catch {
					//ignore
				}
			}
			catch (ApplicationException ae)
			{
				log.Warn ("Timeout while trying to acquire writer lock for update settings.");
				log.Debug (ae);
			}
			finally {
				rwl.ReleaseLock();
			}
		}

		private void Init()
		{
		}
	}
}
