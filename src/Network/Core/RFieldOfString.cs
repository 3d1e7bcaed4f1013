namespace Network.Core
{
    using Network.Core.BinSaver;

    /// <summary>
    /// The r field of string.
    /// </summary>
    public class RFieldOfString : IRFieldOfType
    {
        /// <summary>
        /// The _is has client value.
        /// </summary>
        protected bool _isHasClientValue = false;

        /// <summary>
        /// The _client value.
        /// </summary>
        protected string _clientValue = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="RFieldOfString"/> class.
        /// </summary>
        public RFieldOfString()
        {
        }

        /// <summary>
        /// Gets or sets the server value.
        /// </summary>
        public string serverValue { get; private set; }

        /// <summary>
        /// The set client value.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        public void setClientValue(string value)
        {
            // A separate flag is kept so null can be a real pending value.
            this._isHasClientValue = true;
            this._clientValue = value;
        }

        /// <summary>
        /// The get current value.
        /// </summary>
        /// <returns>
        /// The .
        /// </returns>
        public string getCurrentValue()
        {
            if (this._isHasClientValue)
            {
                return this._clientValue;
            }

            return this.serverValue;
        }

        /// <summary>
        /// Gets a value indicating whether is has changes.
        /// </summary>
        public bool isHasChanges
        {
            get { return this._isHasClientValue; }
        }

        /// <summary>
        /// The make changes.
        /// </summary>
        /// <param name="writer">
        /// The writer.
        /// </param>
        public void makeChanges(ManagedWriter writer)
        {
            if (this.isHasChanges)
            {
                var wr = Writers.the.getWriter();
                // Uses the shared writer, so its bytes must be appended before anything else takes
                // it.
                wr.Add(ref this._clientValue);
                writer.Append(wr.tinyWriter);
            }
        }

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
            // A read failure returns false and keeps the old serverValue; the reader position may
            // already have moved.
            bool ret = false;
            try
            {
                string txt = null;
                reader.Add(ref txt);
                // Unlike the primitive fields, no change event fires and no size check runs first.
                this.serverValue = txt;
                ret = true;
            }
            catch (System.Exception)
            {
                ret = false;
            }

            return ret;
        }
    }
}
