using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GuardianService.Core;
using WatchGuard.Core;
using Xunit;

namespace Valvavel.Tests
{
    /// <summary>
    /// WatchGuard.exe from the product folder, at a free port given by its port setting, beside the
    /// Guardian of the fixture.
    /// </summary>
    public class WatchGuardTests : IClassFixture<GuardianFixture>
    {
        private const string PortVariable = "VALVAVEL_WATCHGUARD_PORT";
        private readonly GuardianFixture fixture;

        public WatchGuardTests(GuardianFixture fixture)
        {
            this.fixture = fixture;
        }

        private static void Until(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!done() && DateTime.Now < end)
                Thread.Sleep(200);
            Assert.True(done());
        }

        private static Process StartWatchGuard(int port, string logDir)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "WatchGuard.exe \"" + logDir + "\" INFO")
            {
                WorkingDirectory = PlayerProcess.ProductFolder,
                UseShellExecute = false
            };
            start.EnvironmentVariables[PortVariable] = port.ToString();
            // A Guardian of its own, which is not there: the fixture's may hold a STOP for WatchGuard.
            start.EnvironmentVariables[GuardianFixture.UrlVariable] = GuardianFixture.FreeAddress();
            return Process.Start(start);
        }

        [Fact]
        public void AKilledPlayerIsStartedAgainByTheGuardianThroughWatchGuard()
        {
            // The Guardian folder as the installer fills it.
            string guardianDir = Directory.CreateDirectory(Path.Combine(PlayerProcess.ProductFolder, "Guardian")).FullName;
            foreach (string file in new[] { "WatchGuard.exe", "PlayerContracts.dll", "log4net.dll", "Newtonsoft.Json.dll" })
                File.Copy(Path.Combine(PlayerProcess.ProductFolder, file), Path.Combine(guardianDir, file), true);
            Environment.SetEnvironmentVariable(PortVariable, GuardianFixture.FreePort().ToString());
            try
            {
                using (PlayerProcess player = new PlayerProcess(""))
                {
                    player.WaitForPage();
                    Until(() => fixture.Watched().Length == 1 && File.Exists(Path.Combine(player.DataFolder, "logs", "WatchGuard.txt")));
                    player.Process.Kill();

                    Until(() => fixture.Watched().Any(p => (int)p.GetType().GetField("ProcessId").GetValue(p) != player.Process.Id));
                    int again = (int)fixture.Watched().Single().GetType().GetField("ProcessId").GetValue(fixture.Watched().Single());
                    Process.GetProcessById(again).Kill();
                    GuardianConnection.PlayerGuardianServicesInstance.UnRegisterPlayer("*", false);
                    string log = Path.Combine(player.DataFolder, "logs", "WatchGuard.txt");
                    Until(() => File.ReadAllText(log).Contains("WatchGuard stopped"));
                    Assert.Contains("Starting " + Path.Combine(PlayerProcess.ProductFolder, "WinPlayer.exe"), File.ReadAllText(log));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable(PortVariable, null);
                // Other players' tests run without a Guardian, so without a WatchGuard.
                Directory.Delete(guardianDir, true);
            }
        }

        [Fact]
        public void ItsServiceStartsTheProgramNamedAndStopsItAndOnlyOneHoldsTheAddress()
        {
            int port = GuardianFixture.FreePort();
            string logDir = Path.Combine(Path.GetTempPath(), "valvavel-watchguard-" + Guid.NewGuid());
            Process watchGuard = StartWatchGuard(port, logDir);
            Until(() => File.Exists(Path.Combine(logDir, "WatchGuard.txt")) && File.ReadAllText(Path.Combine(logDir, "WatchGuard.txt")).Contains("Host opened"));

            Process second = StartWatchGuard(port, logDir);
            Assert.True(second.WaitForExit(20000));
            Assert.Equal(1, second.ExitCode);

            string program = Path.Combine(logDir, "program");
            File.WriteAllText(program, "#!/bin/sh\ntouch \"$0.ran\"\n");
            Process.Start("chmod", "+x \"" + program + "\"").WaitForExit();
            WatchGuardConnection.PortNumbers.Insert(0, port);
            WatchGuardConnection.PlayerWatchGuardServicesInstance.StartPlayer(program);
            Until(() => File.Exists(program + ".ran"));

            WatchGuardConnection.PlayerWatchGuardServicesInstance.StopWatchGuard();
            Assert.True(watchGuard.WaitForExit(20000));
            Assert.Equal(0, watchGuard.ExitCode);
            Directory.Delete(logDir, true);
        }
    }
}
