/*
 * Server task resource: a type and secondary type, a status, free-text Extra and Data strings, the
 * service it is assigned to, and nullable last-seen and finished times.
 */
using AldeVel.Models.Base;
using System;

namespace AldeVel.Models
{
    /// <summary>
    /// contracts/test
    /// </summary> 
    public class ServerTask : Resource
    {
        public ServerTaskTypes ServerTaskType { get; set; }

        public DateTimeOffset? LastSeenDate { get; set; }

        public DateTimeOffset? TaskFinishedDate { get; set; }

        public string Extra { get; set; }

        public string Data { get; set; }

        public ServerTaskStatuses ServerTaskStatus { get; set; }

        public Service AssignedTo { get; set; }

        public int ServerTaskSecondaryType { get; set; }

        public ServerTask()
        {
        }

        public ServerTask(int id)
        {
            this.Id = id;
        }


        /// <summary>
        /// TaskFinishedDate is not a parameter here and stays null; lastSeenDate may also be null,
        /// as its type allows.
        /// </summary>
        public ServerTask(
            int id,
            ServerTaskTypes serverTaskType,
            DateTimeOffset? lastSeenDate,
            string extra,
            string data,
            ServerTaskStatuses serverTaskStatus,
            Service assignedTo,
            int serverTaskSecondaryType)
        {
            this.Id = id;
            this.ServerTaskType = serverTaskType;
            this.LastSeenDate = lastSeenDate;
            this.Extra = extra;
            this.Data = data;
            this.ServerTaskStatus = serverTaskStatus;
            this.AssignedTo = assignedTo;
            this.ServerTaskSecondaryType = serverTaskSecondaryType;
        }
    }
}
