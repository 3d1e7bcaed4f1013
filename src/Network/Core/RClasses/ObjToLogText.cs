namespace Network.Core.RClasses
{
    /// <summary>
    /// The obj to log text.
    /// </summary>
    public static class ObjToLogText
    {
        /// <summary>
        /// The get.
        /// </summary>
        /// <param name="obj">
        /// The obj.
        /// </param>
        /// <returns>
        /// The System.String.
        /// </returns>
        public static string Get(object obj)
        {
            if (obj == null)
            {
                // Gives logs a readable marker instead of throwing on null.
                return "NULL";
            }

            return obj.ToString();
        }
    }
}
