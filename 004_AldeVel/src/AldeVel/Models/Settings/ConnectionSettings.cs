/*
 * Database connection choices: usernames and passwords for two database kinds, the database and
 * server names, and flags for an embedded database and Windows authentication. With default
 * Newtonsoft settings, these lower-case names become the JSON keys unchanged.
 */
using Newtonsoft.Json;
using System;
using System.ServiceModel;

namespace AldeVel.Models.Settings
{
    public class ConnectionSettings
    {
        public ConnectionSettings() { }
        public int Id { get; set; }
        public string firebirdUsername { get; set; }
        public string firebirdPassword { get; set; }
        public string sqlUsername { get; set; }
        public string sqlPassword { get; set; }
        public string databaseName { get; set; }
        public string databaseServerName { get; set; }
        public Boolean useEmbeddedDatabase { get; set; }
        public Boolean useWindowsAuthentication { get; set; }
        public string type { get; set; }
    }
}
