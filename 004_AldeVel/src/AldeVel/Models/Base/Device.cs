/*
 * Device resource holding a BaseSettings object, a SmartMetaData bag of named string values, a
 * version and a location. Typed reads go through the string getter and parse its text. Typed
 * writes turn the value into text and go through the string setter, which creates the bag on first
 * use. Reads and writes both lock the bag instance itself.
 */
using Newtonsoft.Json;
using AldeVel.Attributes;
using AldeVel.Models.Settings;
using System;
using System.ServiceModel;

namespace AldeVel.Models.Base
{
    public abstract class Device : Resource
    {
        [Updatable]
        public BaseSettings Settings { get; set; }

        [Updatable]
        public SmartMetaData MetaData { get; set; }

        public string Version { get; set; }
        public float LocationLat { get; set; }
        public float LocationLong { get; set; }

        /// <summary>
        /// Missing or empty text gives default(T), so 0 or false. Only Int64, Int32 and Boolean are
        /// parsed, and any other T throws NotImplementedException. Bad text throws from Parse:
        /// "abc" gives FormatException, and "3000000000" fits Int64 but overflows Int32.
        /// </summary>
        public T GetMetaData<T>(string name)
        {
            var value = GetMetaData(name);

            if (string.IsNullOrEmpty(value)) return default;

            if (typeof(T) == typeof(Int64)) return (T)(object)Int64.Parse(value);
            if (typeof(T) == typeof(Int32)) return (T)(object)Int32.Parse(value);
            if (typeof(T) == typeof(Boolean)) return (T)(object)Boolean.Parse(value);

            throw new NotImplementedException();
        }

        public string GetMetaData(string name)
        {
            if (MetaData==null) return null;
            lock (MetaData)
            {
                return MetaData.GetValue(name);
            }          
        }

        /// <summary>
        /// Stores value.ToString(), so a null reference value throws NullReferenceException.
        /// </summary>
        public void SetMetaData<T>(string name, T value)
        {
            SetMetaData(name, value.ToString());
        }

        /// <summary>
        /// Creates MetaData on the first write. That creation is guarded, so concurrent first
        /// writers share one instance.
        /// </summary>
        public void SetMetaData(string name, string value)
        {
            if (MetaData ==null)
            {
                lock (this)
                {
                    if (MetaData == null)
                    {
                        MetaData = new SmartMetaData();
                    }
                }
            }
            lock (MetaData)
            {
                MetaData.SetValue(name, value);
            }
        }
    }
}
