/*
 * Pairs a data-source event kind with the identifier it concerns. The constructor parameters share
 * the property names, so this. tells them apart.
 */
using AldeVel.Models.Base;
using System.Runtime;
using System.ServiceModel;
using System.ServiceModel.Syndication;

namespace AldeVel.Models.Events
{
    public class DataSourceEvent : Entity
    {
        public DataSourceEventTypes EventType { get; set; }
        public string Identifier { get; set; }

        public DataSourceEvent(){}
        public DataSourceEvent(DataSourceEventTypes EventType, string Identifier)
        {
            this.EventType = EventType;
            this.Identifier = Identifier;
        }
    }
}
