/*
 * Lets Json.NET store TimeSpan and nullable TimeSpan values as strings, using TimeSpan's default
 * format, and read them back with TimeSpan.Parse; for example 1 day 2:03:04 is written as
 * "1.02:03:04".
 */
using System;
using Newtonsoft.Json;

namespace Valvavel.Utils.Json
{
    public class TimespanConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TimeSpan) || objectType == typeof(TimeSpan?);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null becomes null, which only a TimeSpan? target can hold.
            if (reader.TokenType == JsonToken.Null)
                return null;

            var text = serializer.Deserialize<string>(reader);
            return TimeSpan.Parse(text);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var timespan = (TimeSpan)value;
            var text = timespan.ToString();
            serializer.Serialize(writer, text);
        }
    }
}
