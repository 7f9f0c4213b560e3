/*
 * One hourly play count, naming the media and the player alongside the integer MediaItem and
 * Player values.
 */
using System;

namespace AldeVel.Models.Base
{
    public class MediaTrack
    {
        public int Id { get; set; }
        public DateTime CollectHour { get; set; }
        public int Count { get; set; }
        public String MediaName { get; set; }
        public String PlayerName { get; set; }

        public int MediaItem { get; set; }
        public int Player { get; set; }
    }
}
