/*
 * Carries one watchdog event across the service contract: an event type, an identifier, a process
 * id and a window rectangle. The type travels as a plain int, so a value the receiver's enum lacks
 * still deserializes, and GetEvent turns it back into the enum. All seven members are marked
 * required, so a message missing any of them fails to deserialize.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace GuardianService.Contract.Entities.Events
{
    [DataContract]
    public class WatchGuardEventDTO
    {
        [DataMember(Order = 0, IsRequired = true)]
        public int EventType { get; set; }

        [DataMember(Order = 1, IsRequired = true)]
        public string Identifier { get; set; }

        [DataMember(Order = 2, IsRequired = true)]
        public int ProcessId { get; set; }

        [DataMember(Order = 3, IsRequired = true)]
        public int Left { get; set; }

        [DataMember(Order = 4, IsRequired = true)]
        public int Top { get; set; }

        [DataMember(Order = 5, IsRequired = true)]
        public int Width { get; set; }

        [DataMember(Order = 6, IsRequired = true)]
        public int Height { get; set; }

        public WatchGuardEventDTO(WatchGuardEventTypes EventType, string identifier = "*", int processId = 0, int left = 0, int top = 0, int width = 0, int height = 0)
        {
            this.EventType = (int)EventType;
            this.Identifier = identifier;
            this.ProcessId = processId;
            this.Left = left;
            this.Top = top;
            this.Width = width;
            this.Height = height;
        }

        public WatchGuardEventTypes GetEvent()
        {
            // Enum.IsDefined needs an exact defined value, so an int such as 999 with no matching
            // member yields UnknownEvent instead of an unnamed enum value.
            if (Enum.IsDefined(typeof(WatchGuardEventTypes), EventType))
            {
                return (WatchGuardEventTypes)EventType;
            }
            return WatchGuardEventTypes.UnknownEvent;
        }

    }
}
