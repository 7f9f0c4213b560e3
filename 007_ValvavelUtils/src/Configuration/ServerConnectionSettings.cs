using AldeVel.Models.Settings;

namespace Valvavel.Utils.Configuration {
    /// <summary>
    /// Exposes the server connection and proxy options as typed properties over the Settings store
    /// inherited from TypedSettings. Every key sits under the one category "ServerConnection". Each
    /// getter passes its key, that category and a fallback string to Settings.GetValue, and some
    /// also pass a type tag. Each setter writes value.ToString() with a tag of "string", "int",
    /// "bool" or "password". Int and bool properties parse the stored text on every read. So a
    /// stored Port that isn't an integer, or a flag that isn't "True" or "False" in any letter
    /// case, throws FormatException from the getter.
    /// </summary>
    public class ServerConnectionSettings : TypedSettings {

        public ServerConnectionSettings() { }

        /// <summary>
        /// This single name groups all of these keys, so renaming it cuts the properties off from
        /// values that are already stored.
        /// </summary>
        public string CategoryName {
            get {
                return "ServerConnection";
            }
        }


        public string Host {
            get {
                return Settings.GetValue("Host", CategoryName, "localhost");
            }
            set {
                // Setters call ToString() on the incoming value, so assigning null to a string
                // property throws NullReferenceException.
                Settings.SetValue("Host", value.ToString(), CategoryName, "string");
            }
        }

        public string Protocol {
            get {
                return Settings.GetValue("Protocol", CategoryName, "http");
            }
            set {
                Settings.SetValue("Protocol", value.ToString(), CategoryName, "string");
            }
        }

        public int Port {
            get {
                // The value round-trips as text. Setting 8080 stores "8080", and the next read
                // parses it back to 8080.
                return int.Parse(Settings.GetValue("Port", CategoryName, "80","int"));
            }
            set {
                Settings.SetValue("Port", value.ToString(), CategoryName, "int");
            }
        }

        public string UserName {
            get {
                return Settings.GetValue("UserName", CategoryName, "");
            }
            set {
                Settings.SetValue("UserName", value.ToString(), CategoryName, "string");
            }
        }

        public string Password {
            get {
                // Both the read and the write use the type tag "password", so the store gets the
                // same tag in both directions.
                return Settings.GetValue("Password", CategoryName, "ValvaVel","password");
            }
            set {
                Settings.SetValue("Password", value.ToString(), CategoryName, "password");
            }
        }
        
        public bool UseCustomProxy {
            get {
                // bool.ToString() writes "True" or "False", and bool.Parse reads those back, so
                // values set through this property always parse.
                return bool.Parse(Settings.GetValue("UseCustomProxy", CategoryName, "False", "bool"));
            }
            set {
                Settings.SetValue("UseCustomProxy", value.ToString(), CategoryName,"bool");
            }
        }

        public string ProxyAddress {
            get {
                return Settings.GetValue("ProxyAddress", CategoryName, "");
            }
            set {
                Settings.SetValue("ProxyAddress", value.ToString(), CategoryName, "string");
            }
        }

        public string ProxyUserName {
            get {
                return Settings.GetValue("ProxyUserName", CategoryName, "");
            }
            set {
                Settings.SetValue("ProxyUserName", value.ToString(), CategoryName, "string");
            }
        }

        public string ProxyPassword {
            get {
                return Settings.GetValue("ProxyPassword", CategoryName, "","password");
            }
            set {
                // This setter stores the type tag "password", the same tag the getter reads with.
                Settings.SetValue("ProxyPassword", value.ToString(),  CategoryName, "password");
            }
        }

        public bool ProxyBypassOnLocal {
            get {
                return bool.Parse(Settings.GetValue("ProxyBypassOnLocal", CategoryName, "False",  "bool"));
            }
            set {
                Settings.SetValue("ProxyBypassOnLocal", value.ToString(), CategoryName, "bool");
            }
        }
    }

}
