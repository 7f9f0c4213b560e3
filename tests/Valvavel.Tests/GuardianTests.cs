using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using GuardianService.Contract;
using GuardianService.Contract.Entities.Events;
using GuardianService.Core;
using Newtonsoft.Json;
using Valvavel.PlayerContracts.Configuration;
using Xunit;

namespace Valvavel.Tests
{
    /// <summary>
    /// A GuardianCore started as its service host starts it, at a net.tcp address of this machine
    /// given by the address setting, which GuardianConnection then dials.
    /// </summary>
    public class GuardianFixture : IDisposable
    {
        public const string UrlVariable = "VALVAVEL_GUARDIAN_URL";
        private readonly Type host = Assembly.Load("Valvavel Player Guardian").GetType("GuardianService.GuardianServiceHost");

        /// <summary>
        /// The programs the Guardian runs by name, on the path: each writes down how it was called.
        /// </summary>
        public readonly string Programs = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "valvavel-bin-" + Guid.NewGuid())).FullName;
        private readonly string path = Environment.GetEnvironmentVariable("PATH");

        public GuardianFixture()
        {
            foreach (string program in new[] { "shutdown.exe", "cmd.exe", "elevated" })
            {
                File.WriteAllText(Path.Combine(Programs, program), "#!/bin/sh\necho \"$@\" >> \"$0.calls\"\n");
                Process.Start("chmod", "+x \"" + Path.Combine(Programs, program) + "\"").WaitForExit();
            }
            Environment.SetEnvironmentVariable("PATH", Programs + ":" + path);
            Environment.SetEnvironmentVariable(UrlVariable, FreeAddress());
            new Thread(() => host.GetMethod("StartServer").Invoke(null, null)) { IsBackground = true }.Start();
            DateTime end = DateTime.Now.AddSeconds(30);
            while (GuardianConnection.PlayerGuardianServicesInstance == null && DateTime.Now < end)
                Thread.Sleep(200);
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string FreeAddress()
        {
            return "net.tcp://127.0.0.1:" + FreePort() + "/Player10Guardian";
        }

        public object Core
        {
            get { return host.GetField("core").GetValue(null); }
        }

        // The players the Guardian watches, from the Guardian itself.
        public object[] Watched()
        {
            return ((IEnumerable)Core.GetType().GetField("players", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Core)).Cast<object>().ToArray();
        }

        public void Dispose()
        {
            Core.GetType().GetMethod("Stop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Core, null);
            GuardianConnection.Clear();
            Environment.SetEnvironmentVariable(UrlVariable, null);
            Environment.SetEnvironmentVariable("PATH", path);
            Directory.Delete(Programs, true);
        }
    }

    public class GuardianTests : IClassFixture<GuardianFixture>
    {
        private readonly GuardianFixture fixture;
        private readonly IPlayerGuardianServices guardian = GuardianConnection.PlayerGuardianServicesInstance;

        public GuardianTests(GuardianFixture fixture)
        {
            this.fixture = fixture;
        }

        // A process standing in for a player's, so that the Guardian may stop it.
        private static Process PlayerStandIn()
        {
            return Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false });
        }

        private void Register(string identifier, Process process)
        {
            PlayerSettings settings = new PlayerSettings { FileName = identifier + ".exe" };
            settings.Settings.Identifier = identifier;
            guardian.RegisterPlayer(identifier, "player", process.Id, JsonConvert.SerializeObject(settings));
        }

        [Fact]
        public void EachOperationAnswersThePlayersConnection()
        {
            Process process = PlayerStandIn();
            guardian.GetWatchGuardEvents();

            Register("player-2", process);
            Assert.True(guardian.IsRegistered("player-2"));
            guardian.KeepAlive("player-2");
            guardian.UpdateSettings("player-2", JsonConvert.SerializeObject(new PlayerSettings()));
            guardian.SetDisplayState("player-2", false);
            guardian.HideBlankScreen("player-2");
            Assert.Contains(guardian.GetWatchGuardEvents(), e => e.GetEvent() == WatchGuardEventTypes.STATUS);

            guardian.UnRegisterPlayer("player-2", false);
            Assert.False(guardian.IsRegistered("player-2"));
            Assert.Contains(guardian.GetWatchGuardEvents(), e => e.GetEvent() == WatchGuardEventTypes.SHOW_TASKBAR);
            Assert.False(process.HasExited);
            process.Kill();
        }

        [Fact]
        public void RestartPlayerStopsItsProcessAndAsksWatchGuardToStartIt()
        {
            Process process = PlayerStandIn();
            Register("player-3", process);

            // Without WatchGuard asking for its events (within 5 s) the Guardian refuses to restart.
            Thread.Sleep(5000);
            guardian.RestartPlayer("player-3");
            Assert.False(process.HasExited);

            guardian.GetWatchGuardEvents();
            guardian.RestartPlayer("player-3");

            Assert.True(process.WaitForExit(5000));
            Assert.False(guardian.IsRegistered("player-3"));
            var events = guardian.GetWatchGuardEvents();
            Assert.Contains(events, e => e.GetEvent() == WatchGuardEventTypes.PLAYER_RESTART && e.Width > 0);
            Assert.Contains(events, e => e.GetEvent() == WatchGuardEventTypes.START && e.Identifier == "player-3.exe");
        }

        [Fact]
        public void ComputerAndElevatedCallsRunTheirPrograms()
        {
            guardian.RestartComputer("player-4");
            guardian.ShutdownComputer("player-4");
            guardian.RunElevated("player-4", Path.Combine(fixture.Programs, "elevated"), "--task 1");

            Assert.Equal(new[] { "/r /f /t 0", "/s /f /t 0" }, File.ReadAllLines(Path.Combine(fixture.Programs, "shutdown.exe.calls")));
            Assert.Equal(new[] { "--task 1" }, File.ReadAllLines(Path.Combine(fixture.Programs, "elevated.calls")));
        }

        [Fact]
        public void UpgradePlayerStopsThePlayersAndStartsThemAgainWhenTheOldOneCannotBeRemoved()
        {
            Process process = PlayerStandIn();
            Register("player-5", process);
            FileInfo msi = new FileInfo(Path.GetTempFileName());

            guardian.GetWatchGuardEvents();
            guardian.UpgradePlayer("player-5", msi);

            // No Windows Installer here: after its pre-uninstall script the old player is not
            // removed, and the upgrade is aborted.
            Assert.True(process.HasExited);
            Assert.Contains(File.ReadAllLines(Path.Combine(fixture.Programs, "cmd.exe.calls")), c => c.EndsWith("PreUninstall.cmd"));
            var events = guardian.GetWatchGuardEvents();
            Assert.Contains(events, e => e.GetEvent() == WatchGuardEventTypes.PLAYER_RESTART);
            Assert.Contains(events, e => e.GetEvent() == WatchGuardEventTypes.START && e.Identifier == "*");
            Assert.True(msi.Exists);
            msi.Delete();
        }

        [Fact]
        public void APlayerRegisteredWithoutSettingsDoesNotStopTheWatch()
        {
            Process first = PlayerStandIn(), second = PlayerStandIn();
            guardian.RegisterPlayer("player-6", "player", first.Id);
            Register("player-7", second);
            second.Kill();

            // The Guardian goes on watching after the player without settings: it restarts the dead one.
            DateTime end = DateTime.Now.AddSeconds(20);
            bool started = false;
            while (!started && DateTime.Now < end)
            {
                started = guardian.GetWatchGuardEvents().Exists(e => e.GetEvent() == WatchGuardEventTypes.START && e.Identifier == "player-7.exe");
                Thread.Sleep(500);
            }
            guardian.UnRegisterPlayer("player-6", true);
            first.Kill();
            Assert.True(started);
        }

        [Fact]
        public void UnregisteringAllUnregistersEveryPlayer()
        {
            Process first = PlayerStandIn(), second = PlayerStandIn();
            Register("player-8", first);
            Register("player-9", second);

            guardian.UnRegisterPlayer("*", true);

            Assert.False(guardian.IsRegistered("player-8"));
            Assert.False(guardian.IsRegistered("player-9"));
            first.Kill();
            second.Kill();
        }

        [Fact]
        public void AnUpgradeGoesOnWhenItsScriptCannotStartAndStopsEveryPlayer()
        {
            Process first = PlayerStandIn(), second = PlayerStandIn();
            Register("player-10", first);
            Register("player-11", second);
            FileInfo msi = new FileInfo(Path.GetTempFileName());
            string cmd = Path.Combine(fixture.Programs, "cmd.exe");
            File.Move(cmd, cmd + ".away");
            try
            {
                guardian.GetWatchGuardEvents();
                guardian.UpgradePlayer("player-10", msi);
            }
            finally
            {
                File.Move(cmd + ".away", cmd);
                msi.Delete();
            }

            Assert.True(first.HasExited);
            Assert.True(second.HasExited);
            Assert.Contains(guardian.GetWatchGuardEvents(), e => e.GetEvent() == WatchGuardEventTypes.START && e.Identifier == "*");
        }

        [Fact]
        public void APlayerRegistersKeepsAliveAndUnregistersWhenItStops()
        {
            using (PlayerProcess player = new PlayerProcess(""))
            {
                player.WaitForPage();
                DateTime end = DateTime.Now.AddSeconds(20);
                while (fixture.Watched().Length == 0 && DateTime.Now < end)
                    Thread.Sleep(200);
                object registered = fixture.Watched().Single();
                Assert.Equal(player.Identifier, registered.GetType().GetField("Identifier").GetValue(registered));

                player.Request("<id>/api/sendheartbeat", "{}");
                Thread.Sleep(6000);
                DateTime alive = (DateTime)registered.GetType().GetField("LastPlayerAliveTime").GetValue(registered);
                Assert.True(alive > DateTime.Now.AddSeconds(-10) && alive <= DateTime.Now);

                player.Request("<id>/api/exit", "{}");
                Assert.True(player.WaitForExit());
                Assert.Empty(fixture.Watched());
            }
        }
    }
}
