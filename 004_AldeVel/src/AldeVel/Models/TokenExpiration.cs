/*
 * Token expiration kinds; Sliding is zero and so the default.
 */
namespace AldeVel.Models {
    public enum TokenExpiration {
        Sliding = 0,
        Absolute = 1
    }
}
