/*
 * Entity pairing a data-source event type with an identifier string.
 */
using AldeVel.Models.Base;

namespace AldeVel.Models.Events
{
    public class DataSourceEvent : Entity
    {
        public DataSourceEvent() { }

        /// <summary>
        /// The parameters share the properties' names, so the this prefix is what makes each
        /// assignment target the property.
        /// </summary>
        public DataSourceEvent(DataSourceEventTypes EventType, string Identifier)
        {
            this.EventType = EventType;
            this.Identifier = Identifier;
        }
        public DataSourceEventTypes EventType { get; set; }
        public string Identifier { get; set; }
    }
}
