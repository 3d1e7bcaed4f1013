namespace Network.Core
{
    using System;

    /// <summary>
    /// The l calls profiler.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class LCallsProfiler : Attribute
    {
        /// <summary>
        /// The DEFAULT.
        /// </summary>
        public const bool DEFAULT = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="LCallsProfiler"/> class.
        /// </summary>
        /// <param name="isEnabled">
        /// The is enabled.
        /// </param>
        public LCallsProfiler(bool isEnabled)
        {
            // DEFAULT is only a constant; the attribute always takes an explicit value.
            this.isEnabled = isEnabled;
        }

        /// <summary>
        /// Gets or sets a value indicating whether is enabled.
        /// </summary>
        public bool isEnabled { get; set; }
    }
}
