using System;
using System.IO;
using System.Linq;
using System.Threading;
using AldeVel.Models;
using AldeVel.Models.Common;
using AldeVel.Models.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Valvavel.PlayerContracts;
using Valvavel.PlayerContracts.Configuration;
using Valvavel.WinPlayer;
using Xunit;

namespace Valvavel.Tests
{
    // PlayerConfiguration is one instance per process, so its tests run one at a time.
    [Collection("PlayerConfiguration")]
    public class PlayerConfigurationTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "valvavel-" + Guid.NewGuid());

        public PlayerConfigurationTests()
        {
            Environment.SetEnvironmentVariable(PlayerConfiguration.DataFolderVariable, folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(PlayerConfiguration.DataFolderVariable, null);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void FirstInitWritesDefaultsAndALaterInitReadsWhatWasSaved()
        {
            PlayerConfiguration pc = PlayerConfiguration.Instance;
            pc.Init(new string[0]);

            Assert.True(pc.Loaded);
            Assert.True(File.Exists(Path.Combine(folder, PlayerConfiguration.Application_Conffile)));
            string identifier = pc.PlayerSettings.Settings.Identifier;
            Assert.False(string.IsNullOrEmpty(identifier));
            Assert.Equal(15, pc.PlayerSettings.Settings.volume);

            Assert.True(pc.UpdateSettings(s => s.Settings.volume = 42, true));
            pc.PlayerSettings = null;
            pc.Init(new string[0]);

            Assert.Equal(42, pc.PlayerSettings.Settings.volume);
            Assert.Equal(identifier, pc.PlayerSettings.Settings.Identifier);
        }

        [Fact]
        public void AnUnreadableSettingsFileDoesNotStopTheStart()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, PlayerConfiguration.Application_Conffile), "{ not json");

            PlayerConfiguration.Instance.Init(new string[0]);

            Assert.True(PlayerConfiguration.Instance.Loaded);
            Assert.False(string.IsNullOrEmpty(PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier));
            Assert.Equal(folder, PlayerConfiguration.Instance.PlayerSettings.FileStorage);
        }

        [Fact]
        public void AnOlderSettingsFileIsReadAndSavedUnderTheCurrentName()
        {
            Directory.CreateDirectory(folder);
            PlayerSettings old = new PlayerSettings { FileStorage = folder };
            old.Settings.Identifier = "old-player";
            File.WriteAllText(Path.Combine(folder, PlayerConfiguration.Application9_8_Conffile), JsonConvert.SerializeObject(old));

            PlayerConfiguration.Instance.Init(new string[0]);

            Assert.Equal("old-player", PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier);
            Assert.Contains("old-player", File.ReadAllText(Path.Combine(folder, PlayerConfiguration.Application_Conffile)));
        }

        private CHANGE_EVENTS? RaisedBy(Action action)
        {
            CHANGE_EVENTS? raised = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                EventHandler<CHANGE_EVENTS> listener = (sender, e) => { raised = e; done.Set(); };
                EventHub.Instance.Changed += listener;
                try
                {
                    action();
                    done.Wait(5000);
                }
                finally
                {
                    EventHub.Instance.Changed -= listener;
                }
            }
            return raised;
        }

        [Fact]
        public void ServerSettingsChangeTheSettingsTheyNameSaveAndTellTheListener()
        {
            PlayerConfiguration pc = PlayerConfiguration.Instance;
            pc.Init(new string[0]);
            JObject server = JObject.FromObject(pc.PlayerSettings.Settings);
            server["volume"] = 30;
            server["logLevel"] = pc.PlayerSettings.FileLogLevel;

            CHANGE_EVENTS? raised = RaisedBy(() => Assert.False(pc.InternalUpdateSettings(server.ToString())));

            Assert.Equal(CHANGE_EVENTS.VOLUME, raised);
            Assert.Equal(30, pc.PlayerSettings.Settings.volume);
            Assert.Equal(30, JsonConvert.DeserializeObject<PlayerSettings>(File.ReadAllText(Path.Combine(folder, PlayerConfiguration.Application_Conffile))).Settings.volume);
        }

        [Fact]
        public void ServerSettingsWithoutALogLevelKeepTheLogLevel()
        {
            PlayerConfiguration pc = PlayerConfiguration.Instance;
            pc.Init(new string[0]);
            string logLevel = pc.PlayerSettings.FileLogLevel;
            JObject server = JObject.FromObject(pc.PlayerSettings.Settings);

            pc.InternalUpdateSettings(server.ToString());

            Assert.Equal(logLevel, pc.PlayerSettings.FileLogLevel);
        }

        private string PlayerJson(string identifier, int posX, int width, int height)
        {
            BaseSettings render = new BaseSettings();
            render.SetValue("Maximize", "False", "WinPlayer", "bool");
            render.SetValue("PosX", posX.ToString(), "WinPlayer", "int");
            render.SetValue("PosY", "0", "WinPlayer", "int");
            Player player = new Player
            {
                Identifier = identifier,
                RenderProperties = new RenderProperties { Width = width.ToString(), Height = height.ToString() },
                Settings = new BaseSettings(render.Data)
            };
            return JsonConvert.SerializeObject(player);
        }

        [Fact]
        public void PlayerConfigOfAnotherSizeSavesTheBoundsAndRaisesResize()
        {
            PlayerConfiguration pc = PlayerConfiguration.Instance;
            pc.Init(new string[0]);

            CHANGE_EVENTS? raised = RaisedBy(() => pc.InternalUpdatePlayerConfig(PlayerJson(pc.PlayerSettings.Settings.Identifier, 10, 800, 600)));

            Assert.Equal(CHANGE_EVENTS.RESIZE, raised);
            Settings saved = JsonConvert.DeserializeObject<PlayerSettings>(File.ReadAllText(Path.Combine(folder, PlayerConfiguration.Application_Conffile))).Settings;
            Assert.False(saved.Maximize);
            Assert.Equal(new[] { 10, 0, 800, 600 }, new[] { saved.PosX, saved.PosY, saved.Width, saved.Height });
        }

        [Fact]
        public void PlayerConfigWithAnotherIdentifierClearsTheSettingsFolderAndRaisesRestart()
        {
            PlayerConfiguration pc = PlayerConfiguration.Instance;
            pc.Init(new string[0]);
            string cached = Path.Combine(pc.PlayerSettings.SettingsStorage, "cached.json");
            File.WriteAllText(cached, "{}");
            int width = pc.PlayerSettings.Settings.Width;

            CHANGE_EVENTS? raised = RaisedBy(() => pc.InternalUpdatePlayerConfig(PlayerJson("another-player", 10, 800, 600)));

            Assert.Equal(CHANGE_EVENTS.RESTART, raised);
            Assert.False(File.Exists(cached));
            Assert.Equal(width, pc.PlayerSettings.Settings.Width);
        }

        [Fact]
        public void SystemReportDescribesThisMachine()
        {
            PlayerConfiguration.Instance.Init(new string[0]);

            var report = PlayerConfiguration.Instance.SystemReport;

            Assert.True(long.Parse(report.Single(v => v.Name == "TotalCapacity").Value) > 0);
            Assert.True(long.Parse(report.Single(v => v.Name == "TotalDiskSpace").Value) > 0);
            Assert.False(string.IsNullOrEmpty(report.Single(v => v.Name == "LocalIpAddress").Value));
            Assert.Contains(report, v => v.Name == "SystemCulture");
            Assert.Single(PlayerConfiguration.Instance.SystemReport, v => v.Name == "SystemCulture");
        }
    }
}
