/*
 * WatchGuard.exe "<log folder>" <log level>: the player starts it from its Guardian folder. It runs
 * in the user's session and does there what the Guardian service asks for through its events. It
 * logs to WatchGuard.txt in the given folder.
 */
using log4net;
using System;
using System.IO;
using System.Reflection;
using WatchGuard.Core;

namespace WatchGuard
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            string logDir = args.Length > 0 ? args[0] : Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            InitLogger(logDir, args.Length > 1 ? args[1] : "INFO");
            ILog log = LogManager.GetLogger(typeof(Program));
            log.Info("WatchGuard started, logging to " + logDir);
            try
            {
                return new WatchGuardCore().Run() ? 0 : 1;
            }
            catch (Exception ex)
            {
                log.Error("WatchGuard failed with exception: " + ex);
                return 1;
            }
        }

        /// <summary>
        /// Writes WatchGuard.log.config into the log folder from the template, with the level it is given each
        /// start (the player restarts WatchGuard when its level changes).
        /// </summary>
        private static void InitLogger(string logDir, string logLevel)
        {
            try
            {
                Directory.CreateDirectory(logDir);
                string contents;
                using (StreamReader reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("WatchGuard.log.config")))
                {
                    contents = reader.ReadToEnd();
                }
                // The player may log to the same folder: WatchGuard keeps files of its own there.
                FileInfo fileLogConfig = new FileInfo(Path.Combine(logDir, "WatchGuard.log.config"));
                File.WriteAllText(fileLogConfig.FullName, contents.Replace("Log.txt", "WatchGuard.txt").Replace("[LOG_DIR]", logDir).Replace("[LOG_LEVEL]", string.IsNullOrEmpty(logLevel) ? "INFO" : logLevel));
                log4net.Config.XmlConfigurator.Configure(fileLogConfig);
            }
            catch (Exception)
            {
                // Runs without file logging, as the Guardian does.
            }
        }
    }
}
