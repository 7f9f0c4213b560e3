/*
 * Read-write database settings: type, credentials, two engine-specific connection strings, and
 * flags for embedding, Windows authentication and startup upgrade.
 */
namespace Valvavel.Contracts.Server {
    public interface IDatabaseSettings {
        bool EmbeddedDatabase { get; set; }
        string DatabaseType { get; set; }
        string Username { get; set; }
        string Password { get; set; }
        string FirebirdConnectionString { get; set; }
        string MsSql2008ConnectionString { get; set; }
        bool UpgradeDatabaseAtStartup { get; set; }
        bool UseWindowsAuthentication { get; set; }
    }
}
