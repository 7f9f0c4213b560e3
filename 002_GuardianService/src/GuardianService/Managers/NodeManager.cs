/*
 * Keeps one bundled Node.js web server running for the player. Start creates a single NodeManager,
 * which launches node.exe with index.js from the snapshot project folder. It then runs a
 * background thread that every 30 seconds looks for a process named Node with the launched
 * process's id, and kills and relaunches the server if none matches. Each launch picks a port,
 * rewrites the project's .env file and publishes the address through NodeAddress. Stop clears the
 * loop flag, waits up to 10 seconds for the thread, then kills the process.
 */
using log4net;
using Valvavel.PlayerContracts.Configuration;
using Valvavel.PlayerContracts.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace GuardianService.Managers
{
    public class NodeManager
    {
        /// <summary>
        /// Loop flag read by Run; it is static, so every InternalStart sets it again and
        /// InternalStop clears it.
        /// </summary>
        private static Boolean running = true;

        private const String SKIP_OS_CHECK = "NODE_SKIP_PLATFORM_CHECK";

        private static readonly ILog _log = LogManager.GetLogger(typeof(NodeManager));
        /// <summary>
        /// The only instance; null means stopped, and both Start and Stop act on that.
        /// </summary>
        private static NodeManager _nodeManager = null;

        private String _nodeAddress = null;
        private Thread _runningThread = null;
        private Process nodeProcess = null;

        /// <summary>
        /// Tick count after which CheckNode next acts; checkInterval is 30 seconds, i.e. 30000 ms.
        /// </summary>
        private int nextCheck = Environment.TickCount;
        private int checkInterval = (int)new TimeSpan(0, 0, 30).TotalMilliseconds;
        private NodeManager() { }
        /// <summary>
        /// Creates and starts the manager only when none exists; further calls do nothing until
        /// Stop clears the instance.
        /// </summary>
        public static void Start()
        {
            if (_nodeManager == null)
            {
                _nodeManager = new NodeManager();
                _nodeManager.InternalStart();
            }
        }

        public static void Stop()
        {
            if (_nodeManager != null)
            {
                _nodeManager.InternalStop();
                _nodeManager = null;
            }
        }

        private void InternalStart()
        {
            // Must be set before the thread starts, because an earlier Stop leaves the static flag
            // false and Run would exit at once.
            running = true;
            // The first launch happens here on the caller's thread, so Run's first health check
            // comes a full interval later.
            StartNode();
            _runningThread = new Thread(new ThreadStart(Run));
            _runningThread.Start();
        }

        private void InternalStop()
        {
            running = false;
            // Gives the loop 10000 ms to notice the cleared flag; Run sleeps only 100 ms per pass,
            // so it normally ends well within that.
            var timeout = Environment.TickCount + (int)new TimeSpan(0, 0, 10).TotalMilliseconds;
            while (_runningThread.IsAlive && timeout > Environment.TickCount)
            {
                Thread.Sleep(10);
            }
            if (_runningThread.IsAlive)
            {
                _runningThread.Abort();
                _runningThread = null;
            }
            // The process is killed only after the loop has ended or been aborted, so CheckNode
            // cannot relaunch it afterwards.
            StopNode();
        }

        public static String NodeAddress
        {
            get
            {
                // When no manager exists, callers get an empty string.
                if (_nodeManager != null)
                {
                    return _nodeManager._nodeAddress;
                } else
                {
                    return "";
                }
            }
        }

        private void Run()
        {
            // Puts the first check one interval after the launch done in InternalStart.
            nextCheck = Environment.TickCount + checkInterval;
            while (running)
            {
                // Short sleeps keep Stop responsive, while CheckNode does real work only once per
                // interval.
                Thread.Sleep(100);

                CheckNode();
            }
        }

        private void CheckNode()
        {
            if (Environment.TickCount > nextCheck)
            {
                try
                {
                    // This local flag shadows the static loop flag and only records whether the
                    // launched process was found.
                    Boolean running = false;
                    // A match needs both the name Node and the id of the process this manager
                    // started, so other node processes do not count.
                    Process[] processlist = Process.GetProcessesByName("Node");
                    if (processlist.Length > 0)
                    {
                        foreach (Process pr in processlist)
                        {
                            if (nodeProcess != null && pr.Id == nodeProcess.Id)
                            {
                                _log.Debug("Node is running");
                                running = true;
                                break;
                            }
                        }
                    }

                    if (!running)
                    {
                        _log.Warn("Node have stopped working. Starting it again");
                        // StopNode kills any leftover and removes the handlers before StartNode
                        // picks a port again and rewrites .env.
                        StopNode();
                        StartNode();
                    }
                }catch(Exception ex)
                {
                    _log.Error("Failed to check node", ex);
                }
                // Rescheduled whether or not the check threw, so a failed check is retried one
                // interval later.
                nextCheck = Environment.TickCount + checkInterval;
            }
        }

        private void StartNode()
        {
            // Looks in the running folder's node subfolder first, then in a node folder beside the
            // running folder; the project is the snapshot folder next to whichever node folder was
            // found.
            DirectoryInfo running = PlayerConfiguration.RunningDir;
            String nodedir = Path.Combine(running.FullName, "node");
            _log.Info("Find node running dir");
            _log.Debug("look for node in folder " + nodedir);
            if (!Directory.Exists(nodedir))
            {
                _log.Debug("Node not present in running folder. Find player folder and check");
                // Find it on player folder base directory.
                nodedir = Path.Combine(running.Parent.FullName, "node");
                _log.Debug("Look for node in " + nodedir);
            }

            if (!Directory.Exists(nodedir))
            {
                _log.Warn("Failed to locate node. Can´t start node server. Check installation");
                // Returns without setting nodeProcess or the address.
                return;
            }

            _log.Info("Find node project folder");
            String snapdir = Path.Combine(new DirectoryInfo(nodedir).Parent.FullName, "snapshot");
            _log.Debug("Look for node project in folder " + snapdir);
            if (!Directory.Exists(snapdir))
            {
                _log.Warn("Failed to locate project folder for node. Check installation");
                return;
            }

            _log.Debug("Get free port");
            int port = NetworkUtils.GetFreePort(4000);
            _log.Info("Port " + port + " will be used to host node process");
            _nodeAddress = "http://localhost:" + port;
            try
            {
                _log.Debug("Update .env with new port and log");
                // The file is recreated on every launch with three lines, for example
                // WEB_PORT=4000, LOG_FOLDER set to the running folder, and PLAYER=true.
                String envfile = Path.Combine(snapdir, ".env");
                if (File.Exists(envfile))
                {
                    File.Delete(envfile);
                }
                List<String> lines = new List<string>();
                lines.Add("WEB_PORT=" + port);
                lines.Add("LOG_FOLDER=" + running.FullName);
                lines.Add("PLAYER=true");
                File.WriteAllLines(envfile, lines.ToArray());
                String node = Path.Combine(nodedir, "node.exe");
                _log.Info("Starting node: " + node);
                nodeProcess = new Process();
                // index.js is resolved against the working directory, the snapshot folder.
                nodeProcess.StartInfo = new ProcessStartInfo(node, "index.js");
                nodeProcess.StartInfo.WorkingDirectory = snapdir;
                // UseShellExecute must be false for the EnvironmentVariables set below to reach
                // the child process.
                nodeProcess.StartInfo.UseShellExecute = false;
                nodeProcess.StartInfo.RedirectStandardInput = false;
                if (_log.IsDebugEnabled)
                {
                    nodeProcess.StartInfo.RedirectStandardOutput = true;
                    nodeProcess.OutputDataReceived += NodeProcess_OutputDataReceived;
                }
                if (_log.IsErrorEnabled)
                {
                    nodeProcess.StartInfo.RedirectStandardError = true;
                    nodeProcess.ErrorDataReceived += NodeProcess_ErrorDataReceived;
                }
                // EnvironmentVariables starts as a copy of this service's own environment, so a
                // value already present is kept and only a missing one is added as 1.
                if (!nodeProcess.StartInfo.EnvironmentVariables.ContainsKey(SKIP_OS_CHECK))
                {
                    _log.Info("Set NODE_SKIP_PLATFORM_CHECK to make it work on windows 7");
                    nodeProcess.StartInfo.EnvironmentVariables.Add(SKIP_OS_CHECK, "1");
                }
                nodeProcess.Start();
                if (nodeProcess.StartInfo.RedirectStandardOutput)
                {
                    nodeProcess.BeginOutputReadLine();
                }
                if (nodeProcess.StartInfo.RedirectStandardError)
                {
                    nodeProcess.BeginErrorReadLine();
                }
                nodeProcess.Refresh();
            }catch(Exception ex)
            {
                _log.Error("Failed to start node server", ex);
                _nodeAddress = null;
                if (nodeProcess != null)
                {
                    nodeProcess.Dispose();
                    nodeProcess = null;
                }
            }
        }

        private void NodeProcess_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Each line from the server is logged with a NODE: prefix.
            _log.Error("NODE: " + e.Data);
        }

        private void NodeProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            _log.Debug("NODE: " + e.Data);
        }

        private void StopNode()
        {
            if (nodeProcess != null)
            {
                // Refresh makes HasExited read the current state; a process that has already
                // exited is not killed, but its handlers are still removed and the reference
                // cleared so StartNode can launch again.
                nodeProcess.Refresh();
                if (!nodeProcess.HasExited)
                {
                    nodeProcess.Kill();
                }
                nodeProcess.OutputDataReceived -= NodeProcess_OutputDataReceived;
                nodeProcess.ErrorDataReceived -= NodeProcess_ErrorDataReceived;
                nodeProcess.Dispose();
                nodeProcess = null;
            }
        }

    }
}
