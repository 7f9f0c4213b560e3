/*
 * Ties one layer, by id, to the media bookings it plays within a playlist segment. It also records
 * whether the layer is master, plus a trigger id and a trigger action.
 */
using System.Collections.Generic;

namespace AldeVel.Models.Playlist
{
    public class PlaylistLayer : Base.Entity
    {
        public int LayerId { get; set; }

        public List<MediaBooking> MediaBookings { get; set; }

        public bool IsMaster { get; set; }

        public int TriggerId { get; set; }

        public TriggerActions TriggerAction { get; set; }

        public PlaylistLayer()
        {
        }

        /// <summary>
        /// Stores the given bookings list reference directly; the parameterless constructor leaves
        /// MediaBookings null.
        /// </summary>
        public PlaylistLayer(int layerId, List<MediaBooking> mediaBookings, bool isMaster, int triggerId, TriggerActions triggerAction)
        {
            this.LayerId = layerId;
            this.MediaBookings = mediaBookings;
            this.IsMaster = isMaster;
            this.TriggerId = triggerId;
            this.TriggerAction = triggerAction;
        }
    }
}
