// Stand-in for Jayrock.Json's JsonArray (Jayrock is not served as a package): the values of a JSON array.
using System.Collections;

namespace Jayrock.Json
{
    public class JsonArray : ArrayList
    {
        public JsonObject GetObject(int index)
        {
            return (JsonObject)this[index];
        }

        public override string ToString()
        {
            JsonTextWriter writer = new JsonTextWriter();
            Conversion.JsonConvert.Export(this, writer);
            return writer.ToString();
        }
    }
}
