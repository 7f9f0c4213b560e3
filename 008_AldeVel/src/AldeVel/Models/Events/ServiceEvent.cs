/*
 * Entity pairing a service event type with an identifier string; the parameterless constructor
 * leaves both at their defaults.
 */
using AldeVel.Models.Base;

namespace AldeVel.Models.Events
{
    public class ServiceEvent : Entity
    {
        public ServiceEvent()
        {
        }

        public ServiceEvent(ServiceEventTypes eventType, string identifier)
        {
            EventType = eventType;
            Identifier = identifier;
        }

        public ServiceEventTypes EventType { get; set; }
        public string Identifier { get; set; }
    }
}
