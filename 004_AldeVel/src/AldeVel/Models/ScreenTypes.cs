/*
 * Two screen kinds; STANDARD is zero, the default, PRO one.
 */
namespace AldeVel.Models {
    public enum ScreenTypes {
        STANDARD = 0,
        PRO = 1
    }
}
