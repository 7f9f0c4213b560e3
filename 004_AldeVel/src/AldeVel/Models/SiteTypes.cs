/*
 * Two site kinds; Normal is zero, the default, Root one.
 */
namespace AldeVel.Models {
    public enum SiteTypes {
        Normal = 0,
        Root = 1
    }
}
