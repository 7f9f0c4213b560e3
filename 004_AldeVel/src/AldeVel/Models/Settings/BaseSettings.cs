/*
 * Keeps a set of named settings as a dictionary of SmartSettings keyed "category#name", or just
 * the name when the category is empty, and mirrors that dictionary as JSON text in Data. The two
 * forms convert lazily: the Settings property parses the text on first use, and the Data getter
 * reserializes the dictionary whenever a change has set _dirty. Reading a missing key through
 * GetValue stores the given default, so reads also write. SetAllDefault relies on this by running
 * every getter of a typed wrapper. FromFile and ToFile move the JSON to and from disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.Text;

namespace AldeVel.Models.Settings
{
    public class BaseSettings : AldeVel.Models.Base.Entity
    {
        /// <summary>
        /// Last JSON text taken in or produced; it lags behind the dictionary while _dirty is set.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        private string _data;

        /// <summary>
        /// Parsed form of _data; null means it has not been parsed yet, or was dropped because Data
        /// was assigned.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        private Dictionary<string, SmartSettings> _settings;

        /// <summary>
        /// Set by each change to the dictionary so the next Data read reserializes; only the Data
        /// setter and FromFile clear it.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        private bool _dirty = false;

        public string Data
        {
            get
            {
                // With no text and nothing parsed, serializing the null dictionary gives the text
                // "null", which the Settings getter treats as empty. _dirty is not cleared here,
                // so every Data read reserializes until new text is assigned.
                if (_dirty || _data==null)
                {
                    try
                    {
                        // If serialization throws, the previous text is returned unchanged.
                        _data = JsonConvert.SerializeObject(_settings);
                    }
                    catch (Exception)
                    {
                    }
                }
                return _data;
            }

            set
            {
                // Assigning text discards the parsed dictionary and any unsaved changes in it; the
                // next access to Settings parses this text.
                _data = value;
                _settings = null;
                _dirty = false;
            }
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
        /// The new T's constructor runs first and fills its own fresh store; assigning Settings
        /// afterwards replaces that store, so T's getters then read from, and add missing defaults
        /// to, this instance.
        /// </summary>
        public T To<T>() where T : TypedSettings, new()
        {
            var t = new T();
            t.Settings = this;
            return t;
        }

        [IgnoreDataMember]
        [JsonIgnore]
        protected Dictionary<string, SmartSettings> Settings
        {
            get
            {
                if (_settings == null)
                {
                    // Empty text, the text "null" and text that fails to parse all give an empty
                    // dictionary, so an empty or malformed store reads as having no entries.
                    if (!string.IsNullOrEmpty(_data) && _data!="null")
                    {
                        try
                        {
                            _settings = JsonConvert.DeserializeObject<Dictionary<string, SmartSettings>>(_data);
                        }
                        catch (Exception)
                        {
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

        /// <summary>
        /// Category used by the overloads that take none. It is empty here, so their keys are the
        /// bare name; a subclass returning "Video" would key "Width" as "Video#Width".
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual string CategoryName
        {
            get
            {
                return "";
            }
        }

        public bool HasValue(string name)
        {
            return HasValue(name, CategoryName);
        }

        public bool HasValue(string name, string category)
        {
            // Example: ("Width", "Video") looks up "Video#Width", while ("Width", "") or a null
            // category looks up "Width". A null name returns false before any lookup.
            string eName = name;
            if (name == null)
            {
                return false;
            }
            if (!String.IsNullOrEmpty(category))
            {
                eName = category+"#"+name;
            }
            return Settings.ContainsKey(eName);
        }

        /// <summary>
        /// Uses CategoryName and an empty default, so a missing key is stored with the value "".
        /// </summary>
        public string GetValue(string name)
        {
            return GetValueWithDefaultCategory(name, "");
        }

        public string GetValue(string name, string category)
        {
            return GetValue(name, category, "");
        }

        public string GetValueWithDefaultCategory(string name, string defaultValue)
        {
            return GetValue(name, CategoryName, defaultValue);
        }

        public string GetValue(string name, string category, string defaultValue)
        {
            return GetValue(name, category, defaultValue, "string");
        }

        /// <summary>
        /// Read path shared by all getters. When the key is missing and skipAdding is false, it
        /// stores a SmartSettings holding defaultValue, the bare name, the category and typeName,
        /// and sets _dirty. From then on the stored value wins, so a later call with a different
        /// default still returns the first one. Example: GetValue("Fps", "", "30", "string") on an
        /// empty store adds "Fps"="30" and returns "30". With skipAdding true, a missing key
        /// returns "" and nothing is added.
        /// </summary>
        public string GetValue(string name, string category, string defaultValue, string typeName, bool skipAdding = false)
        {
            string eName = name;
            if (!String.IsNullOrEmpty(category))
            {
                eName = category+"#"+name;
            }
            if (!Settings.ContainsKey(eName) && !skipAdding)
            {
                _dirty = true;
                Settings.Add(eName, new SmartSettings(name, defaultValue, category, typeName, false, false));
            }
            if (Settings.ContainsKey(eName))
            {
                return Settings[eName].Value;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the stored instance itself, so edits made to it change the dictionary directly
        /// but do not set _dirty.
        /// </summary>
        public SmartSettings GetSetting(string name, string category)
        {
            if (HasValue(name, category))
            {
                string eName = name;
                if (!String.IsNullOrEmpty(category))
                {
                    eName = category + "#" + name;
                }
                return Settings[eName];
            }
            return null;
        }

        /// <summary>
        /// The bool overloads reach the six-argument SetValue; any argument left null there keeps
        /// the entry's current Type, IsForce or IsLocked.
        /// </summary>
        public void SetValue(string name, string newValue, string category, bool forceSetting, bool lockSetting)
        {
            SetValue(name, newValue, category, (string)null, forceSetting, lockSetting);
        }
        public void SetValue(string name, string newValue, string category, bool forceSetting)
        {
            SetValue(name, newValue, category, (string)null, forceSetting, null);
        }
        public void SetValue(string name, string newValue, string category)
        {
            SetValue(name, newValue, category, (string)null);
        }

        /// <summary>
        /// A null typeName keeps an existing entry's type; a new entry gets "string".
        /// </summary>
        public void SetValue(string name, string newValue, string category = "", string typeName = null)
        {
            SetValue(name, newValue, category, typeName, null, null);
        }

        /// <summary>
        /// Uses CategoryName, so the keys match getters that pass an explicit "" category only
        /// while CategoryName is empty, as it is here.
        /// </summary>
        public void SetValue(string name, string newValue)
        {
            SetValue(name, newValue, CategoryName, null);
        }

        /// <summary>
        /// An existing entry is updated in place and keeps its Type and flags unless new ones are
        /// passed. A missing entry is created with Type "string" and both flags false, and then any
        /// non-null type or flag overrides those values. Example: SetValue("Take", "3", "", "int",
        /// null, null) on an empty store adds "Take"="3" with Type "int".
        /// </summary>
        public void SetValue(string name, string newValue, string category, string type, bool? forceSetting, bool? lockSetting)
        {
            SmartSettings ms = GetSetting(name, category);
            if (ms == null)
            {
                ms = new SmartSettings(name, newValue, category, "string", false, false);
            }
            else
            {
                ms.Value = newValue;
            }
            if (type != null)
            {
                ms.Type = type;
            }
            if (forceSetting != null)
            {
                ms.IsForce = forceSetting.Value;
            }
            if (lockSetting != null)
            {
                ms.IsLocked = lockSetting.Value;
            }
            SetValue(ms);
            _dirty = true;
        }

        /// <summary>
        /// The key comes from the object's own Name and Category. Any entry already under that key
        /// is replaced by this object, not merged with it.
        /// </summary>
        public void SetValue(AldeVel.Models.Settings.SmartSettings smartSettings)
        {
            string eName = smartSettings.Name;
            if (!String.IsNullOrEmpty(smartSettings.Category))
            {
                eName = smartSettings.Category + "#" + smartSettings.Name;
            }
            if (!Settings.ContainsKey(eName))
            {
                Settings.Add(eName, smartSettings);
            }
            else
            {
                Settings.Remove(eName);
                Settings.Add(eName, smartSettings);
            }
            _dirty = true;
        }

        /// <summary>
        /// This keys by category like SetValue and stores only values that differ from the default,
        /// removing any existing entry otherwise.
        /// </summary>
        public void SetValueIfNotDefault(string name, string newValue, string defaultValue)
        {
            string settingsName = name;
            if (!string.IsNullOrEmpty(CategoryName))
            {
                settingsName = CategoryName + "#" + name;
            }

            // The comparison is ordinal text equality, so "05" against a default of "5" is stored.
            // An entry stored here is rebuilt with Type "string" and both flags false, which drops
            // any earlier type or flags.
            if (Settings.ContainsKey(settingsName))
            {
                Settings.Remove(settingsName);
            }
            if (newValue != defaultValue)
            {
                Settings.Add(settingsName, new SmartSettings(name, newValue, CategoryName, "string", false, false));
            }
            _dirty = true;
        }

        /// <summary>
        /// Reads every public property of settingsObject, and any getter that goes through GetValue
        /// thereby inserts its default. Exceptions from a getter are ignored, so the remaining
        /// properties still run.
        /// </summary>
        public void SetAllDefault(Object settingsObject)
        {
            foreach (var property in settingsObject.GetType().GetProperties())
            {
                try
                {
                    var v = property.GetValue(settingsObject, null);
                }
                catch
                {

                }
            }
            _dirty = true;
        }


        public void FromFile(FileInfo file)
        {
            Data = File.ReadAllText(file.FullName);
            // After the text is set, this forces a parse, so malformed text becomes an empty
            // dictionary. The dirty flag and the Data read then replace the text with the
            // serialization of what was parsed, and _dirty is cleared. A file with malformed JSON
            // therefore leaves Data as "{}".
            _ = Settings.Count;
            _dirty = true;
            _ = Data.Length;
            _dirty = false;
        }

        public void ToFile(FileInfo file)
        {
            // Serializes the dictionary itself, indented, rather than the cached Data text; _data
            // is parsed first if it has not been parsed yet.
            string json = JsonConvert.SerializeObject(Settings, Formatting.Indented);
            File.WriteAllText(file.FullName, json, Encoding.UTF8);
        }

        /// <summary>
        /// Only bool is handled. The text is read with an empty default, which adds "" for a
        /// missing key; empty text gives false and "true" in any casing gives true. Every other T
        /// throws NotImplementedException.
        /// </summary>
        public T GetValue<T>(string name, string category)
        {
            string value = GetValue(name, category);
            if (typeof(T) == typeof(bool))
            {
                if (String.IsNullOrEmpty(value))
                    return (T)(object)false;

                return (T)(object)(value.ToLower() == "true");
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the live key collection. A GetValue that adds a missing key while the caller is
        /// still enumerating makes the enumeration throw.
        /// </summary>
        public IEnumerable<string> GetKeys()
        {
            return Settings.Keys;
        }

        public IEnumerable<SmartSettings> GetValues()
        {
            return Settings.Values;
        }

        public bool HasSetting(string name, string category)
        {
            string eName = name;
            if (!String.IsNullOrEmpty(category))
            {
                eName = category + "#" + name;
            }
            return Settings.ContainsKey(eName);
        }

        /// <summary>
        /// Data is set to null first, because that drops the dictionary; the next read then serializes
        /// the new empty one.
        /// </summary>
        public void Clear()
        {
            Data = null;
            Settings.Clear();
        }

        /// <summary>
        /// Copies only the keys this instance lacks and keeps its own values for shared keys.
        /// Copied entries are the same SmartSettings objects as in the source, so later edits to
        /// one show in both.
        /// </summary>
        public void AddSettings(BaseSettings baseSettings)
        {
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
        }

        /// <summary>
        /// A null name is ignored, and _dirty is set only when an entry was actually removed.
        /// </summary>
        public void RemoveSetting(string name, string category)
        {
            string eName = name;
            if (name == null)
            {
                return;
            }
            if (!String.IsNullOrEmpty(category))
            {
                eName = category + "#" + name;
            }
            if (Settings.ContainsKey(eName))
            {
                Settings.Remove(eName);
                _dirty = true;
            }
        }

    }


}
