// Stand-in for Jayrock.Json's JsonNumber (Jayrock is not served as a package): a JSON number kept as its text.
using System.Globalization;

namespace Jayrock.Json
{
    public class JsonNumber
    {
        private readonly string _value;

        public JsonNumber(string value)
        {
            _value = value;
        }

        public int ToInt32()
        {
            return int.Parse(_value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public long ToInt64()
        {
            return long.Parse(_value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return _value;
        }
    }
}
