using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace AldeVel.Models.Settings
{
    /// <summary>
    /// IMPORTANT This class is stored into database and generate into json config file
    /// </summary>
    public class BaseSettings : Base.Entity
    {
        #region private
        [IgnoreDataMember]
        [JsonIgnore]
        private string _data;

        [IgnoreDataMember]
        [JsonIgnore]
        private Dictionary<string, SmartSettings> _settings;

        [IgnoreDataMember]
        [JsonIgnore]
        private bool _dirty;

        #endregion private

        /// <summary>
        /// Same lazy sync as the dictionary. If the dictionary was never loaded, serialising it
        /// gives the text "null", which the Settings getter treats as empty. A failure is logged
        /// and the previous text is returned.
        /// </summary>
        public string Data
        {
            get
            {
                if (_dirty || _data == null)
                {
                    try
                    {
                        _data = JsonConvert.SerializeObject(_settings);
                    }
                    catch (Exception ex)
                    {
                        log.Warn($"Failed to serialize settings: {_settings} with error: {ex}");
                    }
                }

                return _data;
            }

            set { _data = value; }
        }

        public BaseSettings()
        {
        }

        public BaseSettings(string json)
        {
            Data = json;
        }

        public string ToJsonString()
        {
            return Data;
        }

        /// <summary>
        /// Converts this object into typed settings type T
        /// </summary> 
        public T To<T>() where T : TypedSettings, new()
        {
            // new T() runs its own defaults against a fresh BaseSettings, which is then replaced.
            // This instance is wrapped, not copied, so the typed setters write here, but no
            // defaults are written up front.
            T settings = new T();
            settings.Settings = this;
            return settings;
        }

        /// <summary>
        /// We keep the actual settings in a dictionary with the both name and category as key
        /// This makes the lookup fairly fast even with large number of settings.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        protected Dictionary<string, SmartSettings> Settings
        {
            // Keys are "category#name", for example "Video#Mute", or the bare name when the
            // category is empty. Parsed once; empty text, "null" or bad JSON gives an empty
            // dictionary.
            get
            {
                if (_settings == null)
                {
                    if (!string.IsNullOrEmpty(_data) && _data != "null")
                    {
                        try
                        {
                            _settings = JsonConvert.DeserializeObject<Dictionary<string, SmartSettings>>(_data);
                        }
                        catch (Exception ex)
                        {
                            log.Warn($"Failed to deserialize settings: {_data} with error: {ex}");
                            _settings = new Dictionary<string, SmartSettings>();
                        }
                    }
                    else
                    {
                        _settings = new Dictionary<string, SmartSettings>();
                    }
                }
                return _settings;
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual string CategoryName
        {
            // Empty here. Subclasses may override it so that the overloads without a category use
            // theirs.
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Checks whether the setting exists for the given category
        /// </summary>
        /// <param name="name">name of the item to get</param>
        /// <returns></returns>
        public bool HasValue(string name)
        {
            return HasValue(name, CategoryName);
        }

        /// <summary>
        /// Checks whether the setting exists for the given category
        /// </summary>
        /// <param name="name">name of the item to get</param>
        /// <param name="category">category of the item to set</param>
        /// <returns></returns>
        public bool HasValue(string name, string category)
        {
            string settingsName = name;
            if (!string.IsNullOrEmpty(category))
            {
                settingsName = category + "#" + name;
            }
            return Settings.ContainsKey(settingsName);
        }

        /// <summary>
        /// Gets the value from the setting with given name and category
        /// </summary>
        /// <param name="name">name of the item to get</param>
        /// <returns></returns>
        public string GetValue(string name)
        {
            // Uses CategoryName with "" as the default.
            return GetValueWithDefaultCategory(name, "");
        }

        /// <summary>
        /// Gets the value from the setting with given name and category
        /// </summary>
        /// <param name="name">name of the item to get</param>
        /// <param name="category">category of the item to get</param>
        /// <returns></returns>
        public string GetValue(string name, string category)
        {
            // A missing setting is created with "" and type "string".
            return GetValue(name, category, "");
        }

        /// <summary>
        /// Gets the value for the setting with given name and category
        /// </summary>
        /// <param name="name">name of the item to get or set</param>
        /// <param name="category">category of the item to set</param>
        /// <param name="value">value to be set</param>
        /// <returns></returns>
        public string GetValueWithDefaultCategory(string name, string defaultValue)
        {
            return GetValue(name, CategoryName, defaultValue);
        }

        /// <summary>
        /// Gets the value for the setting with given name and category
        /// </summary>
        /// <param name="name">name of the item to get or set</param>
        /// <param name="category">category of the item to set</param>
        /// <param name="defaultValue">defaultvalue (in case the item does not exist)</param>
        /// <returns></returns>
        public string GetValue(string name, string category, string defaultValue)
        {
            return GetValue(name, category, defaultValue, "string");
        }

        /// <summary>
        /// Gets the value for the setting with given name and category
        /// </summary>
        /// <param name="name">name of the item to get or set</param>
        /// <param name="category">category of the item to set</param>
        /// <param name="defaultValue">defaultvalue (in case the item does not exist)</param>
        /// <param name="type">type of data</param>
        /// <returns></returns>
        public string GetValue(string name, string category, string defaultValue, string type)
        {
            string settingsName = name;

            if (!string.IsNullOrEmpty(category))
            {
                settingsName = category + "#" + name;
            }

            // A missing key is added with the default, not forced and not locked, and marked dirty
            // so that the default is kept in Data.
            if (!Settings.ContainsKey(settingsName))
            {
                _dirty = true;
                Settings.Add(settingsName, new SmartSettings(name, defaultValue, category, type, false, false));
            }

            return Settings[settingsName].Value;
        }

        /// <summary>
        /// Gets the SmartSetting object for given name and category (does not create setting if not found)
        /// </summary>
        /// <param name="name">name of the setting</param>
        /// <param name="category">category of the setting</param>
        /// <returns></returns>
        public SmartSettings GetSetting(string name, string category)
        {
            // Returns null for a missing key and creates nothing.
            if (HasValue(name, category))
            {
                string settingsName = name;
                if (!string.IsNullOrEmpty(category))
                {
                    settingsName = category + "#" + name;
                }
                return Settings[settingsName];
            }
            return null;
        }

        /// <summary>
        /// Sets the value for the setting with given name and category
        /// </summary>
        /// <param name="name">name of the item to get or set</param>
        /// <param name="category">category of the item to set</param>
        /// <param name="newValue">value to be set</param>
        /// <returns></returns>
        public void SetValue(string name, string newValue, string category, bool forceSetting, bool lockSetting)
        {
            SetValue(name, newValue, category, null, forceSetting, lockSetting);
        }

        public void SetValue(string name, string newValue, string category, bool forceSetting)
        {
            SetValue(name, newValue, category, null, forceSetting, null);
        }

        /// <summary>
        /// Sets the value for the setting with given name and category
        /// </summary>
        /// <param name="name">name of the item to get or set</param>
        /// <param name="category">category of the item to set</param>
        /// <param name="newValue">value to be set</param>
        /// <returns></returns>
        public void SetValue(string name, string newValue, string category)
        {
            SetValue(name, newValue, category, null, null, null);
        }

        /// <summary>
        /// Sets the value for the setting with given name and category
        /// </summary>
        /// <param name="name">name of the item to get or set</param>
        /// <param name="category">category of the item to set</param>
        /// <param name="newValue">value to be set</param>
        /// <returns></returns>
        public void SetValue(string name, string newValue, string category, string type)
        {
            SetValue(name, newValue, category, type, null, null);
        }

        public void SetValue(string name, string newValue)
        {
            SetValue(name, newValue, CategoryName, null, null, null);
        }

        /// <summary>
        /// Sets the value for the setting with given name and category
        /// </summary>
        /// <param name="name">name of the item to get or set</param>
        /// <param name="category">category of the item to set</param>
        /// <param name="newValue">value to be set</param>
        /// <returns></returns>
        public void SetValue(string name, string newValue, string category, string type, bool? forceSetting, bool? lockSetting)
        {
            // A new entry starts with type "string", not forced and not locked. A null type, force
            // or lock argument keeps the current value.
            SmartSettings smartSettings = GetSetting(name, category);

            if (smartSettings == null)
            {
                smartSettings = new SmartSettings(name, newValue, category, "string", false, false);
            }
            else
            {
                smartSettings.Value = newValue;
            }

            if (type != null)
            {
                smartSettings.Type = type;
            }

            if (forceSetting != null)
            {
                smartSettings.IsForce = (bool)forceSetting;
            }

            if (lockSetting != null)
            {
                smartSettings.IsLocked = (bool)lockSetting;
            }

            SetValue(smartSettings);
            _dirty = true;
        }

        /// <summary>
        /// Sets the given setting, keyed by its name and category
        /// </summary>
        /// <param name="smartSettings">setting to be set</param>
        /// <returns></returns>
        public void SetValue(SmartSettings smartSettings)
        {
            string settingsName = smartSettings.Name;
            if (!string.IsNullOrEmpty(smartSettings.Category))
            {
                settingsName = smartSettings.Category + "#" + smartSettings.Name;
            }

            if (!Settings.ContainsKey(settingsName))
            {
                Settings.Add(settingsName, smartSettings);
            }
            else
            {
                // Remove then Add replaces the stored object under the same key.
                Settings.Remove(settingsName);
                Settings.Add(settingsName, smartSettings);
            }

            _dirty = true;
        }

        /// <summary>
        /// Sets the value for the setting with given name and category, but only if the value does not match the default value given.
        /// Useful in cases where you don't want the system to lock a setting if e.g. we change the default value
        /// </summary>
        /// <param name="name">name of the item to get or set</param>
        /// <param name="newValue">value to be set</param>
        /// <param name="defaultValue">value to check with, to see if we need to set the value</param>
        /// <returns></returns>
        public void SetValueIfNotDefault(string name, string newValue, string defaultValue)
        {
            string settingsName = name;
            if (!string.IsNullOrEmpty(CategoryName))
            {
                settingsName = CategoryName + "#" + name;
            }

            if (Settings.ContainsKey(settingsName))
            {
                Settings.Remove(settingsName);
            }

            // A value equal to the default leaves no entry, so readers get their own default back.
            if (newValue != defaultValue)
            {
                Settings.Add(settingsName, new SmartSettings(name, newValue, CategoryName, "string", false, false));
            }

            _dirty = true;
        }

        /// <summary>
        /// Sets all the defaults for the given object
        /// </summary>
        /// <param name="obj"></param>
        public void SetAllDefault(Object obj)
        {
            // Force Defaults for all
            var properties = obj.GetType().GetProperties();

            // Getters that store defaults do so here. Dirty is set so that Data reflects them.
            foreach (var property in properties)
            {
                // in order to change default value we need to call more expensive getter and setter
                // individual getter and setter is needed to manage per property if default or not
                try
                {
                    var whatever = property.GetValue(obj);
                }
                catch
                {
                }
            }

            _dirty = true;
        }

        public void FromFile(FileInfo file)
        {
            var data = File.ReadAllText(file.FullName);

            // Touching Settings parses the new text, replacing any dictionary loaded before.
            // Reading Data with dirty set rewrites the text from the dictionary, and dirty is then
            // cleared.
            Data = data;
            _settings = null;
            _ = Settings.Count;
            _dirty = true;
            _ = Data.Length;
            _dirty = false;
        }

        public void ToFile(FileInfo file)
        {
            // Writes indented JSON of the dictionary directly, without going through Data. If the
            // dictionary was never loaded, it is parsed from Data first.
            var data = JsonConvert.SerializeObject(Settings, Newtonsoft.Json.Formatting.Indented);

            File.WriteAllText(file.FullName, data, Encoding.UTF8);
        }

        /// <summary>
        /// Only bool is handled. Empty text gives false, and "true" in any case gives true. Any
        /// other T throws. A missing key is first added with "".
        /// </summary>
        public T GetValue<T>(string name, string category)
        {
            var val = GetValue(name, category);

            if (typeof(T) == typeof(bool))
            {
                if (string.IsNullOrEmpty(val))
                {
                    return (T)((object)false);
                }

                return (T)((object)(val.ToLower() == "true"));
            }

            throw new NotImplementedException();
        }

        public IEnumerable<string> GetKeys()
        {
            // Live view of the dictionary; changing settings while enumerating it throws.
            return Settings.Keys;
        }

        public IEnumerable<SmartSettings> GetValues()
        {
            return Settings.Values;
        }

        public bool HasSetting(string name, string category)
        {
            string settingName = name;

            if (!string.IsNullOrEmpty(category))
            {
                settingName = category + "#" + name;
            }

            return Settings.ContainsKey(settingName);
        }

        public void Clear()
        {
            Settings.Clear();
            // With Data null, the next read of Data serialises the now empty dictionary to "{}".
            Data = null;
        }

        public void AddSettings(BaseSettings baseSettings)
        {
            // Keys already present here win. Added entries are the same objects as in the source,
            // not copies.
            foreach (var key in baseSettings.Settings.Keys)
            {
                if (!Settings.ContainsKey(key))
                {
                    Settings.Add(key, baseSettings.Settings[key]);
                    _dirty = true;
                }
            }
        }

        public void RemoveSetting(string name)
        {
            RemoveSetting(name, CategoryName);
        }

        public void RemoveSetting(string name, string category)
        {
            string settingsName = name;

            if (!string.IsNullOrEmpty(category))
            {
                settingsName = category + "#" + name;
            }

            // Dirty is set only when something was removed.
            if (Settings.ContainsKey(settingsName))
            {
                Settings.Remove(settingsName);
                _dirty = true;
            }
        }

        protected static ILog log = LogManager.GetLogger(typeof(BaseSettings));
    }
}
