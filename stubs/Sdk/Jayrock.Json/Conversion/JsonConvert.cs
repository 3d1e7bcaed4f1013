// Stand-in for Jayrock.Json.Conversion.JsonConvert (Jayrock is not served as a package): Import reads JSON text with
// Newtonsoft.Json into Jayrock's shapes (JsonObject, JsonArray, JsonNumber, string, bool, null); Export writes
// those shapes, dictionaries, lists, strings, numbers and booleans as JSON.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Jayrock.Json.Conversion
{
    public static class JsonConvert
    {
        public static object Import(string text)
        {
            Newtonsoft.Json.JsonTextReader reader = new Newtonsoft.Json.JsonTextReader(new StringReader(text));
            reader.DateParseHandling = Newtonsoft.Json.DateParseHandling.None;
            // A float's text is rebuilt from a decimal, so "1e2" comes back as "100" and a float
            // beyond decimal's range throws, where Jayrock keeps a number's text as written.
            reader.FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal;
            JToken token = JToken.ReadFrom(reader);
            // Only whitespace may follow the value.
            if (reader.Read())
                throw new FormatException("Unexpected text after the JSON value.");
            return ToJayrock(token);
        }

        public static T Import<T>(string text)
        {
            return (T)Import(text);
        }

        public static void Export(object value, JsonWriter writer)
        {
            if (value == null)
            {
                writer.WriteNull();
            }
            else if (value is string)
            {
                writer.WriteString((string)value);
            }
            else if (value is bool)
            {
                writer.WriteBoolean((bool)value);
            }
            else if (value is JsonNumber)
            {
                writer.WriteNumber(value.ToString());
            }
            else if (value is JsonObject)
            {
                writer.WriteStartObject();
                foreach (JsonMember member in (JsonObject)value)
                {
                    writer.WriteMember(member.Name);
                    Export(member.Value, writer);
                }
                writer.WriteEndObject();
            }
            else if (value is IDictionary)
            {
                writer.WriteStartObject();
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    writer.WriteMember(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                    Export(entry.Value, writer);
                }
                writer.WriteEndObject();
            }
            else if (value is IEnumerable)
            {
                writer.WriteStartArray();
                foreach (object item in (IEnumerable)value)
                    Export(item, writer);
                writer.WriteEndArray();
            }
            else if (value is IConvertible && IsNumber(((IConvertible)value).GetTypeCode()))
            {
                writer.WriteNumber(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else
            {
                // Any other object is written as the string from its ToString(), where Jayrock's
                // own exporters write an object's public properties as a JSON object.
                writer.WriteString(value.ToString());
            }
        }

        private static bool IsNumber(TypeCode code)
        {
            return code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }

        private static object ToJayrock(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    JsonObject obj = new JsonObject();
                    foreach (JProperty property in ((JObject)token).Properties())
                        obj.Add(property.Name, ToJayrock(property.Value));
                    return obj;
                case JTokenType.Array:
                    JsonArray array = new JsonArray();
                    foreach (JToken item in (JArray)token)
                        array.Add(ToJayrock(item));
                    return array;
                case JTokenType.Integer:
                case JTokenType.Float:
                    return new JsonNumber(Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture));
                case JTokenType.Boolean:
                    return (bool)((JValue)token).Value;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return (string)token;
            }
        }
    }
}
