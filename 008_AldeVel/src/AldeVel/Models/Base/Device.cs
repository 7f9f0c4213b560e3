using System;
using AldeVel.Attributes;
using AldeVel.Models.Settings;

namespace AldeVel.Models.Base
{
    /// <summary>
    /// A resource with settings and string-keyed metadata. Metadata access goes through the helpers
    /// below, which lock on the metadata object.
    /// </summary>
    public abstract class Device : Resource
    {
        [Updatable]
        public BaseSettings Settings { get; set; }

        [Updatable]
        public SmartMetaData MetaData { get; set; }

        private static readonly object MetaDataCreateLock = new object();

        public string Version { get; set; }
        public float LocationLat { get; set; }
        public float LocationLong { get; set; }


        /// <summary>
        /// Reads a metadata value and parses it. A missing or empty value returns default(T), for
        /// example 0 or false.
        /// </summary>
        public T GetMetaData<T>(string name)
        {
            var json = GetMetaData(name);
            var value = default(T);

            if (string.IsNullOrEmpty(json))
            {
                return value;
            }

            // Only long, int and bool are supported. Any other T throws NotImplementedException,
            // and text that does not parse makes Parse throw.
            if (typeof(T) == typeof (long))
            {
                return (T)((object)long.Parse(json));
            }

            if (typeof(T) == typeof(int))
            {
                return (T)((object)int.Parse(json));
            }

            if (typeof (T) == typeof (bool))
            {
                return (T)((object)bool.Parse(json));
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns null when no metadata object exists yet.
        /// </summary>
        public string GetMetaData(string name)
        {
            if (MetaData == null)
                return null;

            // ensure that the metadata object will not be changed by another thread while reading
            lock (MetaData)
            {
                return MetaData.GetValue(name);
            }
        }

        /// <summary>
        /// Stores the value's ToString() text, so GetMetaData&lt;T&gt; must be able to parse that
        /// text back. A null value throws here.
        /// </summary>
        public void SetMetaData<T>(string name, T value)
        {
            SetMetaData(name, value.ToString());
        }

        /// <summary>
        /// Creates the metadata object on the first write.
        /// </summary>
        public void SetMetaData(string name, string value)
        {
            // The null check and the creation step run under a shared lock, so two threads making the
            // first write at the same time use the same object.
            lock (MetaDataCreateLock)
            {
                if (MetaData == null)
                {
                    MetaData = new SmartMetaData();
                }
            }

            // ensure that the metadata object will not be changed by another thread while writing
            lock (MetaData)
            {
                MetaData.SetValue(name, value);
            }
        }
    }
}
