/*
 * Media booking module kinds numbered from one, so the default zero matches no named member.
 */
namespace AldeVel.Models {
    public enum MediaBookingModules {
        LOCAL_FILE = 1,
        URL = 2,
        MEDIA_LIBRARY = 3,
        RSS = 4,
        PLAYER_UPGRADE = 5,
        VIDEO_STREAM = 6,
        SERVICE_UPGRADE = 7,
        SCREENSHOT = 8,
        IMPORT = 9,
        LOCAL_CONVERTED_FILE = 10
    }
}
