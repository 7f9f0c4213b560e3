/*
 * Resource describing one plugin of a service: module name, active flag, plugin type, settings, a
 * settings template and its input data type.
 */
using Newtonsoft.Json;

using AldeVel.Models.Base;
using AldeVel.Models.Settings;

namespace AldeVel.Models
{
    public class ServicePlugin : Resource
    {
        public string ModuleName { get; set; }

        public bool IsActive { get; set; }

        public ServicePluginType PluginType { get; set; }

        public BaseSettings Settings { get; set; }

        public string SettingsTemplate { get; set; }

        public InputDataTypes DataType { get; set; }

        public ServicePlugin()
        {

        }

        /// <summary>
        /// Copies each argument into its property without checks; settings may be null.
        /// </summary>
        public ServicePlugin(int id, string name, string moduleName, bool isActive, ServicePluginType pluginType, BaseSettings settings, string settingsTemplate, InputDataTypes dataType)
        {
            Id = id;
            Name = name;
            ModuleName = moduleName;
            IsActive = isActive;
            PluginType = pluginType;
            Settings = settings;
            SettingsTemplate = settingsTemplate;
            DataType = dataType;
        }
    }
}
