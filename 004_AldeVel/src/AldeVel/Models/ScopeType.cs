/*
 * Two scope kinds; Identity is zero and thus the default.
 */
namespace AldeVel.Models {
    public enum ScopeType {
        Identity = 0,
        Resource = 1
    }
}
