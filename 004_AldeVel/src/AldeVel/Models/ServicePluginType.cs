/*
 * Plugin kinds: Output is zero, the default, Input is one.
 */
namespace AldeVel.Models {
    public enum ServicePluginType {
        Output = 0,
        Input = 1
    }
}
