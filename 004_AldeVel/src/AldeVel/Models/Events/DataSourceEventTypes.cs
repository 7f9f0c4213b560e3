/*
 * Data-source event kinds, implicitly numbered 0 to 7.
 */
using System.ServiceModel;

namespace AldeVel.Models.Events
{
    public enum DataSourceEventTypes
    {
        FeedEntryContentAdded,
        FeedEntryContentDeleted,
        FeedEntryContentEdited,
        DataSourceChanged,
        DataSourceDataChanged,
        FolderChanged,
        Other,
        ContentMetadataChanged,
        /// <summary>
        /// UnknownEvent equals FeedEntryContentAdded (0) and SyncNow equals FeedEntryContentEdited
        /// (2), so comparisons cannot tell them apart.
        /// </summary>
        UnknownEvent = 0,
        SyncNow = 2
    }
}
