/*
 * Declares a data source with two identifiers, a last-seen time, Start, Stop and Update, and a way
 * to receive DataSourceEvent objects.
 */
using AldeVel.Models.Events;
using System;
using Valvavel.Contracts.Server.Definitions;


namespace Valvavel.Contracts.Server
{
    public interface IDataSource
    {
        string Identifier { get; set; }
        string ConnectionIdentifier { get; set; }
        void Start();
        void Stop();
        DateTime LastSeen { get; set; }
        void Update();
        void AddNewEvent(DataSourceEvent dataSourceEvent);
    }
}
