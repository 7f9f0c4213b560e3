/*
 * Wraps a JSON REST API under the server's "/api/" path in blocking calls. Each method builds a
 * relative URL, usually from the pluralized lowercase name of a model type plus an "(id)" key,
 * sends it through one shared HttpClient, waits with .Result or .Wait, and deserializes the JSON
 * reply, often unwrapping a "value" envelope. Methods that call CheckAuthentication first re-run
 * the injected authorization when no token is held or its expiry has passed, then pass through two
 * shared rate limiters. Methods that skip it send with whatever Authorization header, if any,
 * SetBearerToken last installed. The constructor replaces the process-wide Newtonsoft default
 * settings, and Stop disposes the HttpClient, so it must be the last call on an instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using AldeVel.Models;
using AldeVel.Models.Base;
using AldeVel.Models.Events;
using AldeVel.Models.Playlist;
using AldeVel.Models.Settings;
using AldeVel.Models.Status;
using Entity = AldeVel.Models.Base.Entity;

namespace Valvavel.Utils.Client
{
    public class ValvavelClient
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ValvavelClient));

        /// <summary>
        /// Supplies UrlBase, used both for the "/api/" base address and for the file-upload URLs,
        /// and ConnectionTimeout, applied to every request.
        /// </summary>
        private ValvavelClientSettings _settings;

        /// <summary>
        /// Null until SetBearerToken runs; while null, every CheckAuthentication call asks the
        /// server authentication to authorize again.
        /// </summary>
        private string _accessToken;

        /// <summary>
        /// Compared against UtcNow in CheckAuthentication; it is moved forward by
        /// _tokenExpireInterval in the constructor and on each SetBearerToken.
        /// </summary>
        private DateTime _tokenExpire = DateTime.UtcNow;

        /// <summary>
        /// One day: the TimeSpan arguments are days, hours, minutes and seconds.
        /// </summary>
        private TimeSpan _tokenExpireInterval = new TimeSpan(1, 0, 0, 0);

        private HttpClient _httpClient;

        /// <summary>
        /// Turns type names into URL collection names, for example "booking" into "bookings";
        /// created for en-US so the English rules apply regardless of the machine culture.
        /// </summary>
        private System.Data.Entity.Design.PluralizationServices.PluralizationService _pluralizationService;

		/// <summary>
		/// Supplied by the caller and handed to the handler, so cookies set by the server are kept
		/// in that container and sent on later requests.
		/// </summary>
		private CookieContainer _cookies;

        /// <summary>
        /// Its Authorize result is the only input to the re-authorization in CheckAuthentication;
        /// false makes that call throw before any request is sent.
        /// </summary>
        private IServerAuthentication _serverAuthentication;

		/// <summary>
		/// Built with 18 requests over one second. RateLimitRequest also uses this instance as the
		/// lock guarding both limiters.
		/// </summary>
		private readonly ServerConnectionRateLimit secondRateLimit = new ServerConnectionRateLimit(18, new TimeSpan(0, 0, 1));
		/// <summary>
		/// Built with 490 requests over one minute; fed right after the per-second limiter on each
		/// checked request.
		/// </summary>
		private readonly ServerConnectionRateLimit minuteRateLimit = new ServerConnectionRateLimit(490, new TimeSpan(0, 1, 0));

		/// <summary>
		/// The order of setup matters: the handler must be fully configured before the HttpClient
		/// is built on it, since its settings are fixed once requests start.
		/// </summary>
		public ValvavelClient(IServerAuthentication serverAuthentication, ValvavelClientSettings settings, CookieContainer cookies, bool isInternalConnection)
        {
            _serverAuthentication = serverAuthentication;
            _settings = settings;
			_cookies = cookies;

			// Cookies come from the shared container, and UseDefaultCredentials false keeps the
			// process's Windows credentials off every request.
			var handler = new HttpClientHandler()
			{
				CookieContainer = _cookies,
				UseCookies = true,
                UseDefaultCredentials = false,
			};

			// Internal connections bypass any proxy; external ones use the system default proxy
			// when one exists, otherwise the handler keeps its own proxy defaults.
			if (isInternalConnection)
			{
				handler.Proxy = null;
				handler.UseProxy = false;
			}
			else
			{
				if (WebRequest.DefaultWebProxy != null)
				{
					handler.Proxy = WebRequest.DefaultWebProxy;
					handler.UseProxy = true;
				}
			}

			_httpClient = new HttpClient(handler);

            _httpClient.BaseAddress = new Uri(settings.UrlBase, "/api/");
			_httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			_httpClient.Timeout = settings.ConnectionTimeout;
                        
            _pluralizationService = System.Data.Entity.Design.PluralizationServices.PluralizationService.CreateService(new CultureInfo("en-US"));

            // Process-wide static: every client constructed overwrites it, and any other code in
            // the process relying on Newtonsoft defaults then gets ISO UTC dates, ISO time spans
            // and enums as names.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings()
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                Converters = { new IsoTimeSpanConverter(), new Newtonsoft.Json.Converters.StringEnumConverter() }
            };

            // The expiry starts a day ahead even though no token exists yet; the null-token check
            // in CheckAuthentication still forces the first authorization.
            _tokenExpire = DateTime.UtcNow.Add(_tokenExpireInterval);
        }

        /// <summary>
        /// After this the field is null, so any later call on this client throws
        /// NullReferenceException; call it only when the client is finished.
        /// </summary>
        public void Stop()
        {
            _httpClient.Dispose();
            _httpClient = null;
        }

        /// <summary>
        /// Runs at the start of most public calls. Re-authorizes when the token is missing or past
        /// its expiry, then counts the request against the rate limits, possibly blocking the
        /// calling thread.
        /// </summary>
        private void CheckAuthentication()
        {
            if(_accessToken == null || _tokenExpire < DateTime.UtcNow)
            {
                if(!_serverAuthentication.Authorize())
                    throw new Exception("Failed to authorize client");
            }

			// Reached on every checked call, including ones that did not need to re-authorize, so
			// each request counts once toward both limits.
			RateLimitRequest();
        }

        /// <summary>
        /// Builds "name(id)" plus the query, for example type Layer, id 7 and query
        /// "?$expand=Media" give "layers(7)?$expand=Media". A 404 returns default(T), null for
        /// reference types; any other failure status logs and throws.
        /// </summary>
        public T GetResource<T>(int id, string query = "")
        {
            CheckAuthentication();

            var resourceName = PluralizeName<T>(true);

            // Blocking on .Result means transport errors and timeouts surface as
            // AggregateException rather than the inner HttpRequestException or
            // TaskCanceledException.
            var respons = _httpClient.GetAsync(resourceName + "(" + id.ToString() + ")" + query).Result;
            if (!respons.IsSuccessStatusCode)
            {
                if ((respons.StatusCode == System.Net.HttpStatusCode.NotFound))
                {
                    return default(T);
                }
                log.Warn("Failed to get " + typeof(T).Name + " with error " + respons.StatusCode);

                // The response body is read and logged only with debug logging on, so normal runs
                // log just the status code.
                if (log.IsDebugEnabled)
                {
                    string content = respons.Content.ReadAsStringAsync().Result;
                    log.Warn("Error result: " + content);
                }

                throw new Exception("Failed to get resource: " + respons.StatusCode);
            }
            return JsonConvert.DeserializeObject<T>(respons.Content.ReadAsStringAsync().Result);
        }

		/// <summary>
		/// Lowercasing happens before pluralizing, so collection names are all lowercase by
		/// default; GetRelatedResources passes false to keep the type's capitalization for the
		/// navigation segment.
		/// </summary>
		private string PluralizeName<T>(bool lowercase = true)
		{
			string resourceName = null;
            if (lowercase) resourceName = typeof(T).Name.ToLower();
			else resourceName = typeof(T).Name;
            return _pluralizationService.Pluralize(resourceName);
		}

        /// <summary>
        /// Same flow as GetResource, with "/Service.GetPublic" inserted between the key and the
        /// query, for example "layers(7)/Service.GetPublic". A 404 gives default(T), but the error
        /// body is never logged.
        /// </summary>
        public T GetPublicResource<T>(int id, string query = "")
        {
            CheckAuthentication();

            var resourceName = PluralizeName<T>(true);

            var respons = _httpClient.GetAsync(resourceName + "(" + id.ToString() + ")/Service.GetPublic" + query).Result;
            if (!respons.IsSuccessStatusCode)
            {
                if ((respons.StatusCode == System.Net.HttpStatusCode.NotFound))
                {
                    return default(T);
                }
                log.Warn("Failed to get " + typeof(T).Name + " with error " + respons.StatusCode);
                throw new Exception("Failed to get resource: " + respons.StatusCode);
            }
            return JsonConvert.DeserializeObject<T>(respons.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Fetches the whole collection, filtered by an optional OData query, and returns the list
        /// inside the "value" envelope.
        /// </summary>
        public List<T> GetResources<T>(string query = "")
        {
            CheckAuthentication();

            var resourceName = PluralizeName<T>(true);

            // GetStringAsync faults on any non-success status. The continuation rethrows that
            // AggregateException, and .Result wraps it again, so callers see a nested
            // AggregateException.
            var data = _httpClient.GetStringAsync(resourceName + query).ContinueWith((task) =>
            {
                if (task.IsFaulted)
                    throw task.Exception;

                return JsonConvert.DeserializeObject<ListResult<T>>(task.Result);
            }).Result;

            return data.value;
        }

        /// <summary>
        /// POSTs the object to its collection URL and returns the server's JSON reply deserialized
        /// as T. On failure the error body is always logged before throwing.
        /// </summary>
        public T CreateResource<T>(T newResource, string queryString = "")
        {
            CheckAuthentication();

			var resourceName = PluralizeName<T>(true);

			// Null properties are left out of the JSON rather than sent as null.
			string jsonString = JsonConvert.SerializeObject(newResource, new Newtonsoft.Json.JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });

			HttpResponseMessage respons = null;

			respons = _httpClient.PostAsync(resourceName + queryString, new StringContent(jsonString, Encoding.UTF8, "application/json")).Result;

			if (!respons.IsSuccessStatusCode)
            {
                log.Warn("Failed to create " + typeof(T).Name + " with error " + respons.StatusCode);
                string content = respons.Content.ReadAsStringAsync().Result;
                log.Warn("Error message:" + content);

                throw new Exception("Failed to create resource with http status code: " + respons.StatusCode);
            }
            return JsonConvert.DeserializeObject<T>(respons.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// The Entity constraint supplies the Id used in the "name(Id)" URL. The response body is
        /// ignored, and only a failure status produces an exception.
        /// </summary>
        public void UpdateResource<T>(T newResource, string queryString = "") where T : Entity
        {
            CheckAuthentication();

            var resourceName = PluralizeName<T>(true);

            string jsonString = JsonConvert.SerializeObject(newResource, new Newtonsoft.Json.JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });

            var respons = _httpClient.PutAsync(resourceName + "(" + newResource.Id.ToString() + ")" + queryString, new StringContent(jsonString, Encoding.UTF8, "application/json")).Result;

            if (!respons.IsSuccessStatusCode)
            {
                log.Warn("Failed to update " + typeof(T).Name + " with error " + respons.StatusCode);
                throw new Exception("Failed to update resource with http status code " + respons.StatusCode);
            }
        }

        /// <summary>
        /// Reports failure by returning false instead of throwing; only transport errors escape as
        /// exceptions.
        /// </summary>
        public bool DeleteResource<T>(int id)
        {
            CheckAuthentication();

            var resourceName = PluralizeName<T>(true);

            var respons = _httpClient.DeleteAsync(resourceName + "(" + id.ToString() + ")").Result;

            return respons.IsSuccessStatusCode;
        }

        /// <summary>
        /// A call with only an id binds to the overload above, because C# prefers the candidate
        /// that needs no default arguments. This one runs only when force is passed explicitly.
        /// </summary>
        public bool DeleteResource<T>(int id, bool force = false)
        {
            CheckAuthentication();

            var resourceName = PluralizeName<T>(true);

            // Builds an absolute URI with the same "/api/" path as the base address and sends
            // force as a JSON body of "True" or "False".
            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Delete,
                RequestUri = new Uri(_settings.UrlBase, "/api/" + resourceName + "(" + id.ToString() + ")"),
                Content = new StringContent(force.ToString(), Encoding.UTF8, "application/json")
            };

            var respons = _httpClient.SendAsync(request).Result;

            return respons.IsSuccessStatusCode;
        }

        /// <summary>
        /// Takes a full relative URL, including any function parameters, and unwraps the list from
        /// the "value" envelope; a failure status throws as in GetResources.
        /// </summary>
        public List<S> FunctionList<S>(string url)
        {
            CheckAuthentication();

            var data = _httpClient.GetStringAsync(url).ContinueWith((task) =>
            {
                if (task.IsFaulted)
                {
                    throw task.Exception;
                }

                var resultString = task.Result;
                var result = JsonConvert.DeserializeObject<ListResult<S>>(resultString);
                return result;
            }).Result;

            return data.value;
        }

        /// <summary>
        /// Entity subclasses are deserialized from the raw body, while other types, such as bool or
        /// string, are read from a "value" envelope. IsSubclassOf is false for Entity itself, so S
        /// = Entity takes the envelope path.
        /// </summary>
        public S Function<S>(string url)
        {
            CheckAuthentication();

            var value = _httpClient.GetStringAsync(url).ContinueWith((task) =>
            {
                if (task.IsFaulted)
                {
                    throw task.Exception;
                }

                var resultString = task.Result;

                if (typeof(S).IsSubclassOf(typeof(Entity)))
                {
                    var singleValue = JsonConvert.DeserializeObject<S>(resultString);
                    return singleValue;
                }
                else
                {
                    var result = JsonConvert.DeserializeObject<SingleResult<S>>(resultString);
                    return result.value;
                }
            }).Result;

            return value;
        }

        /// <summary>
        /// Fire-and-check GET: the body is discarded, and a failure status still throws through
        /// GetStringAsync.
        /// </summary>
        public void Function(string url)
        {
            CheckAuthentication();

            _httpClient.GetStringAsync(url).ContinueWith((task) =>
            {
                if (task.IsFaulted)
                {
                    throw task.Exception;
                }
                return;
            }).Wait();
        }

        /// <summary>
        /// POSTs with no body; EnsureSuccessStatusCode inside the continuation turns a failure
        /// status into an exception, which Wait delivers wrapped in AggregateException.
        /// </summary>
        public void Action(string url)
        {
            CheckAuthentication();

            _httpClient.PostAsync(url, null)
           .ContinueWith((task) =>
           {
               if (task.IsFaulted)
               {
                   throw task.Exception;
               }
               task.Result.EnsureSuccessStatusCode();
               return;
           }).Wait();
        }

        /// <summary>
        /// With authenticate false there is neither re-authorization nor rate limiting.
        /// SetupFirstSite sends this way.
        /// </summary>
        public void Action<T>(string url, T data, bool authenticate = true)
        {
            if (authenticate)
                CheckAuthentication();

            string jsonString = JsonConvert.SerializeObject(data, new Newtonsoft.Json.JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });

            _httpClient.PostAsync(url, new StringContent(jsonString, Encoding.UTF8, "application/json"))
                .ContinueWith((task) =>
                {
                    try
                    {
                        if (task.IsFaulted)
                        {
                            throw task.Exception;
                        }
                        task.Result.EnsureSuccessStatusCode();
                    }
                    catch (Exception ex)
                    {
                        // Both transport faults and failure statuses are logged with the URL and
                        // then rethrown unchanged.
                        log.Warn("Action " + url + " failed with error:" + ex);
                        throw;
                    }

                    return;
                }
            ).Wait();
        }

        //------------ Case specific functions

        public List<PlaylistSegment> GetSegmentedPlaylist(string identifier, DateTimeOffset start, DateTimeOffset end, string extra = null)
        {
            // Times are converted to UTC and formatted with a literal Z. A null
            // extra gives extra=''.
            return FunctionList<PlaylistSegment>("bookings/Service.GetSegmentedPlaylist(identifier='" + identifier + "',start='" + start.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") + "',end='" + end.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") + "',extra='" + extra + "')?$expand=PlaylistLayers($expand=MediaBookings($expand=MediaBookingElements($expand=Media,Settings)))");
        }

        /// <summary>
        /// Skips CheckAuthentication, so this request neither re-authorizes nor counts toward the
        /// rate limits. The label is escaped for the query string.
        /// </summary>
        public void AddPrivateLabel<T>(int resourceId, string label) where T : ILabelResource
        {
            var resourceName = PluralizeName<T>(true);

            string url = resourceName + "(" + resourceId.ToString()+ ")/Service.AddPrivateLabel?label=" + Uri.EscapeDataString(label);

            // Only transport faults throw here; a non-success status returns normally.
            _httpClient.PostAsync(url, new StringContent("", Encoding.UTF8, "application/json"))
           .ContinueWith((task) =>
           {
               if (task.IsFaulted)
               {
                   throw task.Exception;
               }
               return task.Result;
           }).Wait();
        }

        /// <summary>
        /// Also sent without CheckAuthentication. bool.ToString gives "True" or "False" in the
        /// query.
        /// </summary>
        public void SetFavorite<T>(int resourceId, bool isFavorite)
        {
            var resourceName = PluralizeName<T>(true);

            string url = resourceName + "(" + resourceId.ToString() + ")/Service.SetFavorite?isFavorite=" + isFavorite.ToString();

            _httpClient.PostAsync(url, new StringContent("", Encoding.UTF8, "application/json"))
           .ContinueWith((task) =>
           {
               if (task.IsFaulted)
               {
                   throw task.Exception;
               }
               return task.Result;
           }).Wait();
        }

        /// <summary>
        /// An empty list returns an empty result without any request. With several ids, only the
        /// first is sent after the warning. Times are converted to UTC with a literal Z, so 14:30
        /// at offset +02:00 is sent as 12:30:00Z.
        /// </summary>
        public List<BookingOccurrence> GetLayerBookingSegments(List<int> layerIds, DateTimeOffset start, DateTimeOffset end)
        {
            if (layerIds.Count == 0)
            {
                return new List<BookingOccurrence>();
            }
            else if (layerIds.Count > 1)
            {
                log.Warn("GetLayerBookingSegments with more than one layer id is not yet supported");
            }

            return FunctionList<BookingOccurrence>("bookings/Service.GetLayerBookingSegments(layerIds='" + layerIds[0].ToString() + "',start='" + start.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") + "',end='" + end.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") + "')");
        }

        /// <summary>
        /// Same rules as GetLayerBookingSegments: empty gives an empty list without a request, and
        /// only the first id is sent.
        /// </summary>
        public List<BookingOccurrence> GetTagFilterBookingSegments(List<int> tagFilterIds, DateTimeOffset start, DateTimeOffset end)
        {
            if (tagFilterIds.Count == 0)
            {
                return new List<BookingOccurrence>();
            }
            else if (tagFilterIds.Count > 1)
            {
                log.Warn("GetTagFilterBookingSegments with more than one layer id is not yet supported");
            }

            return FunctionList<BookingOccurrence>("bookings/Service.GetTagFilterBookingSegments(tagFilterIds='" + tagFilterIds[0].ToString() + "',start='" + start.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") + "',end='" + end.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") + "')");
        }

        /// <summary>
        /// bool is not an Entity subclass, so Function reads the answer from the "value" envelope.
        /// </summary>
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
        /// A POST with the id in the query; a failure status throws through Action.
        /// </summary>
        public void SetActiveSite(int siteId)
        {
            Action("SetActiveSite?id=" + siteId.ToString());
        }

        /// <summary>
        /// Sends a multipart form to the "/file/upload" endpoint outside "/api". Optional fields
        /// are added only when set: a folder id above zero, synced true, replaceMediaId above zero,
        /// and a non-null communicationKey.
        /// </summary>
        public Media UploadMedia(Stream stream, Media uploadMedia, bool synced = false, int replaceMediaId = 0, string communicationKey = null)
        {
            CheckAuthentication();

            HttpResponseMessage respons = null;

            // Streams the caller's stream in 1024-byte chunks rather than loading it into memory.
            var content = new StreamContent(stream, 1024);

            var formData = new MultipartFormDataContent();
            formData.Add(new StringContent("ValvavelClient"), "submitter");
            if (uploadMedia.Folder != null && uploadMedia.Folder.Id > 0)
            {
                formData.Add(new StringContent(uploadMedia.Folder.Id.ToString() ?? ""), "destinationFolderId");
            }

            if (synced)
            {
                formData.Add(new StringContent(synced.ToString()), "synced");
            }

            if (replaceMediaId > 0)
            {
                formData.Add(new StringContent(replaceMediaId.ToString()), "replaceMediaId");
            }

            if(communicationKey != null)
            {
                formData.Add(new StringContent(communicationKey.ToString()), "communicationKey");
            }

            // The file part is named "filename" and carries the media's Name as its file name.
            formData.Add(content, "filename", uploadMedia.Name);

            respons = _httpClient.PostAsync(_settings.UrlBase.AbsoluteUri.Replace("/api", "/file/upload"), formData).Result;

            if (!respons.IsSuccessStatusCode)
            {
                log.Warn("Failed to upload media with error " + respons.StatusCode);
                throw new Exception("Failed to create resource with http status code " + respons.StatusCode);
            }

            // The server answers with a list; the first item is returned, or null when the list is
            // empty.
            var v = JsonConvert.DeserializeObject<List<Media>>(respons.Content.ReadAsStringAsync().Result);
            return v.FirstOrDefault();
        }

        public Site GetActiveSite()
	    {
            return Function<Site>("GetActiveSite");
	    }

        /// <summary>
        /// Uses the fixed "media" collection name instead of PluralizeName. The returned stream is
        /// the open response body, which the caller reads and disposes.
        /// </summary>
        public Stream GetMediaFile(Media mediaItem)
        {
            CheckAuthentication();

            string url = "media(" + mediaItem.Id.ToString() + ")/Service.GetMediaFile";

            var data = _httpClient.GetStreamAsync(url).ContinueWith((task) =>
            {
                if (task.IsFaulted)
                {
                    throw task.Exception;
                }

                return task.Result;
            }).Result;

            return data;

        }

        /// <summary>
        /// Posts to "/file/uploadchildmedia". childMedia goes as a JSON form field serialized with
        /// the default settings, so its null properties are included, unlike CreateResource.
        /// </summary>
        public Media AddChildMedia(Stream stream, Media childMedia, int parentMediaId, bool replaceOriginal)
        {
            CheckAuthentication();

            HttpResponseMessage respons = null;

            var content = new StreamContent(stream, 1024);

            var formData = new MultipartFormDataContent();
            formData.Add(new StringContent("ValvavelClient"), "submitter");
            formData.Add(new StringContent(JsonConvert.SerializeObject(childMedia)), "childMedia");
            formData.Add(new StringContent(parentMediaId.ToString()), "parentMediaId");
            formData.Add(new StringContent(replaceOriginal.ToString()), "replaceOriginal");
            formData.Add(content, "filename", childMedia.Name);

            respons = _httpClient.PostAsync(_settings.UrlBase.AbsoluteUri.Replace("/api", "/file/uploadchildmedia"), formData).Result;

            if (!respons.IsSuccessStatusCode)
            {
                log.Warn("Failed to upload child media with error " + respons.StatusCode);
                throw new Exception("Failed to create resource with http status code " + respons.StatusCode);
            }

            // This endpoint returns a single Media, not the list that UploadMedia reads.
            var v = JsonConvert.DeserializeObject<Media>(respons.Content.ReadAsStringAsync().Result);
            return v;
        }

        /// <typeparam name="T">Resource type for example Layer or Booking</typeparam>
        public void UploadThumbnail<T>(Stream stream, int resourceId, bool simulatedScreenshot)
        {
            // resourceType is the plain type name, such as "Layer", not the pluralized URL name.
            // The file part is always called "thumbnail.png", and the response body is read but
            // not used.
            CheckAuthentication();

            HttpResponseMessage respons = null;

            var content = new StreamContent(stream, 1024);

            var formData = new MultipartFormDataContent();
            formData.Add(new StringContent("ValvavelClient"), "submitter");
            formData.Add(new StringContent(resourceId.ToString()), "resourceId");
            formData.Add(new StringContent(typeof(T).Name), "resourceType");
            formData.Add(new StringContent(simulatedScreenshot.ToString()), "simulatedScreenshot");
            formData.Add(content, "filename", "thumbnail.png");

            respons = _httpClient.PostAsync(_settings.UrlBase.AbsoluteUri.Replace("/api", "/file/uploadthumbnail"), formData).Result;

            if (!respons.IsSuccessStatusCode)
            {
                log.Warn("Failed to upload thumbnail for media with error " + respons.StatusCode);
                throw new Exception("Failed to create resource with http status code " + respons.StatusCode);
            }

            var result = respons.Content.ReadAsStringAsync().Result;
        }

        public PlayerVersion GetLatestPlayerVersion(string identifier)
        {
            // The identifier is placed inside the quoted function argument as given, and the
            // related Media is expanded into the result.
            return Function<PlayerVersion>("playerversions/Service.GetLatestPlayerVersion(identifier='" + identifier + "')?$expand=Media");
        }

        public ServiceVersion GetLatestServiceVersion(string type)
        {
            return Function<ServiceVersion>("serviceversions/Service.GetLatestServiceVersion(type='" + type + "')?$expand=Media");
        }

        /// <summary>
        /// Installs the token as the default Authorization header, so every later request on this
        /// HttpClient carries it, and pushes the expiry one interval ahead.
        /// </summary>
        public void SetBearerToken(string bearerToken)
        {
            _tokenExpire = DateTime.UtcNow.Add(_tokenExpireInterval);
            _accessToken = bearerToken;
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);
        }

        /// <summary>
        /// Read by Export, which puts the token in its query string.
        /// </summary>
        public string AccessToken
        {
            get
            {
                return _accessToken;
            }
        }

        /// <summary>
        /// Returns the token for the assumed user without installing it; the client keeps its own
        /// token until SetBearerToken is called with the new one.
        /// </summary>
        public string AssumeIdentity(int userId)
        {
            CheckAuthentication();

            var url = "users(" + userId.ToString() + ")/Service.AssumeIdentity";

            return _httpClient.PostAsync(url, new StringContent("", Encoding.UTF8, "application/json"))
                    .ContinueWith((task) =>
                    {
                        if (task.IsFaulted)
                        {
                            throw task.Exception;
                        }

                        task.Result.EnsureSuccessStatusCode();
                        var content = JsonConvert.DeserializeObject<SingleResult<string>>(task.Result.Content.ReadAsStringAsync().Result);
                        // The new identity's token comes back wrapped as a single value, and the
                        // response status is checked before deserializing.
                        return content.value as string; 
                    }).Result;
        }

        /// <summary>
        /// The URL targets the new media, with the one being replaced passed as replaceId, so the
        /// argument order is the reverse of the URL.
        /// </summary>
        public void ReplaceMedia(int orgMediaId, int newMediaId)
        {
            CheckAuthentication();
            var url = "media(" + newMediaId.ToString() + ")/Service.ReplaceMedia?replaceId=" + orgMediaId.ToString();

            _httpClient.PostAsync(url, new StringContent("", Encoding.UTF8, "application/json"))
            .ContinueWith((task) =>
            {
                if (task.IsFaulted)
                {
                    throw task.Exception;
                }
                return task.Result;
            }).Wait();
        }
        /// <summary>
        /// A 404 returns null. Otherwise the body is deserialized as a ServerTask, and the enum is
        /// sent by its ToString name.
        /// </summary>
        internal ServerTask RequestWork(string identifier, ServerTaskTypes serverTaskTypes, string filter, int maxWeight)
        {
            CheckAuthentication();

            var url = "servertasks/Service.RequestWork?identifier=" + identifier + "&serverTaskTypes=" + serverTaskTypes.ToString() + "&filter=" + filter + "&maxWeight=" + maxWeight.ToString();

            return _httpClient.PostAsync(url, new StringContent("", Encoding.UTF8, "application/json"))
                .ContinueWith((task) =>
                {
                    if (task.IsFaulted)
                    {
                        throw task.Exception;
                    }

                    var result = task.Result.Content.ReadAsStringAsync().Result;
                    if (task.Result.StatusCode == HttpStatusCode.NotFound)
                    {
                        return null;
                    }
                    return JsonConvert.DeserializeObject<ServerTask>(result);
                }).Result;
        }

        /// <summary>
        /// The parent collection is lowercased but the related segment keeps its capitalization, so
        /// T = Booking, S = Layer and id 3 give "bookings(3)/Layers" plus the query.
        /// </summary>
        public List<S> GetRelatedResources<T, S>(int id, string query = "")
        {
            CheckAuthentication();

            var parentResourceName = PluralizeName<T>(true);

            var resourceName = PluralizeName<S>(false);

            var url = parentResourceName + "(" + id.ToString() + ")/" + resourceName + query;

            var data = _httpClient.GetStringAsync(url).ContinueWith((task) =>
            {
                if (task.IsFaulted)
                    throw task.Exception;

                return JsonConvert.DeserializeObject<ListResult<S>>(task.Result);
            }).Result;

            return data.value;
        }

        /// <summary>
        /// Sent with authenticate false, so it needs no token and is not rate limited.
        /// </summary>
        public void SetupFirstSite(SiteSetup siteSetup)
        {
            Action("SetupFirstSite", siteSetup, false);
        }

        /// <summary>
        /// Returns the bool from the "value" envelope; only transport faults throw here.
        /// </summary>
        public bool ImportDefaultContent(int siteId)
        {
            CheckAuthentication();

            var url = "sites(" + siteId.ToString() + ")/Service.ImportDefaultContent";

            return _httpClient.PostAsync(url, new StringContent("", Encoding.UTF8, "application/json"))
                    .ContinueWith((task) =>
                    {
                        if (task.IsFaulted)
                        {
                            throw task.Exception;
                        }

                        var content = JsonConvert.DeserializeObject<SingleResult<bool>>(task.Result.Content.ReadAsStringAsync().Result);
                        return content.value;
                    }).Result;
        }

        /// <summary>
        /// One request brings back the user, theme, settings, sites, active site, permissions, help
        /// texts and subscribed feeds through nested $expand.
        /// </summary>
        public UserEnvironment GetUserEnvironment()
        {
            return Function<UserEnvironment>("GetUserEnvironment?$expand=User,SiteTheme($expand=Settings,LogoImage),Settings,Sites,ActiveSite,Permissions,HelpTexts,SubscribedFeeds");
        }


        /// <summary>
        /// Addresses the resource by numeric key and names the event in the newEvent query
        /// parameter; a null content is sent as an empty body.
        /// </summary>
        private void TriggerEvent(int id, String resourceName, String eventType, string content = "")
        {
            CheckAuthentication();

            if (content == null)
                content = "";

            string url = resourceName + "(" + id.ToString() + ")/Service.TriggerEvent?newEvent=" + eventType;

            _httpClient.PostAsync(url, new StringContent(content, Encoding.UTF8, "application/json"))
                .ContinueWith((task) =>
                {
                    if (task.IsFaulted)
                    {
                        throw task.Exception;
                    }
                    return task.Result;
                }).Wait();
        }

        /// <summary>
        /// Addresses key 0 and identifies the resource by the identifier query parameter; the event
        /// name and body rules match the id overload.
        /// </summary>
        private void TriggerEvent(string identifier, String resourceName, String eventType, string content = "")
        {
            CheckAuthentication();

            if (content == null)
                content = "";

            string url = resourceName + "(" + 0.ToString() + ")/Service.TriggerEvent?newEvent=" + eventType + "&identifier=" + identifier;

            _httpClient.PostAsync(url, new StringContent(content, Encoding.UTF8, "application/json"))
                .ContinueWith((task) =>
                {
                    if (task.IsFaulted)
                    {
                        throw task.Exception;
                    }
                    return task.Result;
                }).Wait();
        }

        public void TriggerPlayerEvent(PlayerEvent playerEvent)
        {
            // Targets the player by identifier and sends the event's Message as the body; the enum
            // goes by its member name.
            TriggerEvent(playerEvent.Identifier, "players", playerEvent.EventType.ToString(), playerEvent.Message);
        }

        /// <summary>
        /// Sends an empty body with the event.
        /// </summary>
        public void TriggerPlayerEvent(int id, PlayerEventTypes playerEventTypes)
        {
            TriggerEvent(id, "players", playerEventTypes.ToString(), "");
        }

		public void TriggerPlayerEvent(int id, PlayerEventTypes playerEventTypes, string message)
		{
			TriggerEvent(id, "players", playerEventTypes.ToString(), message);
		}

		/// <summary>
		/// The event name is the enum member name, posted to the "datasources" collection.
		/// </summary>
		public void TriggerDataSourceEvent(int id, DataSourceEventTypes eventType)
        {
            TriggerEvent(id, "datasources", eventType.ToString(), "");
        }

        /// <summary>
        /// No authentication check and no rate limiting here. A failed status throws.
        /// </summary>
        public void WriteWidgetFile(Media media, string fileName, string fileContent)
        {
            // The anonymous object serializes to JSON properties named fileName and fileContent.
            var request = new { fileName, fileContent };
            string jsonString = JsonConvert.SerializeObject(request);

            var respons = _httpClient.PostAsync("media(" + media.Id.ToString() + ")/Service.WriteWidgetFile", new StringContent(jsonString, Encoding.UTF8, "application/json")).Result;
            respons.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Neither authenticated nor rate limited, and the response status is not checked.
        /// </summary>
        public void DeleteWidgetFile(Media media, string fileName)
        {
            var request = new { fileName };
            string jsonString = JsonConvert.SerializeObject(request);

            var respons = _httpClient.PostAsync("media(" + media.Id.ToString() + ")/Service.DeleteWidgetFile", new StringContent(jsonString, Encoding.UTF8, "application/json")).Result;
        }

        /// <summary>
        /// The token is read directly from AccessToken without CheckAuthentication and passed in
        /// the "auth" query parameter. The caller owns and disposes the returned stream.
        /// </summary>
        internal Stream Export<T>(T resource, bool sync = false) where T : Resource
        {
            var resourceName = PluralizeName<T>(true);

            var stream = _httpClient.GetStreamAsync(resourceName + "(0)/Service.Export?identifier=" + resource.Identifier + "&auth=" + AccessToken + "&sync=" + sync.ToString()).Result;

            return stream;
        }

        /// <summary>
        /// Waits for the response and discards it, so only transport faults surface, wrapped in
        /// AggregateException.
        /// </summary>
        public void TriggerResourceSync<T>(T resource) where T : Resource
        {
            var resourceName = PluralizeName<T>(true);

            _httpClient.PostAsync(resourceName + "(0)/Service.TriggerSync?identifier=" + resource.Identifier, new StringContent("", Encoding.UTF8, "application/json")).Wait();
        }

        /// <summary>
        /// Like the other server-task and license calls below, this is sent without
        /// CheckAuthentication, so it is neither re-authorized nor rate limited.
        /// </summary>
        internal void UpdateLicenses()
        {
            var url = "services/Service.UpdateLicenses";

            _httpClient.PostAsync(url, new StringContent("", Encoding.UTF8, "application/json"))
            .ContinueWith((task) =>
            {
                if (task.IsFaulted)
                {
                    throw task.Exception;
                }
                return task.Result;
            }).Wait();
        }


        /// <summary>
        /// Addresses the site by numeric key.
        /// </summary>
        internal void UpdateLicencesForSite(int siteId)
        {
            var url = "sites(" + siteId.ToString() + ")/Service.UpdateLicensesForSite";

            _httpClient.PostAsync(url, new StringContent("", Encoding.UTF8, "application/json"))
            .ContinueWith((task) =>
            {
                if (task.IsFaulted)
                {
                    throw task.Exception;
                }
                return task.Result;
            }).Wait();
        }

        /// <summary>
        /// Addresses key 0 and passes the site identifier in the query, the same service path as
        /// the id overload.
        /// </summary>
        internal void UpdateLicencesForSite(string siteIdentifier)
        {
            var url = "sites(" + 0.ToString() + ")/Service.UpdateLicensesForSite?identifier=" + siteIdentifier;

            _httpClient.PostAsync(url, new StringContent("", Encoding.UTF8, "application/json"))
            .ContinueWith((task) =>
            {
                if (task.IsFaulted)
                {
                    throw task.Exception;
                }
                return task.Result;
            }).Wait();
        }

        /// <summary>
        /// The list arrives inside a "value" envelope, read as SingleResult rather than ListResult.
        /// </summary>
        internal List<License> GetLicenseStatus()
        {
            CheckAuthentication();

            var url = "services/Service.GetLicenseStatus";

            return _httpClient.GetStringAsync(url).ContinueWith((task) =>
            {
                if (task.IsFaulted)
                    throw task.Exception;

                return JsonConvert.DeserializeObject<SingleResult<List<License>>>(task.Result).value;
            }).Result;
        }

        /// <summary>
        /// The status object is the raw body, with no envelope.
        /// </summary>
        internal ScreenStatus GetScreenStatus()
        {
            CheckAuthentication();

            var url = "screens/Service.GetStatus";

            return _httpClient.GetStringAsync(url).ContinueWith((task) =>
            {
                if (task.IsFaulted)
                    throw task.Exception;

                return JsonConvert.DeserializeObject<ScreenStatus>(task.Result);
            }).Result;
        }

        internal void ClearOldServerTasks()
        {
            var url = "servertasks/Service.ClearOldServerTasks";

            _httpClient.PostAsync(url, new StringContent("", Encoding.UTF8, "application/json"))
            .ContinueWith((task) =>
            {
                if (task.IsFaulted)
                {
                    throw task.Exception;
                }
                return task.Result;
            }).Wait();
        }

        /// <summary>
        /// The task id goes in the key and the worker identifier in the query.
        /// </summary>
        internal void FinishServerTask(string identifier, int id)
        {
            var url = "servertasks(" + id.ToString() + ")/Service.FinishServerTask?identifier=" + identifier;

            _httpClient.PostAsync(url, new StringContent("", Encoding.UTF8, "application/json"))
            .ContinueWith((task) =>
            {
                if (task.IsFaulted)
                {
                    throw task.Exception;
                }
                return task.Result;
            }).Wait();
        }

        /// <summary>
        /// The converted media is the JSON body with nulls omitted; isPrimaryConversion appears in
        /// the query as "True" or "False".
        /// </summary>
        internal void FinishMediaConversion(string identifier, Media mediaItem, bool isPrimaryConversion, int serverTaskId)
        {
            var url = "servertasks(" + serverTaskId.ToString() + ")/Service.FinishMediaConversion?identifier=" + identifier + "&primary=" + isPrimaryConversion;

            var jsonString = JsonConvert.SerializeObject(mediaItem, new Newtonsoft.Json.JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });

            _httpClient.PostAsync(url, new StringContent(jsonString, Encoding.UTF8, "application/json"))
            .ContinueWith((task) =>
            {
                if (task.IsFaulted)
                {
                    throw task.Exception;
                }
                return task.Result;
            }).Wait();
        }

        /// <summary>
        /// Same shape as FinishMediaConversion, with the booking id in the query in place of the
        /// primary flag.
        /// </summary>
        internal void FinishBookingConversion(string identifier, Media videoMediaItem, int bookingId, int serverTaskId)
        {
            var url = "servertasks(" + serverTaskId.ToString() + ")/Service.FinishBookingConversion?identifier=" + identifier + "&bookingId=" + bookingId;

            var jsonString = JsonConvert.SerializeObject(videoMediaItem, new Newtonsoft.Json.JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });

            _httpClient.PostAsync(url, new StringContent(jsonString, Encoding.UTF8, "application/json"))
            .ContinueWith((task) =>
            {
                if (task.IsFaulted)
                {
                    throw task.Exception;
                }
                return task.Result;
            }).Wait();
        }


        /// <summary>
        /// Called only from CheckAuthentication. Both limiters are updated inside one lock, so a
        /// thread sleeping here makes other threads wait too and requests are admitted one at a
        /// time.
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

        /// <summary>
        /// Uses the authenticated Action&lt;T&gt; overload, so the metadata list is serialized
        /// without nulls and a failure status is logged and thrown.
        /// </summary>
        internal void SaveMetaData(string identifier, List<MetaDataEntry> metaData)
        {
            var url = "players(0)/Service.SaveMetaData?identifier="+ identifier;

            Action(url, metaData);
        }

        /// <summary>
        /// Goes through the same authenticated Action&lt;T&gt; path as SaveMetaData, addressing
        /// players(0) with the identifier in the query.
        /// </summary>
        internal void SaveSettings(string identifier, SettingsDTO settings)
        {
            var url = "players(0)/Service.SaveSettings?identifier=" + identifier;

            Action(url, settings);
        }

        /// <summary>
        /// The status goes in the query as "True" or "False"; the authenticated Action posts with
        /// no body.
        /// </summary>
        internal void SetTriggerStatus(int triggerId, bool status)
        {
            Action("triggers(" + triggerId.ToString() + ")/Service.SetTriggerStatus?status=" + status.ToString());
        }

        /// <summary>
        /// Sent without CheckAuthentication. Name and key are escaped for the query, and the raw
        /// body is returned whatever the status code.
        /// </summary>
        internal string ActivateTriggerWithKey(string triggerName, string key, bool state)
        {
            var url = "triggers(" + 0.ToString() + ")/Service.ActivateTriggerWithKey?triggerName=" + Uri.EscapeDataString(triggerName) + "&key=" + Uri.EscapeDataString(key) + "&state=" + state.ToString();

            return _httpClient.PostAsync(url, new StringContent("", Encoding.UTF8, "application/json"))
                    .ContinueWith((task) =>
                    {
                        if (task.IsFaulted)
                        {
                            throw task.Exception;
                        }

                        var response = task.Result.Content.ReadAsStringAsync().Result;

                        return response;
                    }).Result;
        }
    }
}
