// Stand-in for Jayrock.Json's JsonWriter, JsonTextWriter and JsonRecorder (Jayrock is not served as a package):
// the writing itself is done by Newtonsoft.Json's JsonTextWriter; ToString() gives the JSON text written so far.
using System.IO;

namespace Jayrock.Json
{
    public abstract class JsonWriter
    {
        private readonly StringWriter _text = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
        private readonly Newtonsoft.Json.JsonTextWriter _writer;

        protected JsonWriter()
        {
            _writer = new Newtonsoft.Json.JsonTextWriter(_text);
        }

        public void WriteStartObject() { _writer.WriteStartObject(); }
        public void WriteEndObject() { _writer.WriteEndObject(); }
        public void WriteStartArray() { _writer.WriteStartArray(); }
        public void WriteEndArray() { _writer.WriteEndArray(); }
        public void WriteMember(string name) { _writer.WritePropertyName(name); }
        public void WriteString(string value) { _writer.WriteValue(value); }
        public void WriteNumber(long value) { _writer.WriteValue(value); }
        public void WriteNumber(string value) { _writer.WriteRawValue(value); }
        public void WriteBoolean(bool value) { _writer.WriteValue(value); }
        public void WriteNull() { _writer.WriteNull(); }

        public override string ToString()
        {
            _writer.Flush();
            return _text.ToString();
        }
    }

    public class JsonTextWriter : JsonWriter
    {
    }

    // Jayrock's recorder keeps the tokens for playing back; the callers here only read the JSON text back.
    public class JsonRecorder : JsonWriter
    {
    }
}
