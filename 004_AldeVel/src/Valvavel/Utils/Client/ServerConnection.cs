/*
 * Connects a client to the server in two ways: a REST client for reading and writing resources,
 * and a SignalR hub proxy for realtime events and remote calls. The constructor only fills a table
 * of $expand queries. Start builds the REST client and the hub connection, and either starts
 * SignalR at once or leaves that to a later StartSignalRConnection call. StartSignalRConnection
 * logs in through Authorize, starts the hub, re-applies every stored event handler and player or
 * data source subscription, and then launches a heartbeat thread that rebuilds the hub when a
 * heartbeat fails. The cookie container and the bearer token are shared by the REST client, the
 * hub headers and the token request. Start must run before any other call.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Net.Http;
using log4net;
using Newtonsoft.Json;
using AldeVel.Models;
using AldeVel.Models.Profiles;
using AldeVel.Models.Base;
using AldeVel.Models.Events;
using Microsoft.AspNet.SignalR.Client;
using AldeVel.Models.Settings;
using AldeVel.Models.Feeds;
using AldeVel.Models.Status;
using System.Linq;
using AldeVel.Models.Playlist;
using AldeVel.Entities;
using System.IO;
using Valvavel.Contracts.Server;

namespace Valvavel.Utils.Client
{
    /// <summary>
    /// Implements both the server connection and the authentication contracts on one object. The
    /// login state (_accessToken, _tokenExpire) is held here and pushed into the REST client and
    /// the hub headers through SetBearerToken.
    /// </summary>
    public class ServerConnection : IServerConnection, IServerAuthentication
    {
        /// <summary>
        /// Created in Start, and every REST call in this class goes through it. SetBearerToken also
        /// uses it as its lock object, so any call made before Start fails on a null reference.
        /// </summary>
        protected ValvavelClient _odataClient;

        private static ILog log = LogManager.GetLogger(typeof(ServerConnection));

        /// <summary>
        /// Static, so all instances share it. Only AuthenticateForAccessToken uses it. It does not
        /// send default Windows credentials, so login depends on the posted form alone.
        /// </summary>
        private static HttpClient _httpClient = new HttpClient(new HttpClientHandler { UseDefaultCredentials = false });

        /// <summary>
        /// Maps each entity type to the OData query text used when fullExpand is requested. Any
        /// full-expand lookup for a type missing here throws KeyNotFoundException. A type mapped to
        /// an empty string produces a query of just "?".
        /// </summary>
        private Dictionary<Type, string> _fullExpands = new Dictionary<Type, string>();

        /// <summary>
        /// The proxy for the "EventHub" hub on the current hub connection. SetupHubConnection
        /// replaces it with a new one, and handlers registered on the old proxy do not move to the
        /// new one.
        /// </summary>
        private IHubProxy _eventHubProxy;
        protected HubConnection _hubConnection;
        /// <summary>
        /// Set at the end of Start, including when the SignalR start was deferred, so it only means
        /// that Start completed without throwing.
        /// </summary>
        private bool _connectionReady;

        /// <summary>
        /// The REST root built in Start as url + "/api". Authorize also passes it to
        /// AuthenticateForAccessToken.
        /// </summary>
        private Uri _serviceRoot;

        protected string _connectionName = "";

        /// <summary>
        /// True while the SignalR start is deferred. StartSignalRConnection clears it after every
        /// start attempt, whatever the resulting state, and AddLogEvent sends nothing while it is
        /// still true.
        /// </summary>
        private bool _delaySignalRStart;

        /// <summary>
        /// One container shared by the REST client and each hub connection that SetupHubConnection
        /// builds, so cookies set by one are sent by the other. Authorize also passes it to
        /// AuthenticateForAccessToken.
        /// </summary>
        private CookieContainer _cookies = new CookieContainer();

        // Hub implementation

        protected bool isInternalConnection = false;
        /// <summary>
        /// Sent as the "Identifier" query value on every hub connection that SetupHubConnection
        /// builds.
        /// </summary>
        protected string _identifier;
        protected string _url;

        /// <summary>
        /// Kept so that Authorize can log in again after the cached token expires. AssumeIdentity
        /// starts a connection with both values null.
        /// </summary>
        private string _username;
        private string _password;

        /// <summary>
        /// These lists record every handler given to the public On… methods. StartSignalRConnection
        /// re-registers them on the current proxy, which has to happen after SetupHubConnection
        /// builds a new one.
        /// </summary>
        private List<Action<PlayerEvent>> _onPlayerEvents = new List<Action<PlayerEvent>>();
        private List<Action<DataSourceEvent>> _onDataSourceEvents = new List<Action<DataSourceEvent>>();
        private List<Action<ServiceEvent>> _onServiceEvents = new List<Action<ServiceEvent>>();
        private List<Action<string, string, string>> _onResourceChanged = new List<Action<string, string, string>>();

        /// <summary>
        /// Identifiers passed to ConnectPlayer and ConnectDataSource. StartSignalRConnection
        /// invokes the connect call again for each one after the hub starts.
        /// </summary>
        private List<string> _connectedPlayers = new List<string>();
        private List<string> _connectedDataSources = new List<string>();

        /// <summary>
        /// The constructor always overwrites this value. Start then passes it to the REST client
        /// settings.
        /// </summary>
        private TimeSpan _connectionTimeout = new TimeSpan(0, 30, 0);

        /// <summary>
        /// Used only in the start log message. It is post-incremented, so the first start logs 1.
        /// </summary>
        private int _startCount = 1;

        /// <summary>
        /// Each StartHeartbeat call creates a new thread and stores it here, replacing the previous
        /// reference.
        /// </summary>
        private Thread _heartbeatThread;
        /// <summary>
        /// Cleared by Stop. The heartbeat loop checks it after each one-second sleep and before it
        /// rebuilds the hub.
        /// </summary>
        private bool _running = true;
        /// <summary>
        /// Set when the object is built, so the first heartbeat goes out about five minutes after
        /// construction unless OnSignalRError brings it forward.
        /// </summary>
        private DateTime _nextHeartBeat = DateTime.UtcNow.AddMinutes(5);

        /// <summary>
        /// Stores the settings and fills the expand table without any network activity. Start opens
        /// the connections.
        /// </summary>
        public ServerConnection(string connectionName, bool delaySignalRStart = false, TimeSpan? connectionTimeout = null)
        {
            _connectionName = connectionName;

            _delaySignalRStart = delaySignalRStart;
            // With no timeout given, the REST client gets 30 minutes.
            if (connectionTimeout == null)
            {
                _connectionTimeout = new TimeSpan(0, 30, 0);
            }
            else
            {
                _connectionTimeout = connectionTimeout.Value;
            }

            // Nested $expand clauses load related entities several levels deep in one request.
            // Here a Player comes back with its screens, each screen's layout, theme and layers,
            // and each layer's triggers.
            _fullExpands.Add(typeof(Player), "$expand=PlayerProfile,MediaServer,RenderProperties,Settings,MetaData,Screens($expand=ScreenLayout($expand=RenderProperties,Theme($expand=Settings)),RenderProperties,ScreenLayers($expand=Layer,LayerProfile,RenderProperties,Trigger($expand=Settings),TouchTrigger($expand=Settings)))");
            _fullExpands.Add(typeof(Layer), "$expand=Media,Groups,ScreenLayouts,LayerProfile,RenderProperties,Trigger");
            _fullExpands.Add(typeof(Group), "$expand=Users,Screens,Layers,MemberOf,Members,Triggers,TagFilters");
            _fullExpands.Add(typeof(Booking), "$expand=Revisions($expand=Booking),Settings,BookingEffectMedia,Layers,MediaBookings($expand=MediaBookingElements($expand=Media,Settings))");
            _fullExpands.Add(typeof(Screen), "$expand=Groups,ScreenLayers($expand=Layer),ScreenLayout,RenderProperties,Folder,Player");
            _fullExpands.Add(typeof(Service), "$expand=Plugins($expand=Settings),Roles($expand=Settings),Players,DataSources,Settings,MetaData");
            _fullExpands.Add(typeof(Media), "$expand=Folder,Children,DefaultSettings,MetaData,UsedMedia,MediaUsedBy");
            _fullExpands.Add(typeof(SiteTheme), "$expand=LogoImage,Settings");
            _fullExpands.Add(typeof(Site), "$expand=SiteProfile,Parent,Theme,Settings,SiteProfiles,SiteThemes,Licenses,Services,Triggers,PlayerProfiles,Users,Screens,Layers,Players,ScreenLayouts,UserProfiles,Folders");
            _fullExpands.Add(typeof(User), "$expand=UserProfile,PrivateGroup,PrivateFolder,Groups,Settings,ActiveSite");
            _fullExpands.Add(typeof(ScreenLayout), "$expand=Screens,ScreenLayoutLayers($expand=LayerProfile,Trigger,DefaultChannel,Layer($expand=DirectMedia),RenderProperties),RenderProperties,Theme");
            _fullExpands.Add(typeof(SiteProfile), "$expand=Sites,Settings");
            _fullExpands.Add(typeof(PlayerProfile), "$expand=Players,Settings");
            _fullExpands.Add(typeof(UserProfile), "$expand=Users,Settings,Permissions");
            _fullExpands.Add(typeof(Trigger), "$expand=Groups,ScreenTriggers,Screen");
            // An empty entry still allows full-expand lookups for this type; the request query is
            // then just "?".
            _fullExpands.Add(typeof(HelpText), "");
            _fullExpands.Add(typeof(Feed), "$expand=Groups,Settings,Data($expand=Media),LogoImage");
            _fullExpands.Add(typeof(FeedEntry), "$expand=Feed,Media");
            _fullExpands.Add(typeof(MobileApp), "$expand=Settings,MetaData,User");
            _fullExpands.Add(typeof(ScreenLayoutTheme), "$expand=LogoImage,Settings,SpriteSheet,Background,Font");
            _fullExpands.Add(typeof(DataSource), "$expand=MediaLibraryFolder,Service,Settings,User,Feed");
            _fullExpands.Add(typeof(MediaFolder), "$expand=Groups,FolderMediaItem,Parent,Folders,Media($expand=Children),FolderPermissions");
            _fullExpands.Add(typeof(ScreenFolder), "$expand=Parent,Folders,Screens");
            _fullExpands.Add(typeof(DevApp), "");
            _fullExpands.Add(typeof(EmailTemplate), "");
            _fullExpands.Add(typeof(Tag), "");
            _fullExpands.Add(typeof(TagFilter), "$expand=Groups");

            log.Info("New server connection (" + _connectionName + ") created (delay signalr start=" + delaySignalRStart + ")");

            // This pushes the expiry one day ahead, but _accessToken is still null, so the first
            // Authorize call still logs in.
            _tokenExpire = DateTime.UtcNow.Add(_tokenExpireInterval);
        }

        /// <summary>
        /// Passes the call straight to the REST client, so it needs Start to have run first.
        /// </summary>
        public void AddPrivateLabel<T>(int resourceId, string label) where T : ILabelResource
        {
            _odataClient.AddPrivateLabel<T>(resourceId, label);
        }

        public bool IsConnectionReady { get { return _connectionReady; } }

        public string Url { get { return _url; } }

        public void Start(string identifier, string url = "http://localhost", string username = "admin", string password = "ValvaVel")
        {
            try
            {
                this._url = url;
                _identifier = identifier;
                _serviceRoot = new Uri(url + "/api");
                _username = username;
                _password = password;

                // A missing identifier is only logged; setup continues and the hub query carries
                // the empty or null value.
                if (String.IsNullOrEmpty(identifier))
                {
                    log.Error("Identifier cannot be null for server connection (" + _connectionName + ")");
                }

                // The REST client gets this object, the credentials, the timeout and the shared
                // cookie container.
                _odataClient = new ValvavelClient(this, new ValvavelClientSettings(_serviceRoot, username, password, _connectionTimeout), _cookies, isInternalConnection);

                // The hub connection and proxy are always built here, so the On… and Connect…
                // methods can register before SignalR is started.
                SetupHubConnection();
                if (!_delaySignalRStart)
                {
                    StartSignalRConnection();
                }
                else
                {
                    log.Info("Will delay start of SignalR connection for this server connection (" + _connectionName + ")");
                }

                // Reached even when SignalR start was deferred or did not reach Connected, because
                // StartSignalRConnection catches its own errors.
                _connectionReady = true;

                log.Info("SignalR connection (" + _connectionName + ") ready");
            }
            catch (Exception e)
            {
                log.Warn("Failed to setup server connection (" + _connectionName + ") with error: " + e);
                throw;
            }
        }

        /// <summary>
        /// Builds a new hub connection and proxy each time it is called. The heartbeat disposes the
        /// old connection before calling it again. Stored event handlers are not attached here;
        /// StartSignalRConnection re-applies them.
        /// </summary>
        private void SetupHubConnection()
        {
            var query = new Dictionary<string, string>();
            query.Add("Identifier", _identifier);
            _hubConnection = new HubConnection(_url + "/valvavelserver10/realtime", query);
            // Shares the cookie container with the REST client.
            _hubConnection.CookieContainer = _cookies;
            // With this setting, we temporarily follow the default windows behaviour
            // When the server default proxy configuration is fully enabled, this should be removed

#pragma warning disable SYSLIB0014 // suppress warning for ServicePointManager::get_DefaultWebProxy
            if (!isInternalConnection)
            {
                // External connections use the system default proxy when there is one, and keep
                // the library default otherwise.
                if (WebRequest.DefaultWebProxy != null)
                {
                    _hubConnection.Proxy = WebRequest.DefaultWebProxy;
                }
            }
            else
            {
                // The use of this code is to avoid the signalR connection to be routed
                // through a proxy in cases where it would be wrongly induced by
                // hosted environments. This is for the use of the MaintenanceSite server in the player
                // We don't need this setting if the IP is in the list or the proxy was auto-detected (URL filled).
                _hubConnection.Proxy = null;
            }
#pragma warning restore SYSLIB0014

            // Full SignalR tracing is turned on only while debug logging is on for this logger.
            if (log.IsDebugEnabled)
            {
                _hubConnection.TraceLevel = TraceLevels.All;
            }

            log.Info("Preparing for SignalR hub connection (" + _connectionName + ") to url " + _url + "/valvavelserver10/realtime");

            // The Closed and Error handlers are attached to each new connection, so a rebuilt hub
            // still reports closures and errors.
            _eventHubProxy = _hubConnection.CreateHubProxy("EventHub");
            _hubConnection.Closed += () => OnConnectionClosed();
            _hubConnection.Error += (e) => OnSignalRError(e);
        }

        /// <summary>
        /// Logs in, starts the hub, and once it is connected re-applies all stored registrations.
        /// Errors are logged rather than thrown. The heartbeat thread is started in every case,
        /// including on failure, so a later heartbeat can trigger a rebuild.
        /// </summary>
        public void StartSignalRConnection()
        {
            try
            {
                // The result is not checked. If login fails, the hub starts with whatever
                // Authorization header SetBearerToken set last.
                Authorize();

                log.Info("Will now start SignalR connection for server connection (" + _connectionName + "), startcount: " + _startCount++);
                // Waits up to 300000 ms, which is five minutes. Wait returns false on timeout
                // without throwing, so the state check below is what detects a start that did not
                // finish.
                _hubConnection.Start().Wait(300000);
                // Cleared whatever the outcome, which lets AddLogEvent try to send from now on.
                _delaySignalRStart = false;

                log.Info("SignalR connection started for server connection (" + _connectionName + ")!");
                // The stored registrations are replayed only when the hub is connected; otherwise
                // they wait for the next successful start.
                if (_hubConnection.State != ConnectionState.Connected)
                {
                    log.Warn("Failed to start signalr connection (" + _connectionName + "), it is still " + _hubConnection.State);
                }
                else
                {
                    // ToList copies each list, so handlers or identifiers added on another thread
                    // during the replay do not break the enumeration.
                    foreach (var e in _onPlayerEvents.ToList())
                    {
                        InternalOnPlayerEvent(e);
                    }

                    foreach (var e in _onDataSourceEvents.ToList())
                    {
                        InternalOnDataSourceEvent(e);
                    }

                    foreach (var e in _onServiceEvents.ToList())
                    {
                        InternalOnServiceEvent(e);
                    }

                    foreach (var a in _onResourceChanged.ToList())
                    {
                        InternalOnResourceChanged(a);
                    }

                    // Asks the hub again to send events for each player that was connected before
                    // a rebuild.
                    foreach (var cp in _connectedPlayers.ToList())
                    {
                        InternalConnectPlayer(cp);
                    }

                    foreach (var cp in _connectedDataSources.ToList())
                    {
                        InternalConnectDataSource(cp);
                    }
                }
            }
            catch (Exception e)
            {
                log.Warn("Failed to start signalr connection (" + _connectionName + ") with error: " + e);
            }
            finally
            {
                // Each call starts a new heartbeat thread. The heartbeat's reconnect path ends its
                // own loop right after calling this method, so that a single thread keeps running.
                StartHeartbeat();
            }
        }

        /// <summary>
        /// Puts the token in three places: the cached field that Authorize checks, the REST client,
        /// and the hub Authorization header that the next hub Start sends. If updateExpire is true,
        /// the token is treated as valid for one day from now.
        /// </summary>
        protected void SetBearerToken(string bearerToken, bool updateExpire = true)
        {
            try
            {
                if (updateExpire)
                {
                    _tokenExpire = DateTime.UtcNow.Add(_tokenExpireInterval);
                }
                // The lock keeps the three assignments together against another thread that sets a
                // token at the same time. If Start has not run, the null lock target throws, and
                // the catch below logs the error.
                lock (_odataClient)
                {
                    _accessToken = bearerToken;
                    _odataClient.SetBearerToken(bearerToken);
                    _hubConnection.Headers["Authorization"] = "Bearer " + bearerToken;
                }
            }
            catch (Exception e)
            {
                log.Warn("Failed to set bearer token with error: " + e);
            }
        }

        /// <summary>
        /// Re-reads an entity by its Id with full expansion, so the result carries the related data
        /// listed in the expand table.
        /// </summary>
        public virtual T GetResource<T>(T resource) where T : Entity
        {
            return GetResource<T>(resource.Id, true);
        }

        /// <summary>
        /// With fullExpand, query is ignored and the expand text is used instead. For example,
        /// GetResource&lt;Layer&gt;(7) requests resource 7 with "?$expand=Media,Groups,…", and
        /// GetResource&lt;Tag&gt;(7) sends just "?".
        /// </summary>
        public virtual T GetResource<T>(int id, bool fullExpand = true, String query = null)
        {
            if (fullExpand)
            {
                var expand = _fullExpands[typeof(T)];
                return _odataClient.GetResource<T>(id, "?" + expand);
            }
            else
            {
                // Without fullExpand, the caller's query is passed through unchanged, including
                // null.
                return _odataClient.GetResource<T>(id, query);
            }
        }

        /// <summary>
        /// Looks the record up by identifier instead of key. Id 0 together with the identifier
        /// query value selects it.
        /// </summary>
        public virtual T GetResource<T>(String identifier, bool fullExpand = true)
        {
            if (fullExpand)
            {
                var expand = _fullExpands[typeof(T)];
                // Id 0 together with an identifier query selects the record by identifier rather
                // than by key. The identifier is escaped into the query.
                return _odataClient.GetResource<T>(0, "?identifier=" + Uri.EscapeDataString(identifier) + "&" + expand);
            }
            else
            {
                return _odataClient.GetResource<T>(0, "?identifier=" + Uri.EscapeDataString(identifier));
            }
        }

        /// <summary>
        /// Same query shape as GetResource(string), but sent through the client's public-resource
        /// call.
        /// </summary>
        public T GetPublicResource<T>(String identifier, bool fullExpand = true)
        {
            if (fullExpand)
            {
                var expand = _fullExpands[typeof(T)];
                return _odataClient.GetPublicResource<T>(0, "?identifier=" + Uri.EscapeDataString(identifier) + "&" + expand);
            }
            else
            {
                return _odataClient.GetPublicResource<T>(0, "?identifier=" + Uri.EscapeDataString(identifier));
            }
        }

        /// <summary>
        /// A null query is passed to the client unchanged.
        /// </summary>
        public List<T> GetResources<T>(String query = null)
        {
            return _odataClient.GetResources<T>(query);
        }

        /// <summary>
        /// Only new entities (Id 0) are accepted here; anything else throws. With fullExpand, the
        /// entity is created and then fetched again by its new Id with the expand query, so the
        /// result includes related data the create response may not contain.
        /// </summary>
        public T CreateResource<T>(T resource, bool fullExpand = true, string queryString = "") where T : Entity
        {
            if (resource.Id != 0)
            {
                throw new Exception("Use UpdateResource to update an existing resource");
            }

            if (fullExpand)
            {
                var created = _odataClient.CreateResource(resource, queryString);
                // If creation returns null, null is returned and nothing is fetched.
                if (created == null) return created;
                var expand = _fullExpands[typeof(T)];
                return _odataClient.GetResource<T>(created.Id, "?" + expand);
            }

            return _odataClient.CreateResource<T>(resource, queryString);
        }

        /// <summary>
        /// Same check as UpdateResource, but always sends an empty query string.
        /// </summary>
        public void UpdateResourceSettings<T>(T resource) where T : Entity
        {
            if (resource.Id == 0)
            {
                throw new Exception("Use CreateResource to create a new resource");
            }

            _odataClient.UpdateResource(resource, "");
        }

        public void UpdateResource<T>(T resource, string queryString = "") where T : Entity
        {
            if (resource.Id == 0)
            {
                throw new Exception("Use CreateResource to create a new resource");
            }

            _odataClient.UpdateResource(resource, queryString);
        }

        /// <summary>
        /// Picks create or update from the Id: 0 means create. The created entity is not returned,
        /// so a caller that needs the new Id has to call CreateResource directly.
        /// </summary>
        public void SaveResource<T>(T resource, string queryString = "") where T : Entity
        {
            if (resource.Id == 0)
            {
                // Created without the extra expand fetch.
                CreateResource(resource, false, queryString);
            }
            else
            {
                UpdateResource(resource, queryString);
            }
        }

        /// <summary>
        /// Equivalent to UpdateResource with an empty query, and throws the same way when Id is 0.
        /// </summary>
        public void SaveResourceSettings<T>(T resource) where T : Entity
        {
            UpdateResource(resource);
        }

        /// <summary>
        /// The force flag is passed on only when it is true; otherwise the single-argument client
        /// overload is used.
        /// </summary>
        public bool DeleteResource<T>(int id, bool force = false)
        {
            if (force)
            {
                return _odataClient.DeleteResource<T>(id, force);
            }
            return _odataClient.DeleteResource<T>(id);
        }

        /// <summary>
        /// Deletes by the entity's Id without forcing.
        /// </summary>
        public bool DeleteResource<T>(T resource) where T : Entity
        {
            return _odataClient.DeleteResource<T>(resource.Id);
        }

        public BaseSettings GetServerSettings()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sends the hub call without waiting for the returned task, so a hub failure does not
        /// surface here.
        /// </summary>
        public virtual void PromoteToPrimary(String identifier)
        {
            var task = _eventHubProxy.Invoke("PromoteToPrimary");
        }

        // Should be moved to plugin when we create modular scheduler plugins
        public List<PlayerType> GetPlayerTypes(string module)
        {
            // Fetches every PlayerType and filters by module in memory. The comparison is ordinal
            // string equality, so it is case-sensitive.
            return GetResources<PlayerType>().Where(a => a.Module == module).ToList();
        }

        /// <summary>
        /// Creates or updates a device matched by identifier and returns it fully expanded. If no
        /// device has that identifier, it creates one and reads it back by its new Id. Otherwise it
        /// copies the existing Id onto the incoming object, updates it, and reads it back by
        /// identifier.
        /// </summary>
        public T RegisterDevice<T>(T registerDevice) where T : AldeVel.Models.Base.Device
        {
            var device = _odataClient.GetResource<T>(0, "?identifier=" + registerDevice.Identifier + "&" + _fullExpands[typeof(T)]);
            if (device == null)
            {
                var createdDevice = _odataClient.CreateResource<T>(registerDevice, "");
                // The created entity is read back with the full expand query instead of being
                // returned as the create call gave it.
                device = _odataClient.GetResource<T>(createdDevice.Id, "?" + _fullExpands[typeof(T)]);
            }
            else
            {
                // Copying the server Id onto the incoming object makes the update target the
                // existing record; the Id the caller passed in is overwritten.
                registerDevice.Id = device.Id;
                _odataClient.UpdateResource(registerDevice, "");
                // This read goes through GetResource(string), which escapes the identifier and
                // applies full expansion.
                device = GetResource<T>(registerDevice.Identifier);
            }
            return device;
        }

        /// <summary>
        /// Thin wrappers over RegisterDevice. Each depends on its type having an entry in the
        /// expand table.
        /// </summary>
        public Service RegisterService(Service regServer)
        {
            return RegisterDevice(regServer);
        }

        public Player RegisterPlayer(Player registerPlayer)
        {
            return RegisterDevice(registerPlayer);
        }

        public MobileApp RegisterApp(MobileApp registerMobileApp)
        {
            return RegisterDevice(registerMobileApp);
        }

        public virtual List<PlaylistSegment> GetSegmentedPlaylist(string playerIdentifier, DateTimeOffset startTime, DateTimeOffset endTime, string extra = null)
        {
            return _odataClient.GetSegmentedPlaylist(playerIdentifier, startTime, endTime, extra);
        }

        public List<BookingOccurrence> GetLayerBookingSegments(List<int> layerIds, DateTimeOffset startTime, DateTimeOffset endTime)
        {
            return _odataClient.GetLayerBookingSegments(layerIds, startTime, endTime);
        }

        public List<BookingOccurrence> GetTagFilterBookingSegments(List<int> tagFilterIds, DateTimeOffset startTime, DateTimeOffset endTime)
        {
            return _odataClient.GetTagFilterBookingSegments(tagFilterIds, startTime, endTime);
        }

        /// <summary>
        /// Blocks the calling thread on the hub call's Result. A hub failure comes back as an
        /// AggregateException.
        /// </summary>
        public virtual List<Trigger> GetPlayerTriggers(String playerIdentifier)
        {
            var triggers = _eventHubProxy.Invoke<List<Trigger>>("GetPlayerTriggers", new object[] { playerIdentifier }).Result;
            return triggers;
        }

        /// <summary>
        /// Reads the data sources related to the service that matches the identifier; key 0
        /// together with the identifier query selects the service.
        /// </summary>
        public List<DataSource> GetServiceDataSources(String identifier)
        {
            return _odataClient.GetRelatedResources<Service, DataSource>(0, "?identifier=" + identifier + "&$expand=User,Settings");
        }

        /// <summary>
        /// Handles errors from the current hub connection. A timeout moves the next heartbeat to
        /// five seconds from now, so a broken link is tested and rebuilt soon instead of after the
        /// normal wait.
        /// </summary>
        private void OnSignalRError(Exception e)
        {
            if (e is TimeoutException)
            {
                //  Timed out, wait five seconds before sending a new heartbeat
                _nextHeartBeat = DateTime.UtcNow.AddSeconds(5);
            }
            log.Warn("Got SignalR connection error: Connection down (" + _connectionName + ") ");
            log.Debug("", e);
        }

        internal void OnConnectionClosed()
        {
            log.Info("SignalR: On connection closed (" + _connectionName + ")");
        }

        /// <summary>
        /// Shuts down the heartbeat, the hub and the REST client. Any exception is swallowed, so a
        /// partial shutdown is not reported.
        /// </summary>
        public void Stop()
        {
            try
            {
                log.Info("Stopping server connection (" + _connectionName + ")...");
                // Clearing the flag first lets the heartbeat thread exit within about a second and
                // keeps it from rebuilding the hub during shutdown.
                _running = false;
                if (_hubConnection != null)
                {
                    // Gives the hub ten seconds to close before disposing it. Setting the field to
                    // null keeps the heartbeat from stopping it a second time.
                    _hubConnection.Stop(new TimeSpan(0, 0, 10));
                    _hubConnection.Dispose();
                    _hubConnection = null;
                }
                if (_odataClient != null)
                {
                    _odataClient.Stop();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Runs a background loop that wakes every second and sends a heartbeat when _nextHeartBeat
        /// has passed. After a success the next one is due in 30 minutes. After a failure, the loop
        /// tears down the hub, rebuilds it and starts it again, and then exits, because that start
        /// launches a new heartbeat thread.
        /// </summary>
        private void StartHeartbeat()
        {
            _heartbeatThread = new Thread(delegate (object a)
            {
                while (_running)
                {
                    try
                    {
                        Thread.Sleep(1000);
                        // Checked again after the sleep so that Stop ends the loop without sending
                        // another heartbeat.
                        if (!_running) break;
                        if (_nextHeartBeat < DateTime.UtcNow)
                        {
                            try
                            {
                                const string bip = "bipbop";
                                var task2 = _eventHubProxy.Invoke("Heartbeat", bip);
                                // Waits for the hub's reply, so an error or a dropped link shows
                                // up as an exception in the catch below.
                                task2.Wait();
                                log.Debug("Server connection heartbeat success (" + _connectionName + ")");
                                _nextHeartBeat = DateTime.UtcNow.AddMinutes(30);
                            }
                            catch (Exception )
                            {
                                log.Debug("Heartbeat failed, will reset connection (" + _connectionName + ")");
                                // Pushed out 45 minutes before the rebuild. The new heartbeat
                                // thread reads the same field, so it does not send again at once.
                                _nextHeartBeat = DateTime.UtcNow.AddMinutes(45);

                                if (_hubConnection != null)
                                {
                                    // Allows up to one minute for the old connection to stop
                                    // before it is disposed.
                                    _hubConnection.Stop(new TimeSpan(0, 1, 0));
                                    _hubConnection.Dispose();
                                    _hubConnection = null;
                                }

                                if (!_running) break;

                                // The order matters. SetupHubConnection creates a connection whose
                                // headers are empty, SetBearerToken copies the cached token into
                                // those headers without extending its expiry, and
                                // StartSignalRConnection then starts the hub and re-applies the
                                // stored handlers.
                                SetupHubConnection();
                                SetBearerToken(_accessToken, false);
                                StartSignalRConnection();
                                // Ends this loop because StartSignalRConnection has just started a
                                // new heartbeat thread.
                                break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Reached when the rebuild itself throws. The loop keeps running and tries
                        // again 45 minutes later.
                        log.Debug("Failed to send heartbeat for connection (" + _connectionName + ") with error: " + e);
                        _nextHeartBeat = DateTime.UtcNow.AddMinutes(45);
                    }
                }
            });
            _heartbeatThread.Start();
        }

        // IServerConnection

        public virtual List<String> GetServicePlayerIdentifiers()
        {
            // Blocks on the hub call's Result until the identifiers arrive.
            var task = _eventHubProxy.Invoke<List<String>>("GetServicePlayerIdentifiers");
            return task.Result;
        }

        /// <summary>
        /// Reads the players related to the service that matches the identifier, each one expanded
        /// with the Player entry of the expand table.
        /// </summary>
        public List<Player> GetServicePlayers(string identifier)
        {
            return _odataClient.GetRelatedResources<Service, Player>(0, "?identifier=" + identifier + "&" + _fullExpands[typeof(Player)]);
        }

        public virtual void FailServerTask(int id)
        {
            // Like the other void hub calls in this class, this sends the call without waiting for
            // the returned task.
            var task = _eventHubProxy.Invoke("FailServerTask", id);
        }

        /// <summary>
        /// Logs in when needed and asks the server for a task. Any exception is logged at debug
        /// level and turned into null, so null means either no work or a failure.
        /// </summary>
        public virtual ServerTask RequestWork(string identifier, ServerTaskTypes serverTaskTypes, string filter, int maxWeight)
        {
            try
            {
                Authorize();

                var task = _odataClient.RequestWork(identifier, serverTaskTypes, filter, maxWeight);
                return task;
            }
            catch (Exception e)
            {
                log.Debug("Failed to request work:" + e);
                return null;
            }
        }

        public bool IsAdmin()
        {
            return _odataClient.IsAdmin();
        }

        public virtual void FinishServerTask(string identifier, int id)
        {
            _odataClient.FinishServerTask(identifier, id);
        }

        public virtual void KeepAliveServerTask(int id)
        {
            var task = _eventHubProxy.Invoke("KeepAliveServerTask", id);
        }

        public PlayerVersion GetLatestPlayerVersion(string identifier)
        {
            return _odataClient.GetLatestPlayerVersion(identifier);
        }

        public ServiceVersion GetLatestServiceVersion(String type)
        {
            return _odataClient.GetLatestServiceVersion(type);
        }

        public String GetDatabaseVersion()
        {
            return _odataClient.GetDatabaseVersion();
        }

        public virtual void ChangePlayerIdentifier(String oldPlayerIdentifier, String newPlayerIdentifier)
        {
            var task = _eventHubProxy.Invoke("ChangePlayerIdentifier", oldPlayerIdentifier, newPlayerIdentifier);
        }

        public virtual void ClearChildMedia(int id)
        {
            var task = _eventHubProxy.Invoke("ClearChildMedia", id);
        }

        /// <summary>
        /// Blocks until the hub returns the booking.
        /// </summary>
        public virtual Booking ResolveVideoBooking(String playerIdentifier, String mediaIdentifier)
        {
            var task = _eventHubProxy.Invoke<Booking>("ResolveVideoBooking", playerIdentifier, mediaIdentifier);
            return task.Result;
        }

        public virtual void StoreStatisticReport(List<StatisticReport> report)
        {
            var task = _eventHubProxy.Invoke("StoreStatisticReport", report);
        }

        public Stream GetMediaFile(Media mediaItem)
        {
            return _odataClient.GetMediaFile(mediaItem);
        }

        public virtual void FinishMediaConversion(String identifier, Media mediaItem, bool isPrimaryConversion, int serverTaskId)
        {
            _odataClient.FinishMediaConversion(identifier, mediaItem, isPrimaryConversion, serverTaskId);
        }

        public virtual void FinishBookingConversion(String identifier, Media videoMediaItem, int bookingId, int serverTaskId)
        {
            _odataClient.FinishBookingConversion(identifier, videoMediaItem, bookingId, serverTaskId);
        }

        /// <summary>
        /// Attaches the handler to the current proxy only. The public method also stores it so that
        /// it can be attached again after a rebuild.
        /// </summary>
        private void InternalOnPlayerEvent(Action<PlayerEvent> action)
        {
            _eventHubProxy.On<PlayerEvent>("AddPlayerEvent", action);
        }

        /// <summary>
        /// Registers and remembers the handler. On a connected hub it takes effect at once;
        /// otherwise StartSignalRConnection attaches it again when the hub starts.
        /// </summary>
        public void OnPlayerEvent(Action<PlayerEvent> action)
        {
            _onPlayerEvents.Add(action);
            InternalOnPlayerEvent(action);
        }

        private void InternalOnDataSourceEvent(Action<DataSourceEvent> action)
        {
            _eventHubProxy.On<DataSourceEvent>("AddDataSourceEvent", action);
        }

        public void OnDataSourceEvent(Action<DataSourceEvent> action)
        {
            _onDataSourceEvents.Add(action);
            InternalOnDataSourceEvent(action);
        }

        /// <summary>
        /// Handlers for "ResourceChanged" receive three string arguments from the hub.
        /// </summary>
        private void InternalOnResourceChanged(Action<String, String, String> action)
        {
            _eventHubProxy.On<String, String, String>("ResourceChanged", action);
        }

        public void OnResourceChanged(Action<String, String, String> action)
        {
            _onResourceChanged.Add(action);
            InternalOnResourceChanged(action);
        }

        private void InternalOnServiceEvent(Action<ServiceEvent> action)
        {
            _eventHubProxy.On<ServiceEvent>("AddServiceEvent", action);
        }

        public void OnServiceEvent(Action<ServiceEvent> action)
        {
            _onServiceEvents.Add(action);
            InternalOnServiceEvent(action);
        }

        /// <summary>
        /// Stops replaying this player after a rebuild and tells the hub to stop sending its
        /// events.
        /// </summary>
        public void DisconnectPlayer(string playerIdentifier)
        {
            // List.Remove deletes only the first match, so an identifier added twice stays in the
            // replay list once.
            _connectedPlayers.Remove(playerIdentifier);
            var task = _eventHubProxy.Invoke("DisconnectPlayerEventListener", playerIdentifier);
        }

        /// <summary>
        /// Sends only the hub call and keeps no list, so this connection is not replayed after a
        /// rebuild.
        /// </summary>
        public virtual void DisconnectSmilPlayer(String playerIdentifier)
        {
            var task = _eventHubProxy.Invoke("Disconnect", playerIdentifier);
        }

        private void InternalConnectPlayer(string playerIdentifier)
        {
            var task = _eventHubProxy.Invoke("ConnectPlayerEventListener", playerIdentifier);
        }

        /// <summary>
        /// Recorded before the hub call so that it is replayed after any later rebuild. Adding the
        /// same identifier twice records it twice.
        /// </summary>
        public void ConnectPlayer(string playerIdentifier)
        {
            _connectedPlayers.Add(playerIdentifier);
            InternalConnectPlayer(playerIdentifier);
        }

        public virtual void ConnectSmilPlayer(String playerIdentifier)
        {
            var task = _eventHubProxy.Invoke("Connect", playerIdentifier);
        }

        public virtual void DisconnectDataSource(string identifier)
        {
            _connectedDataSources.Remove(identifier);
            var task = _eventHubProxy.Invoke("DisconnectDataSource", identifier);
        }

        /// <summary>
        /// Sends only the hub call. ConnectDataSource and the start-up replay both use it.
        /// </summary>
        public void InternalConnectDataSource(string identifier)
        {
            var task = _eventHubProxy.Invoke("ConnectDataSource", identifier);
        }

        public void ConnectDataSource(string identifier)
        {
            // Recorded so that StartSignalRConnection subscribes again after a rebuild.
            _connectedDataSources.Add(identifier);
            InternalConnectDataSource(identifier);
        }

        public virtual void FeedChanged(string url)
        {
            var task = _eventHubProxy.Invoke("FeedChanged", url);
        }

        public void SetActiveSite(int siteId)
        {
            _odataClient.SetActiveSite(siteId);
        }

        public Media UploadMedia(Stream stream, Media uploadMedia, bool synced = false, int replaceMediaId = 0, string communicationKey = null)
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

        public virtual void UploadThumbnail<T>(Stream stream, int resourceId, bool simulatedScreenshot)
        {
            _odataClient.UploadThumbnail<T>(stream, resourceId, simulatedScreenshot);
        }

        /// <summary>
        /// Returns a second connection that acts as another user. It starts with no credentials,
        /// takes a token issued by this connection's REST client for that user, and starts SignalR
        /// only when delaySignalRStart is false.
        /// </summary>
        public IServerConnection AssumeIdentity(int userId, bool delaySignalRStart = false)
        {
            // Built with a deferred SignalR start so that the token can be in place before the hub
            // connects.
            var asuser = new ServerConnection(_connectionName + "-assumeidentity", true);
            // Hub based on the service or player identifier. Username and password are null, so
            // the identity comes entirely from the token set below.
            asuser.Start(_identifier, _url, null, null);    // Hub based on the service or player identifier (originally the same as the user name)


            var newToken = _odataClient.AssumeIdentity(userId);
            // This also sets the new connection's token expiry to one day from now, so its
            // Authorize returns true without a login, which could not succeed with null
            // credentials.
            asuser.SetBearerToken(newToken);

            if (!delaySignalRStart)
            {
                // StartSignalRConnection calls Authorize, which takes the cached-token path and
                // then starts the hub with the assumed user's Authorization header.
                asuser.StartSignalRConnection();
            }

            return asuser;
        }

        public void SetTriggerStatus(int triggerId, bool status)
        {
            _odataClient.SetTriggerStatus(triggerId, status);
        }

        public List<Media> GetFolderMedia(int folderId)
        {
            // The folder's Id selects the related media; no expand query is added.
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

        public virtual void TriggerPlayerEvent(int id, PlayerEventTypes playerEventTypes, string message = "")
        {
            _odataClient.TriggerPlayerEvent(id, playerEventTypes, message);
        }

        public virtual void TriggerPlayerEvent(PlayerEvent playerEvent)
        {
            _odataClient.TriggerPlayerEvent(playerEvent);
        }

        public void TriggerDataSourceEvent(int id, DataSourceEventTypes dataSourceEventTypes)
        {
            _odataClient.TriggerDataSourceEvent(id, dataSourceEventTypes);
        }

        /// <summary>
        /// The hub call is sent without waiting, and the subscription is not stored, so it is not
        /// replayed after a rebuild.
        /// </summary>
        public void ConnectResourceListener(String siteIdentifier)
        {
            _eventHubProxy.Invoke("ConnectResourceListener", siteIdentifier);
        }

        public Media GetMediaItemByUpgradeIdentifer(string upgradeIdentifier)
        {
            throw new NotImplementedException("GetMediaItemByUpgradeIdentifer Not yet implemented in Valvavel 10.");
        }

        /// <summary>
        /// Reads the token from the REST client, not the _accessToken field that Authorize checks.
        /// </summary>
        public string AccessToken { get { return _odataClient.AccessToken; } }

        /// <summary>
        /// The cached token Authorize checks. SetBearerToken sets it, and the heartbeat re-sends it
        /// when it rebuilds the hub.
        /// </summary>
        private string _accessToken;

        public void WriteWidgetFile(Media media, string fileName, string fileContent)
        {
            _odataClient.WriteWidgetFile(media, fileName, fileContent);
        }

        public void DeleteWidgetFile(Media media, string fileName)
        {
            _odataClient.DeleteWidgetFile(media, fileName);
        }

        public Stream Export<T>(T resource, bool sync = false) where T : Resource
        {
            return _odataClient.Export(resource, sync);
        }

        public void TriggerResourceSync<T>(T resource) where T : Resource
        {
            _odataClient.TriggerResourceSync(resource);
        }

        //  Implement IServerAuthentication

        private object _authorizeLock = new object();

        /// <summary>
        /// One day. Each token set with updateExpire true is treated as valid for this long.
        /// </summary>
        private TimeSpan _tokenExpireInterval = new TimeSpan(1, 0, 0, 0);
        /// <summary>
        /// Replaced in the constructor by now plus the interval.
        /// </summary>
        private DateTime _tokenExpire = DateTime.UtcNow;

        /// <summary>
        /// Returns true as long as a cached token exists and has not passed its expiry. Otherwise
        /// it logs in with the stored credentials and stores the new token. A failed login returns
        /// false, and exceptions are logged and also return false.
        /// </summary>
        public bool Authorize()
        {
            //  If the access token stored in this object is still valid, we already have valid access rights.
            try
            {
                // This check runs without the lock, so it costs nothing while the token is valid.
                if (!String.IsNullOrEmpty(_accessToken) && _tokenExpire > DateTime.UtcNow)
                {
                    return true;
                }

                // Serializes logins. A second thread waiting here still requests its own token
                // after the first one releases the lock.
                lock (_authorizeLock)
                {
                    // A null result means the server refused the request or returned no token; the
                    // old token is left as it was.
                    var accessToken = AuthenticateForAccessToken(_serviceRoot, _username, _password, _cookies);
                    if (accessToken == null)
                    {
                        return false;
                    }

                    _accessToken = accessToken;
                    // Sets the REST client, the hub header and a new one-day expiry.
                    SetBearerToken(accessToken);
                    log.Info("Server connection is logged in");
                }
                return true;
            }
            catch (Exception e)
            {
                log.Warn("Failed to authenticate with error: " + e);
                return false;
            }
        }

        /// <summary>
        /// Requests a token with the OAuth 2.0 password grant by posting the form to the token
        /// endpoint and reading access_token from the JSON reply. Returns null when the status is
        /// not successful or the reply has no token. It blocks on the shared HttpClient.
        /// </summary>
        public static string AuthenticateForAccessToken(Uri serviceRoot, string username, string password, CookieContainer cookies)
        {
            log.Info("Sending request to server to authorize server connection");

            var t = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("username", username),
                new KeyValuePair<string, string>("password", password),
                new KeyValuePair<string, string>("client_id", "roclient"),
                new KeyValuePair<string, string>("client_secret", "secret"),
                new KeyValuePair<string, string>("grant_type", "password"),
                new KeyValuePair<string, string>("scope", "api"),
            });

            var tokenRequest = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(serviceRoot, "/auth/connect/token"),
                Content = t
            };
            tokenRequest.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            // Blocks on the async calls through Result. Network errors are thrown to the caller,
            // and Authorize catches them.
            var resp = _httpClient.SendAsync(tokenRequest).Result;
            string jsonS = resp.Content.ReadAsStringAsync().Result;
            // The body is read before this check but only parsed when the status is successful.
            if (!resp.IsSuccessStatusCode)
            {
                log.Warn("Failed to authorize valvavel client " + username + ". Got http error: " + resp.StatusCode);
                return null;
            }

            // A reply that parses to null or has an empty access_token is treated as a failed
            // login.
            var token = JsonConvert.DeserializeObject<TokenResponse>(jsonS);
            if (token == null || String.IsNullOrEmpty(token.access_token))
            {
                log.Warn("Failed to authorize valvavel client " + username + ". Got authentication error: " + resp.StatusCode);
                return null;
            }

            return token.access_token;
        }

        public void UpdateLicenses()
        {
            _odataClient.UpdateLicenses();
        }

        public void UpdateLicensesForSite(int siteId)
        {
            _odataClient.UpdateLicencesForSite(siteId);
        }

        public void UpdateLicensesForSite(string siteIdentifier)
        {
            _odataClient.UpdateLicencesForSite(siteIdentifier);
        }

        public void SetFavorite<T>(int resourceId, bool isFavorite)
        {
            _odataClient.SetFavorite<T>(resourceId, isFavorite);
        }

        /// <summary>
        /// Attaches the handler to the current proxy without storing it, so it is not re-attached
        /// after a rebuild.
        /// </summary>
        public void RequestWayfinderRoomUpdate(Action<String> action)
        {
            _eventHubProxy.On<String>("RequestWayfinderRoomUpdate", action);
        }

        public void RequestWayfinderCreateBooking(Action<Booking> bookings)
        {
            _eventHubProxy.On<Booking>("RequestWayfinderCreateBooking", bookings);
        }

        public void RequestWayfinderDeleteBooking(Action<Booking> bookings)
        {
            _eventHubProxy.On<Booking>("RequestWayfinderDeleteBooking", bookings);
        }

        public void ConnectWayfinderRoomImporter(String roomIdentifier)
        {
            _eventHubProxy.Invoke("ConnectWayfinderRoomImporter", roomIdentifier);
        }

        public void TriggerWayfinderRoomChanged(String identifier, List<Booking> bookings, List<Booking> allbookings)
        {
            _eventHubProxy.Invoke("TriggerWayfinderRoomChanged", identifier, bookings, allbookings);
        }

        /// <summary>
        /// Sends the subscribe call without waiting, then listens for "PlayerConsoleMessage".
        /// Neither is stored for replay.
        /// </summary>
        public void ConnectMessageListener(String subscriptionKey, Action<String> action)
        {
            _eventHubProxy.Invoke("ConnectMessageListener", subscriptionKey);
            _eventHubProxy.On<String>("PlayerConsoleMessage", action);
        }

        public void SendMessageToListeners(String subscriptionKey, String message)
        {
            // The same method name the listener above subscribes to; the hub is invoked with the
            // key and the text.
            _eventHubProxy.Invoke("PlayerConsoleMessage", subscriptionKey, message);
        }

        /// <summary>
        /// Sends a log entry to the hub, skipping it while the SignalR start is still deferred.
        /// Errors are logged instead of thrown.
        /// </summary>
        public virtual void AddLogEvent(String resourceIdentifier, String message)
        {
            try
            {
                if (!_delaySignalRStart)
                    _eventHubProxy.Invoke("AddLogEvent", resourceIdentifier, message);
            }
            catch (Exception e)
            {
                log.Warn("Failed to add log event with error: " + e);
            }
        }

        public List<License> GetLicenseStatus()
        {
            return _odataClient.GetLicenseStatus();
        }

        public ScreenStatus GetScreenStatus()
        {
            return _odataClient.GetScreenStatus();
        }

        public void ClearOldServerTasks()
        {
            _odataClient.ClearOldServerTasks();
        }

        public virtual void SaveMetaData(string identifier, List<MetaDataEntry> metaData)
        {
            _odataClient.SaveMetaData(identifier, metaData);
        }

        public virtual void SaveSettings(string identifier, SettingsDTO settings)
        {
            _odataClient.SaveSettings(identifier, settings);
        }

        public string ActivateTriggerWithKey(string triggerName, string key, bool state)
        {
            return _odataClient.ActivateTriggerWithKey(triggerName, key, state);
        }

        public virtual void SendPlayerConsoleMessage(string identifier, string subscriptionKey, string message)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The identifier given to Start, which is also sent as the hub's Identifier query value.
        /// </summary>
        public string Identifier { get { return _identifier; } }

        public string UserName { get { return _username; } }
    }
}
