/*
 * Writes an object as the text that StringDeserializer reads. serialize starts a new buffer and
 * calls the object's convert, which calls back one add per field, and each add appends
 * "key:value;". Chars and strings go through _escapeAdd, and numbers and bools are appended
 * directly. A nested object is written as its key, ':', its own pairs, then one more ';', so a
 * child with x=1 under key a gives "a:x:1;;". Keys are appended unescaped, so they must not
 * contain ':' or ';'.
 */
namespace Common.Serialization
{
    using System;
    using System.Globalization;

    public class StringSerializer : IConverter
    {
        /// <summary>
        /// Replaced at the start of each serialize, so add works only inside the convert that
        /// serialize starts; it is null before the first call.
        /// </summary>
        private System.Text.StringBuilder _buffer;

        public StringSerializer()
        {
        }

        public string serialize<T>(T obj) where T : IConvertible
        {
            _buffer = new System.Text.StringBuilder();
            obj.convert(this);
            return _buffer.ToString();
        }

        /// <summary>
        /// Puts a backslash before '\\', ':' and ';', the characters the parser reads as structure;
        /// for example a;b becomes a\;b.
        /// </summary>
        private void _escapeAdd(char ch)
        {
            switch (ch)
            {
                case '\\':
                case ':':
                case ';':
                    _buffer.Append('\\');
                    break;
            }

            _buffer.Append(ch);
        }

        /// <summary>
        /// A null string writes nothing, leaving "key:;", which reads back as an empty string.
        /// </summary>
        private void _escapeAdd(string str)
        {
            if (null != str)
                foreach (var c in str)
                    _escapeAdd(c);
        }

        public void add(string key, ref char v)
        {
            _buffer.Append(key);
            _buffer.Append(':');
            _escapeAdd(v);
            _buffer.Append(';');
        }

        /// <summary>
        /// Integer types are appended with default formatting and read back by the matching
        /// TryParse.
        /// </summary>
        public void add(string key, ref int v)
        {
            _buffer.Append(key);
            _buffer.Append(':');
            _buffer.Append(v);
            _buffer.Append(';');
        }

        public void add(string key, ref uint v)
        {
            _buffer.Append(key);
            _buffer.Append(':');
            _buffer.Append(v);
            _buffer.Append(';');
        }

        /// <summary>
        /// Float and double use the invariant culture so the decimal separator is '.', matching the
        /// invariant parse on the reading side.
        /// </summary>
        public void add(string key, ref float v)
        {
            _buffer.Append(key);
            _buffer.Append(':');
            _buffer.Append(v.ToString(CultureInfo.InvariantCulture));
            _buffer.Append(';');
        }

        public void add(string key, ref double v)
        {
            _buffer.Append(key);
            _buffer.Append(':');
            _buffer.Append(v.ToString(CultureInfo.InvariantCulture));
            _buffer.Append(';');
        }

        public void add(string key, ref string v)
        {
            _buffer.Append(key);
            _buffer.Append(':');
            _escapeAdd(v);
            _buffer.Append(';');
        }

        /// <summary>
        /// Writes True or False, which bool.TryParse accepts when reading back.
        /// </summary>
        public void add(string key, ref bool v)
        {
            _buffer.Append(key);
            _buffer.Append(':');
            _buffer.Append(v);
            _buffer.Append(';');
        }

        public void add(string key, ref short v)
        {
            _buffer.Append(key);
            _buffer.Append(':');
            _buffer.Append(v);
            _buffer.Append(';');
        }

        public void add(string key, ref ushort v)
        {
            _buffer.Append(key);
            _buffer.Append(':');
            _buffer.Append(v);
            _buffer.Append(';');
        }

        public void add(string key, ref byte v)
        {
            _buffer.Append(key);
            _buffer.Append(':');
            _buffer.Append(v);
            _buffer.Append(';');
        }

        public void add(string key, ref sbyte v)
        {
            _buffer.Append(key);
            _buffer.Append(':');
            _buffer.Append(v);
            _buffer.Append(';');
        }

        public void add(string key, ref long v)
        {
            _buffer.Append(key);
            _buffer.Append(':');
            _buffer.Append(v);
            _buffer.Append(';');
        }

        public void add(string key, ref ulong v)
        {
            _buffer.Append(key);
            _buffer.Append(':');
            _buffer.Append(v);
            _buffer.Append(';');
        }

        /// <summary>
        /// The enum is written through its ToString, which gives its name when the value is
        /// defined.
        /// </summary>
        public void add(string key, ref Enum v, Type type)
        {
            _buffer.Append(key);
            _buffer.Append(':');
            _buffer.Append(v);
            _buffer.Append(';');
        }

        /// <summary>
        /// A null child writes "key:;", which reads back as an empty Token and leaves the target
        /// field as it was. A non-null child writes its pairs into the same buffer before the
        /// closing ';'.
        /// </summary>
        public void add<T>(string key, ref T v) where T : class, IConvertible, new()
        {
            _buffer.Append(key);
            _buffer.Append(':');
            if (null != v)
                v.convert(this);
            _buffer.Append(';');
        }
    }
}
