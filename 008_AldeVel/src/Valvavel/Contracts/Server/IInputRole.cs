/*
 * An IRole that refreshes its data source list from a server connection and lists and updates its
 * service plugins as models.
 */
using System.Collections.Generic;
using AldeVel.Models;
using AldeVel.Models.Settings;

namespace Valvavel.Contracts.Server
{
    public interface IInputRole : IRole
    {
        void UpdateDataSourcesList(IServerConnection serverConnection, string Identifier);
        List<ServicePlugin> GetPluginsAsModel();
        bool UpdatePluginsSettings(BaseSettings serviceSettings, List<ServicePlugin> plugins);
    }
}
