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
        StopExplorer,
        // The names GuardianCore sends: each is the older event it stands for, so WatchGuard gets
        // the same value either way.
        STATUS = HideBlankScreen,
        START = StartPlayer,
        STOP = StopWatchGuard,
        PLAYER_RESTART = ShowBlankScreen,
        SHOW_TASKBAR = ShowTaskbar,
        HIDE_TASKBAR = HideTaskbar,
        EXPLORER_START = StartExplorer,
        EXPLORER_STOP = StopExplorer
    }
}
