/*
 * Declares the conversion role, an IRole that turns a media booking into published media for a
 * player, converts a URL into a file at a given width and height, clears a player's conversions
 * and exposes a feed manager.
 */
using System.Collections.Generic;
using System.IO;
using AldeVel.Models.Playlist;
using AldeVel.Server;

namespace Valvavel.Contracts.Server
{
    public interface IConversionRole : IRole
    {
        void LogCurrentConversions();
        List<PublishedMedia> ConvertMedia(MediaBooking mediaBooking, Definitions.ContentProperties properties, string playerIdentifier);
        List<string> ClearAllConversions(string playerIdentifier);
        void ClearIfStillEmpty(string playerIdentifier, List<string> ceIdentifiers);
        void ConvertHtml(string url, FileInfo resultingFile, int width, int height);
        void WorkListChanged();
        string PublishMediaKey(MediaBooking mediaBooking, Definitions.ContentProperties properties);
        IFeedManager FeedManager { get; }
    }
}
