/*
 * Entity recording a player event type, an identifier and a message.
 */
using AldeVel.Models.Base;

namespace AldeVel.Models.Events
{
    public class PlayerEvent : Entity
    {
        public PlayerEvent() { }

        public PlayerEvent(PlayerEventTypes EventType, string Identifier)
        {
            this.EventType = EventType;
            this.Identifier = Identifier;
        }
        public PlayerEventTypes EventType { get; set; }
        public string Identifier { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Joins the identifier, the enum name of the event type and the message with '#'. For
        /// example, Identifier "p1" and Message "x" give "p1#&lt;type name&gt;#x"; a null Message
        /// leaves the string ending in '#'.
        /// </summary>
        public string GetEventIdentifier()
        {
            return Identifier + "#" + EventType + "#" + Message;
        }
    }
}
