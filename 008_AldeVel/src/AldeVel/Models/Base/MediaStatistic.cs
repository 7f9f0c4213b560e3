/*
 * Holds a show count and lists of related bookings, screens and media tracks; Channels holds Layer
 * objects. It declares its own Id with the Key annotation instead of deriving from Entity.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace AldeVel.Models.Base
{
	public class MediaStatistic
    {
        [Key]
        public int Id { get; set; }

        public int Shows { get; set; }

        public List<Booking> Bookings { get; set; }
        public List<Layer> Channels { get; set; }
        public List<Screen> Screens { get; set; }
        public List<MediaTrack> MediaTracks { get; set; }
    }
}
