/*
 * Holds the server base URL, the user name and password, and the connection timeout; the
 * constructor sets all four, and each stays settable afterwards.
 */
using System;
namespace Valvavel.Utils.Client {
    public class ValvavelClientSettings {
        public Uri UrlBase { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public ValvavelClientSettings(Uri urlBase, string username,string password,TimeSpan connectionTimeout) {
            UrlBase =urlBase;
            Username = username;
            Password = password;
            ConnectionTimeout = connectionTimeout;
        }

        public TimeSpan ConnectionTimeout { get; set; }
    }
}
