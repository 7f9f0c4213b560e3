/*
 * The core of the player configuration: the single instance, loading the settings file at Init,
 * saving it under the cross-process file lock, and updating the settings under the reader-writer
 * lock. The settings live in one folder: VALVAVEL_PLAYER_DATA when set, else the common
 * application data folder of the company and application.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using Newtonsoft.Json;
using Valvavel.WinPlayer.Contracts;

namespace Valvavel.PlayerContracts.Configuration
{
    public partial class PlayerConfiguration
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(PlayerConfiguration));

        public const string DataFolderVariable = "VALVAVEL_PLAYER_DATA";

        private string settingsFile;

        private PlayerConfiguration()
        {
            PlayerSettings = new PlayerSettings();
        }

        public static PlayerConfiguration Instance
        {
            get { return _instance; }
        }

        public PlayerSettings PlayerSettings { get; set; }

        public IApplication Application { get; set; }

        public bool Loaded { get; private set; }

        public bool ClearCache
        {
            get { return PlayerSettings.Settings.clearCacheAtStartup; }
        }

        public string Version
        {
            get { return Constants.PlayerFileVersion; }
        }

        public string UserAgent
        {
            get { return "Mozilla/5.0 (Windows NT 10.0; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/129.0.0.0 Safari/537.36 " + Application_Name.Replace(" ", "") + "/" + Version; }
        }

        public List<SystemValue> SystemReport
        {
            get { return SystemValue.GetReport(); }
        }

        /// <summary>
        /// Reads the settings file: the current name first, then the older names, which are saved
        /// again under the current one. With no readable file the defaults are used and saved, so
        /// a first start gets its identifier and storage folder.
        /// </summary>
        public void Init(string[] args)
        {
            using (AcquireSettingsLock())
            {
                string folder = Environment.GetEnvironmentVariable(DataFolderVariable);
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Company_Name, Application_Name);
                }
                Directory.CreateDirectory(folder);
                settingsFile = Path.Combine(folder, Application_Conffile);

                PlayerSettings settings = null;
                SettingsFileState state = SettingsFileState.Missing;
                foreach (string name in new[] { Application_Conffile, Application9_8_Conffile, Application9_conffile })
                {
                    state = ReadSettingsFile(Path.Combine(folder, name), out settings);
                    if (state != SettingsFileState.Missing)
                        break;
                }

                bool save = state != SettingsFileState.Valid || !File.Exists(settingsFile);
                if (state != SettingsFileState.Valid)
                {
                    log.Warn("No valid settings file (" + state + ") in " + folder + ". Using default settings");
                    settings = new PlayerSettings { FileLogLevel = "INFO" };
                }
                if (string.IsNullOrEmpty(settings.Settings.Identifier))
                {
                    settings.Settings.Identifier = Guid.NewGuid().ToString();
                    save = true;
                }
                if (string.IsNullOrEmpty(settings.FileStorage))
                {
                    settings.FileStorage = folder;
                    save = true;
                }
                settings.Version = Version;
                PlayerSettings = settings;

                if (save)
                {
                    SaveSettings();
                }
                Loaded = true;
            }
        }

        private SettingsFileState ReadSettingsFile(string path, out PlayerSettings settings)
        {
            settings = null;
            if (!File.Exists(path))
            {
                return SettingsFileState.Missing;
            }
            try
            {
                settings = JsonConvert.DeserializeObject<PlayerSettings>(File.ReadAllText(path));
            }
            catch (Exception e)
            {
                log.Warn("Failed to read settings file " + path, e);
            }
            return settings != null && settings.Settings != null ? SettingsFileState.Valid : SettingsFileState.Invalid;
        }

        public bool SaveSettings()
        {
            try
            {
                using (AcquireSettingsLock())
                using (new ConfigurationFileLock("Global\\" + Application_Name + " " + Application_Conffile))
                {
                    File.WriteAllText(settingsFile, JsonConvert.SerializeObject(PlayerSettings, Formatting.Indented));
                }
                return true;
            }
            catch (Exception e)
            {
                log.Warn("Failed to save settings to " + settingsFile, e);
                return false;
            }
        }

        private IDisposable AcquireSettingsLock()
        {
            rwl.AcquireWriterLock(timeout);
            return new SettingsLock();
        }

        /// <summary>
        /// Runs update on the live settings under the lock and, when save is set, writes them to
        /// the settings file. False when the update throws or the save fails.
        /// </summary>
        public bool UpdateSettings(Action<PlayerSettings> update, bool save)
        {
            using (AcquireSettingsLock())
            {
                try
                {
                    update(PlayerSettings);
                }
                catch (Exception e)
                {
                    log.Warn("Failed to update settings", e);
                    return false;
                }
                return !save || SaveSettings();
            }
        }

        public bool InternalUpdateSettings(string text)
        {
            using (AcquireSettingsLock())
            {
                return InternalUpdateSettingsLocked(text);
            }
        }

        public string SettingsToString()
        {
            using (AcquireSettingsLock())
            {
                return JsonConvert.SerializeObject(PlayerSettings);
            }
        }
    }
}
