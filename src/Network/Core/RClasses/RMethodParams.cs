namespace Network.Core.RClasses
{
    using System.Collections.Generic;

    /// <summary>
    /// способствует иммутабельности репозитория
    /// </summary>
    public static class RMethodParams
    {
        /// <summary>
        /// The empty dictionary.
        /// </summary>
        public static readonly Dictionary<byte, object> DictionaryEmpty = new Dictionary<byte, object>(0);
    } // export class RMethodParams
}
