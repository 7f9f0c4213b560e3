using System.Security.Cryptography;
using System.ServiceModel;

namespace GuardianService.Contract.Entities.Events
{
    /// <summary>
    /// Events the supervisor reports back to the player through GetWatchGuardEvents. UnknownEvent
    /// is the default value 0.
    /// </summary>
    public enum WatchGuardEventTypes
    {
        UnknownEvent,
        ShowBlankScreen,
        HideBlankScreen,
        StartPlayer,
        StopPlayer,
        StopWatchGuard,
        HideTaskbar,
        ShowTaskbar,
        StartExplorer,
        StopExplorer
    }
}
