namespace Network.Core
{
    using Network.Core.BinSaver;

    /// <summary>
    /// The r field of primitive type.
    /// </summary>
    /// <typeparam name="T">
    /// </typeparam>
    public abstract class RFieldOfPrimitiveType<T> : IRFieldOfType where T : struct
    {
        /// <summary>
        /// The _client value.
        /// </summary>
        protected T? _clientValue = null;

        /// <summary>
        /// The _tiny writer.
        /// </summary>
        protected ManagedWriter _tinyWriter;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="RFieldOfPrimitiveType{T}"/> class.
        /// </summary>
        protected RFieldOfPrimitiveType()
        {
        }

        /// <summary>
        /// Gets or sets the server value.
        /// </summary>
        public T serverValue { get; private set; }

        /// <summary>
        /// Gets the _size of buffer data.
        /// </summary>
        public abstract int sizeofBufferData { get; }

        /// <summary>
        /// The set client value.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        public void setClientValue(T value)
        {
            // Any set, even one equal to the server value, counts as a pending change; nothing
            // here ever clears it.
            _clientValue = value;
        }

        /// <summary>
        /// The get current value.
        /// </summary>
        /// <returns>
        /// The .
        /// </returns>
        public T getCurrentValue()
        {
            // A pending client value wins over the last confirmed server value.
            if (this.isHasChanges)
            {
                return _clientValue.Value;
            }

            return this.serverValue;
        }

        /// <summary>
        /// Gets a value indicating whether is has changes.
        /// </summary>
        public bool isHasChanges
        {
            get { return _clientValue.HasValue; }
        }

        /// <summary>
        /// The make changes.
        /// </summary>
        /// <param name="writer">
        /// The writer.
        /// </param>
        public void makeChanges(ManagedWriter writer)
        {
            if (_tinyWriter == null)
            {
                // Created once with the fixed size and reused on every call to save allocations.
                _tinyWriter = new ManagedWriter(sizeofBufferData);
            }
            else
            {
                _tinyWriter.Clear();
            }

            // Without a pending change nothing is appended, so the writer gets no bytes for this
            // field.
            if (this.isHasChanges)
            {
                _addToTinyWriter();
                writer.Append(_tinyWriter);
            }
        }

        /// <summary>
        /// The _add to tiny writer.
        /// </summary>
        protected abstract void _addToTinyWriter();

        /// <summary>
        /// The apply changes.
        /// </summary>
        /// <param name="reader">
        /// The reader.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        public bool applyChanges(Reader reader)
        {
            var checkFlag = false;
            // Too few bytes left returns false without reading, leaving serverValue and the reader
            // position unchanged.
            if (reader.bufferSize - reader.bufferPos >= sizeofBufferData)
            {
                T value;
                checkFlag = _readAndInvoke(reader, out value);
                if (checkFlag)
                {
                    // Stored only after _readAndInvoke succeeds, so handlers there still see the
                    // previous value.
                    serverValue = value;
                }
            }

            return checkFlag;
        }

        /// <summary>
        /// The _read and invoke.
        /// </summary>
        /// <param name="reader">
        /// The reader.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        protected abstract bool _readAndInvoke(Reader reader, out T value);
    }
}
