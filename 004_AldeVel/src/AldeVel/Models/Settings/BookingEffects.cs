/*
 * Booking effects numbered zero to five; None is the default.
 */
namespace AldeVel.Models.Settings {
    public enum BookingEffects {
        None = 0,
        Clip = 1,
        Fade = 2,
        Pan = 3,
        PanZoomIn = 4,
        PanZoomOut = 5
    }
}
