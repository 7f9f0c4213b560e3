/*
 * Conversion role contract built on IRole, with its work keyed by player identifier.
 * ClearAllConversions returns a list of strings, and ClearIfStillEmpty takes such a list together
 * with a player identifier; it also renders HTML to a sized file and exposes a feed manager.
 */
using AldeVel.Models.Playlist;
using Valvavel.Contracts.Server.Definitions;
using System.Collections.Generic;
using System.IO;

namespace Valvavel.Contracts.Server {
    public interface IConversionRole : IRole {
        void LogCurrentConversions();
        /// <summary>
        /// Yields published media for one booking, its content properties and one player.
        /// </summary>
        List<AldeVel.Server.PublishedMedia> ConvertMedia(MediaBooking mediaBooking, ContentProperties properties, string playerIdentifier);
        List<string> ClearAllConversions(string playerIdentifier);
        void ClearIfStillEmpty(string playerIdentifier, List<string> ceIdentifiers);
        void ConvertHtml(string url, FileInfo resultingFile, int width, int height);
        void WorkListChanged();
        string PublishMediaKey(MediaBooking mediaBooking, ContentProperties properties);
        IFeedManager FeedManager { get; }
    }
}
