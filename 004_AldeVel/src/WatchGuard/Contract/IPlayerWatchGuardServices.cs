/*
 * Declares a WCF contract that starts a player by identifier, stops one by process id, toggles a
 * blank screen and stops the watch guard.
 */
using System.ServiceModel;

namespace WatchGuard.Contract
{
    [ServiceContract]
    public interface IPlayerWatchGuardServices
    {
        [OperationContract]
        void StartPlayer(string identifer);
        [OperationContract]
        void StopPlayer(int processId);
        [OperationContract]
        void ShowBlankScreen();
        [OperationContract]
        void HideBlankScreen();
        [OperationContract]
        void StopWatchGuard();
    }
}
