/*
 * Stand-in for the ServiceTools library, which drives the Windows service manager (not served):
 * the calls the Guardian installer makes. Each installed service is a folder under
 * <common application data>/ServiceTools holding its program and display name (and the failure
 * actions the sc stand-in in stubs/bin keeps); it runs under mono-service, whose lock file in that
 * folder holds its process id.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace ServiceTools
{
    public enum ServiceState
    {
        Stopped,
        Running
    }

    public static class ServiceInstaller
    {
        private static readonly string Services = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceTools");

        private static string Folder(string serviceName)
        {
            return Path.Combine(Services, serviceName);
        }

        private static string LockFile(string serviceName)
        {
            return Path.Combine(Folder(serviceName), "lock");
        }

        public static bool ServiceIsInstalled(string serviceName)
        {
            return Directory.Exists(Folder(serviceName));
        }

        public static void InstallAndStart(string serviceName, string displayName, string fileName)
        {
            Directory.CreateDirectory(Folder(serviceName));
            File.WriteAllText(Path.Combine(Folder(serviceName), "program"), fileName);
            File.WriteAllText(Path.Combine(Folder(serviceName), "display"), displayName);
            if (GetServiceStatus(serviceName) == ServiceState.Running)
            {
                return;
            }

            // As mono-service's own script does: in the background, without standard streams.
            string monoService = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "mono-service.exe");
            string command = string.Format("exec mono '{0}' '-l:{1}' '-d:{2}' '{3}' </dev/null >/dev/null 2>&1 &", monoService, LockFile(serviceName), Path.GetDirectoryName(fileName), fileName);
            Process.Start(new ProcessStartInfo("sh", "-c \"" + command + "\"") { UseShellExecute = false }).WaitForExit();
            Until(serviceName, ServiceState.Running);
        }

        public static void StopService(string serviceName)
        {
            if (GetServiceStatus(serviceName) == ServiceState.Running)
            {
                Process.Start(new ProcessStartInfo("kill", Pid(serviceName).ToString()) { UseShellExecute = false }).WaitForExit();
                Until(serviceName, ServiceState.Stopped);
            }
        }

        public static void Uninstall(string serviceName)
        {
            StopService(serviceName);
            Directory.Delete(Folder(serviceName), true);
        }

        public static ServiceState GetServiceStatus(string serviceName)
        {
            int pid = Pid(serviceName);
            return pid > 0 && Directory.Exists("/proc/" + pid) ? ServiceState.Running : ServiceState.Stopped;
        }

        private static int Pid(string serviceName)
        {
            int pid;
            try
            {
                int.TryParse(File.ReadAllText(LockFile(serviceName)).Trim(), out pid);
            }
            catch (IOException)
            {
                pid = 0;
            }
            return pid;
        }

        /// <summary>
        /// Waits, as the service manager does, up to 30 seconds for the service to reach state.
        /// </summary>
        private static void Until(string serviceName, ServiceState state)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (GetServiceStatus(serviceName) != state && DateTime.Now < end)
            {
                Thread.Sleep(100);
            }
        }
    }
}
