/*
 * Token usage kinds; ReUse is zero, so reuse is the default.
 */
namespace AldeVel.Models {
    public enum TokenUsage {
        ReUse = 0,
        OneTimeOnly = 1
    }
}
