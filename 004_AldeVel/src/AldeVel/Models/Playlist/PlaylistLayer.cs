/*
 * Entity placing a list of media bookings on one layer, with a master flag and a trigger id and
 * action.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using AldeVel.Models.Base;

namespace AldeVel.Models.Playlist
{
    public class PlaylistLayer : Entity
    {
        public int LayerId { get; set; }

        public List<MediaBooking> MediaBookings { get; set; }

        public bool IsMaster { get; set; }

        public int TriggerId { get; set; }

        public TriggerActions TriggerAction { get; set; }

        public PlaylistLayer()
        {
            //Empty constrctor for serializer
        }

        /// <summary>
        /// Stores the bookings list reference as given; a null list passes straight through.
        /// </summary>
        public PlaylistLayer(int layerId, List<MediaBooking> mediaBookings, bool isMaster, int triggerId,
            TriggerActions triggerAction)
        {
            LayerId = layerId;
            MediaBookings = mediaBookings;
            IsMaster = isMaster;
            TriggerId = triggerId;
            TriggerAction = triggerAction;
        }
    }
}
