/*
 * Plain log record tying a message, server and user to a resource identifier, with a DateTime
 * creation time.
 */
using System;
using System.ServiceModel;

namespace AldeVel.Models.Base
{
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
