using AldeVel.Models.Settings;

namespace Valvavel.Utils.Configuration {
    /// <summary>
    /// Typed access to the "ServerConnection" category of the shared settings store; every getter
    /// supplies a default and a type tag.
    /// </summary>
    public class ServerConnectionSettings : TypedSettings {

        public ServerConnectionSettings() { }

        public string CategoryName {
            get {
                return "ServerConnection";
            }
        }


        public string Host {
            get {
                string dd = "localhost";
                return Settings.GetValue("Host", CategoryName, dd.ToString());
            }
            set {
                Settings.SetValue("Host", value.ToString(), CategoryName, "string");
            }
        }

        public string Protocol {
            get {
                string dd = "http";
                return Settings.GetValue("Protocol", CategoryName, dd.ToString());
            }
            set {
                Settings.SetValue("Protocol", value.ToString(), CategoryName, "string");
            }
        }

        public int Port {
            get {
                int dd = 80;
                // The value is parsed with int.Parse, so a stored value that is not a number
                // throws here.
                return int.Parse(Settings.GetValue("Port", CategoryName, dd.ToString(),"int"));
            }
            set {
                Settings.SetValue("Port", value.ToString(), CategoryName, "int");
            }
        }

        public string UserName {
            get {
                string dd = "";
                return Settings.GetValue("UserName", CategoryName, dd.ToString());
            }
            set {
                Settings.SetValue("UserName", value.ToString(), CategoryName, "string");
            }
        }

        public string Password {
            get {
                string dd = "ValvaVel";
                return Settings.GetValue("Password", CategoryName, dd.ToString(),"password");
            }
            set {
                Settings.SetValue("Password", value.ToString(), CategoryName, "password");
            }
        }
        
        public bool UseCustomProxy {
            get {
                bool dd = false;
                // bool.Parse accepts only "True" or "False" in any case; any other stored text
                // throws.
                return bool.Parse(Settings.GetValue("UseCustomProxy", CategoryName, dd.ToString(), "bool"));
            }
            set {
                Settings.SetValue("UseCustomProxy", value.ToString(), CategoryName,"bool");
            }
        }

        public string ProxyAddress {
            get {
                string dd = "";
                return Settings.GetValue("ProxyAddress", CategoryName, dd.ToString());
            }
            set {
                Settings.SetValue("ProxyAddress", value.ToString(), CategoryName, "string");
            }
        }

        public string ProxyUserName {
            get {
                string dd = "";
                return Settings.GetValue("ProxyUserName", CategoryName, dd.ToString());
            }
            set {
                Settings.SetValue("ProxyUserName", value.ToString(), CategoryName, "string");
            }
        }

        public string ProxyPassword {
            get {
                string dd = "";
                return Settings.GetValue("ProxyPassword", CategoryName, dd.ToString(),"password");
            }
            set {
                // This setter stores the type tag "password", the same tag the getter reads with.
                Settings.SetValue("ProxyPassword", value.ToString(),  CategoryName, "password");
            }
        }

        public bool ProxyBypassOnLocal {
            get {
                bool dd = false;
                return bool.Parse(Settings.GetValue("ProxyBypassOnLocal", CategoryName, dd.ToString(),  "bool"));
            }
            set {
                Settings.SetValue("ProxyBypassOnLocal", value.ToString(), CategoryName, "bool");
            }
        }
    }

}
