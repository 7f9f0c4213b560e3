/*
 * Runs the program's services either under the Windows service control manager or, when a /c or
 * /command argument is present, interactively from the console until Esc is pressed. Before either
 * mode it hooks unhandled exceptions and sets up log4net from a log.config file next to the
 * executable, writing that file from an embedded template the first time. Unhandled exceptions and
 * startup notes go to the event log and, once the logger exists, to the log file.
 * ProjectInstallerHelper installs the service to start automatically under LocalSystem, registers
 * restart-on-failure through sc, and starts it after installation.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Installer = WindowsInstaller.Installer;
using System.IO;
using System.Reflection;
using GuardianService.Properties;

namespace System.ServiceProcess
{
    public static class ProgHelper
    {

        private static ILog log;
        /// <summary>
        /// The handler is hooked and the logger set up first, so both modes report crashes the same
        /// way.
        /// </summary>
        public static void DoWork(ServiceBase[] ServicesToRun, String[] args)
        {
            bool IsCmd = false;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            InitLogger();
            foreach (string arg in args)
            {
                // The flag may appear at any position and is matched without regard to case, and
                // every argument is still passed on to CmdStart.
                if ((arg.ToLower() == "/c") || (arg.ToLower() == "/command"))
                {
                    IsCmd = true;
                    break;
                }
            }

            if (IsCmd)
            {
                foreach (ServiceBase service in ServicesToRun)
                {
                    if (service is ICmdLineStarter)
                    {
                        ((ICmdLineStarter)service).CmdStart(args);
                    }
                }

                Console.WriteLine("Click on Esc to stop guardian...");

                bool keepReading = true;
                while (keepReading)
                {
                    // Blocks here, ignoring any other key, until Esc is pressed.
                    ConsoleKeyInfo cki = Console.ReadKey();
                    keepReading = (cki.Key != ConsoleKey.Escape);
                }

                Console.WriteLine("Stopping guardian...");
            }
            else
                ServiceBase.Run(ServicesToRun);
            // This is reached in service mode after ServiceBase.Run returns, where the block is
            // skipped, or in console mode after Esc, where each starter is stopped.
            if (IsCmd)
            {
                foreach (ServiceBase service in ServicesToRun)
                {
                    if (service is ICmdLineStarter)
                    {
                        ((ICmdLineStarter)service).CmdStop();
                    }
                }
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string sMsgLog = "Unhandled Exception. " + Environment.NewLine;
            // If the exception object is not an Exception, or a Data value is null, the throw is
            // swallowed and whatever text was built so far is still logged.
            try
            {
                var ex = (Exception)e.ExceptionObject;
                sMsgLog += ex.Message + Environment.NewLine;
                sMsgLog += ex.StackTrace + Environment.NewLine;
                var k = ex.Data.GetEnumerator();
                while (k.MoveNext())
                {
                    sMsgLog += k.Key.ToString() + "=" + k.Value.ToString() + Environment.NewLine;
                }

            }
            catch
            { }
            Log(sMsgLog, 0, EventLogEntryType.Error);
        }

        private static void Log(String message, int code, EventLogEntryType type)
        {
            try
            {
                // The log4net call sits inside the try, so if the event-log write throws, the file
                // log is skipped and only the Application source is tried. The file entry is
                // always written at Error level, whatever the entry type.
                EventLog.WriteEntry("Valvavel Player Guardian", message, type, code);
                if (log != null)
                    log.Error(message);
            }
            catch
            {
                try
                {
                    EventLog.WriteEntry("Application", message, type, code);
                    return;
                }
                catch
                {
                }
            }
        }

        private static void InitLogger()
        {
            // Any failure here leaves log null, after which Log writes to the event log alone.
            try
            {
                FileInfo logfile = null;
                DirectoryInfo logDir = null;

                logDir = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
                if (!logDir.Exists)
                    logDir.Create();
                logfile = new FileInfo(Path.Combine(logDir.FullName, "log.config"));
                // An existing log.config is used as it is, so edits to it survive restarts, and
                // only a missing file is regenerated with level INFO.
                if (!logfile.Exists)
                {
                    string strLog = Resources.log;
                    strLog = strLog.Replace("[LOG_DIR]", logDir.FullName);
                    strLog = strLog.Replace("[LOG_LEVEL]", "INFO");
                    try
                    {
                        // log is still null at this point, so this notice reaches only the event
                        // log.
                        Log("Valvavel Player Guardian started logging to: " + logDir.FullName, 0, EventLogEntryType.Information);
                    }
                    catch { }
                    System.IO.FileStream fStream = logfile.Create();
                    System.IO.StreamWriter sWriter = new StreamWriter(fStream);
                    sWriter.Write(strLog);
                    sWriter.Close();
                    fStream.Close();
                    sWriter = null;
                    fStream = null;
                }
                XmlConfigurator.Configure(logfile);
                log = LogManager.GetLogger(typeof(ProgHelper));
                log.Info("Logger initalized and started with Log level: INFO");
            }
            catch (Exception)
            {
            }
        }


    }


    /// <summary>
    /// If a service under the constant service name already exists, the constructor skips component
    /// setup and Install does nothing. Otherwise the service is registered under the name passed
    /// in.
    /// </summary>
    public class ProjectInstallerHelper : System.Configuration.Install.Installer
    {

        private bool serviceInstalled = false;
        private string m_serviceName = Valvavel.PlayerContracts.Constants.ServiceName;

        public ProjectInstallerHelper(String serviceName)
        {
            try
            {
                var ctrl = new ServiceController(m_serviceName);
                // Reading Status throws when no such service is installed, which leaves
                // serviceInstalled false.
                var status = ctrl.Status;
                if (ctrl != null)
                    serviceInstalled = true;
            }
            catch
            {
            }
            if (!serviceInstalled)
            {
                m_serviceName = serviceName;
                InitializeComponent();
                this.svcMonServiceInstaller.DisplayName = m_serviceName;
                this.svcMonServiceInstaller.ServiceName = m_serviceName;
                this.svcMonServiceInstaller.StartType = ServiceStartMode.Automatic;
            }

        }


        public override void Install(System.Collections.IDictionary stateSaver)
        {
            if (!serviceInstalled)
                base.Install(stateSaver);
        }

        private void ProjectInstaller_AfterInstall(object sender, System.Configuration.Install.InstallEventArgs e)
        {
            // Recovery is configured before the start attempt, and a failure to start rethrows and
            // so fails the installation.
            AddAutoRecovery();
            try
            {
                var controller = new ServiceController(m_serviceName);
                controller.Start();
                var status = System.ServiceProcess.ServiceControllerStatus.StartPending;
                status = controller.Status;
                string message = status.ToString();
            }
            catch (Exception exp)
            {
                var error = "FAILED\r\n" + exp.Message;
                throw;
            }
        }

        private void AddAutoRecovery()
        {
            // Errors from sc, including a non-zero exit code, are swallowed, so the install
            // continues without recovery options.
            try
            {
                SetRecoveryOptions(m_serviceName);
            }
            catch
            {
            }
        }

        private static void SetRecoveryOptions(string serviceName)
        {
            int exitCode;
            using (var process = new Process())
            {
                var startInfo = process.StartInfo;
                startInfo.FileName = "sc";
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;

                // In the sc failure command, actions= restart/60000 restarts the service 60000 ms
                // after each failure and reset= 0 sets the failure-count reset period. Quotes are
                // stripped so the name cannot break out of its quoted argument.
                startInfo.Arguments = string.Format("failure \"{0}\" reset= 0 actions= restart/60000", (serviceName ?? string.Empty).Replace("\"", string.Empty));

                process.Start();
                process.WaitForExit();

                exitCode = process.ExitCode;

                process.Close();
            }

            if (exitCode != 0)
                throw new InvalidOperationException();
        }


        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.svcMonServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // svcMonServiceInstaller
            // 
            this.svcMonServiceInstaller.Description = "Valvavel Server 7";
            this.svcMonServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.svcMonServiceInstaller,
            this.serviceProcessInstaller1});

            this.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.ProjectInstaller_AfterInstall);

        }

        private System.ComponentModel.IContainer components = null;
        private ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller svcMonServiceInstaller;

        #endregion
    }

}
