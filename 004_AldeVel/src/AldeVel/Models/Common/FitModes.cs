/*
 * Three fit modes with explicit numbers, zero to two, Meet being the default.
 */
namespace AldeVel.Models.Common {
    public enum FitModes {
        Meet = 0,
        Fill = 1,
        Crop = 2
    }
}
