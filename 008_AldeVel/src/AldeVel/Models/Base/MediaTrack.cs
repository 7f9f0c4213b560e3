/*
 * Count record tied to a CollectHour time, naming the media and player both as text and as integer
 * numbers.
 */
using System;

namespace AldeVel.Models.Base
{
    public class MediaTrack
    {
        public int Id { get; set; }
        public DateTime CollectHour { get; set; }
        public int Count { get; set; }

        public string MediaName { get; set; }
        public string PlayerName { get; set; }

        public int MediaItem { get; set; }
        public int Player { get; set; }
    }
}
