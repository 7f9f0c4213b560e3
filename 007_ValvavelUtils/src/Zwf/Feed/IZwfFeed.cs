/*
 * Describes a feed through settable name, URL, file name, kind and refresh-interval properties.
 */
using System;

namespace Valvavel.Utils.Zwf.Feed
{
    public interface IZwfFeed
    {
        string Name { get; set; }
        string Url { get; set; }
        string FileName { get; set; }
        FeedTypes FeedType { get; set; }
        TimeSpan RefreshInterval { get; set; }
    }
}
