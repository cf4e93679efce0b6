/*
 * Converts between whole-second JSON integers and TimeSpan. Reading accepts only integer tokens,
 * so 3600 becomes one hour and a string or a float throws. Writing casts TotalSeconds to int and
 * drops any fraction, so 90.7 seconds is written as 90. A value that is not a TimeSpan throws on
 * write.
 */
using System;
using Newtonsoft.Json;

namespace HERE.Account.Model
{
    internal class SecondsToIntervalConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TimeSpan);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType != JsonToken.Integer)
            {
                throw new Exception("Unexpected token parsing interval. Expected int, got " + reader.TokenType);
            }

            var t = (long)reader.Value;

            return TimeSpan.FromSeconds(t);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (!(value is TimeSpan))
            {
                throw new Exception("Unexpected value when converting date. Expected DateTime or DateTimeOffset, got " + value);
            }

            var timespan = (TimeSpan)value;
            var intValue = (int)timespan.TotalSeconds;

            writer.WriteValue(intValue);
        }
    }
}
