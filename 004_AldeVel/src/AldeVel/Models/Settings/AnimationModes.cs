/*
 * Two animation modes; Scrolling is zero and so the default.
 */
namespace AldeVel.Models.Settings {
    public enum AnimationModes {
        Scrolling = 0,
        Sequence = 1
    }
}
