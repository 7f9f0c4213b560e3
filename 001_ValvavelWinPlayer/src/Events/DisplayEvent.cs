namespace Valvavel.WinPlayer.Events
{
    public enum DisplayStatus
    {
        ON,
        OFF
    }

    /// <summary>
    /// Raised when the player turns its display on or off.
    /// </summary>
    public delegate void DisplayEvent(DisplayEventArg arg);

    public class DisplayEventArg
    {
        public DisplayEventArg(DisplayStatus status)
        {
            Status = status;
        }

        public DisplayStatus Status { get; set; }
    }
}
