/*
 * Secondary core task kinds numbered from one; zero matches no member.
 */
namespace AldeVel.Models
{
    public enum ServerCoreSecondaryTaskTypes
    {
        UpdateAllChannelThumbnails = 1,
        UpdateAllMediaThumbnails = 2,
        UpdateMediaThumbnails = 3,
        UpdateMediaThumbnail = 4
    }
}
