/*
 * Rebuilds an object from text of the form "key:value;", where a nested object is written as its
 * own pairs followed by one extra ';', so "a:x:1;;" holds child a with x=1. deserialize first runs
 * _parse over the whole string to build a tree of Map and Token nodes. It then calls the target's
 * convert, which calls back one add overload per field. Each add looks up the key in the Map on
 * top of _maps and lets that node write into the field by ref. Nested objects go through
 * _deserializeChild, which pushes the child and its Map so the child's add calls read from that
 * Map. Both stacks are emptied when deserialize returns.
 */
namespace Common.Serialization
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    public class StringDeserializer : IConverter
    {
        /// <summary>
        /// Objects being filled, innermost on top; only the pushes and pops in deserialize and
        /// _deserializeChild change it, and _obj reads its top or null.
        /// </summary>
        private Stack<IConvertible> _objs = new Stack<IConvertible>();
        /// <summary>
        /// Map levels; during _parse the top is the level being filled, and during convert it is
        /// the level whose keys add resolves, because _map always reads the top.
        /// </summary>
        private Stack<Map> _maps = new Stack<Map>();

        public StringDeserializer()
        {
        }

        private IConvertible _obj
        {
            get { return _objs.Count == 0 ? null : _objs.Peek(); }
        }

        private Map _map
        {
            get { return _maps.Count == 0 ? null : _maps.Peek(); }
        }

        /// <summary>
        /// Fills a nested object from a Map that is already parsed. Pushing onto both stacks makes
        /// the child's convert callbacks look up keys in data instead of in the parent's map. Any
        /// exception inside returns a fresh default T, so one bad child does not stop the parent.
        /// The finally pops both stacks back to the parent's level.
        /// </summary>
        private T _deserializeChild<T>(Map data) where T : class, IConvertible, new()
        {
            _objs.Push(new T());
            _maps.Push(data);
            try
            {
                _obj.convert(this);
                return _obj as T;
            }
            catch
            {
                return new T();
            }
            finally
            {
                if (_objs.Count > 0)
                    _objs.Pop();
                if (_maps.Count > 0)
                    _maps.Pop();
            }
        }

        /// <summary>
        /// Null or empty input returns a new T without parsing. Any other exception from parsing or
        /// from convert is swallowed and a new T is returned, so a caller cannot tell failed input
        /// from an object left at its defaults. Fields whose keys are absent keep the values new T
        /// gave them.
        /// </summary>
        public T deserialize<T>(string data) where T : class, IConvertible, new()
        {
            if (string.IsNullOrEmpty(data))
                return new T();
            _objs.Push(new T());
            // Root map that _parse fills; nested levels are pushed above it and popped again
            // during parsing.
            _maps.Push(new Map());
            try
            {
                _parse(data, 0);
                _obj.convert(this);
                return _obj as T;
            }
            catch
            {
                return new T();
            }
            finally
            {
                // Cleared on every exit, so the next call on this instance starts with empty
                // stacks.
                _objs.Clear();
                _maps.Clear();
            }
        }

        /// <summary>
        /// _parse is either reading a key up to ':' or reading a value up to ';'.
        /// </summary>
        private enum ParseState : byte
        {
            Key,
            Value,
        }

        /// <summary>
        /// Parse-tree node. Every overload does nothing by default, so a node of the wrong kind for
        /// a field keeps the field's current value. Examples are a Map under a number key or a
        /// Token under an object key.
        /// </summary>
        private abstract class Value
        {
            protected Value()
            {
            }

            public virtual void tryGet(ref char v)
            {
            }

            public virtual void tryGet(ref int v)
            {
            }

            public virtual void tryGet(ref uint v)
            {
            }

            public virtual void tryGet(ref float v)
            {
            }

            public virtual void tryGet(ref double v)
            {
            }

            public virtual void tryGet(ref string v)
            {
            }

            public virtual void tryGet(ref bool v)
            {
            }

            public virtual void tryGet(ref short v)
            {
            }

            public virtual void tryGet(ref ushort v)
            {
            }

            public virtual void tryGet(ref byte v)
            {
            }

            public virtual void tryGet(ref sbyte v)
            {
            }

            public virtual void tryGet(ref long v)
            {
            }

            public virtual void tryGet(ref ulong v)
            {
            }

            public virtual void tryGet<T>(ref T v, StringDeserializer deserializer) where T : class, IConvertible, new()
            {
            }
        }

        /// <summary>
        /// Leaf holding the unescaped text of one value. The numeric overloads change the field
        /// only when TryParse succeeds, so reading "abc" into an int leaves the int as it was.
        /// </summary>
        private class Token : Value
        {
            private readonly string _token;

            public Token(string token)
            {
                _token = token;
            }

            /// <summary>
            /// Takes only the first character, so "xy" gives 'x'; an empty token leaves v
            /// unchanged.
            /// </summary>
            public override void tryGet(ref char v)
            {
                if (!String.IsNullOrEmpty(_token))
                    v = _token[0];
            }

            /// <summary>
            /// The integer overloads parse without a culture argument, while float and double below
            /// use the invariant culture.
            /// </summary>
            public override void tryGet(ref int v)
            {
                int i;
                if (int.TryParse(_token, out i))
                    v = i;
            }

            public override void tryGet(ref uint v)
            {
                uint i;
                if (uint.TryParse(_token, out i))
                    v = i;
            }

            /// <summary>
            /// Invariant culture, so "1.5" parses the same whatever the thread's culture is.
            /// </summary>
            public override void tryGet(ref float v)
            {
                float f;
                if (float.TryParse(_token, NumberStyles.Float,
                    CultureInfo.InvariantCulture, out f))
                    v = f;
            }

            public override void tryGet(ref double v)
            {
                double d;
                if (double.TryParse(_token, NumberStyles.Float,
                    CultureInfo.InvariantCulture, out d))
                    v = d;
            }

            /// <summary>
            /// Assigns even an empty token, so a string written as "name:;" comes back as an empty
            /// string, not null.
            /// </summary>
            public override void tryGet(ref string v)
            {
                v = _token;
            }

            /// <summary>
            /// bool.TryParse ignores case, so the "True" and "False" that StringSerializer writes
            /// parse back.
            /// </summary>
            public override void tryGet(ref bool v)
            {
                bool b;
                if (bool.TryParse(_token, out b))
                    v = b;
            }

            public override void tryGet(ref short v)
            {
                short i;
                if (short.TryParse(_token, out i))
                    v = i;
            }

            public override void tryGet(ref ushort v)
            {
                ushort i;
                if (ushort.TryParse(_token, out i))
                    v = i;
            }

            public override void tryGet(ref byte v)
            {
                byte i;
                if (byte.TryParse(_token, out i))
                    v = i;
            }

            public override void tryGet(ref sbyte v)
            {
                sbyte i;
                if (sbyte.TryParse(_token, out i))
                    v = i;
            }

            public override void tryGet(ref long v)
            {
                long i;
                if (long.TryParse(_token, out i))
                    v = i;
            }

            public override void tryGet(ref ulong v)
            {
                ulong i;
                if (ulong.TryParse(_token, out i))
                    v = i;
            }
        }

        /// <summary>
        /// One object level; keys point to Token leaves or to child Maps.
        /// </summary>
        private class Map : Value
        {
            private readonly Dictionary<string, Value> _values = new Dictionary<string, Value>();

            public Map()
            {
            }

            /// <summary>
            /// A missing key reads as null, which every add checks before use; setting the same key
            /// twice keeps the last value.
            /// </summary>
            public Value this[string key]
            {
                get
                {
                    Value res;
                    return _values.TryGetValue(key, out res) ? res : null;
                }
                set { _values[key] = value; }
            }

            /// <summary>
            /// Only a Map can fill an object field: it passes itself to _deserializeChild, which
            /// builds and returns a new T.
            /// </summary>
            public override void tryGet<T>(ref T v, StringDeserializer deserializer)
            {
                v = deserializer._deserializeChild<T>(this);
            }
        }

        /// <summary>
        /// Scans data starting at from and stores each key:value pair into _map. It returns the
        /// index of the ';' that ends this level in Key state, or data.Length when the text runs
        /// out. A ':' met while reading a value means the text read so far was the first key of a
        /// nested object. For "a:x:1;;", the ':' at index 3 restarts parsing at index 2 (3 minus
        /// the one char "x") in a fresh Map. That call stores x=1 and returns 6 at the final ';'.
        /// </summary>
        private int _parse(string data, int from)
        {
            var parseState = ParseState.Key;
            var key = new System.Text.StringBuilder();
            var value = new System.Text.StringBuilder();
            // After a nested _parse sets i to its closing ';', the loop's ++i steps past it, so
            // that ';' is not read a second time.
            for (int i = from; i < data.Length; ++i)
            {
                switch (parseState)
                {
                    case ParseState.Key:
                        switch (data[i])
                        {
                            case ':':
                                parseState = ParseState.Value;
                                break;
                            // A ';' where a key should start closes the current level; at the top
                            // level it ends parsing, and any text after it is ignored.
                            case ';':
                                return i;
                            default:
                                key.Append(data[i]);
                                break;
                        }

                        break;
                    case ParseState.Value:
                        switch (data[i])
                        {
                            // The character after a backslash is added literally, so escaped ':'
                            // and ';' stay in the value. A trailing backslash indexes past the
                            // end, and deserialize catches the exception.
                            case '\\':
                                value.Append(data[++i]);
                                break;
                            case ';':
                                // Stores the leaf, then resets both builders and the state for the
                                // next pair.
                                _map[key.ToString()] = new Token(value.ToString());
                                key = new System.Text.StringBuilder();
                                value = new System.Text.StringBuilder();
                                parseState = ParseState.Key;
                                break;
                            case ':':
                                // The child Map is pushed so the recursive call's writes through
                                // _map land in it. Popping it afterwards puts the parent back on
                                // top before the child is stored under key.
                                _maps.Push(new Map());
                                i = _parse(data, i - value.Length);
                                Map childMap = _maps.Pop();
                                _map[key.ToString()] = childMap;
                                key = new System.Text.StringBuilder();
                                value = new System.Text.StringBuilder();
                                parseState = ParseState.Key;
                                break;
                            default:
                                value.Append(data[i]);
                                break;
                        }

                        break;
                }
            }

            return data.Length;
        }

        /// <summary>
        /// Each add overload looks up key in the current level's map and lets the node write into
        /// v; a missing key leaves v untouched.
        /// </summary>
        public void add(string key, ref char v)
        {
            var token = _map[key];
            if (token != null)
                token.tryGet(ref v);
        }

        public void add(string key, ref int v)
        {
            var token = _map[key];
            if (token != null)
                token.tryGet(ref v);
        }

        public void add(string key, ref uint v)
        {
            var token = _map[key];
            if (token != null)
                token.tryGet(ref v);
        }

        public void add(string key, ref float v)
        {
            var token = _map[key];
            if (token != null)
                token.tryGet(ref v);
        }

        public void add(string key, ref double v)
        {
            var token = _map[key];
            if (token != null)
                token.tryGet(ref v);
        }

        public void add(string key, ref string v)
        {
            var token = _map[key];
            if (token != null)
                token.tryGet(ref v);
        }

        public void add(string key, ref bool v)
        {
            var token = _map[key];
            if (token != null)
                token.tryGet(ref v);
        }

        public void add(string key, ref short v)
        {
            var token = _map[key];
            if (token != null)
                token.tryGet(ref v);
        }

        public void add(string key, ref ushort v)
        {
            var token = _map[key];
            if (token != null)
                token.tryGet(ref v);
        }

        public void add(string key, ref byte v)
        {
            var token = _map[key];
            if (token != null)
                token.tryGet(ref v);
        }

        public void add(string key, ref sbyte v)
        {
            var token = _map[key];
            if (token != null)
                token.tryGet(ref v);
        }

        public void add(string key, ref long v)
        {
            var token = _map[key];
            if (token != null)
                token.tryGet(ref v);
        }

        public void add(string key, ref ulong v)
        {
            var token = _map[key];
            if (token != null)
                token.tryGet(ref v);
        }

        /// <summary>
        /// Object fields pass this deserializer to the node so a Map can recurse through
        /// _deserializeChild. v is replaced by a new instance, not filled in place.
        /// </summary>
        public void add<T>(string key, ref T v) where T : class, IConvertible, new()
        {
            var token = _map[key];
            if (token != null)
                token.tryGet(ref v, this);
        }
    }
}
