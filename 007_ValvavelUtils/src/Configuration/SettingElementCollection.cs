using System;
using System.Configuration;

namespace Valvavel.Utils.Configuration {
    /// <summary>
    /// SettingElement Collection Container for SettingElements
    /// </summary>
    [Obsolete("Not used anymore",true)]
    public class SettingElementCollection : ConfigurationElementCollection {
        /// <summary>
        /// Constructor for the SettingElementCollection
        /// </summary>
		public SettingElementCollection() {
		}

		/// <summary>
		/// A BasicMap collection lists the elements directly as "setting" tags with no
		/// add/remove/clear tags.
		/// </summary>
		public override ConfigurationElementCollectionType CollectionType {
			get {
				return ConfigurationElementCollectionType.BasicMap;
			}
		}

		protected override string ElementName {
			get {
				return "setting";
			}
		}

		protected override ConfigurationPropertyCollection Properties {
			get {
				return new ConfigurationPropertyCollection();
			}
		}

		/// <summary>
		/// Accesor for Setting Elements
		/// </summary>
		/// <param name="index">Integer index of Setting Element</param>
		public SettingElement this[int index] {
			get {
				return (SettingElement)BaseGet(index);
			}
			// Replaces the element at the index, or inserts it when that slot is empty.
			set {
				if (BaseGet(index) != null) {
					BaseRemoveAt(index);
                }
				BaseAdd(index, value);
			}
		}

		/// <summary>
		/// Accesor for Setting Elements
		/// </summary>
		/// <param name="name">string name of Setting Element</param>
		new public SettingElement this[string name] {
			get {
				return (SettingElement)BaseGet(name);
			}
		}

        /// <summary>
        /// Adds a SettingElement to the collection
        /// </summary>
        /// <param name="item">A Setting Element</param>
		public void Add(SettingElement item) {
			BaseAdd(item);
		}

        /// <summary>
        /// Removes a SettingElement from the collection
        /// </summary>
        /// <param name="item">Setting Element to be removed</param>
		public void Remove(SettingElement item) {
			BaseRemove(item);
        }

        /// <summary>
        /// Removes a SettingElement at a given repective index from the collection
        /// </summary>
        /// <param name="index">Index of the SettingElement to remove</param>
		public void RemoveAt(int index) {
			BaseRemoveAt(index);
		}

		protected override ConfigurationElement CreateNewElement() {
			return new SettingElement();
		}

		/// <summary>
		/// Elements are keyed by name, so two elements with the same name share one key.
		/// </summary>
		protected override object GetElementKey(ConfigurationElement element) {
			return ((SettingElement)element).Name;
		}
	}
}
