/*
 * Four date-time serialization modes with implicit values 0 to 3, so inserting a member renumbers
 * every member after it.
 */
namespace Newtonsoft.Json.Converters
{
    public enum JsonDateTimeSerializationMode
    {
        Local,
        Utc,
        Unspecified,
        RoundtripKind
    }
}
