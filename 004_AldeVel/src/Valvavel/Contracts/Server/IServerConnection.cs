/*
 * Declares everything a caller can do over a connection to the server. It covers the connection
 * lifecycle, generic resource reads and writes, playlist and booking queries, server-task work,
 * player and data-source event hookups, media upload and conversion reporting, and Wayfinder room
 * messaging. Callers hold one implementation and reach every area through it. The contract itself
 * fixes no call order, so requirements such as calling Start before any request come from the
 * implementation. Optional-parameter defaults are compiled into each call site, so changing one
 * takes effect only once callers are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AldeVel.Models;
using AldeVel.Models.Base;
using AldeVel.Models.Events;
using AldeVel.Models.Playlist;
using AldeVel.Models.Settings;
using AldeVel.Models.Status;
using AldeVel.Entities;

namespace Valvavel.Contracts.Server
{
    public interface IServerConnection
    {
        #region Props

        bool IsConnectionReady { get; }
        string Identifier { get; }
        string Url { get; }
        string UserName { get; }

        #endregion

        #region Logging

        void AddLogEvent(string resourceIdentifier, string message);

        #endregion

        #region Resource

        /// <summary>
        /// Looks a resource up by numeric id and is the only getter that also takes a query string.
        /// The string-identifier overload below has none. Both expand fully unless fullExpand is
        /// passed as false.
        /// </summary>
        T GetResource<T>(int id, bool fullExpand = true, string query = null);
        T GetResource<T>(string identifier, bool fullExpand = true);
        /// <summary>
        /// T is unconstrained here, as in the getters and DeleteResource, while CreateResource,
        /// UpdateResource and SaveResource require T to derive from Entity.
        /// </summary>
        List<T> GetResources<T>(string query = null);
        /// <summary>
        /// queryString defaults to an empty string here and in UpdateResource and SaveResource,
        /// whereas the getters default their query to null, so forwarding code should not assume
        /// one shared default.
        /// </summary>
        T CreateResource<T>(T resource, bool fullExpand = true, string queryString = "") where T : Entity;
        void UpdateResource<T>(T resource, string queryString = "") where T : Entity;
        void SaveResource<T>(T resource, string queryString = "") where T : Entity;
        /// <summary>
        /// Returns a bool outcome, and force defaults to false, so a plain call takes the
        /// non-forced path.
        /// </summary>
        bool DeleteResource<T>(int id, bool force = false);
        void SetFavorite<T>(int resourceId, bool isFavorite);

        #endregion

        #region Server

        BaseSettings GetServerSettings();
        void PromoteToPrimary(string identifier);

        #endregion

        #region Playlist

        List<PlaylistSegment> GetSegmentedPlaylist(string playerIdentifier, DateTimeOffset start, DateTimeOffset end, string extra = null);
        List<BookingOccurrence> GetLayerBookingSegments(List<int> layerIds, DateTimeOffset start, DateTimeOffset end);
        List<BookingOccurrence> GetTagFilterBookingSegments(List<int> tagFilterIds, DateTimeOffset start, DateTimeOffset end);

        #endregion

        #region Players

        Service RegisterService(Service regServer);
        List<Trigger> GetPlayerTriggers(string playerIdentifier);
        string ActivateTriggerWithKey(string triggerName, string key, bool state);

        #endregion

        #region DataSources

        List<DataSource> GetServiceDataSources(string identifier);

        #endregion

        #region Server connection

        /// <summary>
        /// Only identifier is required; url, username and password fall back to their declared
        /// defaults when omitted.
        /// </summary>
        void Start(string identifier, string url = "http://localhost", string username = "admin", string password = "<password>");
        void Stop();
        List<string> GetServicePlayerIdentifiers();
        List<Player> GetServicePlayers(string identifier);

        #endregion

        #region ServerTask

        void FailServerTask(int id);
        /// <summary>
        /// The other task methods address a task by an int id. Only FinishServerTask also takes the
        /// caller's identifier, like the one passed here.
        /// </summary>
        ServerTask RequestWork(string identifier, ServerTaskTypes serverTaskTypes, string filter, int maxWeight);
        bool IsAdmin();
        void FinishServerTask(string identifier, int id);
        void KeepAliveServerTask(int p);

        #endregion

        #region Generic

        PlayerVersion GetLatestPlayerVersion(string identifier);
        ServiceVersion GetLatestServiceVersion(string type);
        string GetDatabaseVersion();
        List<PlayerType> GetPlayerTypes(string pluginName);
        void ChangePlayerIdentifier(string oldPlayerIdentifier, string newPlayerIdentifier);
        void ClearChildMedia(int id);
        Player RegisterPlayer(Player registerPlayer);
        Booking ResolveVideoBooking(string playerIdentifier, string mediaIdentifier);
        void StoreStatisticReport(List<StatisticReport> report);
        Stream GetMediaFile(Media mediaItem);
        void FinishMediaConversion(string identifier, Media mediaItem, bool isPrimaryConversion, int serverTaskId);
        void FinishBookingConversion(string identifier, Media videoMediaItem, int bookingId, int serverTaskId);

        #endregion

        #region Events

        /// <summary>
        /// The On methods register callbacks instead of returning data. OnResourceChanged's
        /// callback receives three strings whose roles the signature does not name.
        /// </summary>
        void OnPlayerEvent(Action<PlayerEvent> action);
        void OnDataSourceEvent(Action<DataSourceEvent> action);
        void OnResourceChanged(Action<string, string, string> action);
        void OnServiceEvent(Action<ServiceEvent> action);
        /// <summary>
        /// Connect and Disconnect come in pairs for players, SMIL players and data sources, each
        /// keyed by a string identifier.
        /// </summary>
        void DisconnectPlayer(string playerIdentifier);
        void DisconnectSmilPlayer(string playerIdentifier);
        void ConnectPlayer(string playerIdentifier);
        void ConnectSmilPlayer(string playerIdentifier);
        void DisconnectDataSource(string identifier);
        void ConnectDataSource(string identifier);
        void FeedChanged(string url);

        #endregion

        #region UI Specific

        void SetActiveSite(int siteId);
        void SendPlayerConsoleMessage(string identifier, string subscriptionKey, string message);
        void SaveMetaData(string identifier, List<MetaDataEntry> metaData);
        void SaveSettings(string identifier, SettingsDTO settings);
        ScreenStatus GetScreenStatus();

        #endregion

        #region SS10 MVC specfic functions

        /// <summary>
        /// Takes the file as a Stream plus a Media describing it and returns a Media. AddChildMedia
        /// has the same stream-plus-metadata shape, with a parent id added.
        /// </summary>
        Media UploadMedia(Stream stream, Media uploadMedia, bool synced = false, int replaceMediaId = 0, string communicationKey = null);
        Site GetActiveSite();

        Media AddChildMedia(Stream stream, Media childMedia, int parentMediaId, bool replaceOriginal);

        /// <summary>
        /// Generic in T without a constraint, whereas IServerRole.UploadThumbnail names the
        /// resource type as a string.
        /// </summary>
        void UploadThumbnail<T>(Stream stream, int resourceId, bool simulatedScreenshot);
        /// <summary>
        /// Returns an IServerConnection for userId. delaySignalRStart is false unless passed.
        /// </summary>
        IServerConnection AssumeIdentity(int userId, bool delaySignalRStart = false);
        void SetTriggerStatus(int triggerId, bool status);
        List<Media> GetFolderMedia(int folderId);
        void ReplaceMedia(int orgMediaId, int newMediaId);
        /// <summary>
        /// One overload takes an id, a type and an optional message that defaults to empty; the
        /// other takes a whole PlayerEvent.
        /// </summary>
        void TriggerPlayerEvent(int id, PlayerEventTypes playerEventTypes, string message = "");
        void TriggerPlayerEvent(PlayerEvent playerEvent);
        void TriggerDataSourceEvent(int id, DataSourceEventTypes eventType);
        Media GetMediaItemByUpgradeIdentifer(string upgradeIdentifier);
        UserEnvironment GetUserEnvironment();
        #endregion

        #region Wayfinder

        /// <summary>
        /// Takes a room identifier. The three Request methods that follow each register a callback
        /// instead of taking data.
        /// </summary>
        void ConnectWayfinderRoomImporter(string roomIdentifier);
        /// <summary>
        ///  Receive room information that has been updated
        /// </summary>
        /// <param name="roomIdentifier"></param>
        void RequestWayfinderRoomUpdate(Action<string> roomIdentifier);
        /// <summary>
        ///  Upload Bookings event, results are sent to an Rooms specific Action
        /// </summary>
        /// <param name="bookings"></param>
        void RequestWayfinderCreateBooking(Action<Booking> bookings);
        /// <summary>
        /// Delete Booking event, results are sent to an Rooms specific Action
        /// </summary>
        /// <param name="bookings"></param>
        void RequestWayfinderDeleteBooking(Action<Booking> bookings);
        /// <summary>
        /// Respond to a scan with a display data set, (Room Info, Bookings to display, Schedule for the day)
        /// </summary>
        /// <param name="roomIdentifier"></param>
        /// <param name="bookings"></param>
        /// <param name="allbookings"></param>
        void TriggerWayfinderRoomChanged(string roomIdentifier, List<Booking> bookings, List<Booking> allbookings);

        #endregion
    }
}
