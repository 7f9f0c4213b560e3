/*
 * Input role contract on top of IRole that refreshes the data source list for a server connection
 * and reads or updates plugin settings.
 */
using AldeVel.Models;
using AldeVel.Models.Settings;
using System.Collections.Generic;

namespace Valvavel.Contracts.Server {
    public interface IInputRole : IRole {
        void UpdateDataSourcesList(IServerConnection serverConnection, string Identifier);
        List<ServicePlugin> GetPluginsAsModel();
        bool UpdatePluginsSettings(BaseSettings serviceSettings, List<ServicePlugin> plugins);
    }
}
