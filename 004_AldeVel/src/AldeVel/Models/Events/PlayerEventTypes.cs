/*
 * Player command and status kinds; the first ten take the values 0 to 9 implicitly.
 */
using System.ServiceModel;

namespace AldeVel.Models.Events
{
    public enum PlayerEventTypes
    {
        UpgradePlayer,
        StartPlayer,
        RestartPlayer,
        RestartComputer,
        ShutdownComputer,
        RegisterPlayer,
        UnRegisterPlayer,
        DisplayState,
        RebootDevice,
        RefreshBrowser,
        /// <summary>
        /// The explicit values 0 to 9 repeat earlier ones: PlaylistChanged equals RestartPlayer
        /// (2), PlayerChanged equals StartPlayer (1), UnknownEvent equals UpgradePlayer (0), and so
        /// on up to TriggerChanged, which equals RefreshBrowser (9). Only the values 10 to 19 are
        /// unique.
        /// </summary>
        PlaylistChanged = 2,
        PlayerChanged = 1,
        UnknownEvent = 0,
        PlayerUpgrade = 3,
        PlayerRestart = 4,
        ComputerRestart = 5,
        CreateScreenshot = 6,
        ComputerShutdown = 7,
        ComputerWakeOnLan = 8,
        TriggerChanged = 9,
        PlaylistReady = 10,
        ScreenshotCreated = 11,
        Offline = 12,
        Online = 13,
        PlayerCommand = 14,
        ClearPlaylistCache = 15,
        PreviewPlaylistRequest = 16,
        PreviewPlaylistReady = 17,
        ReleaseRateLimit = 18,
        CollectMediaStatistics = 19
    }
}
