namespace Network.Core
{
    using System;

    /// <summary>
    /// The remote method.
    /// Аттрибут для методов.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RemoteMethod : Attribute
    {
        /// <summary>
        /// The _batching.
        /// </summary>
        private Batching _batching = Batching.NO_BATCH;

        /// <summary>
        /// The parameterless form keeps NO_BATCH, so isBatchEnabled is false.
        /// </summary>
        public RemoteMethod()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteMethod"/> class.
        /// </summary>
        /// <param name="batching">
        /// The batching.
        /// </param>
        public RemoteMethod(Batching batching)
        {
            // Only BATCH_ENABLED turns on isBatchEnabled; any other value counts as disabled.
            this._batching = batching;
        }

        /// <summary>
        /// Gets a value indicating whether is batch enabled.
        /// </summary>
        public bool isBatchEnabled { get { return this._batching == Batching.BATCH_ENABLED; } }
    }
}
