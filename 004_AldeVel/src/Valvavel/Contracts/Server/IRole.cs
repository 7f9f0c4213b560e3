/*
 * Base contract extended by the input, output and conversion roles: lifecycle calls, conversion to
 * a ServiceRole model, an activity flag, promotion to primary and settings updates.
 */
using AldeVel.Models;
using AldeVel.Models.Settings;
using System.Collections.Generic;

namespace Valvavel.Contracts.Server {
    public interface IRole {
        string GetName();
        void InitRole();
        void Start(List<IServerConnection> serverConnections);
        void Stop();
        ServiceRole ToModel();
        bool IsActive { get; }
        void PromoteRoleToPrimary();
        bool UpdateSettings(BaseSettings serviceSettings, ServiceRole role);
    }
}
