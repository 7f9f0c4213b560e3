/*
 * Service plugin resource naming a module, with an active flag, plugin type, input data type, a
 * settings object and a separate settings template string.
 */
using AldeVel.Models.Base;
using AldeVel.Models.Settings;

namespace AldeVel.Models
{
    /// <summary>
    /// contracts/test
    /// </summary> 
    public class ServicePlugin : Resource
    {
        /// <summary>
        /// Class name that implements interface for e.g.
        /// </summary>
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
        /// Sets the inherited id and name, but Description is not set here.
        /// </summary>
        public ServicePlugin(int id, string name, string moduleName,
            bool isActive, ServicePluginType pluginType, BaseSettings settings, string settingsTemplate, InputDataTypes dataType)
        {
            this.Id = id;
            this.Name = name;
            this.ModuleName = moduleName;
            this.IsActive = isActive;
            this.PluginType = pluginType;
            this.Settings = settings;
            this.SettingsTemplate = settingsTemplate;
            this.DataType = dataType;
        }
    }
}
