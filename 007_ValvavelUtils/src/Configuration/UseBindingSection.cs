using System;

namespace Valvavel.Utils.Configuration {
	/// <summary>
	/// Define what to use as the binding names for the Valvavel Services
	/// </summary>
	[Obsolete("Not used anymore",true)]
	public class UseBindingSection : ConfigBaseSection {

		public UseBindingSection() {
		}

        #region File
		/// <summary>
		/// Every getter stores its default binding name when the key is missing.
		/// </summary>
		public string FileBinding {
			  get {
                  return GetValue("FileBinding", "SS7FileEndpointConf");
			  }
			  set {
				  SetValue("FileBinding", value);
			  }
		  }
        #endregion

        #region Core Service
        /// <summary>
        /// Binding name to use for the Valvavel Core Service
        /// </summary>
		public string CoreServiceBinding {
			get {
                return GetValue("CoreServiceBinding", "SS7CoreEndpointConf");
			}
			set {
				SetValue("CoreServiceBinding", value);
			}
		}
        #endregion
        #region Player
        /// <summary>
        /// Binding name to use for Valvavel Player
        /// </summary>
		public string PlayerBinding {
			get {
				return GetValue("PlayerBinding", "SS7PlayerEndpointConf");
			}
			set {
				SetValue("PlayerBinding", value);
			}
		}
        #endregion
        #region Publisher Service
        /// <summary>
        /// Binding name to use for Valvavel Publisher Service
        /// </summary>
		public string PublisherBinding {
			get {
				// This default is the same name as the player binding.
				return GetValue("PublisherBinding", "SS7PlayerEndpointConf");
			}
			set {
				SetValue("PublisherBinding", value);
			}
		}
		public string PublisherAdminBinding {
			get {
				// This default is also the same name as the player binding.
				return GetValue("PublisherAdminBinding", "SS7PlayerEndpointConf");
			}
			set {
                SetValue("PublisherAdminBinding", value);
			}
        }
        #endregion
        #region Automation Service
        /// <summary>
        /// Binding name to use for Valvavel Automation Service
        /// </summary>
        public string AutomationBinding {
			get {
				return GetValue("AutomationBinding", "SS7AutomationEndpointConf");
			}
			set {
				SetValue("AutomationBinding", value);
			}
		}
        #endregion
        #region Status Service
        /// <summary>
        /// Binding name to use for Valvavel Status Service
        /// </summary>
		public string StatusBinding {
			get {
				return GetValue("StatusBinding", "SS7StatusEndpointConf");
			}
			set {
				SetValue("StatusBinding", value);
			}
		}
        #endregion
        #region Media Server Service
        /// <summary>
        /// Binding name to use for Valvavel Media Server Service
        /// </summary>
        public string MediaServerBinding {
            get {
                return GetValue("MediaServerBinding", "SS7MediaServerEndpointConf");
            }
            set {
                SetValue("MediaServerBinding", value);
            }
        }
        #endregion

		public override string SectionName {
			get {
				// The section name is always the class name, so the section in app.config must use
				// that name.
				return typeof(UseBindingSection).Name;
			}
		}
		}

	}
