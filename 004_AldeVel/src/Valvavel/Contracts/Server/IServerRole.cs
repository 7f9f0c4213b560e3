/*
 * Declares the server role's player and generic operations on top of IRole's members. Many mirror
 * IServerConnection one for one, but several drop the caller's identifier: FinishServerTask,
 * FinishMediaConversion and FinishBookingConversion take only ids and media. UploadThumbnail names
 * the resource type as a string rather than a generic parameter, with the stream third.
 * TriggerPlayerEvent's message has no default here, so every call must pass it.
 */
using AldeVel.Entities;
using AldeVel.Models;
using AldeVel.Models.Events;
using AldeVel.Models.Playlist;
using AldeVel.Models.Settings;
using System;
using System.Collections.Generic;
using System.IO;

namespace Valvavel.Contracts.Server
{
    public interface IServerRole : IRole
    {
        #region Player

        void RestartAuthenticationManager();
        /// <summary>
        /// Two lookups, by int id and by string identifier, and neither gives fullExpand a default,
        /// so callers must always choose the expansion.
        /// </summary>
        Player GetPlayer(int id, bool fullExpand);
        Player GetPlayer(string identifier, bool fullExpand);
        List<PlaylistSegment> GetSegmentedPlaylist(string playerIdentifier, DateTimeOffset startTime, DateTimeOffset endTime, string extra = null);
        void AddLogEvent(string resourceIdentifier, string message);
        void TriggerPlayerEvent(int id, PlayerEventTypes playerEventTypes, string message);
        /// <summary>
        /// Sends an event from the server down to the player.
        /// </summary>
        /// <param name="playerEvent"></param>
        void TriggerPlayerEvent(PlayerEvent playerEvent);
        List<Trigger> GetPlayerTriggers(string playerIdentifier);
        void SaveMetaData(string identifier, List<MetaDataEntry> metaData);
        void SaveSettings(string identifier, SettingsDTO settings);

        #endregion

        #region Generic

        void ChangePlayerIdentifier(string oldPlayerIdentifier, string newPlayerIdentifier);
        void ClearChildMedia(int id);
        void ConnectSmilPlayer(string playerIdentifier);
        void DisconnectDataSource(string identifier);
        void DisconnectSmilPlayer(string playerIdentifier);
        void FailServerTask(int id);
        void FeedChanged(string url);
        void FinishBookingConversion(Media videoMediaItem, int bookingId, int serverTaskId);
        void FinishMediaConversion(Media mediaItem, bool isPrimaryConversion, int serverTaskId);
        void FinishServerTask(int id);
        List<string> GetServicePlayerIdentifiers();
        void KeepAliveServerTask(int id);
        void PromoteToPrimary(string identifier);
        /// <summary>
        /// Same signature as IServerConnection.RequestWork, including the identifier, unlike the
        /// Finish methods in this interface.
        /// </summary>
        ServerTask RequestWork(string identifier, ServerTaskTypes serverTaskTypes, string filter, int maxWeight);
        Booking ResolveVideoBooking(string playerIdentifier, string mediaIdentifier);
        void StoreStatisticReport(List<StatisticReport> report);
        void UploadThumbnail(int resourceId, string resourceType, System.IO.Stream fileContents, bool simulatedScreenshot);
        void SendPlayerConsoleMessage(string identifier, string subscriptionKey, string message);

        #endregion
    }
}
