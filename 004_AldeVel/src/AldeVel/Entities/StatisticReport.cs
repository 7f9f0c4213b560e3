/*
 * Holds one statistics row, a player and a media item with an int count and a long duration, for a
 * period given by start and end strings.
 */
namespace AldeVel.Entities {
    public class StatisticReport {
        public string start { get; set; }

        public string end { get; set; }

        public StatisticReportEntry entry { get; set; }
    }

    public class StatisticReportEntry {
        public string playerIdentifier { get; set; }
        public string playerName { get; set; }
        public string mediaType { get; set; }
        public string mediaIdentifier { get; set; }
        public int count { get; set; }
        public long duration { get; set; }
    }
}
