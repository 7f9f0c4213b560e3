namespace AldeVel.Models.Events
{
    /// <summary>
    /// UnknownEvent as 0 is what a default or unset field maps to.
    /// </summary>
    public enum DataSourceEventTypes
    {
        UnknownEvent = 0,
        DataSourceChanged = 1,
        SyncNow = 2,
    }

    public enum ServiceEventTypes
    {
        /// <summary>
        /// Zero is the default value, so an event whose type was never set reads as this dummy.
        /// </summary>
        UnknownEvent = 0,         // Dummy event
        PlayersChanged = 1,       // Identifiers [playerIdentifier1], [playerIdentifier2]
        ServiceChanged = 2,      // Identifier [unique service identifier]
        ServiceRestart = 3,      // Identifier [unique service identifier]
        ServiceUpgrade = 4,      // Identifier [unique service identifier]
        DataSourcesChanged = 5,     // Identifier [unique DataSource identifier]
        WorkListChanged = 6,
        UpdatePlayerPackage = 7,
    }



    /// <summary>
    /// Members are listed out of numeric order; the numbers, not the order, define each event.
    /// </summary>
    public enum PlayerEventTypes
    {
        PlaylistChanged  = 2,      // Identifier [playerIdentifier]
        PlayerChanged    = 1,      // Identifier [playerIdentifier]
        UnknownEvent     = 0,      // Unknown event
        PlayerUpgrade    = 3,      // Identifier [playerIdentifier]
        PlayerRestart    = 4,      // Identifier [playerIdentifier]
        ComputerRestart  = 5,      // Identifier [playerIdentifier]
        CreateScreenshot = 6,      // Identifier [playerIdentifier]
        ComputerShutdown = 7,      // Identifier [playerIdentifier]
        ComputerWakeOnLan= 8,      // Identifier [playerIdentifier]
        TriggerChanged   = 9,      // Identifier [playerIdentifier]
        PlaylistReady    = 10,      // Identifier [playerIdentifier]   
        ScreenshotCreated = 11,      // Identifier [playerIdentifier] 

        /// <summary>
        /// These two events carry no identifier or event data.
        /// </summary>
        Offline = 12,      // Dose not use event data
        Online = 13,      // Dose not use event data

        PlayerCommand = 14,       // Dose not use event data

        ClearPlaylistCache = 15,

        /// <summary>
        /// The identifier is a screen, not a player, and the screen is sent as JSON in the event
        /// data; the ready event returns the playlist as JSON.
        /// </summary>
        PreviewPlaylistRequest = 16,   // Identifier [screenIdentifier]     EventData < screenJson >
        PreviewPlaylistReady = 17,     // Identifier [screenIdentifier]     EventData < playlit.ToJson() >
    }



}
