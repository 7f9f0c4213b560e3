/*
 * Player event: a kind, a target identifier and a message.
 */
using AldeVel.Models.Base;
using System.Runtime;
using System.ServiceModel;
using System.ServiceModel.Syndication;

namespace AldeVel.Models.Events
{
    public class PlayerEvent : Entity
    {
        public PlayerEventTypes EventType { get; set; }
        public string Identifier { get; set; }
        public string Message { get; set; }

        public PlayerEvent() { }

        public PlayerEvent(PlayerEventTypes EventType, string Identifier)
        {
            this.EventType = EventType;
            this.Identifier = Identifier;
        }

        /// <summary>
        /// Joins the parts as Identifier#Kind#Message, with null parts becoming empty: "p1", Online
        /// and a null message give "p1#Online#". Kinds that share a value can print the same name.
        /// </summary>
        public string GetEventIdentifier()
        {
            return Identifier + "#" + EventType.ToString() + "#" + Message;
        }
    }
}
