/*
 * Feed entry states with explicit numbers; Published is zero, the default.
 */
namespace AldeVel.Models.Feeds {
    public enum FeedEntryStatus {
        Published = 0,
        Inactive = 1
    }
}
