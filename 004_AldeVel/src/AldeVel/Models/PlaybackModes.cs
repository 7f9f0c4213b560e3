/*
 * Playback modes numbered zero to two, with Auto as the default.
 */
namespace AldeVel.Models {
    public enum PlaybackModes {
        Auto = 0,
        Live = 1,
        Snapshots = 2
    }
}
