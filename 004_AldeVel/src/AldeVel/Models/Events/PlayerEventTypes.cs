using System.ServiceModel;

namespace AldeVel.Models.Events
{
    /// <summary>
    /// Events a player can receive or report.
    /// </summary>
    public enum PlayerEventTypes
    {
        UpgradePlayer,
        StartPlayer,
        RestartPlayer,
        RestartComputer,
        ShutdownComputer,
        RegisterPlayer,
        UnRegisterPlayer,
        DisplayState,
        RebootDevice,
        RefreshBrowser
    }
}
