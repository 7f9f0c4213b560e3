/*
 * Wraps an HttpClient for a JSON REST API at "/api/" on the configured host, building routes from
 * a model type's name in lowercase plural form and parsing replies with Newtonsoft.Json. Most
 * request methods first run CheckAuthentication. It asks the injected IServerAuthentication to
 * authorize when no token is held or the one-day expiry has passed, then passes the request
 * through two rate limiters under one lock. Each method blocks on its task's Result or Wait, so
 * every call is synchronous to its caller. The constructor sets process-wide JSON defaults, and
 * Stop disposes the HTTP client, so Stop must be the last call on an instance.
 */
namespace Valvavel.Utils.Client
{
    using log4net;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using AldeVel.Models;
    using AldeVel.Models.Base;
    using AldeVel.Models.Events;
    using AldeVel.Models.Playlist;
    using AldeVel.Models.Settings;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity.Design.PluralizationServices;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Holds one HttpClient, token state and two rate limiters per instance. Every request method
    /// here goes through the same _httpClient, so the cookie container and default headers are
    /// shared by all calls.
    /// </summary>
    public class ValvavelClient
    {
        private ValvavelClientSettings _settings;
        private string _accessToken;
        private HttpClient _httpClient;
        private PluralizationService _pluralizationService;
        private CookieContainer _cookies;
        /// <summary>
        /// Overwritten in the constructor with now plus _tokenExpireInterval. After that, only
        /// SetBearerToken renews it.
        /// </summary>
        private DateTime _tokenExpire = DateTime.UtcNow;
        /// <summary>
        /// One day: days 1, hours 0, minutes 0, seconds 0.
        /// </summary>
        private TimeSpan _tokenExpireInterval = new TimeSpan(1, 0, 0, 0);
        private IServerAuthentication _serverAuthentication;
        /// <summary>
        /// Built with a count of 18 and a one-second span. RateLimitRequest also uses this object
        /// as its lock target, so it must never be replaced.
        /// </summary>
        private ServerConnectionRateLimit secondRateLimit = new ServerConnectionRateLimit(18, new TimeSpan(0, 0, 1));
        /// <summary>
        /// Built with a count of 490 and a one-minute span. It is only touched inside the lock on
        /// secondRateLimit.
        /// </summary>
        private ServerConnectionRateLimit minuteRateLimit = new ServerConnectionRateLimit(490, new TimeSpan(0, 1, 0));
        private static readonly ILog log = LogManager.GetLogger(typeof(ValvavelClient));

        /// <summary>
        /// The caller supplies the cookie container, so cookies set by responses are kept in an
        /// object the caller can read or share.
        /// </summary>
        public ValvavelClient(IServerAuthentication serverAuthentication, ValvavelClientSettings settings, CookieContainer cookies)
        {
            _serverAuthentication = serverAuthentication;
            _settings = settings;
            _cookies = cookies;
            var handler = new HttpClientHandler() { CookieContainer = _cookies, UseCookies = true, UseDefaultCredentials = false };
            _httpClient = new HttpClient(handler);
            _httpClient.BaseAddress = new Uri(settings.UrlBase, "/api/");
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // ConnectionTimeout applies to each request. When it expires, the pending task faults
            // and the blocking Result or Wait in the calling method throws.
            _httpClient.Timeout = settings.ConnectionTimeout;

            // Used by every route builder. It turns a type name such as "Player" into "Players",
            // which is then lowercased in most call sites.
            _pluralizationService = PluralizationService.CreateService(new CultureInfo("en-US"));

            // DefaultSettings is static, so this lambda affects every JsonConvert call in the
            // process. The most recently constructed client's lambda is the one that stays in
            // effect.
            JsonConvert.DefaultSettings = () =>
            {
                var jsonSettings = new JsonSerializerSettings
                {
                    DateFormatHandling = DateFormatHandling.IsoDateFormat,
                    DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                };

                // Together with the string enum converter, this makes enums travel as their names
                // and TimeSpan values go through IsoTimeSpanConverter, both when serializing and
                // deserializing.
                jsonSettings.Converters.Add(new IsoTimeSpanConverter());
                jsonSettings.Converters.Add(new StringEnumConverter());
                return jsonSettings;
            };

            // Without a token, the first CheckAuthentication still authorizes, because
            // _accessToken is null. This expiry only matters once a token is set.
            _tokenExpire = DateTime.UtcNow.Add(_tokenExpireInterval);

        }

        /// <summary>
        /// After this, _httpClient is null and every request method dereferences it, so the
        /// instance can no longer be used.
        /// </summary>
        public void Stop()
        {
            _httpClient.Dispose();
            _httpClient = null;
        }

        /// <summary>
        /// Runs before most requests. Authorization happens only when there is no token or the
        /// stored expiry is in the past. A false result from Authorize throws before any request is
        /// sent. The rate limiters run on every call, whether or not authorization was needed.
        /// </summary>
        private void CheckAuthentication()
        {
            if (_accessToken == null || _tokenExpire < DateTime.UtcNow)
            {
                if (!_serverAuthentication.Authorize())
                    throw new Exception("Failed to authorize client");
            }

            RateLimitRequest();
        }

        /// <summary>
        /// Builds "{plural}({id}){query}". For example, T named Player, id 5 and query
        /// "?$expand=Media" give "players(5)?$expand=Media". A 404 returns default(T), which is
        /// null for classes. Any other non-success status throws.
        /// </summary>
        public T GetResource<T>(int id, string query = "")
        {
            CheckAuthentication();
            string resourceType = _pluralizationService.Pluralize(typeof(T).Name).ToLower(); ;
            var result = _httpClient.GetAsync($"{resourceType}({id}){query}").Result;
            if (!result.IsSuccessStatusCode)
            {
                if (result.StatusCode == HttpStatusCode.NotFound)
                    return default(T);

                log.Warn($"Failed to get {typeof(T).Name} with error {result.StatusCode}");
                // The error body is read only when debug logging is on, but it is written at Warn
                // level.
                if (log.IsDebugEnabled)
                {
                    var errorMsg = result.Content.ReadAsStringAsync().Result;
                    log.Warn("Error result: " + errorMsg);
                }
                throw new Exception("Failed to get resource: " + result.StatusCode);
            }


            var str = result.Content.ReadAsStringAsync().Result;
            var resource = JsonConvert.DeserializeObject<T>(str);
            return resource;

        }

        /// <summary>
        /// Same flow as GetResource, but on the "{plural}({id})/Service.GetPublic" route, and the
        /// error body is never logged.
        /// </summary>
        public T GetPublicResource<T>(int id, string query = "")
        {
            CheckAuthentication();
            string resourceType = _pluralizationService.Pluralize(typeof(T).Name).ToLower();
            var result = _httpClient.GetAsync($"{resourceType}({id})/Service.GetPublic{query}").Result;
            if (!result.IsSuccessStatusCode)
            {
                if (result.StatusCode == HttpStatusCode.NotFound)
                    return default(T);

                log.Warn($"Failed to get {typeof(T).Name} with error {result.StatusCode}");
                throw new Exception("Failed to get resource: " + result.StatusCode);
            }

            var str = result.Content.ReadAsStringAsync().Result;
            var resource = JsonConvert.DeserializeObject<T>(str);
            return resource;

        }
        

        /// <summary>
        /// GetStringAsync throws on a non-success status. The continuation rethrows that as an
        /// AggregateException, and task.Result wraps it once more. The reply must be an object
        /// whose "value" holds the list, which ListResult&lt;T&gt; unwraps.
        /// </summary>
        public List<T> GetResources<T>(string query = "")
        {
            CheckAuthentication();
            var rt = _pluralizationService.Pluralize(typeof(T).Name).ToLower(); ;
            var task = _httpClient.GetStringAsync($"{rt}{query}").ContinueWith(task1 =>
            {
                if (task1.IsFaulted)
                    throw task1.Exception;

                var result = task1.Result;
                var resources = JsonConvert.DeserializeObject<ListResult<T>>(result);
                return resources.value;
            });

            var list = task.Result;
            return list;
        }

        /// <summary>
        /// Null properties are left out of the posted JSON. queryString is appended directly to the
        /// plural route, so it must start with "?" or "/" when used. The server's reply body is
        /// parsed as the created T.
        /// </summary>
        public T CreateResource<T>(T newResource, string queryString = "")
        {
            CheckAuthentication();
            var resourceType = _pluralizationService.Pluralize(typeof(T).Name).ToLower();
            var json = JsonConvert.SerializeObject(newResource, new JsonSerializerSettings()
            {
               NullValueHandling = NullValueHandling.Ignore
            });
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            HttpResponseMessage result = null;

            result = _httpClient.PostAsync(resourceType + queryString, content).Result;

            if (!result.IsSuccessStatusCode)
            {
                log.Warn($"Failed to create {typeof(T).Name} with error {result.StatusCode}");
                // The failure body is always read and logged here, unlike in GetResource.
                var body = result.Content.ReadAsStringAsync().Result;
                log.Warn("Error message:" + body);
                throw new Exception("Failed to create resource with http status code: " + result.StatusCode);
            }


            var str = result.Content.ReadAsStringAsync().Result;
            var resource = JsonConvert.DeserializeObject<T>(str);
            return resource;
        }

        /// <summary>
        /// The Entity constraint supplies Id, which builds "{plural}({Id})". Nulls are omitted, so
        /// the server only sees the properties that are set. The reply body is not read.
        /// </summary>
        public void UpdateResource<T>(T newResource) where T : AldeVel.Models.Base.Entity
        {
            CheckAuthentication();
            var resourceType = _pluralizationService.Pluralize(typeof(T).Name).ToLower();
            var json = JsonConvert.SerializeObject(newResource, new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            });
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var result = _httpClient.PutAsync($"{resourceType}({newResource.Id})", content).Result;

            if (!result.IsSuccessStatusCode)
            {
                log.Warn($"Failed to update {typeof(T).Name} with error {result.StatusCode}");
                throw new Exception("Failed to update resource with http status code " + result.StatusCode);
            }


        }


        /// <summary>
        /// Reports failure as false instead of throwing. A 404 also returns false.
        /// </summary>
        public bool DeleteResource<T>(int id)
        {
            CheckAuthentication();
            string resourceType = _pluralizationService.Pluralize(typeof(T).Name).ToLower(); ;
            var result = _httpClient.DeleteAsync($"{resourceType}({id})").Result;
            return result.IsSuccessStatusCode;
        }

        /// <summary>
        /// url is relative to "/api/" and passed as is. The reply's "value" array is unwrapped
        /// through ListResult&lt;S&gt;.
        /// </summary>
        public List<S> FunctionList<S>(string url)
        {
            CheckAuthentication();
            var task = _httpClient.GetStringAsync(url).ContinueWith(task1 =>
            {
                if (task1.IsFaulted)
                    throw task1.Exception;

                var result = task1.Result;
                var resources = JsonConvert.DeserializeObject<ListResult<S>>(result);
                return resources.value;
            });

            var list = task.Result;
            return list;
        }

        /// <summary>
        /// For a type derived from Entity, the body is parsed as S directly. Any other type,
        /// including Entity itself since IsSubclassOf excludes the type, is unwrapped from "value".
        /// For example, Function&lt;bool&gt;("IsAdmin") reads the bool from "value".
        /// </summary>
        public S Function<S>(string url)
        {
            CheckAuthentication();
            var task = _httpClient.GetStringAsync(url).ContinueWith(task1 =>
            {
                if (task1.IsFaulted)
                    throw task1.Exception;

                var result = task1.Result;
                if (typeof(S).IsSubclassOf(typeof(Entity)))
                {
                    return JsonConvert.DeserializeObject<S>(result);
                }
                else
                {
                    var resources = JsonConvert.DeserializeObject<SingleResult<S>>(result);
                    return resources.value;
                }
            });

            var list = task.Result;
            return list;
        }

        /// <summary>
        /// Issues a GET only for its side effect. The body is ignored, but a non-success status
        /// still throws through GetStringAsync.
        /// </summary>
        public void Function(string url)
        {
            CheckAuthentication();
            var task = _httpClient.GetStringAsync(url).ContinueWith(task1 =>
            {
                if (task1.IsFaulted)
                    throw task1.Exception;
            });

            task.Wait();
        }

        /// <summary>
        /// Posts with no body. EnsureSuccessStatusCode inside the continuation turns a failed
        /// status into an exception that Wait rethrows inside an AggregateException.
        /// </summary>
        public void Action(string url)
        {
            CheckAuthentication();
            var task = _httpClient.PostAsync(url, null).ContinueWith(task1 =>
            {
                if (task1.IsFaulted)
                    throw task1.Exception;

                var result = task1.Result;
                result.EnsureSuccessStatusCode();
            });

            task.Wait();
        }

        /// <summary>
        /// Passing authenticate false skips both the token check and the rate limiters.
        /// SetupFirstSite relies on this before any account exists.
        /// </summary>
        public void Action<T>(string url, T data, bool authenticate = true)
        {
            if (authenticate)
            {
                CheckAuthentication();
            }
            var json = JsonConvert.SerializeObject(data, new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            });

            var content = new StringContent(json, Encoding.UTF8, "application/json");

            var task = _httpClient.PostAsync(url, content).ContinueWith(task1 =>
            {
                try
                {
                    if (task1.IsFaulted)
                        throw task1.Exception;

                    var result = task1.Result;
                    result.EnsureSuccessStatusCode();
                }
                catch (Exception e)
                {
                    // The failure is logged with the URL, then rethrown so Wait still surfaces it.
                    log.Warn($"Action {url} failed with error:" + e);
                    throw;
                }
            });

            task.Wait();
        }

        /// <summary>
        /// Both times are converted to UTC and formatted to the second with a "Z" suffix. The
        /// identifier and extra are inserted between single quotes as given. A null extra becomes
        /// an empty string in the interpolation. The $expand clause nests four levels so each
        /// segment comes back with its layers, bookings, elements, media and settings.
        /// </summary>
        public List<PlaylistSegment> GetSegmentedPlaylist(string identifier, DateTimeOffset start, DateTimeOffset end, string extra = null)
        {
            var url = $"bookings/Service.GetSegmentedPlaylist(identifier='{identifier}',start='{start.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ")}',end='{end.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ")}',extra='{extra}')?$expand=PlaylistLayers($expand=MediaBookings($expand=MediaBookingElements($expand=Media,Settings)))";

            return FunctionList<PlaylistSegment>(url);
        }

        /// <summary>
        /// Makes no authentication or rate-limit call and posts an empty JSON body. The bool
        /// renders as "True" or "False" in the query. The returned response is not inspected, so
        /// only transport faults surface through Wait.
        /// </summary>
        public void SetFavorite<T>(int resourceId, bool isFavorite)
        {
            var resourceType = _pluralizationService.Pluralize(typeof(T).Name).ToLower();
            var json = "";
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            var url = $"{resourceType}({resourceId})/Service.SetFavorite?isFavorite={isFavorite}";
            var task = _httpClient.PostAsync(url, content).ContinueWith(task1 =>
            {
                if (task1.IsFaulted)
                    throw task1.Exception;

                var result = task1.Result;
                return result;
            });

            task.Wait();
        }

        /// <summary>
        /// An empty list returns an empty result without any request. With two or more ids, only
        /// layerIds[0] is sent and the rest are dropped after the warning.
        /// </summary>
        public List<BookingOccurrence> GetLayerBookingSegments(List<int> layerIds, DateTimeOffset start, DateTimeOffset end)
        {
            if (layerIds.Count == 0)
                return new List<BookingOccurrence>();

            if (layerIds.Count > 1)
                log.Warn("GetLayerBookingSegments with more than one layer id is not yet supported");

            var url = $"bookings/Service.GetLayerBookingSegments(layerIds='{layerIds[0]}',start='{start.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ")}',end='{end.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ")}')";
            return FunctionList<BookingOccurrence>(url);
        }

        /// <summary>
        /// Same rules as GetLayerBookingSegments: an empty list skips the request, and only the
        /// first id is sent.
        /// </summary>
        public List<BookingOccurrence> GetTagFilterBookingSegments(List<int> tagFilterIds, DateTimeOffset start, DateTimeOffset end)
        {
            if (tagFilterIds.Count == 0)
                return new List<BookingOccurrence>();

            if (tagFilterIds.Count > 1)
                log.Warn("GetTagFilterBookingSegments with more than one layer id is not yet supported");

            var url = $"bookings/Service.GetTagFilterBookingSegments(tagFilterIds='{tagFilterIds[0]}',start='{start.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ")}',end='{end.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ")}')";
            return FunctionList<BookingOccurrence>(url);
        }

        public bool IsAdmin()
        {
            return Function<bool>("IsAdmin");
        }


        public bool IsSiteAdmin()
        {
            return Function<bool>("IsSiteAdmin");
        }

        public string GetDatabaseVersion()
        { 
            return Function<string>("GetDatabaseVersion");
        }

        /// <summary>
        /// Goes through the body-less Action, so a non-success status throws.
        /// </summary>
        public void SetActiveSite(int siteId)
        {
            Action($"SetActiveSite?id={siteId}");
        }

        public AldeVel.Models.Media UploadMedia(Stream stream, AldeVel.Models.Media uploadMedia, bool synced=false, int replaceMediaId=0, string communicationKey = null)
        {
            CheckAuthentication();
            HttpResponseMessage result = null;
            // The caller owns the stream. It is read in 1024-byte chunks while the request is
            // sent.
            var content = new StreamContent(stream, 1024);
            var multiContent = new MultipartFormDataContent();
            multiContent.Add(new StringContent("ValvavelClient"), "submitter");
            if (uploadMedia.Folder != null && uploadMedia.Folder.Id > 0)
            {
                multiContent.Add(new StringContent($"{uploadMedia.Folder.Id}"), "destinationFolderId");
            }
            if (synced)
                multiContent.Add(new StringContent(synced.ToString()), "synced");
            if (replaceMediaId > 0)
                multiContent.Add(new StringContent(replaceMediaId.ToString()), "replaceMediaId");
            if (communicationKey != null)
                multiContent.Add(new StringContent(communicationKey.ToString()), "communicationKey");
            multiContent.Add(content, "filename", uploadMedia.Name);

            result = _httpClient.PostAsync(_settings.UrlBase.AbsoluteUri.Replace("/api", "/file/upload"), multiContent).Result;

            if (!result.IsSuccessStatusCode)
            {
                log.Warn("Failed to upload media with error " + result.StatusCode);
                throw new Exception("Failed to create resource with http status code " + result.StatusCode);
            }

            var str = result.Content.ReadAsStringAsync().Result;
            var mediaList = JsonConvert.DeserializeObject<List<AldeVel.Models.Media>>(str);
            // The server answers with a list. The first element is returned, or null when the list
            // is empty.
            return mediaList.FirstOrDefault();
        }

        public Site GetActiveSite()
        {
            return Function<Site>("GetActiveSite");
        }

        /// <summary>
        /// The returned stream belongs to the caller, who must dispose it. A non-success status
        /// throws from GetStreamAsync before any stream is returned.
        /// </summary>
        public Stream GetMediaFile(AldeVel.Models.Media mediaItem)
        {
            CheckAuthentication();

            var url = $"media({mediaItem.Id})/Service.GetMediaFile";
            var task = _httpClient.GetStreamAsync(url).ContinueWith(task1 =>
            {
                if (task1.IsFaulted)
                    throw task1.Exception;

                var result = task1.Result;
                return result;
            });

            return task.Result;
        }

        /// <summary>
        /// Unlike UploadMedia, the child's metadata travels as a JSON form part. It is serialized
        /// with the global defaults, so null properties are included. replaceOriginal is sent as
        /// "True" or "False", and the reply is a single Media object, not a list.
        /// </summary>
        public AldeVel.Models.Media AddChildMedia(Stream stream, AldeVel.Models.Media childMedia, int parentMediaId, bool replaceOriginal)
        {
            CheckAuthentication();
            HttpResponseMessage result = null;
            var content = new StreamContent(stream, 1024);
            var multiContent = new MultipartFormDataContent();
            multiContent.Add(new StringContent("ValvavelClient"), "submitter");
            multiContent.Add(new StringContent(JsonConvert.SerializeObject(childMedia)), "childMedia");
            multiContent.Add(new StringContent(parentMediaId.ToString()), "parentMediaId");
            multiContent.Add(new StringContent(replaceOriginal.ToString()), "replaceOriginal");
            multiContent.Add(content, "filename", childMedia.Name);

            result = _httpClient.PostAsync(_settings.UrlBase.AbsoluteUri.Replace("/api", "/file/uploadchildmedia"), multiContent).Result;

            if (!result.IsSuccessStatusCode)
            {
                log.Warn("Failed to upload child media with error " + result.StatusCode);
                throw new Exception("Failed to create resource with http status code " + result.StatusCode);
            }

            var str = result.Content.ReadAsStringAsync().Result;
            var media = JsonConvert.DeserializeObject<AldeVel.Models.Media>(str);
            return media;
        }

        /// <summary>
        /// resourceType is the type's plain name, not the lowercase plural used by route-based
        /// methods. The file part is always named "thumbnail.png", whatever the stream holds.
        /// </summary>
        public void UploadThumbnail<T>(Stream stream, int resourceId)
        {
            CheckAuthentication();
            HttpResponseMessage result = null;
            var content = new StreamContent(stream, 1024);
            var multiContent = new MultipartFormDataContent();
            multiContent.Add(new StringContent("ValvavelClient"), "submitter");
            multiContent.Add(new StringContent(resourceId.ToString()), "resourceId");
            multiContent.Add(new StringContent(typeof(T).Name), "resourceType");
            multiContent.Add(content, "filename", "thumbnail.png");

            result = _httpClient.PostAsync(_settings.UrlBase.AbsoluteUri.Replace("/api", "/file/uploadthumbnail"), multiContent).Result;

            if (!result.IsSuccessStatusCode)
            {
                log.Warn("Failed to upload thumbnail for media with error " + result.StatusCode);
                throw new Exception("Failed to create resource with http status code " + result.StatusCode);
            }
            var str = result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// The identifier is quoted into the function call, and $expand=Media makes the reply
        /// include the version's media.
        /// </summary>
        public PlayerVersion GetLatestPlayerVersion(string identifier)
        {
            var expand = "$expand=Media";
            var url = $"playerversions/Service.GetLatestPlayerVersion(identifier='{identifier}')?{expand}";

            return Function<PlayerVersion>(url);
        }

        public ServiceVersion GetLatestServiceVersion(string type)
        {
            var expand = "$expand=Media";
            var url = $"serviceversions/Service.GetLatestServiceVersion(type='{type}')?{expand}";

            return Function<ServiceVersion>(url);
        }

        /// <summary>
        /// The only method here that sets _accessToken. It also renews the expiry to one day from
        /// now, so CheckAuthentication skips authorization until then.
        /// </summary>
        public void SetBearerToken(string bearerToken)
        {
            _tokenExpire = DateTime.UtcNow.Add(_tokenExpireInterval);
            _accessToken = bearerToken;
            _httpClient.SetBearerToken(_accessToken);
        }

        /// <summary>
        /// Posts an empty JSON body to "users({userId})/Service.AssumeIdentity" and returns the
        /// string the server wraps in "value".
        /// </summary>
        public string AssumeIdentity(int userId)
        {
            CheckAuthentication();
            var url = $"users({userId})/Service.AssumeIdentity";
            var json = "";

            var content = new StringContent(json, Encoding.UTF8, "application/json");

            var task = _httpClient.PostAsync(url, content).ContinueWith(task1 =>
            {
                if (task1.IsFaulted)
                    throw task1.Exception;

                var result = task1.Result;
                result.EnsureSuccessStatusCode();
                var resultString = result.Content.ReadAsStringAsync().Result;
                // The server's reply is unwrapped from { "value": ... }. The HTTP status is
                // checked before parsing.
                var resources = JsonConvert.DeserializeObject<SingleResult<string>>(resultString);
                return resources.value;
            });

            return task.Result;
        }

        public void ReplaceMedia(int orgMediaId, int newMediaId)
        {
            throw new NotImplementedException("TODO: implement ReplaceMedia in odata");
        }

        /// <summary>
        /// Only the first segment is lowercased. For example, T Player, S Tag and id 3 give
        /// "players(3)/Tags". The reply's "value" list is unwrapped as S.
        /// </summary>
        public List<S> GetRelatedResources<T, S>(int id, string query = "")
        {
            CheckAuthentication();
            var rt = _pluralizationService.Pluralize(typeof(T).Name).ToLower();
            var task = _httpClient.GetStringAsync($"{rt}({id})/{_pluralizationService.Pluralize(typeof(S).Name)}{query}").ContinueWith(task1 =>
            {
                if (task1.IsFaulted)
                    throw task1.Exception;

                var result = task1.Result;
                var resources = JsonConvert.DeserializeObject<ListResult<S>>(result);
                return resources.value;
            });

            var list = task.Result;
            return list;
        }

        /// <summary>
        /// Runs without authentication, as the third argument of Action&lt;T&gt; disables it.
        /// </summary>
        public void SetupFirstSite(SiteSetup siteSetup)
        {
            this.Action("SetupFirstSite", siteSetup, false);
        }

        /// <summary>
        /// Posts an empty JSON body. A transport fault throws, and otherwise the reply body is
        /// parsed for its wrapped value.
        /// </summary>
        public bool ImportDefaultContent(int siteId)
        {
            CheckAuthentication();
            var url = $"sites({siteId})/Service.ImportDefaultContent";
            var json = "";

            var content = new StringContent(json, Encoding.UTF8, "application/json");

            var task = _httpClient.PostAsync(url, content).ContinueWith(task1 =>
            {
                if (task1.IsFaulted)
                    throw task1.Exception;

                var result = task1.Result;
                var resultString = result.Content.ReadAsStringAsync().Result;
                // The bool is taken from the wrapped "value" without
                // checking the status code.
                var resources = JsonConvert.DeserializeObject<SingleResult<bool>>(resultString);
                return resources.value;
            });

            return task.Result;
        }

        /// <summary>
        /// The $expand list decides which navigation properties are filled in. Any property not
        /// named there comes back empty.
        /// </summary>
        public AldeVel.Models.UserEnvironment GetUserEnvironment()
        {
            return Function<AldeVel.Models.UserEnvironment>("GetUserEnvironment?$expand=User,SiteTheme($expand=Settings,LogoImage),Settings,Sites,ActiveSite,Permissions,HelpTexts");
        }

        /// <summary>
        /// eventType is an enum name from the public wrappers. It is placed into the newEvent
        /// query, for example "players(7)/Service.TriggerEvent?newEvent=&lt;name&gt;". The response
        /// is not checked, so only transport faults surface.
        /// </summary>
        private void TriggerEvent(int id, string resourceName, string eventType)
        {
            CheckAuthentication();
            var url = $"{resourceName}({id})/Service.TriggerEvent?newEvent={eventType}";
            var json = "";
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var task = _httpClient.PostAsync(url, content).ContinueWith(task1 =>
            {
                if (task1.IsFaulted)
                    throw task1.Exception;

                var result = task1.Result;
                return result;
            });

            task.Wait();
        }

        public void TriggerPlayerEvent(int id, PlayerEventTypes playerEventTypes)
        {
            TriggerEvent(id, "players", playerEventTypes.ToString());
        }

        public void TriggerDataSourceEvent(int id, DataSourceEventTypes eventType)
        {
            TriggerEvent(id, "datasources", eventType.ToString());
        }

        /// <summary>
        /// Exposes the last token given to SetBearerToken. It stays null until then.
        /// </summary>
        public string AccessToken => _accessToken;

        /// <summary>
        /// Makes no authentication or rate-limit call. The anonymous object serializes to a JSON
        /// object with fileName and fileContent properties.
        /// </summary>
        public void WriteWidgetFile(AldeVel.Models.Media media, string fileName, string fileContent)
        {
            var url = $"media({media.Id})/Service.WriteWidgetFile";
            var json = JsonConvert.SerializeObject(new { fileName, fileContent });
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            // A failed status throws, so the caller knows the write did not happen.
            var task = _httpClient.PostAsync(url, content).Result;
            task.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Posts {"fileName": ...} without an authentication check. The response is not inspected.
        /// </summary>
        public void DeleteWidgetFile(AldeVel.Models.Media media, string fileName)
        {
            var url = $"media({media.Id})/Service.DeleteWidgetFile";
            var json = JsonConvert.SerializeObject(new { fileName });
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var task = _httpClient.PostAsync(url, content).Result;
        }

        /// <summary>
        /// The id in the path is always 0. The resource is picked by its Identifier in the query,
        /// and sync renders as "True" or "False". The caller must dispose the returned stream.
        /// </summary>
        internal Stream Export<T>(T resource, bool sync = false) where T : AldeVel.Models.Base.Resource
        {
            string resourceType = _pluralizationService.Pluralize(typeof(T).Name).ToLower();
            var result = _httpClient.GetStreamAsync($"{resourceType}(0)/Service.Export?identifier={resource.Identifier}&sync={sync}").Result;
            return result;
        }

        /// <summary>
        /// Same id-0 and Identifier route pattern as Export. Blocks until the POST completes,
        /// without reading its response.
        /// </summary>
        public void TriggerResourceSync<T>(T resource) where T : Resource
        {
            string resourceType = _pluralizationService.Pluralize(typeof(T).Name).ToLower();
            var url = $"{resourceType}(0)/Service.TriggerSync?identifier={resource.Identifier}";
            var json = "";
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            _httpClient.PostAsync(url, content).Wait();

        }

        /// <summary>
        /// Neither this nor the next two maintenance calls goes through CheckAuthentication, so
        /// they rely on a token already set and skip the rate limiters.
        /// </summary>
        internal void UpdateLicenses()
        {
            var url = "services/Service.UpdateLicenses";
            var json = "";
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var task = _httpClient.PostAsync(url, content).ContinueWith(task1 =>
            {
                if (task1.IsFaulted)
                    throw task1.Exception;

                var result = task1.Result;
                return result;
            });

            task.Wait();
        }

        /// <summary>
        /// Posts an empty JSON body to the site's UpdateLicensesForSite function. Only transport
        /// faults surface through Wait.
        /// </summary>
        internal void UpdateLicencesForSite(int siteId)
        {
            var url = $"sites({siteId})/Service.UpdateLicensesForSite";
            var json = "";
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var task = _httpClient.PostAsync(url, content).ContinueWith(task1 =>
            {
                if (task1.IsFaulted)
                    throw task1.Exception;

                var result = task1.Result;
                return result;
            });

            task.Wait();
        }

        /// <summary>
        /// The license list arrives wrapped in "value" and is unwrapped through SingleResult.
        /// </summary>
        internal List<License> GetLicenseStatus()
        {
            CheckAuthentication();
            var url = "services/Service.GetLicenseStatus";
            var task = _httpClient.GetStringAsync(url).ContinueWith(task1 =>
            {
                if (task1.IsFaulted)
                    throw task1.Exception;

                var result = task1.Result;
                var resource = JsonConvert.DeserializeObject<SingleResult<List<License>>>(result);
                return resource.value;
            });
            return task.Result;
        }

        /// <summary>
        /// Posts an empty JSON body. The response is not inspected.
        /// </summary>
        internal void ClearOldServerTasks()
        {
            var url = "servertasks/Service.ClearOldServerTasks";
            var json = "";

            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var task = _httpClient.PostAsync(url, content).ContinueWith(task1 =>
            {
                if (task1.IsFaulted)
                    throw task1.Exception;

                var result = task1.Result;
                return result;
            });

            task.Wait();
        }

        /// <summary>
        /// Locking on secondRateLimit serializes both limiters together. Each request is recorded
        /// on the per-second limiter before the per-minute one. Any wait SleepIfNeeded performs
        /// happens while the lock is held, so concurrent callers queue behind it.
        /// </summary>
        private void RateLimitRequest()
        {
            lock (secondRateLimit)
            {
                secondRateLimit.AddRequest();
                secondRateLimit.SleepIfNeeded();

                minuteRateLimit.AddRequest();
                minuteRateLimit.SleepIfNeeded();
            }

        }
    }

}
