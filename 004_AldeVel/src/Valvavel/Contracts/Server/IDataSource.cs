/*
 * Contract for a startable, stoppable data source that records a last-seen time and accepts
 * events.
 */
using System;
using AldeVel.Models.Events;

namespace Valvavel.Contracts.Server {
    public interface IDataSource {
        string Identifier { get; set; }
        string ConnectionIdentifier { get; set; }

        void Start();
        void Stop();
        DateTime LastSeen { get; set; }
        void Update();
        void AddNewEvent(DataSourceEvent dataSourceEvent);
    }
}
