/*
 * ServerTask is a resource describing one queued job for a service: its type and secondary type,
 * status, assigned service, payload strings and timing figures. The dates and spans are nullable
 * so they can stay unset until known.
 */
using System;

using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class ServerTask : Resource
    { 
        public ServerTaskTypes ServerTaskType { get; set; }

        /// <summary>
        /// Both dates are nullable; null means not yet recorded.
        /// </summary>
        public DateTimeOffset? LastSeenDate { get; set; }       
        public DateTimeOffset? TaskFinishedDate { get; set; }

        public TimeSpan? QueueTime { get; set; }
        public TimeSpan? RunTime { get; set; }

        public string Extra { get; set; }

        public string Data { get; set; }

        public ServerTaskStatuses ServerTaskStatus { get; set; }

        public Service AssignedTo { get; set; }

        public string ResourceIdentifier { get; set; }

        /// <summary>
        /// A plain int, unlike ServerTaskType, which is an enum.
        /// </summary>
        public int ServerTaskSecondaryType { get; set; }

        public ServerTask()
        {
        }

        public ServerTask(int id)
        {
            Id = id;
        }
        /// <summary>
        /// TaskFinishedDate, QueueTime, RunTime and ResourceIdentifier are not set here and stay
        /// null.
        /// </summary>
        public ServerTask(int id, ServerTaskTypes serverTaskType, DateTimeOffset? lastSeenDate, string extra, string data, ServerTaskStatuses serverTaskStatus, Service assignedTo, int serverTaskSecondaryType)
        {
            Id = id;
            ServerTaskType = serverTaskType;
            LastSeenDate = lastSeenDate;
            Extra = extra;
            Data = data;
            ServerTaskStatus = serverTaskStatus;
            AssignedTo = assignedTo;
            ServerTaskSecondaryType = serverTaskSecondaryType;
        }
    }
}
