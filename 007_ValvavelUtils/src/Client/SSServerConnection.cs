/*
 * Connects a client to the server through two channels: a REST client (ValvavelClient) for reading
 * and writing resources, and a SignalR hub proxy for real-time events and remote calls. Start
 * creates the REST client and the hub connection. It then starts SignalR unless the start is
 * delayed, marks the connection ready and launches a heartbeat thread. Authorize gets an OAuth2
 * password-grant token, caches it for one day and pushes it into both the REST client and the
 * hub's Authorization header. Event handlers and listener subscriptions are recorded in lists, so
 * that a failed heartbeat can tear down the hub, rebuild it and replay them. Every other call
 * needs Start to have run first, because both channels are created there.
 */
using log4net;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using AldeVel.Models;
using AldeVel.Models.Base;
using AldeVel.Models.Events;
using AldeVel.Models.Feeds;
using AldeVel.Models.Playlist;
using AldeVel.Models.Profiles;
using AldeVel.Models.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Thinktecture.IdentityModel.Client;
using AldeVel.Entities;

namespace Valvavel.Utils.Client
{
    /// <summary>
    /// Exposes the current access token and a way to obtain one; ServerConnection implements it and
    /// passes itself to the ValvavelClient it creates in Start.
    /// </summary>
    public interface IServerAuthentication
    {
        string AccessToken { get; }

        /// <summary>
        /// In ServerConnection this returns true when a cached token is still within its local
        /// expiry or a new one was obtained, and false when login fails.
        /// </summary>
        bool Authorize();
    }

    public partial class ServerConnection : Valvavel.Contracts.Server.IServerConnection, IServerAuthentication
    {
        /// <summary>
        /// Created in Start, so resource calls made before Start throw NullReferenceException. It
        /// also serves as the lock object in SetBearerToken.
        /// </summary>
        private ValvavelClient _odataClient;

        /// <summary>
        /// Replaced on every SetupHubConnection; all remote Invoke calls and On registrations go
        /// through whichever proxy is current.
        /// </summary>
        private IHubProxy _eventHubProxy;
        /// <summary>
        /// Set to null by Stop and by the heartbeat before a rebuild; the hub's Authorization
        /// header is written into this object.
        /// </summary>
        private HubConnection _hubConnection;
        /// <summary>
        /// Set to true at the end of a successful Start; nothing in this class sets it back.
        /// </summary>
        private bool _connectionReady = false;
        /// <summary>
        /// Built as the given url plus "/api"; it is also the base for the token endpoint in
        /// AuthenticateForAccessToken.
        /// </summary>
        private Uri _serviceRoot;
        /// <summary>
        /// When true, Start skips StartSignalRConnection and the caller must start the hub later,
        /// because hub invocations need a started connection.
        /// </summary>
        private bool _delaySignalRStart = false;
        /// <summary>
        /// Sent to the hub as the "Identifier" request header on every (re)built connection.
        /// </summary>
        private string _identifier = null;
        private string _url;
        private string _username;
        private string _password;

        /// <summary>
        /// Maps each entity type to the OData $expand query used for "full" reads. Looking up a
        /// type that is not in the map throws KeyNotFoundException.
        /// </summary>
        private Dictionary<Type, string> _fullExpands = new Dictionary<Type, string>();
        /// <summary>
        /// Shared by the REST client, every hub connection and the token request handler, so
        /// cookies set during login travel with later requests.
        /// </summary>
        private CookieContainer _cookies = new CookieContainer();

        private Thread _heartbeatThread;
        private static ILog log = LogManager.GetLogger(typeof(ServerConnection));

        /// <summary>
        /// Default of 30 minutes; the constructor always assigns this again, either from the
        /// argument or to the same default.
        /// </summary>
        private TimeSpan _connectionTimeout = new TimeSpan(0, 30, 0);

        /// <summary>
        /// These handler lists and the two identifier lists below are kept so
        /// SetupHubConnection and StartSignalRConnection can register them again on a rebuilt hub
        /// connection; the hub proxy alone loses them when it is replaced.
        /// </summary>
        private List<Action<PlayerEvent>> _onPlayerEvents = new List<Action<PlayerEvent>>();
        private List<Action<DataSourceEvent>> _onDataSourceEvents = new List<Action<DataSourceEvent>>();
        private List<Action<ServiceEvent>> _onServiceEvents = new List<Action<ServiceEvent>>();
        private List<Action<string, string, string>> _onResourceChanged = new List<Action<string, string, string>>();
        private List<string> _connectedPlayers = new List<string>();
        private List<string> _connectedDataSources = new List<string>();

        /// <summary>
        /// Used only in the start log message. The post-increment makes the first start log (1),
        /// the next (2), and so on.
        /// </summary>
        private int _startCount = 1;

        /// <summary>
        /// Cleared by Stop; the heartbeat loop checks it on each one-second tick and exits when it
        /// is false.
        /// </summary>
        bool _running = true;
        /// <summary>
        /// The first heartbeat is due five minutes after construction.
        /// </summary>
        private DateTime _nextHeartBeat = DateTime.UtcNow.AddMinutes(5);

        /// <summary>
        /// Serializes token requests in Authorize.
        /// </summary>
        private object _authorizeLock = new object();
        /// <summary>
        /// Tokens are treated as expired one day after they are set, whatever lifetime the server
        /// gives them.
        /// </summary>
        private TimeSpan _tokenExpireInterval = new TimeSpan(1, 0, 0, 0);
        /// <summary>
        /// Even with a future expiry, Authorize still logs in while _accessToken is empty.
        /// </summary>
        private DateTime _tokenExpire = DateTime.UtcNow;
        private string _accessToken = null;

        /// <summary>
        /// A null connectionTimeout falls back to 30 minutes; the timeout is handed to the REST
        /// client settings in Start.
        /// </summary>
        public ServerConnection(bool delaySignalRStart = false, TimeSpan? connectionTimeout = null)
        {
            _delaySignalRStart = delaySignalRStart;
            if (connectionTimeout == null)
            {
                _connectionTimeout = new TimeSpan(0, 30, 0);
            }
            else
            {
                _connectionTimeout = (TimeSpan)connectionTimeout;
            }

            // Each value is appended after "?" by the full-expand reads. A Player read by id 5
            // therefore requests id 5 with "?$expand=PlayerProfile,MediaServer,...", and the
            // nested $expand pulls screens, layouts and layers in one request.
            _fullExpands.Add(typeof(Player), "$expand=PlayerProfile,MediaServer,RenderProperties,Settings,MetaData,Screens($expand=ScreenLayout($expand=RenderProperties,Theme($expand=Settings)),RenderProperties,ScreenLayers($expand=Layer,LayerProfile,RenderProperties,Trigger($expand=Settings)))");
            _fullExpands.Add(typeof(Layer), "$expand=Media,Groups,ScreenLayouts,LayerProfile,RenderProperties,Trigger");
            _fullExpands.Add(typeof(Group), "$expand=Users,Screens,Layers,MemberOf,Members,Triggers,TagFilters");
            _fullExpands.Add(typeof(Booking), "$expand=Revisions($expand=Booking),Settings,BookingEffectMedia,Layers,MediaBookings($expand=MediaBookingElements($expand=Media,Settings))");
            _fullExpands.Add(typeof(Screen), "$expand=Groups,ScreenLayers($expand=Layer),ScreenLayout,RenderProperties,Folder,Player");
            _fullExpands.Add(typeof(Service), "$expand=Plugins($expand=Settings),Roles($expand=Settings),Players,DataSources,Settings,MetaData");
            _fullExpands.Add(typeof(Media), "$expand=Folder,Children,DefaultSettings,MetaData");
            _fullExpands.Add(typeof(SiteTheme), "$expand=LogoImage,Settings");
            _fullExpands.Add(typeof(Site), "$expand=SiteProfile,Parent,Theme,Settings,SiteProfiles,SiteThemes,Licenses,Services,Triggers,PlayerProfiles,Users,Screens,Layers,Players,ScreenLayouts,UserProfiles,Folders");
            _fullExpands.Add(typeof(User), "$expand=UserProfile,PrivateGroup,PrivateFolder,Groups,Settings,ActiveSite");
            _fullExpands.Add(typeof(ScreenLayout), "$expand=Screens,ScreenLayoutLayers($expand=LayerProfile,Trigger,DefaultChannel,Layer($expand=DirectMedia),RenderProperties),RenderProperties,Theme");
            _fullExpands.Add(typeof(SiteProfile), "$expand=Sites,Settings");
            _fullExpands.Add(typeof(PlayerProfile), "$expand=Players,Settings");
            _fullExpands.Add(typeof(UserProfile), "$expand=Users,Settings,Permissions");
            _fullExpands.Add(typeof(Trigger), "$expand=Groups,ScreenTriggers,Screen");
            // Types mapped to an empty string still take part in full-expand reads; their id query
            // becomes just "?".
            _fullExpands.Add(typeof(HelpText), "");
            _fullExpands.Add(typeof(Feed), "$expand=Groups,Settings,Data($expand=Media)");
            _fullExpands.Add(typeof(FeedEntry), "$expand=Feed, Media");
            _fullExpands.Add(typeof(MobileApp), "$expand=Settings,MetaData,User");
            _fullExpands.Add(typeof(ScreenLayoutTheme), "$expand=LogoImage,Settings,SpriteSheet,Background,Font");
            _fullExpands.Add(typeof(DataSource), "$expand=MediaLibraryFolder,Service,Settings,User,Feed");
            _fullExpands.Add(typeof(MediaFolder), "$expand=Groups,FolderMediaItem,Parent,Folders,Media($expand=Children),FolderPermissions");
            _fullExpands.Add(typeof(ScreenFolder), "$expand=Parent,Folders,Screens");
            _fullExpands.Add(typeof(DevApp), "");
            _fullExpands.Add(typeof(EmailTemplate), "");
            _fullExpands.Add(typeof(Tag), "");
            _fullExpands.Add(typeof(AldeVel.Models.TagFilter), "$expand=Groups");

            log.Info("New server connection created (delay signalr start=" + delaySignalRStart + ")");

            // Sets the expiry one day ahead, although no token exists yet; Authorize still
            // requests one because _accessToken is null.
            _tokenExpire = DateTime.UtcNow.Add(_tokenExpireInterval);
        }

        public bool IsConnectionReady
        {
            get { return _connectionReady; }
        }

        public string Url
        {
            get { return _url; }
        }

        /// <summary>
        /// Order matters: the REST client must exist before SetupHubConnection and the heartbeat.
        /// Any exception is logged and rethrown, which leaves _connectionReady false.
        /// </summary>
        public void Start(string identifier, string url = "http://localhost", string username = "admin", string password = "ValvaVel")
        {
            try
            {
                _url = url;
                _identifier = identifier;
                _serviceRoot = new Uri(url + "/api");
                _username = username;
                _password = password;

                if (string.IsNullOrEmpty(identifier))
                {
                    log.Error("Identifier cannot be null for server connection");
                }

                // Passes this connection as the authentication source, the settings built from the
                // stored credentials and timeout, and the shared cookies.
                _odataClient = new ValvavelClient(this, new ValvavelClientSettings(_serviceRoot, username, password, _connectionTimeout), _cookies);
                this.SetupHubConnection();

                if (!_delaySignalRStart)
                {
                    StartSignalRConnection();
                }
                else
                {
                    log.Info("Will delay start of SignalR connection for this server connection");
                }

                // Reached even when the SignalR start failed, because StartSignalRConnection logs
                // its own errors instead of throwing.
                _connectionReady = true;

                // The heartbeat runs even when the SignalR start is delayed; until the hub is
                // started, its attempts fail and trigger a rebuild.
                StartHeartbeat();
                log.Info("SignalR connection ready");
            }
            catch (Exception ex)
            {
                log.Warn("Failed to setup server connection with error: " + ex);
                throw;
            }
        }

        /// <summary>
        /// Builds a fresh hub connection and registers the recorded event handlers on its proxy.
        /// Headers and listener subscriptions do not carry over from a previous one, so callers
        /// must set the bearer token and rerun StartSignalRConnection afterwards.
        /// </summary>
        private void SetupHubConnection()
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            // Value stored by Start; the hub receives it as a request header rather than a query
            // parameter.
            headers.Add("Identifier", _identifier);

            var url = _url + "/valvavelserver10/realtime";
            _hubConnection = new HubConnection(url, headers);
            // Reuses the shared cookie container so the hub sends the same cookies as the REST
            // client and the login request.
            _hubConnection.CookieContainer = _cookies;

            if (log.IsDebugEnabled)
            {
                // Full SignalR client tracing is switched on only when debug logging is enabled.
                _hubConnection.TraceLevel = TraceLevels.All;
            }

            log.Info("Preparing for SignalR hub connection to url " + url);
            // Every remote call and event registration in this class uses this proxy, named
            // "EventHub".
            _eventHubProxy = _hubConnection.CreateHubProxy("EventHub");

            // The Internal variants register on the new proxy without recording again, so the
            // lists do not grow on each rebuild; iterating a ToList copy keeps concurrent
            // additions from breaking the loop.
            foreach (var a in _onPlayerEvents.ToList())
            {
                InternalOnPlayerEvent(a);
            }

            foreach (var a in _onDataSourceEvents.ToList())
            {
                InternalOnDataSourceEvent(a);
            }

            foreach (var a in _onServiceEvents.ToList())
            {
                InternalOnServiceEvent(a);
            }

            foreach (var a in _onResourceChanged.ToList())
            {
                InternalOnResourceChanged(a);
            }

            // Closed only logs. Recovery is left to the heartbeat, which notices the failure on
            // its next due attempt.
            _hubConnection.Closed += () => this.OnConnectionClosed();
            // Errors are logged only; they do not stop or rebuild the connection.
            _hubConnection.Error += new Action<Exception>((e) => this.OnSignalRError(e));
        }

        /// <summary>
        /// Public so callers that delayed the start in Start or AssumeIdentity can start the hub
        /// themselves. Errors are logged, never thrown.
        /// </summary>
        public void StartSignalRConnection()
        {
            try
            {
                // Runs first so the Authorization header holds a current token before the
                // connection negotiates. Its result is not checked, so the start goes ahead even
                // when login failed.
                Authorize();

                log.Info("Will now start SignalR connection for server connection (" + _startCount++ + ")");

                // Waits at most 300000 ms (five minutes). A timeout returns false without
                // throwing, so the state check below is what detects it.
                _hubConnection.Start().Wait(300000);

                log.Info("SignalR connection started for server connection!");

                // Listener subscriptions are replayed only on a live connection; on a rebuilt
                // connection this is what restores them.
                if (_hubConnection.State == ConnectionState.Connected)
                {
                    foreach (var a in _connectedPlayers.ToList())
                    {
                        InternalConnectPlayer(a);
                    }

                    foreach (var a in _connectedDataSources.ToList())
                    {
                        InternalConnectDataSource(a);
                    }
                }
                else
                {
                    log.Warn("Failed to start signalr connection, it is still " + _hubConnection.State);
                }
            }
            catch (Exception ex)
            {
                log.Warn("Failed to start signalr connection with error: " + ex);
            }
        }

        /// <summary>
        /// Writes one token to three places under a single lock, so the REST client and the hub
        /// header are updated together. Errors are logged, not thrown.
        /// </summary>
        private void SetBearerToken(string bearerToken, bool updateExpire = true)
        {
            try
            {
                // The heartbeat rebuild passes false, so putting the existing token back onto a
                // new hub does not extend its one-day lifetime.
                if (updateExpire)
                {
                    _tokenExpire = DateTime.UtcNow.Add(_tokenExpireInterval);
                }

                lock (_odataClient)
                {
                    _accessToken = bearerToken;
                    _odataClient.SetBearerToken(bearerToken);
                    // Overwrites any earlier value; the header lives on the current HubConnection,
                    // so a rebuilt connection needs this call again.
                    _hubConnection.Headers["Authorization"] = "Bearer " + bearerToken;
                }
            }
            catch (Exception ex)
            {
                log.Warn("Failed to set bearer token with error: " + ex);
            }
        }

        /// <summary>
        /// Re-reads the entity by its Id with the full expand for its runtime type parameter.
        /// </summary>
        public virtual T GetResource<T>(T resource) where T : Entity
        {
            return GetResource<T>(resource.Id);
        }

        /// <summary>
        /// When fullExpand is true, the query argument is ignored and only the table entry is sent.
        /// When it is false, query is passed through unchanged and may be null.
        /// </summary>
        public virtual T GetResource<T>(int id, bool fullExpand = true, string query = null)
        {
            if (fullExpand)
            {
                var q = _fullExpands[typeof(T)];
                return _odataClient.GetResource<T>(id, "?" + q);
            }
            else
            {
                return _odataClient.GetResource<T>(id, query);
            }
        }

        public virtual T GetResource<T>(string identifier, bool fullExpand = true)
        {
            if (fullExpand)
            {
                var q = _fullExpands[typeof(T)];
                // Id 0 with an identifier query asks the server to look up by identifier; the
                // identifier is inserted into the query escaped.
                return _odataClient.GetResource<T>(0, "?identifier=" + Uri.EscapeDataString(identifier) + "&" + q);
            }
            else
            {
                return _odataClient.GetResource<T>(0, "?identifier=" + Uri.EscapeDataString(identifier));
            }
        }

        /// <summary>
        /// Builds the same identifier query as GetResource, but sends it through the client's
        /// public-resource call.
        /// </summary>
        public T GetPublicResource<T>(string identifier, bool fullExpand = true)
        {
            if (fullExpand)
            {
                var q = _fullExpands[typeof(T)];
                return _odataClient.GetPublicResource<T>(0, "?identifier=" + Uri.EscapeDataString(identifier) + "&" + q);
            }
            else
            {
                return _odataClient.GetPublicResource<T>(0, "?identifier=" + Uri.EscapeDataString(identifier));
            }
        }

        /// <summary>
        /// The query is passed through unchanged; null means no filter.
        /// </summary>
        public List<T> GetResources<T>(string query = null)
        {
            return _odataClient.GetResources<T>(query);
        }

        /// <summary>
        /// Only new entities (Id 0) are accepted. With fullExpand, creating takes two requests: the
        /// create, then a full-expand read of the new Id. A null create result is returned without
        /// the second read.
        /// </summary>
        public T CreateResource<T>(T resource, bool fullExpand = true, string queryString = "") where T : Entity
        {
            if (resource.Id != 0)
            {
                throw new Exception("Use UpdateResource to update an existing resource");
            }

            if (fullExpand)
            {
                var res = _odataClient.CreateResource<T>(resource, queryString);
                if (res == null) return res;

                var q = _fullExpands[typeof(T)];
                return _odataClient.GetResource<T>(res.Id, "?" + q);
            }
            else
            {
                return _odataClient.CreateResource<T>(resource, queryString);
            }
        }

        /// <summary>
        /// Only entities that already have an Id are accepted; Id 0 throws before any request is
        /// made.
        /// </summary>
        public void UpdateResource<T>(T resource) where T : Entity
        {
            if (resource.Id == 0)
            {
                throw new Exception("Use CreateResource to create a new resource");
            }

            _odataClient.UpdateResource(resource);
        }

        /// <summary>
        /// Chooses create or update by Id. The created copy that CreateResource returns is not
        /// handed back to the caller.
        /// </summary>
        public void SaveResource<T>(T resource) where T : Entity
        {
            if (resource.Id == 0)
            {
                CreateResource(resource, false, "");
            }
            else
            {
                UpdateResource(resource);
            }
        }

        public bool DeleteResource<T>(int id)
        {
            return _odataClient.DeleteResource<T>(id);
        }

        /// <summary>
        /// Deletes by the entity's Id; the bool comes straight from the REST client.
        /// </summary>
        public bool DeleteResource<T>(T resource) where T : Entity
        {
            return _odataClient.DeleteResource<T>(resource.Id);
        }

        public BaseSettings GetServerSettings()
        {
            throw new NotImplementedException();
        }

        public void PromoteToPrimary()
        {
            // Like the other Invoke calls without Result or Wait, this does not wait for the hub,
            // so a failed call does not throw here.
            _eventHubProxy.Invoke("PromoteToPrimary");
        }

        public List<PlayerType> GetPlayerTypes(string module)
        {
            // Fetches every PlayerType, then filters by Module on the client; an unmatched module
            // gives an empty list.
            return GetResources<PlayerType>().Where(a => a.Module == module).ToList();
        }

        public Service RegisterService(Service regServer)
        {
            return RegisterDevice<Service>(regServer);
        }

        public Player RegisterPlayer(Player registerPlayer)
        {
            return RegisterDevice<Player>(registerPlayer);
        }

        public MobileApp RegisterApp(MobileApp registerMobileApp)
        {
            return RegisterDevice<MobileApp>(registerMobileApp);
        }

        public virtual List<PlaylistSegment> GetSegmentedPlaylist(string playerIdentifier, DateTimeOffset startTime, DateTimeOffset endTime, string extra = null)
        {
            var res = _odataClient.GetSegmentedPlaylist(playerIdentifier, startTime, endTime, extra);
            return res;
        }

        public List<BookingOccurrence> GetLayerBookingSegments(List<int> layerIds, DateTimeOffset startTime, DateTimeOffset endTime)
        {
            return _odataClient.GetLayerBookingSegments(layerIds, startTime, endTime);
        }

        public List<BookingOccurrence> GetTagFilterBookingSegments(List<int> tagFilterIds, DateTimeOffset startTime, DateTimeOffset endTime)
        {
            return _odataClient.GetTagFilterBookingSegments(tagFilterIds, startTime, endTime);
        }

        public List<Trigger> GetPlayerTriggers(string playerIdentifier)
        {
            // Blocks on Result until the hub replies; a hub failure surfaces as an
            // AggregateException.
            return _eventHubProxy.Invoke<List<Trigger>>("GetPlayerTriggers", playerIdentifier).Result;
        }

        public List<DataSource> GetServiceDataSources(string identifier)
        {
            // Looks the service up by identifier with id 0 and returns its related data sources,
            // with User and Settings expanded.
            return _odataClient.GetRelatedResources<Service, DataSource>(0, "?identifier=" + identifier + "&$expand=User,Settings");
        }

        private void OnSignalRError(Exception e)
        {
            log.Warn("Got SignalR connection error: Connection down ");
            // The exception detail is logged only at debug level.
            log.Debug("", e);
        }

        internal void OnConnectionClosed()
        {
            try
            {
                log.Info("SignalR: On connection closed");
            }
            catch (Exception e)
            {
                log.Warn("OnConnectionClosed error ");
                log.Debug("", e);
            }
        }

        /// <summary>
        /// Clearing _running first ends the heartbeat loop within about a second. The hub gets up
        /// to 10 seconds to stop before it is disposed. Any error during shutdown is swallowed.
        /// </summary>
        public void Stop()
        {
            try
            {
                log.Info("Stopping server connection...");
                _running = false;

                if (_hubConnection != null)
                {
                    _hubConnection.Stop(new TimeSpan(0, 0, 10));
                    _hubConnection.Dispose();
                    _hubConnection = null;
                }

                if (_odataClient != null)
                {
                    // The REST client is stopped but kept, so the field is not null after Stop.
                    _odataClient.Stop();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs a background loop that wakes every second and sends "Heartbeat" once its due time
        /// has passed. A success sets the next attempt two minutes later. A failure sets it five
        /// minutes later and rebuilds the hub. Example: a success at 12:00:00 makes the next send
        /// happen on the first tick after 12:02:00.
        /// </summary>
        private void StartHeartbeat()
        {
            _heartbeatThread = new Thread(new ParameterizedThreadStart(a =>
            {
                while (_running)
                {
                    try
                    {
                        Thread.Sleep(1000);

                        // Compared with the UTC clock, the same clock used to set the due time.
                        if (_nextHeartBeat < DateTime.UtcNow)
                        {
                            try
                            {
                                var ex = "bipbop";
                                // Wait turns the call into a blocking one, so a hub failure throws
                                // here and leads to the rebuild path.
                                _eventHubProxy.Invoke("Heartbeat", ex).Wait();
                                log.Debug("Server connection heartbeat success");
                                _nextHeartBeat = DateTime.UtcNow.AddMinutes(2);
                            }
                            catch (Exception)
                            {
                                log.Debug("Heartbeat failed, will reset connection");
                                _nextHeartBeat = DateTime.UtcNow.AddMinutes(5);

                                // Stop may have run while the heartbeat was waiting, and
                                // rebuilding after that would bring the hub back up.
                                if (!_running)
                                {
                                    break;
                                }

                                if (_hubConnection != null)
                                {
                                    // Stopping the old connection may take up to one minute before
                                    // it is disposed.
                                    _hubConnection.Stop(new TimeSpan(0, 1, 0));
                                    _hubConnection.Dispose();
                                    _hubConnection = null;
                                }

                                // Order is required: the new connection needs the token header
                                // before it starts; setup registers the stored handlers and
                                // starting replays the listener subscriptions.
                                SetupHubConnection();
                                // Puts back the last known token, which may be null if login never
                                // succeeded; the later StartSignalRConnection call still runs
                                // Authorize.
                                SetBearerToken(_accessToken, false);
                                StartSignalRConnection();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Debug("Failed to send heartbeat with error: " + ex);
                        // Also catches failures thrown by the rebuild itself, pushing the next
                        // attempt five minutes out.
                        _nextHeartBeat = DateTime.UtcNow.AddMinutes(5);
                    }
                }
            }));
            _heartbeatThread.Start();
        }

        public List<string> GetServicePlayerIdentifiers()
        {
            // Blocks until the hub answers; a hub failure surfaces as an AggregateException.
            return _eventHubProxy.Invoke<List<string>>("GetServicePlayerIdentifiers").Result;
        }

        public List<Player> GetServicePlayers(string identifier)
        {
            // Like GetServiceDataSources, but returns the service's players with the full Player
            // expand from the table.
            return _odataClient.GetRelatedResources<Service, Player>(0, "?identifier=" + identifier + "&" + _fullExpands[typeof(Player)]);
        }

        public void FailServerTask(int id)
        {
            _eventHubProxy.Invoke("FailServerTask", id);
        }

        /// <summary>
        /// Refreshes the token first when the cached one is missing or past its local expiry. Any
        /// failure, including a hub error, is logged at debug level and returns null.
        /// </summary>
        public ServerTask RequestWork(ServerTaskTypes serverTaskTypes, string filter, int maxWeight)
        {
            try
            {
                Authorize();
                return _eventHubProxy.Invoke<ServerTask>("RequestWork", serverTaskTypes, filter, maxWeight).Result;
            }
            catch (Exception ex)
            {
                log.Debug("Failed to request work:" + ex);
                return null;
            }
        }

        public bool IsAdmin()
        {
            return _odataClient.IsAdmin();
        }

        public void FinishServerTask(int id)
        {
            _eventHubProxy.Invoke("FinishServerTask", id);
        }

        public void KeepAliveServerTask(int id)
        {
            _eventHubProxy.Invoke("KeepAliveServerTask", id);
        }

        public PlayerVersion GetLatestPlayerVersion(string identifier)
        {
            return _odataClient.GetLatestPlayerVersion(identifier);
        }

        public ServiceVersion GetLatestServiceVersion(string type)
        {
            return _odataClient.GetLatestServiceVersion(type);
        }

        public string GetDatabaseVersion()
        {
            return _odataClient.GetDatabaseVersion();
        }

        public void ChangePlayerIdentifier(string oldPlayerIdentifier, string newPlayerIdentifier)
        {
            _eventHubProxy.Invoke("ChangePlayerIdentifier", oldPlayerIdentifier, newPlayerIdentifier);
        }

        public void ClearChildMedia(int id)
        {
            _eventHubProxy.Invoke("ClearChildMedia", id);
        }

        public Booking ResolveVideoBooking(string playerIdentifier, string mediaIdentifier)
        {
            // Blocks on Result until the hub returns the booking.
            return _eventHubProxy.Invoke<Booking>("ResolveVideoBooking", playerIdentifier, mediaIdentifier).Result;
        }

        public void StoreStatisticReport(DateTimeOffset collectionHour, List<StatisticReport> report)
        {
            _eventHubProxy.Invoke("StoreStatisticReport", collectionHour, report);
        }

        public Stream GetMediaFile(Media mediaItem)
        {
            return _odataClient.GetMediaFile(mediaItem);
        }

        public void FinishMediaConversion(Media mediaItem, bool isPrimaryConversion)
        {
            _eventHubProxy.Invoke("FinishMediaConversion", mediaItem, isPrimaryConversion);
        }

        public void FinishBookingConversion(Media videoMediaItem, int bookingId)
        {
            _eventHubProxy.Invoke("FinishBookingConversion", videoMediaItem, bookingId);
        }

        /// <summary>
        /// Registers on the current proxy only, without recording; the replay in SetupHubConnection
        /// relies on this so the list is not filled with duplicates.
        /// </summary>
        private void InternalOnPlayerEvent(Action<PlayerEvent> action)
        {
            _eventHubProxy.On("AddPlayerEvent", action);
        }

        /// <summary>
        /// Records the handler for replay after a rebuild, then registers it. Adding the same
        /// action twice records and registers it twice.
        /// </summary>
        public void OnPlayerEvent(Action<PlayerEvent> action)
        {
            _onPlayerEvents.Add(action);
            InternalOnPlayerEvent(action);
        }

        private void InternalOnDataSourceEvent(Action<DataSourceEvent> action)
        {
            _eventHubProxy.On("AddDataSourceEvent", action);
        }

        public void OnDataSourceEvent(Action<DataSourceEvent> action)
        {
            _onDataSourceEvents.Add(action);
            InternalOnDataSourceEvent(action);
        }

        private void InternalOnResourceChanged(Action<string, string, string> action)
        {
            _eventHubProxy.On("ResourceChanged", action);
        }

        public void OnResourceChanged(Action<string, string, string> action)
        {
            _onResourceChanged.Add(action);
            InternalOnResourceChanged(action);
        }

        private void InternalOnServiceEvent(Action<ServiceEvent> action)
        {
            _eventHubProxy.On("AddServiceEvent", action);
        }

        public void OnServiceEvent(Action<ServiceEvent> action)
        {
            _onServiceEvents.Add(action);
            InternalOnServiceEvent(action);
        }

        /// <summary>
        /// List.Remove drops only the first matching entry, so an identifier connected twice is
        /// still replayed once after a rebuild.
        /// </summary>
        public void DisconnectPlayer(string playerIdentifier)
        {
            _connectedPlayers.Remove(playerIdentifier);
            _eventHubProxy.Invoke("DisconnectPlayerEventListener", playerIdentifier);
        }

        /// <summary>
        /// Unlike DisconnectPlayer, this leaves the recorded list untouched.
        /// </summary>
        public virtual void DisconnectSmilPlayer(string playerIdentifier)
        {
            _eventHubProxy.Invoke("Disconnect", playerIdentifier);
        }

        /// <summary>
        /// Invokes without recording; the replay in StartSignalRConnection uses it so identifiers
        /// are not added again.
        /// </summary>
        private void InternalConnectPlayer(string playerIdentifier)
        {
            _eventHubProxy.Invoke("ConnectPlayerEventListener", playerIdentifier);
        }

        /// <summary>
        /// Records the identifier so StartSignalRConnection replays it on each new connection;
        /// duplicates are kept.
        /// </summary>
        public void ConnectPlayer(string playerIdentifier)
        {
            _connectedPlayers.Add(playerIdentifier);
            InternalConnectPlayer(playerIdentifier);
        }

        /// <summary>
        /// Not recorded, so this subscription is not replayed after the heartbeat rebuilds the hub.
        /// </summary>
        public virtual void ConnectSmilPlayer(string playerIdentifier)
        {
            _eventHubProxy.Invoke("Connect", playerIdentifier);
        }

        public void DisconnectDataSource(string identifier)
        {
            _connectedDataSources.Remove(identifier);
            _eventHubProxy.Invoke("DisconnectDataSource", identifier);
        }

        /// <summary>
        /// Public but does not record the identifier; only ConnectDataSource makes a subscription
        /// that survives a rebuild.
        /// </summary>
        public void InternalConnectDataSource(string identifier)
        {
            _eventHubProxy.Invoke("ConnectDataSource", identifier);
        }

        public void ConnectDataSource(string identifier)
        {
            _connectedDataSources.Add(identifier);
            InternalConnectDataSource(identifier);
        }

        public void FeedChanged(string url)
        {
            _eventHubProxy.Invoke("FeedChanged", url);
        }

        public void SetActiveSite(int siteId)
        {
            _odataClient.SetActiveSite(siteId);
        }

        public Media UploadMedia(System.IO.Stream stream, Media uploadMedia, bool synced = false, int replaceMediaId = 0, string communicationKey = null)
        {
            return _odataClient.UploadMedia(stream, uploadMedia, synced, replaceMediaId, communicationKey);
        }

        public Site GetActiveSite()
        {
            return _odataClient.GetActiveSite();
        }

        public Media AddChildMedia(Stream stream, Media childMedia, int parentMediaId, bool replaceOriginal)
        {
            return _odataClient.AddChildMedia(stream, childMedia, parentMediaId, replaceOriginal);
        }

        public void UploadThumbnail<T>(Stream stream, int resourceId)
        {
            _odataClient.UploadThumbnail<T>(stream, resourceId);
        }

        /// <summary>
        /// Returns a second connection for another user. It starts with SignalR delayed and with
        /// null credentials, and it gets a bearer token that this connection's client obtains for
        /// userId. Because that token and a fresh one-day expiry are set before the hub starts,
        /// Authorize in StartSignalRConnection returns true without a password login. The new
        /// connection uses the default 30-minute timeout and runs its own heartbeat thread until
        /// Stop is called on it.
        /// </summary>
        public Valvavel.Contracts.Server.IServerConnection AssumeIdentity(int userId, bool delaySignalRStart = false)
        {
            ServerConnection sc = new ServerConnection(true);
            sc.Start(_identifier, _url, null, null);
            var bearer = _odataClient.AssumeIdentity(userId);
            sc.SetBearerToken(bearer);

            if (!delaySignalRStart)
            {
                sc.StartSignalRConnection();
            }

            return sc;
        }

        public void SetTriggerStatus(int triggerId, bool status)
        {
            _odataClient.SetTriggerStatus(triggerId, status);
        }

        public List<Media> GetFolderMedia(int folderId)
        {
            // Uses an empty query, so the folder's media come back without any expand.
            return _odataClient.GetRelatedResources<MediaFolder, Media>(folderId, "");
        }

        public void ReplaceMedia(int orgMediaId, int newMediaId)
        {
            _odataClient.ReplaceMedia(orgMediaId, newMediaId);
        }

        public void SetupFirstSite(SiteSetup siteSetup)
        {
            _odataClient.SetupFirstSite(siteSetup);
        }

        public void ImportDefaultContent(int siteId)
        {
            _odataClient.ImportDefaultContent(siteId);
        }

        public UserEnvironment GetUserEnvironment()
        {
            return _odataClient.GetUserEnvironment();
        }

        public void TriggerPlayerEvent(int id, PlayerEventTypes playerEventTypes)
        {
            _odataClient.TriggerPlayerEvent(id, playerEventTypes);
        }

        public void TriggerDataSourceEvent(int id, DataSourceEventTypes dataSourceEventTypes)
        {
            _odataClient.TriggerDataSourceEvent(id, dataSourceEventTypes);
        }

        /// <summary>
        /// Not recorded, so this listener is not re-subscribed after the heartbeat rebuilds the
        /// hub.
        /// </summary>
        public void ConnectResourceListener(string siteIdentifier)
        {
            _eventHubProxy.Invoke("ConnectResourceListener", siteIdentifier);
        }

        public Media GetMediaItemByUpgradeIdentifer(string upgradeIdentifier)
        {
            throw new NotImplementedException("GetMediaItemByUpgradeIdentifer Not yet implemented in Valvavel 10.");
        }

        public string AccessToken
        {
            // Read from the REST client rather than from _accessToken.
            get { return _odataClient.AccessToken; }
        }

        public void WriteWidgetFile(Media media, string fileName, string fileContent)
        {
            _odataClient.WriteWidgetFile(media, fileName, fileContent);
        }

        public void DeleteWidgetFile(Media media, string fileName)
        {
            _odataClient.DeleteWidgetFile(media, fileName);
        }

        public Stream Export<T>(T resource, bool sync = false) where T : AldeVel.Models.Base.Resource
        {
            return _odataClient.Export(resource, sync);
        }

        public void TriggerResourceSync<T>(T resource) where T : Resource
        {
            _odataClient.TriggerResourceSync(resource);
        }

        /// <summary>
        /// Fast path: a non-empty cached token that is still before its local expiry returns true
        /// without taking the lock. Any exception is logged and returns false.
        /// </summary>
        public bool Authorize()
        {
            try
            {
                if (!string.IsNullOrEmpty(_accessToken) && _tokenExpire > DateTime.UtcNow)
                {
                    return true;
                }

                string accessToken;

                lock (_authorizeLock)
                {
                    // A null result returns false and leaves the previous token and its expiry in
                    // place.
                    accessToken = AuthenticateForAccessToken(_serviceRoot, _username, _password, _cookies);

                    if (accessToken == null)
                    {
                        return false;
                    }

                    _accessToken = accessToken;
                    // SetBearerToken also sets a new one-day expiry and updates the REST client
                    // and the hub header.
                    SetBearerToken(accessToken);
                    log.Info("Server connection is logged in");
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.Warn("Failed to authenticate with error: " + ex);
                return false;
            }
        }

        /// <summary>
        /// Uses the OAuth2 resource-owner password grant with the "api" scope. It blocks until the
        /// response arrives and returns null on an HTTP error, a login error or an empty token.
        /// </summary>
        public static string AuthenticateForAccessToken(Uri serviceRoot, string username, string password, CookieContainer cookies)
        {
            var handler = new HttpClientHandler()
            {
                CookieContainer = cookies,
                UseCookies = true,
                UseDefaultCredentials = false
            };

            var client = new OAuth2Client(new Uri(serviceRoot, "/auth/connect/token"), "roclient", "secret", handler);
            log.Info("Sending request to server to authorize server connection with username " + username);
            var response = client.RequestResourceOwnerPasswordAsync(username, password, "api").Result;

            if (response.IsHttpError)
            {
                log.Warn("Failed to authorize valvavel client " + username + ". Got http error: " + response.HttpErrorStatusCode + "," + response.HttpErrorReason);
                return null;
            }

            if (response.IsError)
            {
                log.Warn("Failed to authorize valvavel client " + username + ". Got login error: " + response.Error);
                return null;
            }

            if (response == null || string.IsNullOrEmpty(response.AccessToken))
            {
                log.Warn("Failed to authorize valvavel client " + username + ". Got authentication error: " + response.Error);
                return null;
            }

            return response.AccessToken;
        }

        public void UpdateLicenses()
        {
            _odataClient.UpdateLicenses();
        }

        public void UpdateLicensesForSite(int siteId)
        {
            _odataClient.UpdateLicencesForSite(siteId);
        }

        public void SetFavorite<T>(int resourceId, bool isFavorite)
        {
            _odataClient.SetFavorite<T>(resourceId, isFavorite);
        }

        public void RequestWayfinderRoomUpdate(Action<string> action)
        {
            // Registered on the current proxy only and never recorded, so this handler is lost
            // when the heartbeat rebuilds the hub; the same holds for the two Wayfinder booking
            // handlers below.
            _eventHubProxy.On("RequestWayfinderRoomUpdate", action);
        }

        public void RequestWayfinderCreateBooking(Action<Booking> bookings)
        {
            _eventHubProxy.On("RequestWayfinderCreateBooking", bookings);
        }

        public void RequestWayfinderDeleteBooking(Action<Booking> bookings)
        {
            _eventHubProxy.On("RequestWayfinderDeleteBooking", bookings);
        }

        public void ConnectWayfinderRoomImporter(string roomIdentifier)
        {
            _eventHubProxy.Invoke("ConnectWayfinderRoomImporter", roomIdentifier);
        }

        public void TriggerWayfinderRoomChanged(string identifier, List<Booking> bookings, List<Booking> allbookings)
        {
            _eventHubProxy.Invoke("TriggerWayfinderRoomChanged", identifier, bookings, allbookings);
        }

        /// <summary>
        /// Subscribes on the server, then registers the handler. Neither step is recorded, so both
        /// must be repeated after a hub rebuild.
        /// </summary>
        public void ConnectMessageListener(string subscriptionKey, Action<string> action)
        {
            _eventHubProxy.Invoke("ConnectMessageListener", subscriptionKey);
            _eventHubProxy.On("PlayerConsoleMessage", action);
        }

        public void SendMessageToListeners(string subscriptionKey, string message)
        {
            // Sends through the hub method of the same name that ConnectMessageListener's handlers
            // listen on.
            _eventHubProxy.Invoke("PlayerConsoleMessage", subscriptionKey, message);
        }

        public void AddLogEvent(string resourceIdentifier, string message)
        {
            _eventHubProxy.Invoke("AddLogEvent", resourceIdentifier, message);
        }

        public List<License> GetLicenseStatus()
        {
            return _odataClient.GetLicenseStatus();
        }

        public void ClearOldServerTasks()
        {
            _odataClient.ClearOldServerTasks();
        }

        public string Identifier
        {
            // The identifier passed to Start; AssumeIdentity copies it into the new connection.
            get { return this._identifier; }
        }

        public string UserName
        {
            get { return this._username; }
        }
    }
}
