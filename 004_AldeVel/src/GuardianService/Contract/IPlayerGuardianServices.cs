/*
 * WCF service contract that declares operation signatures only, with no behaviour here. All
 * operations except GetWatchGuardEvents and GetNodeAddress take the player identifier as their
 * first argument.
 */
using GuardianService.Contract.Entities.Events;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

namespace GuardianService.Contract
{
    [ServiceContract]
    public interface IPlayerGuardianServices
    {
        /// <summary>
        /// WCF needs a unique name for each operation, so this overload is exposed as
        /// RegisterPlayerWithSettings, while the three-argument overload keeps the name
        /// RegisterPlayer.
        /// </summary>
        [OperationContract(Name = "RegisterPlayerWithSettings")]
        void RegisterPlayer(string identifier, string username, int processId, string settings);
        [OperationContract]
        void RegisterPlayer(string identifier, string username, int processId);
        [OperationContract]
        bool IsRegistered(string identifier);
        [OperationContract]
        void UnRegisterPlayer(string identifier, bool keepWatchGuard);
        [OperationContract]
        void RestartPlayer(string identifier);
        [OperationContract]
        void RestartComputer(string identifier);
        [OperationContract]
        void ShutdownComputer(string identifier);
        [OperationContract]
        void KeepAlive(string identifier);
        [OperationContract]
        void UpdateSettings(string identifier, string settings);
        [OperationContract]
        void UpgradePlayer(string identifier, FileInfo newVersionMsi);
        [OperationContract]
        void RunElevated(string identifier, string fileName, string argument);
        [OperationContract]
        List<WatchGuardEventDTO> GetWatchGuardEvents();
        [OperationContract]
        void HideBlankScreen(string identifier);
        [OperationContract]
        void SetDisplayState(string identifier, bool on);
        [OperationContract]
        string GetNodeAddress();
    }
}
