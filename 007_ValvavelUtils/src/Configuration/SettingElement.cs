/*
 * Holds one name/value pair for a .NET configuration section. The pair is kept through the
 * ConfigurationElement indexer under the attributes "name", which is required, and "value". The
 * static constructor builds the property list once, and the Properties override returns it; this
 * tells the base class which attributes the element has. The class is marked Obsolete with error
 * set, so using it from non-obsolete code fails to compile.
 */
using System;
using System.Configuration;

namespace Valvavel.Utils.Configuration {
    /// <summary>
    /// Container for BasicConfigSection Key-Value pairs
    /// </summary>
    [Obsolete("Not used anymore",true)]
	public class SettingElement : ConfigurationElement {
		private static ConfigurationPropertyCollection s_properties;

		private static ConfigurationProperty s_propName =	new ConfigurationProperty("name", typeof(String), null, ConfigurationPropertyOptions.IsRequired);

		private static ConfigurationProperty s_propValue =	new ConfigurationProperty("value", typeof(String), null, ConfigurationPropertyOptions.None);

		static SettingElement() {
			s_properties = new ConfigurationPropertyCollection();
			s_properties.Add(s_propName);
			s_properties.Add(s_propValue);
		}
		/// <summary>
		/// The configuration system needs this parameterless constructor;
		/// SettingElementCollection.CreateNewElement calls it when reading elements.
		/// </summary>
		public SettingElement() { }

        /// <summary>
        /// Constructor which give the key-value pair
        /// </summary>
        /// <param name="name">Key</param>
        /// <param name="value">Value</param>
		public SettingElement(string name, string value) {
			Name = name;
			Value = value;
		}


		public string Name {
			get {
					return (string)base[s_propName];
				}
			set {
				base[s_propName] = value;
				}
			}

		public string Value {
			get {
                return (string)base[s_propValue];
				}
			set {
                base[s_propValue] = value;
				}
			}

		protected override ConfigurationPropertyCollection Properties {
			get {
				return s_properties;
			}
		}
	}
}
