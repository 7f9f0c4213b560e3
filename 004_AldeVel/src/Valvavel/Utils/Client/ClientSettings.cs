/*
 * Connection settings, JSON result wrappers and a request throttle for calls to the content
 * server. ListResult and SingleResult unwrap responses whose payload sits under a "value" key
 * beside "@odata.context". IsoTimeSpanConverter maps TimeSpan to ISO 8601 duration strings and
 * back. ServerConnectionRateLimit counts requests in a fixed window: AddRequest opens the window
 * and SleepIfNeeded waits it out.
 */
using log4net;
using System;

namespace Valvavel.Utils.Client
{
    // This class is used for ValvaVel api calls
    public class ValvavelClientSettings
    {
        public Uri UrlBase { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public ValvavelClientSettings(Uri urlBase, string username, string password, TimeSpan connectionTimeout)
        {
            UrlBase = urlBase;
            Username = username;
            Password = password;
            ConnectionTimeout = connectionTimeout;
        }

        public TimeSpan ConnectionTimeout { get; set; }
    }

    internal class ListResult<T>
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "@odata.context")]
        public String context;
        public System.Collections.Generic.List<T> value;
    }

    internal class SingleResult<T>
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "@odata.context")]
        public String context;
        public T value;
    }

    // The token endpoint's answer; only the access token is read.
    internal class TokenResponse
    {
        public String access_token;
    }

    public class IsoTimeSpanConverter : Newtonsoft.Json.JsonConverter
    {
        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            // XmlConvert writes the ISO 8601 duration form, so 90 minutes becomes "PT1H30M".
            string duration = System.Xml.XmlConvert.ToString((TimeSpan)value);
            serializer.Serialize(writer, duration);
        }

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, System.Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            if (reader.TokenType == Newtonsoft.Json.JsonToken.Null)
                return null;

            string duration = serializer.Deserialize<string>(reader);
            // "00:00:00" is the TimeSpan.ToString form rather than an ISO duration, and
            // XmlConvert.ToTimeSpan rejects it, so zero is mapped by hand.
            if (duration == "00:00:00")
                return new TimeSpan(0);
            return System.Xml.XmlConvert.ToTimeSpan(duration);
        }

        public override bool CanConvert(System.Type objectType)
        {
            return (objectType == typeof(TimeSpan) || objectType == typeof(TimeSpan?));
        }
    }

    internal class ServerConnectionRateLimit
    {
        private static ILog log = log4net.LogManager.GetLogger(typeof(ServerConnectionRateLimit));
        /// <summary>
        /// MinValue makes the first AddRequest find an expired window and start a new one.
        /// </summary>
        public DateTime Timestamp = DateTime.MinValue;
        public Int32 RequestCount;
        public Int32 MaxRequestCount;
        public TimeSpan RatePeriod;

        public ServerConnectionRateLimit(Int32 MaxRequestCount, TimeSpan RatePeriod)
        {
            this.MaxRequestCount = MaxRequestCount;
            this.RatePeriod = RatePeriod;
        }

        public void AddRequest()
        {
            // With MaxRequestCount 5 and RatePeriod 10 s, requests at 0 to 4 s count 1 to 5, and a
            // request at 11 s starts a new window at 1.
            if (this.Timestamp.Add(this.RatePeriod) <= DateTime.UtcNow)
            {
                RequestCount = 1;
                this.Timestamp = DateTime.UtcNow;
            }
            else
            {
                this.RequestCount += 1;
            }

        }

        public void SleepIfNeeded()
        {
            // Blocks the caller until the window ends, so a check at 4 s in that example sleeps
            // about 6 s. The count is not reset here; the next AddRequest opens the new window.
            if (this.RequestCount >= MaxRequestCount)
            {
                log.Info("Ratelimit block (" + RequestCount + "/" + MaxRequestCount + ")");
                var requestWaitTime = (this.Timestamp.Add(this.RatePeriod) - DateTime.UtcNow);
                // If the window has already ended, a 10 ms pause replaces a zero or negative
                // sleep.
                if (requestWaitTime.TotalMilliseconds <= 0)
                    requestWaitTime = TimeSpan.FromMilliseconds(10);

                System.Threading.Thread.Sleep(requestWaitTime);
            }
        }
    }
}
