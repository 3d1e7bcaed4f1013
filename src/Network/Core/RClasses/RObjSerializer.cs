namespace Network.Core.RClasses
{
    /// <summary>
    /// The r obj serializer.
    /// </summary>
    public static class RObjSerializer
    {
        /// <summary>
        /// The r null.
        /// </summary>
        private static readonly int[] R_NULL = new int[0];

        /// <summary>
        /// The to array.
        /// </summary>
        /// <param name="rObj">
        /// The r obj.
        /// </param>
        /// <returns>
        /// The System.Int32[].
        /// </returns>
        public static int[] toArray(REntityBase rObj)
        {
            if (rObj == null)
            {
                // The same shared empty array is returned for every null, so callers must not
                // write into it.
                return R_NULL;
            }

            return rObj.serializeRObj();
        }
    }
}
