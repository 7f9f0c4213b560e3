/*
 * Lists feed kinds; Unknown has the value zero, so it is the enum's default value.
 */
namespace Valvavel.Utils.Zwf.Feed
{
    public enum FeedTypes { Unknown, Rss, Podcast }
}
