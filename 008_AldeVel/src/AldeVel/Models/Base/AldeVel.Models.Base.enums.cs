/*
 * Numbers each kind of resource from 0 to 29, with every value given explicitly.
 */
namespace AldeVel.Models.Base
{
    public enum ResourceTypes
    {
        Group = 0,
        Player = 1,
        Screen = 2,
        ScreenLayout = 3,
        Layer = 4,
        User = 5,
        MediaItem = 6,
        Site = 7,
        UserProfile = 8,
        MediaLibraryFolder = 9,
        DataSource = 10,
        Trigger = 11,
        TriggerView = 12,
        LayerProfile = 13,
        Booking = 14,
        License = 15,
        MediaServer = 16,
        PlayerProfile = 17,
        /// <summary>
        /// Profile is an alias with the same value, 17, as PlayerProfile; Enum.ToString and
        /// Enum.GetName for 17 may return either name.
        /// </summary>
        Profile = PlayerProfile,
        Dashboard = 18,
        Server = 19,
        SiteTheme = 20,
        EmailTemplate = 21,
        Policy = 22,
        Criteria = 23,
        Automation = 24,
        ServicePlugin = 25,
        ServiceRole = 26,
        Feed = 27,
        FeedEntry = 28,
        TagFilter = 29,
    }

}
