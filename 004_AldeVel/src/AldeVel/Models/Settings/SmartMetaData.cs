/*
 * Keeps a flat dictionary of name/value MetaDataEntry items mirrored as JSON text in Data. It uses
 * the same lazy scheme as BaseSettings but has no categories, types or flags. Entries parses the
 * text on first use, and the Data getter reserializes once a change has set _dirty. Reading a
 * missing name through GetValue stores the default, so reads can change the text. ToFile writes
 * the current Data text to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.Text;

namespace AldeVel.Models.Settings
{
    public class SmartMetaData : AldeVel.Models.Base.Entity
    {
        /// <summary>
        /// Last JSON text taken in or produced; it is stale while _dirty is set.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        private string _data;

        [IgnoreDataMember]
        [JsonIgnore]
        private Dictionary<string, MetaDataEntry> _metaData;

        /// <summary>
        /// Set by every change to the entries; only the Data setter clears it.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        private bool _dirty = false;

        public string Data
        {
            get
            {
                // An empty, never-parsed instance serializes its null dictionary to the text
                // "null", which Entries later reads as empty. If serialization throws, the old
                // text stays in place.
                if (_dirty || _data==null)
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

            set
            {
                // Drops the parsed dictionary and any unsaved edits; the next Entries access
                // parses the new text.
                _data = value;
                _metaData = null;
                _dirty = false;
            }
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
                // The dictionary is parsed from the text lazily, on first access; setting
                // Data discards it so the next access parses the new text.
                if (_metaData == null)
                {
                    if (!string.IsNullOrEmpty(_data) && _data!="null")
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
        /// Names are used as keys exactly as given, with no prefix.
        /// </summary>
        public bool HasValue(string name)
        {
            string eName = name;
            return Entries.ContainsKey(eName);
        }

        public string GetValue(string name)
        {
            // Forwards an empty default, so a missing name is stored with the value "".
            return GetValueWithDefaultCategory(name, "");
        }

        public string GetValueWithDefaultCategory(string name, string defaultValue)
        {
            return GetValue(name, defaultValue);
        }

        /// <summary>
        /// The first read of a missing name stores defaultValue and sets _dirty; later reads return
        /// the stored value whatever default they pass. Example: GetValue("Author", "x") followed
        /// by GetValue("Author", "y") returns "x" both times.
        /// </summary>
        public string GetValue(string name, string defaultValue)
        {
            string eName = name;
            if (!Entries.ContainsKey(eName))
            {
                _dirty = true;
                Entries.Add(eName, new MetaDataEntry(name, defaultValue));
            }
            return Entries[eName].Value;
        }


        /// <summary>
        /// Returns the stored instance, so changing it alters the dictionary without setting
        /// _dirty.
        /// </summary>
        public MetaDataEntry GetSetting(string name)
        {
            if (HasValue(name))
            {
                string eName = name;
                return Entries[eName];
            }
            return null;
        }

        /// <summary>
        /// Updates an existing entry in place or creates a new one, then stores it again under its
        /// own Name.
        /// </summary>
        public void SetValue(string name, string newValue)
        {
            MetaDataEntry ms = GetSetting(name);
            if (ms == null)
            {
                ms = new MetaDataEntry(name, newValue);
            }
            else
            {
                ms.Value = newValue;
            }
            SetValue(ms);
            _dirty = true;
        }

        /// <summary>
        /// Replaces any entry with the same name with this exact object.
        /// </summary>
        public void SetValue(MetaDataEntry metaDataEntry)
        {
            string eName = metaDataEntry.Name;
            if (!Entries.ContainsKey(eName))
            {
                Entries.Add(eName, metaDataEntry);
            }
            else
            {
                Entries.Remove(eName);
                Entries.Add(eName, metaDataEntry);
            }
            _dirty = true;
        }

        /// <summary>
        /// Example: with a default of "0", setting "0" removes any stored entry and stores nothing,
        /// while "3" stores "3"; _dirty is set either way.
        /// </summary>
        public void SetValueIfNotDefault(string name, string newValue, string defaultValue)
        {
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

        public void SetAllDefault(Type type)
        {
            // Reads each public property of this instance, which includes Data, so a dirty
            // dictionary is reserialized; exceptions from any getter are ignored.
            foreach (var property in GetType().GetProperties())
            {
                try
                {
                    var v = property.GetValue(this, null);
                }
                catch
                {

                }
            }
        }

        public void FromFile(FileInfo file)
        {
            var line = File.ReadAllText(file.FullName);
        }

        public void ToFile(FileInfo file)
        {
            // Writes the cached Data text as compact JSON, unlike BaseSettings.ToFile, which
            // serializes its dictionary indented.
            string json = ToJsonString();
            File.WriteAllText(file.FullName, json, Encoding.UTF8);
        }

        /// <summary>
        /// Returns the live key collection. A GetValue that adds a name during enumeration makes
        /// the enumeration throw.
        /// </summary>
        public IEnumerable<string> GetKeys()
        {
            return Entries.Keys;
        }

        public IEnumerable<MetaDataEntry> GetValues()
        {
            return Entries.Values;
        }

    }

    /// <summary>
    /// One name/value pair. The parameterless constructor lets Json.NET create entries while
    /// parsing Data and fill them through the property setters.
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
