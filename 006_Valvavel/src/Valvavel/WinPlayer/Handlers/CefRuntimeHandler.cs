/*
 * Loads and starts the Chromium Embedded Framework (CEF) runtime, either as the main browser
 * process or as a CEF sub-process. SetupBrowser relies on Init for IsSubProcess and the stored
 * arguments. When an argument starts with the parent-process marker, Init sets sub-process mode
 * and starts a five-second timer that raises a SHUTDOWN browser event once the parent is gone. In
 * the main process, SetupBrowser goes on to initialize settings, scheme handlers and the VLC
 * plugin path. TearDownBrowser shuts CEF down under a one-minute kill timer; the watcher and the
 * kill timer share the one timer field.
 */
using System;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Reflection;
using Microsoft.Win32;
using Valvavel.WinPlayer.Events;
using Valvavel.WinPlayer.Logger;
using Valvavel.WinPlayer.Contracts;
using Valvavel.WinPlayer.SchemeHandler;
using Xilium.CefGlue;
using Valvavel.PlayerContracts;
using Valvavel.PlayerContracts.Configuration;
using log4net;

namespace Valvavel.WinPlayer.Handlers
{
	public class CefRuntimeHandler
	{
		protected static ILog log = WinPlayerLogManager.GetLogger(typeof(CefRuntimeHandler));

		private bool _isSubProcess = false;
		private static CefRuntimeHandler _handler = null;
		private TimeSpan interval = new TimeSpan(0, 0, 5);

		private CefRuntimeHandler()
		{
			log.Info("Init CefRuntime");
		}

		/// <summary>
		/// Created on first access; the private constructor keeps other code from making more
		/// instances.
		/// </summary>
		public static CefRuntimeHandler Intance
		{
			get { 
				if (_handler == null) {
					_handler = new CefRuntimeHandler();
				}
				return _handler; 
			}
		}

		public void Init(string[] args)
		{
			commandArgs = args;
			if (!string.IsNullOrEmpty(args.FirstOrDefault((a) => {return a.StartsWith(Constants.PARENT_PROCESS_PARAM); }))) {
				_isSubProcess = true;
				var pParams = args.FirstOrDefault((a) => {return a.StartsWith(Constants.PARENT_PROCESS_PARAM); });
				// Example: an argument "<marker>=1234" gives parentProcess 1234. An argument
				// without '=' throws IndexOutOfRangeException, and a non-numeric value throws
				// FormatException from int.Parse.
				parentProcess = int.Parse(pParams.Split("=".ToCharArray())[1]);
				StartParentCheckThread();
			}
		}

		public bool IsSubProcess {
			get {
				return _isSubProcess;
			}
		}

		private int parentProcess = -1;
		private Process pProcess = null;
		private Timer timer = null;

		public event CefBrowserEvent cefBrowserEvent;

		private string[] commandArgs;

		/// <summary>
		/// The attribute lets the catch blocks here also receive corrupted-state exceptions, such
		/// as access violations from native CEF code, which the runtime would otherwise not hand to
		/// them.
		/// </summary>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		public bool SetupBrowser(IApplication application)
		{
			try {
				log.Info("Load Cef Runtime");
				CefRuntime.Load();
			}
			catch (System.DllNotFoundException dex) {
				log.Error("Failed to load dll.", dex);
				return false;
			}
			catch (CefRuntimeException cex) {
				log.Error("CefF runtime error", cex);
				return false;
			}
			catch (Exception ex)
			{
				log.Error("Cef error", ex);
				return false;
			}

			// Sub-processes are given the command line stored by Init; the main process uses the
			// arguments from the player configuration.
			CefMainArgs cefArgs = null;
			if (IsSubProcess) {
				cefArgs = new CefMainArgs(commandArgs);
			}
			else {
				cefArgs = new CefMainArgs(PlayerConfiguration.Instance.Args);
			}

			log.Info("Start Cef Runtime");
			var app = new CEFApp();
			// ExecuteProcess returns -1 in the main browser process and a sub-process's exit code
			// once that sub-process has finished. Starting at -1 means an exception here is logged
			// and then handled like a main-process result.
			int exitCode = -1;
			try {
				exitCode = CefRuntime.ExecuteProcess(cefArgs, app, IntPtr.Zero);
			} catch {
				log.Error("Epic fail");
			}

			if (!IsSubProcess)
			{
				// Any value other than -1 means CEF ran this as a sub-process, so the main process
				// stops with false. Sub-processes skip this whole block and return true.
				if (exitCode != -1) {
					log.Error("Failed to start CefRuntime");
					return false;
				}

				// With a multi-threaded message loop CEF pumps its own messages, so the Idle hook
				// below is added only when this is false.
				bool multiThreaded = true;

				log.Info("Setup UserAgent and settings");
				var settings = new CefSettings() {
					SingleProcess = false, 
					WindowlessRenderingEnabled = false,
					MultiThreadedMessageLoop = multiThreaded, 
					CachePath = PlayerConfiguration.Instance.PlayerSettings.CacheStorage, 
					UserAgent = PlayerConfiguration.Instance.UserAgent, 
					LogSeverity = CefLogSeverity.Disable,
					LogFile = "cef.log",
					BackgroundColor = new CefColor(255, 0, 0, 0)};

				if (!multiThreaded) {
					System.Windows.Forms.Application.Idle += (sender, e) => CefRuntime.DoMessageLoopWork();
				}

				if (PlayerConfiguration.Instance.PlayerSettings.RemoteDebugPort > 0) {
					log.Info("Will activate remote debugging on port " + PlayerConfiguration.Instance.PlayerSettings.RemoteDebugPort);
					settings.RemoteDebuggingPort = PlayerConfiguration.Instance.PlayerSettings.RemoteDebugPort;
				}
				try {
					log.Info("Initialize Cef Runtime");
					CefRuntime.Initialize(cefArgs, settings, app, IntPtr.Zero);
				} catch (CefRuntimeException e) {
					log.Error("Failed to initialize CefRuntime", e);
					return false;
				}

				if (IsSubProcess) {
					log.Info("Setup check against main process");
				}

				if (!IsSubProcess) {
					log.Debug("Cef Runtime. Setup vlc plugin and scheme handlers");
					CefRuntime.RegisterSchemeHandlerFactory("http", "media", new StaticFileHandlerFactory());
					if (!PlayerConfiguration.Instance.PlayerSettings.UseWCF) {
						CefRuntime.RegisterSchemeHandlerFactory("http", "internal", new PlayerHandlerFactory(application));
					}

					// The plugin is looked up in a VLC folder next to the executing assembly, e.g.
					// C:\Player\VLC\npvlc.dll for an assembly in C:\Player.
					var dirInfo = new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath));
					dirInfo = new System.IO.DirectoryInfo(System.IO.Path.Combine(dirInfo.FullName, "VLC"));
					CefRuntime.AddWebPluginPath(System.IO.Path.Combine(dirInfo.FullName, "npvlc.dll"));
				}
			}
			return true;
		}

		/// <summary>
		/// The parent-check timer is disposed first because the kill timer reuses the timer field.
		/// The kill timer is armed before Shutdown, so a hanging CEF shutdown ends the process
		/// after one minute. Always returns true.
		/// </summary>
		public bool TearDownBrowser()
		{
			StopParentCheckTread();
			StartWaitForShutdown();
			if (!IsSubProcess) {
				CefRuntime.Shutdown();
			}
			StopWaitForShutdown();

			return true;
		}

		/// <summary>
		/// A due time of one minute with a period of -1 ms makes Shutdown fire once and never
		/// repeat.
		/// </summary>
		private void StartWaitForShutdown()
		{
			log.Info("Prepare and start timer WaitForShutdown Process=" + Process.GetCurrentProcess().Id);
			//Force kill chromium process if it does not stop
			timer = new Timer(new TimerCallback(Shutdown), null, new TimeSpan(0, 1, 0), new TimeSpan(0, 0, 0,0,-1));
		}

		private void StopWaitForShutdown()
		{
			log.Info("Remove timer WaitForShutdown process=" + Process.GetCurrentProcess().Id);
			if (timer != null) {
				timer.Dispose();
				timer = null;
			}
		}

		private void Shutdown(object state)
		{
			log.Warn("CefBrowser did not stop correct. Will kill it using shutdown timer process=" + Process.GetCurrentProcess().Id);
			if (timer != null) {
				timer.Dispose();
				timer = null;
			}
			Process.GetCurrentProcess().Kill();
		}

		private void StartParentCheckThread()
		{
			log.Info("Prepare and start timer ParentCheck process=" + Process.GetCurrentProcess().Id);
			interval = new TimeSpan(0, 0, 5);
			timer = new Timer(new TimerCallback(CheckForParent), parentProcess, interval, interval);
		}

		private void StopParentCheckTread()
		{
			log.Info("Remove timer ParentCheck Process=" + Process.GetCurrentProcess().Id);
			if (timer != null) {
				timer.Dispose();
				timer = null;
			}
		}

		/// <summary>
		/// On the first tick pProcess is null, so the parent is looked up by id, and a failed
		/// lookup raises SHUTDOWN. Later ticks refresh the cached Process and raise SHUTDOWN once
		/// it has exited. If refreshing throws, pProcess is reset and the second block looks the
		/// parent up again in the same tick. Each condition raises the event again on every tick
		/// while it holds.
		/// </summary>
		private void CheckForParent(Object state)
		{
			if (pProcess != null) {
				try {
					pProcess.Refresh();
					if (pProcess.HasExited) {
						log.Warn("CefBrowser parent process has died. kill this process Process=" + Process.GetCurrentProcess().Id);
						if (cefBrowserEvent != null) {
							cefBrowserEvent.Invoke(CefMessage.SHUTDOWN);
						}
					}
				} catch (Exception) {
					//Ignore - should only happen when process restart
					log.Warn("CefBrowser Failed to refresh parent process info. read again Process=" + Process.GetCurrentProcess().Id);
					pProcess = null;
				}
			}
			if (pProcess == null) {
				try {
					pProcess = Process.GetProcessById(parentProcess);
				} catch {
					//Maybe process did not start right away.
					log.Error("CefBrowser did not find parent process. will now shutdown Process=" + Process.GetCurrentProcess().Id);
					if (cefBrowserEvent != null) {
						cefBrowserEvent.Invoke(CefMessage.SHUTDOWN);
					}
				}
			}
		}
	}
}
