/*
 * Numbers the storage categories; 3 is skipped, so casting 3 yields no named category.
 */
namespace AldeVel.Services
{
    public enum MediaStorageCategories
    {
        Media = 0,
        ScreenLayoutThumbnails = 1,
        LayerThumbnails = 2,
        Playlist = 4,
        PlayerThumbnails = 5,
        ScreenThumbnails = 6,
        BookingThumbnails = 7,
        MediaThumbnails = 8,
        FeedThumbnails = 9,
        ScreenLayoutThemeThumbnails = 10,
        SiteThemeThumbnails = 11,
    }




}
