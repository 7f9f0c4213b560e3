/*
 * Installer for the service that installs only when no service named by Constants.ServiceName
 * exists yet. The constructor probes by reading that service's Status, which throws when the
 * service is absent. Only then does it configure a LocalSystem, automatic-start service under the
 * given name. After installing, it runs "sc failure" so Windows restarts the service 60 seconds
 * after a failure, and then starts it.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

using Valvavel.PlayerContracts;

using System.Collections;
using System.Diagnostics;

namespace System.ServiceProcess
{
    public class ProjectInstallerHelper : Installer
    {
        private bool serviceInstalled;
        private System.ComponentModel.IContainer components;
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller svcMonServiceInstaller;
        string m_serviceName = Constants.ServiceName;
        public ProjectInstallerHelper(string serviceName)
        {
            try
            {
                // Constructing a ServiceController does not check that the service exists; reading
                // Status does, and throws for a missing one.
                using (ServiceController m_monitorService = new ServiceController(m_serviceName))
                if (m_monitorService != null)
                {
                    ServiceControllerStatus monitorStatus = m_monitorService.Status;
                    serviceInstalled = true;
                }
            }
            catch
            {
            }
            // Existence is checked under Constants.ServiceName, while the installed name is the
            // constructor argument.
            if (!serviceInstalled)
            {
                this.m_serviceName = serviceName;
                // Runs only for a new install, so Install below must not call base.Install when
                // the service already exists.
                InitializeComponent();
                this.svcMonServiceInstaller.DisplayName = this.m_serviceName;
                this.svcMonServiceInstaller.ServiceName = this.m_serviceName;
                this.svcMonServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            }
        }

        public override void Install(IDictionary stateSaver)
        {
            if (!serviceInstalled)
            {
                base.Install(stateSaver);
            }
        }

        /// <summary>
        /// Starts the service immediately after installing.
        /// As recommended by http://msdn.microsoft.com/en-us/library/system.configuration.install.installer.aspx
        /// </summary>
        private void ProjectInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            // Errors from sc are swallowed, so a failed recovery setup does not fail the install.
            this.AddAutoRecovery();

            try
            {
                ServiceController sc = new ServiceController(this.m_serviceName);
                sc.Start();
                var status = sc.Status.ToString();
            }
            catch (Exception serviceEx)
            {
                string message = "FAILED\r\n" + serviceEx.Message;
                // A failed start is rethrown, which fails the install step.
                throw;
            }
        }

        private void AddAutoRecovery()
        {
            try
            {
                SetRecoveryOptions(this.m_serviceName);
            }
            catch
            {

            }
        }

        private static void SetRecoveryOptions(string serviceName)
        {
            int exitCode;
            using (Process process = new Process())
            {
                ProcessStartInfo startInfo = process.StartInfo;
                startInfo.FileName = @"sc";
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;

                // tell Windows that the service should restart if it fails
                startInfo.Arguments =
                    string.Format("failure \"{0}\" reset= 0 actions= restart/60000", (serviceName ?? string.Empty).Replace("\"", "\\\""));

                process.Start();
                process.WaitForExit();

                exitCode = process.ExitCode;
                process.Close();
            }

            // A non-zero sc exit code becomes an exception, which AddAutoRecovery swallows.
            if (exitCode != 0)
                throw new InvalidOperationException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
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
            this.AfterInstall += new System.Configuration.Install.InstallEventHandler(ProjectInstaller_AfterInstall);

        }
        #endregion
    }
}
