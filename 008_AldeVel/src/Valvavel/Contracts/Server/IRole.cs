/*
 * Declares the members every server role shares: init, start over a list of server connections,
 * stop, promotion to primary, settings updates and a ServiceRole model.
 */
using AldeVel.Models;
using AldeVel.Models.Settings;
using System.Collections.Generic;


namespace Valvavel.Contracts.Server
{
    public interface IRole
    {
        string GetName();
        void InitRole();
        void Start(List<IServerConnection> serverConnections);
        void Stop();
        ServiceRole ToModel();
        bool IsActive { get; }
        void PromoteToPrimary();
        bool UpdateSettings(BaseSettings serviceSettings, ServiceRole role);
    }
}
