/*
 * Reads an account state from JSON for Newtonsoft.Json and accepts only string tokens. The values
 * "deleted", "disabled", "locked" and "enabled" map to the matching AccountState members by exact,
 * case-sensitive comparison. "Enabled" or any other string throws ArgumentException, and a
 * non-string token such as null or a number also throws. Writing is not supported, so serializing
 * through this converter throws NotSupportedException.
 */
using System;
using Newtonsoft.Json;

namespace HERE.Account.Model
{
    internal class AccountStateConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(AccountState);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType != JsonToken.String)
            {
                throw new Exception("Unexpected token parsing account state. Expected String, got " + reader.TokenType);
            }

            var val = reader.Value.ToString();
            if (val == "deleted")
            {
                return AccountState.Deleted;
            }
            if (val == "disabled")
            {
                return AccountState.Disabled;
            }
            if (val == "locked")
            {
                return AccountState.Locked;
            }
            if(val == "enabled")
            {
                return AccountState.Enabled;
            }
            throw new ArgumentException("unknown account state: " + val);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
