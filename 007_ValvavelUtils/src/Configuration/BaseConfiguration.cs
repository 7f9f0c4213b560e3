/*
 * Stores a settings class as indented JSON in a config folder beside the executing assembly. A
 * class T derives from BaseConfiguration<T>. Load reads the file named after T, or after its
 * ConfigName attribute, and returns default(T) when that file is missing. Save and ToJson
 * serialize the current instance with the same settings. The folder path and serializer settings
 * are built on first use and cached in static fields, and each closed generic type
 * BaseConfiguration<T> keeps its own copies.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Valvavel.Utils.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Valvavel.Utils.Tools;

namespace Valvavel.Utils.Configuration {
    public class BaseConfiguration<T> {
        static JsonSerializerSettings _settings=null;
        static string _configFolder = null;

        public BaseConfiguration() {}

        private static string GetFolder() {
            if(string.IsNullOrEmpty(_configFolder)) {
                // CodeBase is a URI, so it goes through LocalPath to become a file path. The
                // folder is created only if it is missing, and is then handed to
                // Files.AllowAllUsersAccess.
                _configFolder = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), "config");
                var folder = new DirectoryInfo(_configFolder);
                if(!folder.Exists) {
                    folder.Create();
                    Files.AllowAllUsersAccess(folder);
                }
            }
            return _configFolder;
        }

        static JsonSerializerSettings Settings {
            get {
                if(_settings==null) {
                    // Dates are written in ISO form and read as UTC. The two converters cover
                    // TimeSpan members and enums, and StringEnumConverter writes enums as their
                    // names rather than their numbers.
                    _settings = new JsonSerializerSettings {
                        DateFormatHandling = DateFormatHandling.IsoDateFormat,
                        DateTimeZoneHandling = DateTimeZoneHandling.Utc                        
                    };

                    _settings.Converters.Add(new TimespanConverter());
                    _settings.Converters.Add(new StringEnumConverter());                                                                                                                                                                        
                }
                return _settings;
            }
        }

        private static string GetFilePath<T>() {
            return System.IO.Path.Combine(GetFolder(), Name);
        }

        /// <summary>
        /// The first ConfigName attribute found wins. For example, a class ServerPrefs with no
        /// attribute maps to "ServerPrefs.config", and [ConfigName("net")] maps to "net.config". A
        /// ConfigName given null yields ".config".
        /// </summary>
        public static string Name
        {
            get {
                Attribute[] attrs = Attribute.GetCustomAttributes(typeof(T));
                //load the default json file name for the class if no attribute is specified
                var name = typeof(T).Name;
                foreach(Attribute attr in attrs) {
                    if(attr is ConfigName)
                    {
                        //set the json file name to the given value in the attribute
                        name = ( (ConfigName)attr).GetName();
                        break;
                    }
                }
                return name+".config";
            }
        }

        public virtual void Save() {
            var full_path = GetFilePath<T>();

            // Serializes this, so every public member of the derived instance goes into the file,
            // and the whole file is replaced.
            File.WriteAllText(full_path, JsonConvert.SerializeObject(this,Formatting.Indented,Settings),Encoding.UTF8);
        }

        /// <summary>
        /// A missing file is not created. The caller gets default(T), which is null for class
        /// types, and must handle that case.
        /// </summary>
        public static T Load() {
            var full_path = GetFilePath<T>();

            if(File.Exists(full_path))
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(full_path, Encoding.UTF8),Settings);

              return default(T);
        }

        public string ToJson() {
            return JsonConvert.SerializeObject(this,Formatting.Indented,Settings);
        }
    }


    /// <summary>
    /// Overrides the name saved in a json file for a class.
    /// </summary>
    public class ConfigName : Attribute {
        string _name = null;
        public ConfigName(string name) {
            _name = name;
        }

        public string GetName() {
            return _name;
        }
    }
}
