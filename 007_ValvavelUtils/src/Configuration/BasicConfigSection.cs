using System;
using System.Configuration;
using System.Reflection;

namespace Valvavel.Utils.Configuration {
	/// <summary>
    /// Basic Configuration Section Class
    /// 
    /// Basic Configuration section to hold Key Value pairs. The name if the configuration section was defined
    /// as a constructor. The Key Values pairs are defined inside the Configuration section in the app.config as
    /// <setting name="node name" value="value">
    /// </value>
    /// </summary>
	[Obsolete("Not used anymore",true)]
	public abstract class ConfigBaseSection : ConfigurationSection {
		private static ConfigurationPropertyCollection s_properties;

		/// <summary>
		/// An empty name together with IsDefaultCollection lets the setting elements sit directly
		/// inside the section.
		/// </summary>
		private static ConfigurationProperty s_propArticles =  new ConfigurationProperty("", typeof(SettingElementCollection), null, ConfigurationPropertyOptions.IsDefaultCollection | ConfigurationPropertyOptions.IsRequired);

		static ConfigBaseSection() {
			s_properties = new ConfigurationPropertyCollection();
			s_properties.Add(s_propArticles);
		}

		public SettingElementCollection Settings {
			get {
				return (SettingElementCollection)base[s_propArticles];
			}
		}
		protected override ConfigurationPropertyCollection Properties {
			get {
				return s_properties;
			}
		}

		public abstract string SectionName
		{
            get;
		}

        /// <summary>
        /// Get a configuration value and if the configuration value does not exist add it using the default value
        /// </summary>
        /// <param name="name">Name of the configuration value</param>
        /// <param name="defaultValue">Default value for the configuration value</param>
        /// <returns>Returns the current value of the configurtion or default if it did not already exist</returns>
		public string GetValue(string name, string defaultValue) {
            if (Settings[name] == null)
                Settings.Add(new SettingElement(name, defaultValue));

			return Settings[name].Value;
		}

        /// <summary>
        /// Gets a configuration value
        /// </summary>
        /// <param name="name">Name of configuration value</param>
        /// <returns>Current value or "" if it does not exist</returns>
        public string GetValue(string name) {
			// Reading a missing key through this overload stores an empty string under that key.
			return GetValue(name, "");
		}

        /// <summary>
		/// Sets or Adds a configuration value
        /// </summary>
        /// <param name="name">Name of the configuration value</param>
        /// <param name="newValue">New value</param>
		public void SetValue(string name, string newValue) {
			if (Settings[name] != null)
				Settings[name].Value = newValue;
			else
				Settings.Add(new SettingElement(name, newValue));
		}

        /// <summary>
        /// Checks if Configuration value exists
        /// </summary>
        /// <param name="name">Name of configuration value</param>
        /// <returns>True is the value exists otherwise false</returns>
		public bool HasValue(string name) {
			return Settings[name] != null;
		}

        /// <summary>
        /// Saves all the properties of this class
        /// </summary>
		public void SaveAll() {
			PropertyInfo[] properties = this.GetType().GetProperties();
			foreach (PropertyInfo info in properties) {
				try {
					info.GetValue(this, null);
				}
				catch {
				}
			}
		}
	}

    /// <summary>
    /// Basic Section implementation of the Configuration Section
    /// </summary>
    [Obsolete("Not used anymore",true)]
	public class BasicConfigSection : ConfigBaseSection {
		private string sectionName = "BasicSection";

        /// <summary>
        /// Constructor which sets the name of the Configuration Section
        /// </summary>
        /// <param name="name">Name of Configuration Section</param>
		public BasicConfigSection(string name) {
			// The name passed here is what SectionName returns.
			sectionName = name;
		}

		private BasicConfigSection() {
		}

        /// <summary>
        /// Accessor for Configuration Section Values
        /// </summary>
        /// <param name="name">Name of Configuration Value</param>
        /// <returns></returns>
		public string this[string name] {
			get {
				return GetValue(name);
				}
			set {
				SetValue(name, value);
				}
			}

		public override string SectionName {
			get {
				return sectionName;
			}
		}
	}
}
