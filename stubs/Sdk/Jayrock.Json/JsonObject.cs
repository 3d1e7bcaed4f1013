// Stand-in for Jayrock.Json's JsonObject (Jayrock is not served as a package): the members of a JSON object, in the order they were added.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Jayrock.Json
{
    /// <summary>
    /// Members keep their insertion order in a name list beside a name-to-value dictionary;
    /// enumeration pairs each listed name with its value in a new JsonMember, and ToString exports
    /// through JsonConvert.
    /// </summary>
    public class JsonMember
    {
        private readonly string _name;
        private readonly object _value;

        public JsonMember(string name, object value)
        {
            _name = name;
            _value = value;
        }

        public string Name { get { return _name; } }
        public object Value { get { return _value; } }
    }

    public class JsonObject : IEnumerable<JsonMember>
    {
        private readonly List<string> _names = new List<string>();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        // An absent member reads as null.
        public object this[string name]
        {
            get
            {
                object value;
                return _values.TryGetValue(name, out value) ? value : null;
            }
        }

        public bool HasMembers { get { return _names.Count > 0; } }

        public bool Contains(string name)
        {
            return _values.ContainsKey(name);
        }

        // Throws on a name that is already there.
        public void Add(string name, object value)
        {
            if (_values.ContainsKey(name))
                throw new ArgumentException("An item with the same key has already been added: " + name);
            _names.Add(name);
            _values.Add(name, value);
        }

        public IEnumerator<JsonMember> GetEnumerator()
        {
            foreach (string name in _names)
                yield return new JsonMember(name, _values[name]);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            JsonTextWriter writer = new JsonTextWriter();
            Conversion.JsonConvert.Export(this, writer);
            return writer.ToString();
        }
    }
}
