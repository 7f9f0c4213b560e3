/*
 * Notice that a service object changed, giving a ServiceEventTypes kind and an identifier. The
 * parameterless constructor leaves kind 0 (SiteChanged) and a null identifier.
 */
using AldeVel.Models.Base;
using AldeVel.Models.Common;
using AldeVel.Models.Settings;
using System.ServiceModel;

namespace AldeVel.Models.Events
{
    public class ServiceEvent : Entity
    {
        public ServiceEventTypes EventType { get; set; }
        public string Identifier { get; set; }

        public ServiceEvent() {}

        public ServiceEvent( ServiceEventTypes eventType, string identifier )
        {
            EventType = eventType;
            Identifier = identifier;
        }
    }
}
