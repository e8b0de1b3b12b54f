// Stand-in for the JsonFx.Json library (JsonReader, JsonWriter, JsonDeserializationException)
// that the platform client, myFileManager and DataBase import. It hands on to Newtonsoft.Json:
// public fields and public properties are written and read, by name; a text that is not JSON or
// does not fit the asked type throws JsonDeserializationException, which the callers catch.
using System;
using Newtonsoft.Json;

namespace JsonFx.Json
{
    public class JsonDeserializationException : Exception
    {
        public JsonDeserializationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public static class JsonReader
    {
        // Date-looking strings stay strings (a nick or an XML text is not turned into a date);
        // DateTime members still read their ISO text.
        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        public static T Deserialize<T>(string value)
        {
            // An empty answer is no JSON: the callers fall back as for any unreadable text.
            if (value == null || value.Trim().Length == 0)
            {
                throw new JsonDeserializationException("Empty JSON input", null);
            }
            try
            {
                return JsonConvert.DeserializeObject<T>(value, s_settings);
            }
            catch (JsonException e)
            {
                throw new JsonDeserializationException(e.Message, e);
            }
            catch (FormatException e)
            {
                throw new JsonDeserializationException(e.Message, e);
            }
            catch (InvalidCastException e)
            {
                throw new JsonDeserializationException(e.Message, e);
            }
        }
    }

    public static class JsonWriter
    {
        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            Formatting = Formatting.None
        };

        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, s_settings);
        }
    }
}
