/*
 * Two merge kinds; Shuffle is zero and so the default.
 */
namespace AldeVel.Models.Settings {
    public enum MergeType {
        Shuffle = 0,
        Standard = 1
    }
}
