/*
 * Holds a lookup from file extension to MIME type for the streaming services. Load fills the map
 * from the JSON text in Resources.MimeTypes. Otherwise the indexer builds it on first use from the
 * XML-bound MimeTypes array. After that the map is reused. The indexer lowercases extensions and
 * strips their dots, and returns null for an unknown one.
 */
using Newtonsoft.Json;
using Valvavel.WinPlayer.Contracts;
using Valvavel.WinPlayer.Logger;
using Valvavel.WinPlayer.Properties;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Valvavel.WinPlayer.Services.Definitions
{
    public class MimeType
    {
        public MimeType() { }

        public MimeType(string key, string value)
        {
            this.Key = key;
            this.Value = value;
        }

        [XmlAttribute(AttributeName = "key")]
        public string Key { get; set; }

        [XmlAttribute(AttributeName = "value")]
        public string Value { get; set; }
    }

    public class WebServerSetup
    {
        /// <summary>
        /// Lazily built cache; once set, later changes to MimeTypes are not seen by the indexer.
        /// </summary>
        private Dictionary<string, string> mTypes;

        [XmlArray(ElementName = "MimeSettings")]
        [XmlArrayItem(typeof(MimeType))]
        public MimeType[] MimeTypes { get; set; }

        public static WebServerSetup Load()
        {
            return new WebServerSetup()
            {
                mTypes = JsonConvert.DeserializeObject<Dictionary<string, string>>(Resources.MimeTypes)
            };
        }

        [XmlIgnore]
        public string this[string extension]
        {
            get
            {
                // An exception while filling, such as MimeTypes being null, is swallowed and
                // leaves whatever entries were added so far.
                if (mTypes == null)
                {
                    mTypes = new Dictionary<string, string>();
                    try
                    {
                        foreach (MimeType mt in MimeTypes)
                        {
                            if (!mTypes.ContainsKey(mt.Key))
                            {
                                mTypes.Add(mt.Key.ToLower(), mt.Value);
                            }
                        }
                    }
                    catch { }
                }
                // Every dot is removed, so ".MP4" becomes "mp4".
                string key = extension.Replace(".", "").ToLower();
                if (mTypes.ContainsKey(key))
                {
                    return mTypes[key];
                }
                return null;
            }
        }
    }
}
