/*
 * User kinds with explicit numbers; four is skipped, SystemAccount is five.
 */
namespace AldeVel.Models {
    public enum UserTypes {
        Player = 0,
        Normal = 1,
        Admin = 2,
        SiteAdmin = 3,
        SystemAccount = 5
    }
}
