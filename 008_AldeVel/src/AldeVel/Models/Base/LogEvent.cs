/*
 * Log record holding its own integer Id, a creation time, a resource identifier string, a message,
 * and server and user names; it does not derive from Entity.
 */
using System;

namespace AldeVel.Models.Base {
    public class LogEvent
    {
        public int Id { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ResourceIdentifier { get; set; }
        public string Message { get; set; }

        public string Server { get; set; }
        public string Username { get; set; }
    }
}
