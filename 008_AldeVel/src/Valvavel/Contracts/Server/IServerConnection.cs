using System;
using System.Collections.Generic;
using System.IO;
using AldeVel.Entities;
using AldeVel.Models;
using AldeVel.Models.Base;
using AldeVel.Models.Events;
using AldeVel.Models.Playlist;
using AldeVel.Models.Settings;

namespace Valvavel.Contracts.Server
{
    /// <summary>
    /// Contract for the link a service or player host holds to the signage server. It covers
    /// entities, scheduling, media, server tasks and live event callbacks.
    /// </summary>
    public interface IServerConnection
    {
        #region General

        bool IsConnectionReady { get; }
        string Url { get; }
        String Identifier { get; }
        string UserName { get; }

        #endregion

        #region Entity Methods
        /// <summary>
        /// The int-id overload alone takes a query string. Both lookups default to full expansion,
        /// so pass false to fetch only the top-level object.
        /// </summary>
        T GetResource<T>(int id, bool fullExpand = true, string query = null);
        T GetResource<T>(String identifier, bool fullExpand = true);
        List<T> GetResources<T>(string query = null);
        /// <summary>
        /// Create, update and save are limited to Entity types, while get and delete accept any T.
        /// </summary>
        T CreateResource<T>(T resource, bool fullExpand = true, string queryString = "") where T : Entity;
        void UpdateResource<T>(T resource) where T : Entity;
        void SaveResource<T>(T resource) where T : Entity;
        /// <summary>
        /// The result is a bool rather than an exception path, so callers must check it.
        /// </summary>
        bool DeleteResource<T>(int id);
        #endregion

        #region Settings methods
        BaseSettings GetServerSettings();
        #endregion

        /// <summary>
        /// Promote this Server to the Primary or Master Server. Changing the settings to point the ValvaVel OS and other services to it.
        /// </summary>
        void PromoteToPrimary();

        #region Players
        /// <summary>
        /// Start and end are DateTimeOffset, so each bound keeps its own UTC offset across time
        /// zones.
        /// </summary>
        List<PlaylistSegment> GetSegmentedPlaylist(string playerIdentifier, DateTimeOffset start, DateTimeOffset end, string extra = null);
        List<BookingOccurrence> GetLayerBookingSegments(List<int> layerIds, DateTimeOffset start, DateTimeOffset end);
        List<BookingOccurrence> GetTagFilterBookingSegments(List<int> tagFilterIds, DateTimeOffset start, DateTimeOffset end);
        Service RegisterService(Service regServer);
        List<Trigger> GetPlayerTriggers(string playerIdentifier);
        List<DataSource> GetServiceDataSources(string identifier);

        /// <summary>
        /// Starts the connection to the Valvavel services as well as any signalR connection for updates.
        /// </summary>
        /// <param name="identifier">The identifier for the service.</param>
        /// <param name="url">Optional Url to server. Defaults to localhost otherwise.</param>
        /// <param name="username">Username to use on connection. Default admin.</param>
        /// <param name="password">Password for the user. Default ValvaVel</param>
        void Start(String identifier, string url = "http://localhost", string username = "admin",
            string password = "ValvaVel");

        /// <summary>
        /// Clean stops this connection and all services.
        /// </summary>
        void Stop();

        #endregion

        #region Services
         
        List<string> GetServicePlayerIdentifiers();
        List<Player> GetServicePlayers(string identifier);
        /// <summary>
        /// Fail, finish and keep-alive take the id of a ServerTask obtained from RequestWork.
        /// </summary>
        void FailServerTask(int id);
        /// <summary>
        /// The filter and maxWeight limit which task may be handed out. The return type allows a
        /// caller to receive no task.
        /// </summary>
        ServerTask RequestWork(ServerTaskTypes serverTaskTypes, string filter, int maxWeight);
        bool IsAdmin();
        void FinishServerTask(int id);
        void KeepAliveServerTask(int p);
        PlayerVersion GetLatestPlayerVersion(string identifier);
        #endregion

        #region Players

        ServiceVersion GetLatestServiceVersion(string type);
        string GetDatabaseVersion();
        List<PlayerType> GetPlayerTypes(string pluginName);
        void ChangePlayerIdentifier(string oldPlayerIdentifier, string newPlayerIdentifier);
        #endregion

        #region Media

        void ClearChildMedia(int id);
        Player RegisterPlayer(Player registerPlayer);
        Booking ResolveVideoBooking(string playerIdentifier, string mediaIdentifier);

        #endregion

        /// <summary>
        /// Reports are grouped under the hour given in collectionHour, not under the time of the
        /// call.
        /// </summary>
        void StoreStatisticReport(DateTimeOffset collectionHour, List<StatisticReport> report);

        Stream GetMediaFile(Media mediaItem);
        void FinishMediaConversion(Media mediaItem, bool isPrimaryConversion);
        void FinishBookingConversion(Media videoMediaItem, int bookingId);

        #region SignalR

        /// <summary>
        /// The On* methods register a handler for pushed events rather than performing a request.
        /// </summary>
        void OnPlayerEvent(Action<PlayerEvent> action);
        void OnDataSourceEvent(Action<DataSourceEvent> action);
        /// <summary>
        /// The handler receives three strings, passed positionally.
        /// </summary>
        void OnResourceChanged(Action<string, string, string> action);
        void OnServiceEvent(Action<ServiceEvent> action);
        void DisconnectPlayer(string playerIdentifier);
        void DisconnectSmilPlayer(string playerIdentifier);
        void ConnectPlayer(string playerIdentifier);
        void ConnectSmilPlayer(string playerIdentifier);
        void DisconnectDataSource(String identifier);
        void ConnectDataSource(String identifier);
        void FeedChanged(String url);
        void SetActiveSite(int siteId);
        #endregion

        /// <summary>
        /// replaceMediaId defaults to 0 and synced defaults to false. communicationKey is optional.
        /// </summary>
        Media UploadMedia(Stream stream, Media uploadMedia, bool synced = false, int replaceMediaId = 0,
            string communicationKey = null);

        /// <summary>
        /// Returns the currently set default site for this connection if there is one.
        /// </summary>
        Site GetActiveSite();

        /// <summary>
        /// Uploads a Media file stream as a child of a media.
        /// </summary>
        Media AddChildMedia(Stream stream, Media childMedia, int parentMediaId, bool replaceOriginal);

        /// <summary>
        /// Uploads a thumbnail for supplied resource id.
        /// </summary>
        void UploadThumbnail<T>(Stream stream, int resourceId);

        /// <summary>
        /// Assumes the identity of a different user and agent.
        /// </summary>
        IServerConnection AssumeIdentity(int userId, bool delaySignalRStart = false);

        #region Triggers

        void SetTriggerStatus(int triggerId, bool status);

        #endregion

        List<Media> GetFolderMedia(int folderId);
        /// <summary>
        /// Takes two media ids: the existing item first and its replacement second.
        /// </summary>
        void ReplaceMedia(int orgMediaId, int newMediaId);

        #region Player Events

        void TriggerPlayerEvent(int id, PlayerEventTypes playerEventTypes);

        #endregion

        #region DataSource Events

        void TriggerDataSourceEvent(int id, DataSourceEventTypes eventType);

        #endregion

        Media GetMediaItemByUpgradeIdentifer(string upgradeIdentifier);

        void SetFavorite<T>(int resourceId, bool isFavorite);
        UserEnvironment GetUserEnvironment();

        #region Wayfinder methods

        void ConnectWayfinderRoomImporter(string roomIdentifier);
        /// <summary>
        /// Despite the Request prefix, these register handlers that receive a room identifier or a
        /// booking.
        /// </summary>
        void RequestWayfinderRoomUpdate(Action<string> roomIdentifier);
        void RequestWayfinderCreateBooking(Action<Booking> bookings);
        void RequestWayfinderDeleteBooking(Action<Booking> bookings);
        /// <summary>
        /// Sends two booking lists: the changed bookings and the complete set for the room.
        /// </summary>
        void TriggerWayfinderRoomChanged(string roomIdentifier, List<Booking> bookings, List<Booking> allbookings);

        #endregion

        void AddLogEvent(string resourceIdentifier, string message);

    }
}
