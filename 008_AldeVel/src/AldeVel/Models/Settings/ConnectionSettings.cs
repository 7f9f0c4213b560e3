/*
 * Holds database connection settings keyed by Id: Firebird and SQL logins, database and server
 * names, flags for an embedded database and Windows authentication, and a type string.
 */
using System.ComponentModel.DataAnnotations;

namespace AldeVel.Models.Settings
{
    public class ConnectionSettings
    {
        public ConnectionSettings()
        {
        }

        [Key]
        public int Id { get; set; }
        public string firebirdUsername { get; set; }
        public string firebirdPassword { get; set; }
        public string sqlUsername { get; set; }
        public string sqlPassword { get; set; }
        public string databaseName { get; set; }
        public string databaseServerName { get; set; }
        public bool useEmbeddedDatabase { get; set; }
        public bool useWindowsAuthentication { get; set; }
        public string type { get; set; }
    }
}
