namespace Valvavel.WinPlayer.Events
{
    /// <summary>
    /// Raised when an inactivity trigger is activated or reset.
    /// </summary>
    public delegate void TriggerCallBackEvent(TriggerCallBackEventArg arg);

    public class TriggerCallBackEventArg
    {
        public TriggerCallBackEventArg(string triggerName, bool active)
        {
            TriggerName = triggerName;
            Active = active;
        }

        public string TriggerName { get; set; }
        public bool Active { get; set; }
    }
}
