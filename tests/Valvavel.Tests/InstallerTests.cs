using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using ServiceTools;
using Valvavel.PlayerContracts;
using Xunit;

namespace Valvavel.Tests
{
    /// <summary>
    /// The Guardian installer run from the product folder, as its user runs it, with the service
    /// manager's and sc's stand-ins.
    /// </summary>
    public class InstallerTests : IDisposable
    {
        private static readonly string Folder = PlayerProcess.ProductFolder;
        private static readonly string Stubs = Path.GetFullPath(Path.Combine(Folder, "..", "stubs", "bin"));
        private readonly string guardian = Path.Combine(Folder, "Guardian");
        private readonly string url = GuardianFixture.FreeAddress();

        public InstallerTests()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (ServiceInstaller.ServiceIsInstalled(Constants.ServiceName))
                ServiceInstaller.Uninstall(Constants.ServiceName);
            if (Directory.Exists(guardian))
                Directory.Delete(guardian, true);
        }

        private string Run(string program, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["PATH"] = Stubs + ":" + Environment.GetEnvironmentVariable("PATH");
            start.EnvironmentVariables[GuardianFixture.UrlVariable] = url;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private string Install(string arguments)
        {
            return Run("mono", "ValvavelPlayerGuardianInstaller.exe " + arguments);
        }

        private string RecoveryPlan()
        {
            return Run(Path.Combine(Stubs, "sc"), "qfailure \"" + Constants.ServiceName + "\" 5000");
        }

        /// <summary>
        /// How many times the installed Guardian has started at its address, once it has at least
        /// atLeast times.
        /// </summary>
        private int Starts(int atLeast)
        {
            string log = Path.Combine(guardian, "Log.txt");
            DateTime end = DateTime.Now.AddSeconds(30);
            while (DateTime.Now < end)
            {
                if (File.Exists(log))
                {
                    using (StreamReader reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        string text = reader.ReadToEnd();
                        int starts = text.Split(new[] { "Host opened at " + url }, StringSplitOptions.None).Length - 1;
                        if (starts >= atLeast && text.LastIndexOf("Guardian Core started") > text.LastIndexOf("Host opened"))
                            return starts;
                    }
                }
                Thread.Sleep(200);
            }
            return 0;
        }

        [Fact]
        public void InstallCopiesTheGuardianStartsItAndSetsItsRecoveryPlanOnce()
        {
            Install("");

            string[] files = Directory.GetFiles(guardian).Select(Path.GetFileName).ToArray();
            Assert.Subset(files.ToHashSet(), new[] { "Valvavel Player Guardian.exe", "log4net.dll", "PlayerContracts.dll", "Newtonsoft.Json.dll", "Microsoft.Deployment.WindowsInstaller.dll", "Microsoft.Deployment.WindowsInstaller.Linq.dll" }.ToHashSet());
            Assert.Equal(1, Starts(1));
            Assert.Contains("RESTART -- Delay = 60000 milliseconds.", RecoveryPlan());

            Install("");

            Assert.Equal(1, Starts(1));
            Assert.Contains("Guardian Service is already installed, will do nothing.", File.ReadAllText(Path.Combine(Folder, "Log.txt")));
        }

        [Fact]
        public void UpgradeReplacesTheRunningGuardian()
        {
            Install("");
            Assert.Equal(1, Starts(1));

            Install("/s");

            Assert.Equal(2, Starts(2));
            Assert.Contains("RESTART", RecoveryPlan());
        }

        [Fact]
        public void UninstallRemovesTheServiceAndTheGuardianFolderButItsCmdFiles()
        {
            Install("");
            Assert.Equal(1, Starts(1));

            Install("/u");

            Assert.Contains("does not exist as an installed service", RecoveryPlan());
            Assert.All(Directory.GetFiles(guardian), f => Assert.EndsWith(".cmd", f));
            Assert.ThrowsAny<SocketException>(() => new TcpClient("127.0.0.1", new Uri(url).Port));
        }

        [Fact]
        public void PlayerInstanceStartsWinPlayerWithItsArguments()
        {
            using (PlayerProcess player = new PlayerProcess("/test", null, "PlayerInstance.exe"))
            {
                Assert.True(player.WaitForExit());
                Assert.Equal(0, player.Process.ExitCode);
                Assert.EndsWith("/content/test.html", player.WaitForPage());
                player.Request("<id>/api/exit", "{}");
            }
        }
    }
}
