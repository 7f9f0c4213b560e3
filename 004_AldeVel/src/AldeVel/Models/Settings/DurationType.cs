/*
 * Two duration kinds; Standard is zero, the default, Auto one.
 */
namespace AldeVel.Models.Settings {
    public enum DurationType {
        Standard = 0,
        Auto = 1
    }
}
