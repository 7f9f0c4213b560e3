using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace AldeVel.Models.Settings
{
    /// <summary>
    /// Named string entries kept in a dictionary but stored as the JSON text in Data. The two forms
    /// are kept in step lazily through the dirty flag.
    /// </summary>
    public class SmartMetaData : Base.Entity
    {
        #region private

        [IgnoreDataMember]
        [JsonIgnore]
        private string _data;

        [IgnoreDataMember]
        [JsonIgnore]
        private Dictionary<string, MetaDataEntry> _metaData;

        [IgnoreDataMember]
        [JsonIgnore]
        private bool _dirty;

        #endregion private

        public string Data
        {
            get
            {
                // Data is rebuilt from the dictionary when an entry changed or no text exists yet.
                // Otherwise the stored text is returned unchanged. If serialisation throws, the
                // previous text is returned.
                if (_dirty || _data == null)
                {
                    try
                    {
                        _data = JsonConvert.SerializeObject(_metaData);
                    }
                    catch (Exception)
                    {

                    }
                }

                return _data;
            }

            // Assigned text replaces any loaded dictionary; Entries parses it again on next access.
            set { _data = value; _metaData = null; _dirty = false; }
        }

        public SmartMetaData()
        {
        }

        public SmartMetaData(string json)
        {
            Data = json;
        }

        public string ToJsonString()
        {
            return Data;
        }

        [IgnoreDataMember]
        [JsonIgnore]
        protected Dictionary<string, MetaDataEntry> Entries
        {
            get
            {
                // Parsed once, on first access. Empty text, the literal "null" (which deserialises
                // to null) and text that fails to parse all give an empty dictionary, so callers
                // never get null.
                if (_metaData == null)
                {
                    if (!string.IsNullOrEmpty(_data) && _data != "null")
                    {
                        try
                        {
                            _metaData = JsonConvert.DeserializeObject<Dictionary<string, MetaDataEntry>>(_data);
                        }
                        catch (Exception)
                        {
                            _metaData = new Dictionary<string, MetaDataEntry>();
                        }
                    }
                    else
                    {
                        _metaData = new Dictionary<string, MetaDataEntry>();
                    }
                }

                return _metaData;
            }
        }

        /// <summary>
        /// Checks whether the entry exists
        /// </summary>
        /// <param name="name">name of the item to get</param>
        /// <returns></returns>
        public bool HasValue(string name)
        {
            string metaDataName = name;

            return Entries.ContainsKey(metaDataName);
        }

        /// <summary>
        /// Gets the value from the entry with given name
        /// </summary>
        /// <param name="name">name of the item to get</param>
        /// <returns></returns>
        public string GetValue(string name)
        {
            return GetValueWithDefaultCategory(name, "");
        }

        /// <summary>
        /// Gets the value for the meta 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string GetValueWithDefaultCategory(string name, string defaultValue)
        {
            return GetValue(name, defaultValue);
        }

        /// <summary>
        /// Gets the value for the entry with given name
        /// </summary>
        /// <param name="name">name of the item to get or set</param>
        /// <param name="defaultValue">defaultvalue (in case the item does not exist)</param>
        /// <returns></returns>
        public string GetValue(string name, string defaultValue)
        {
            string metaDataName = name;

            // A missing name is added with the default and marked dirty. Reading a value therefore
            // also writes the default into the next Data.
            if (!Entries.ContainsKey(metaDataName))
            {
                _dirty = true;
                Entries.Add(metaDataName, new MetaDataEntry(name, defaultValue));
            }

            return Entries[metaDataName].Value;
        }

        /// <summary>
        /// Gets the MetaDataEntry object for given name
        /// </summary>
        /// <param name="name">name of the setting</param>
        /// <returns></returns>
        public MetaDataEntry GetSetting(string name)
        {
            // Returns null for a missing name and does not create an entry, unlike GetValue.
            if (HasValue(name))
            {
                string metaDataName = name;

                return Entries[metaDataName];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Sets the value for the entry with given name
        /// </summary>
        /// <param name="name">name of the item to get or set</param>
        /// <param name="newValue">value to be set</param>
        /// <returns></returns>
        public void SetValue(string name, string newValue)
        {
            MetaDataEntry metaDataEntry = GetSetting(name);

            if (metaDataEntry == null)
            {
                metaDataEntry = new MetaDataEntry(name, newValue);
            }
            else
            {
                // An existing entry is changed in place, so holders of that entry object see the
                // new value too.
                metaDataEntry.Value = newValue;
            }

            SetValue(metaDataEntry);
            _dirty = true;
        }

        /// <summary>
        /// Sets the given entry
        /// </summary>
        /// <param name="metaDataEntry">entry to be set</param>
        /// <returns></returns>
        public void SetValue(MetaDataEntry metaDataEntry)
        {
            string metaDataName = metaDataEntry.Name;

            if (!Entries.ContainsKey(metaDataName))
            {
                Entries.Add(metaDataName, metaDataEntry);
            }
            else
            {
                // Remove then Add replaces the stored object under the same key.
                Entries.Remove(metaDataName);
                Entries.Add(metaDataName, metaDataEntry);
            }

            _dirty = true;
        }

        /// <summary>
        /// Sets the value for the entry with given name, but only if the value does not match the default value given.
        /// Useful in cases where you don't want the system to lock a setting if e.g. we change the default value
        /// </summary>
        /// <param name="name">name of the item to get or set</param>
        /// <param name="newValue">value to be set</param>
        /// <param name="defaultValue">value to check with, to see if we need to set the value</param>
        /// <returns></returns>
        public void SetValueIfNotDefault(string name, string newValue, string defaultValue)
        {
            // The old entry is always removed first. A new value equal to the default leaves no
            // entry, so later reads fall back to whatever default the reader passes.
            if (Entries.ContainsKey(name))
            {
                Entries.Remove(name);
            }

            if (newValue != defaultValue)
            {
                Entries.Add(name, new MetaDataEntry(name, newValue));
            }

            _dirty = true;
        }

        /// <summary>
        /// Sets all the defaults for this object
        /// </summary>
        /// <param name="type"></param>
        public void SetAllDefault(Type type)
        {
            // Force Defaults for all
            var properties = GetType().GetProperties();

            // Reading each public property runs its getter, which may store a default. Exceptions
            // are swallowed so that one failing getter does not stop the rest.
            foreach (var property in properties)
            {
                // in order to change default value we need to call more expensive getter and setter
                // individual getter and setter is needed to manage per property if default or not
                try
                {
                    property.GetValue(this);
                }
                catch
                {
                }
            }
        }

        public void FromFile(FileInfo file)
        {
            var data = File.ReadAllText(file.FullName);
        }

        public void ToFile(FileInfo file)
        {
            var data = ToJsonString();

            File.WriteAllText(file.FullName, data, Encoding.UTF8);
        }

        public IEnumerable<string> GetKeys()
        {
            // Live view of the dictionary; changing entries while enumerating it throws.
            return Entries.Keys;
        }

        public IEnumerable<MetaDataEntry> GetValues()
        {
            return Entries.Values;
        }

    }

    /// <summary>
    /// Name repeats the dictionary key it is stored under.
    /// </summary>
    public class MetaDataEntry
    {
        public MetaDataEntry()
        {
        }

        public MetaDataEntry(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public string Value { get; set; }
    }
}
