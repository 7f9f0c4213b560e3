/*
 * Runs services either under the Service Control Manager or in a console when "/c" or "/command"
 * is among the arguments. It first routes unhandled exceptions to the event log. It then
 * configures log4net from a log.config beside the executable, writing that file from an embedded
 * resource when it is missing. In console mode every service implementing ICmdLineStarter is
 * started, the thread waits for Escape, and the same services are then stopped in the same order.
 */
using log4net;
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;

namespace System.ServiceProcess
{
    public static class ProgHelper
    {
        /// <summary>
        /// Stays null until InitLogger succeeds; Log checks it, so early failures still reach the
        /// event log.
        /// </summary>
        static ILog log = null;
        #region function to do work

        public static void DoWork(ServiceBase[] ServicesToRun, string[] args)
        {
            bool cmdLineMode = false;
            // addded to handle unhandled expceptions
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // Runs before any service starts, so their loggers find a configured repository.
            InitLogger();
            //check whether to user want to run the process as command line mode
            // if we found the keyword stay at command line mode then use the agruments as normal
            foreach (string arg in args)
            {
                // Compared in lower case; the full argument list, flag included, is still passed
                // to CmdStart.
                if (arg.ToLower() == "/c" || arg.ToLower() == "/command")
                {
                    cmdLineMode = true;
                    break;
                }
            }

            if (cmdLineMode)
            {
                foreach (ServiceBase serviceBase in ServicesToRun)
                {
                    // Services not implementing the interface are skipped in console mode.
                    if (serviceBase is ICmdLineStarter)
                    {
                        ICmdLineStarter cmdLineStarter = (ICmdLineStarter)serviceBase;
                        cmdLineStarter.CmdStart(args);
                    }
                }

                Console.WriteLine("Click on Esc to stop guardian...");
                bool stopService = true;
                while (stopService)
                {
                    // Blocks on each key press; any key other than Escape just loops.
                    if (Console.ReadKey().Key == ConsoleKey.Escape)
                        stopService = false;
                }
                Console.WriteLine("Stopping guardian...");
                
            }
            else
            {
                // Blocks until the Service Control Manager has stopped every service.
                ServiceBase.Run(ServicesToRun);
            }

            // Only console mode stops services here; under the Service Control Manager it calls
            // OnStop itself.
            if (cmdLineMode)
            {
                foreach (ServiceBase serviceBase in ServicesToRun)
                {
                    if (serviceBase is ICmdLineStarter)
                    {
                        ICmdLineStarter cmdLineStarter = (ICmdLineStarter)serviceBase;
                        cmdLineStarter.CmdStop();
                    }
                }
            }
        }
        #endregion

        #region Helper functions
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string msg = "Unhandled Exception. " + Environment.NewLine;
            try
            {
                // The cast fails when the thrown object is not an Exception, and a null Data value
                // fails on ToString. The catch keeps whatever message was built so far.
                Exception ex = (Exception)e.ExceptionObject;
                msg = msg + ex.Message + Environment.NewLine;
                msg = msg + ex.StackTrace + Environment.NewLine;
                System.Collections.IDictionaryEnumerator et = ex.Data.GetEnumerator();
                while (et.MoveNext())
                {
                    msg = msg + et.Key.ToString() + "=" + et.Value.ToString() + Environment.NewLine;
                }
            }
            catch { }

            Log(msg, 0, EventLogEntryType.Error);
        }

        private static void Log(string message, int code, EventLogEntryType type)
        {
            try
            {
                // Writing under a source that is not registered tries to register it, which needs
                // rights. On any failure the entry is retried under the "Application" source. The
                // log4net copy is written only when the first write succeeds.
                EventLog.WriteEntry("Valvavel Player Guardian", message, type, code);
                if (log != null)
                {
                    log.Error(message);
                }
            }
            catch
            {
                // Could not write to event log; write to application log instead.
                try
                {
                    EventLog.WriteEntry("Application", message, type, code);
                }
                catch
                { }
            }
        }
        #endregion
        #region Log stuff

        private static void InitLogger()
        {
            try
            {
                FileInfo fileLogConfig = null;
                DirectoryInfo directory = null;

                // Log files and their config live beside the entry assembly.
                directory = new DirectoryInfo(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location));
                // Create the directory if it does not exist.
                if (!directory.Exists)
                {
                    directory.Create();
                }

                //Create the file if it does not exist
                fileLogConfig = new FileInfo(Path.Combine(directory.FullName, "log.config"));
                if (!fileLogConfig.Exists)
                {
                    // The embedded template has [LOG_DIR] and [LOG_LEVEL] placeholders, filled
                    // with the executable's folder and INFO.
                    string contents = GuardianService.Properties.Resources.log;
                    contents = contents.Replace("[LOG_DIR]", directory.FullName);
                    contents = contents.Replace("[LOG_LEVEL]", "INFO");
                    try
                    {
                        Log("Valvavel Player Guardian started logging to: " + directory.FullName, 00, EventLogEntryType.Information);
                    }
                    catch { }
                    FileStream strmFileLog = fileLogConfig.Create();
                    StreamWriter strmWrFileLog = new StreamWriter(strmFileLog);
                    strmWrFileLog.Write(contents);
                    strmWrFileLog.Close();
                    strmFileLog.Close();
                }

                //Log4Net is used for logging
                log4net.Config.XmlConfigurator.Configure(fileLogConfig);
                // On any failure above, log stays null and the program runs without file logging.
                log = LogManager.GetLogger(typeof(ProgHelper));             
                log.Info("Logger initalized and started with Log level: INFO");;
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
