/*
 * Layer profile kinds with explicit numbers; Unknown is zero, the default.
 */
namespace AldeVel.Models {
    public enum LayerProfileTypes {
        Unknown = 0,
        Primary = 1,
        Rss = 2,
        None = 3,
        Background = 4,
        Dependent = 5,
        Overlay = 6,
        Text = 7
    }
}
