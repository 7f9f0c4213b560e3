/*
 * Output role contract on top of IRole: it refreshes player lists and player packages per server
 * connection, looks players up by identifier, reads or updates plugin settings, and handles player
 * events.
 */
using AldeVel.Models;
using AldeVel.Models.Events;
using AldeVel.Models.Settings;
using System.Collections.Generic;

namespace Valvavel.Contracts.Server {
    public interface IOutputRole : IRole {
        void UpdatePlayerList(IServerConnection serverConnection, string Identifier);
        void UpdatePlayerPackage(IServerConnection serverConnection, string Identifier);
        IPlayer GetPlayer(string identifier);
        List<ServicePlugin> GetPluginsAsModel();
        bool UpdatePluginsSettings(BaseSettings serviceSettings, List<ServicePlugin> plugins);
        void HandleEvent(PlayerEvent playerEvent);
    }
}
