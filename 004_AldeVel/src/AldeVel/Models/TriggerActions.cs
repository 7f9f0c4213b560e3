/*
 * Trigger actions numbered zero to six; None is the default.
 */
namespace AldeVel.Models {
    public enum TriggerActions {
        None = 0,
        Show = 1,
        Hide = 2,
        Script = 3,
        Activate = 4,
        Inactivate = 5,
        Toggle = 6
    }
}
