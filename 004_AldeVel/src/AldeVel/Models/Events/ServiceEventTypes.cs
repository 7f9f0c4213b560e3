/*
 * Service event kinds with implicit numbers; UnknownEvent is zero, so reordering members changes
 * every stored value after the move.
 */
namespace AldeVel.Models.Events {
    public enum ServiceEventTypes {
        UnknownEvent,
        PlayersChanged,
        ServiceChanged,
        ServiceRestart,
        ServiceUpgrade,
        DataSourcesChanged,
        WorkListChanged,
        UpdatePlayerPackage,
        TurnOffServerStatus,
        TurnOnServerStatus
    }
}
