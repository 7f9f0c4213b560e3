/*
 * Show count for a media item with its related bookings, channels, screens and hourly tracks; the
 * empty constructor leaves every list null.
 */
using System.Collections.Generic;
using System.ServiceModel;
using AldeVel.Models.Feeds;

namespace AldeVel.Models.Base
{
    public class MediaStatistic
    {
        public int Id { get; set; }
        public int Shows { get; set; }
        public List<Booking> Bookings { get; set; }
        public List<Layer> Channels { get; set; }
        public List<Screen> Screens { get; set; }
        public List<MediaTrack> MediaTracks { get; set; }

        public MediaStatistic()
        {
        }

    }
}
