namespace AldeVel.Models.Events {
    public enum PlayerEventTypes {
        PlaylistChanged = 2,
        PlayerChanged = 1,
        UnknownEvent = 0,
        PlayerUpgrade = 3,
        PlayerRestart,
        ComputerRestart,
        CreateScreenshot,
        ComputerShutdown,
        ComputerWakeOnLan,
        TriggerChanged,
        PlaylistReady,
        ScreenshotCreated,
        Offline,
        Online,
        PlayerCommand,
        ClearPlaylistCache,
        PreviewPlaylistRequest,
        PreviewPlaylistReady,
        ReleaseRateLimit,
        CollectMediaStatistics
    }
}
