/*
 * Three login modes with explicit numbers from zero to two.
 */
namespace AldeVel.Models {
    public enum LoginMode {
        AD_SSI = 0,
        AD_Authenticate = 1,
        Standard = 2
    }
}
