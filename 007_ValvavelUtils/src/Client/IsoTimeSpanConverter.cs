using System;
using System.Xml;
using Newtonsoft.Json;

namespace Valvavel.Utils.Client {
    // JSON TimeSpan Converter to convert OData Timespans (format "P1DT2H3M4S")
    // https://stackoverflow.com/questions/34315671/net-json-serialisation-of-timespan-object-produces-invalid-json-duration-format
    public class IsoTimeSpanConverter : JsonConverter {
        /// <summary>
        /// Writes the TimeSpan as an ISO 8601 duration string, for example 1 day 2 hours gives
        /// "P1DT2H".
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            var timespan = (TimeSpan) value;
            var iso = XmlConvert.ToString(timespan);
            serializer.Serialize(writer, iso);
        }

        /// <summary>
        /// Reads a duration string back into a TimeSpan; a JSON null yields null, which only a
        /// nullable target can accept.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            // handle null
            if(reader.TokenType == JsonToken.Null) return null;

            // The literal "00:00:00" is not an ISO duration and XmlConvert would reject it, so it
            // is mapped to zero first.
            var s = serializer.Deserialize<string>(reader);
            // handle empty time span
            if (s == "00:00:00") return new TimeSpan(0);

            return XmlConvert.ToTimeSpan(s);
        }

        public override bool CanConvert(Type objectType) {
            //The isoconverter class works on either non-nullable timesapns or nullable ones.
            return objectType == typeof(TimeSpan) || objectType == typeof(TimeSpan?);
        }
    }
}
