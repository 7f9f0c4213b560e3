/*
 * An IRole for players: it refreshes the player list and player package from a server connection,
 * finds a player by identifier, lists and updates plugin settings as IInputRole does, and handles
 * PlayerEvent objects.
 */
using System.Collections.Generic;
using AldeVel.Models;
using AldeVel.Models.Events;
using AldeVel.Models.Settings;

namespace Valvavel.Contracts.Server
{
    public interface IOutputRole : IRole
    {
        void UpdatePlayerList(IServerConnection serverConnection, string Identifier);
        void UpdatePlayerPackage(IServerConnection serverConnection, string Identifier);
        IPlayer GetPlayer(string identifier);
        List<ServicePlugin> GetPluginsAsModel();
        bool UpdatePluginsSettings(BaseSettings serviceSettings, List<ServicePlugin> plugins);
        void HandleEvent(PlayerEvent playerEvent);
    }
}
