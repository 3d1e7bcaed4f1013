namespace Network.Core.RClasses
{
    using System;

    using Network.Core.BinSaver;

    using Common.Logger;

    /// <summary>
    /// The struct serializer.
    /// </summary>
    public static class StructSerializer
    {
        /// <summary>
        /// The _logger.
        /// </summary>
        private static readonly Logger _logger = Logger.get(typeof(StructSerializer));

        /// <summary>
        /// The null array.
        /// </summary>
        public static readonly byte[] NULL_ARRAY = new byte[0];

        /// <summary>
        /// The to array.
        /// </summary>
        /// <param name="structData">
        /// The struct data.
        /// </param>
        /// <typeparam name="T">
        /// </typeparam>
        /// <returns>
        /// The System.Byte[].
        /// </returns>
        public static byte[] toArray<T>(ref T structData) where T : IDataStruct
        {
            try
            {
                var writer = Writers.the.getWriter();
                writer.WriteT(ref structData);
                var data = writer.packAndGetByteData();

                // Packed output over 32768 bytes is refused and the empty array returned, which
                // decoders read as null.
                if (data.Length > 32768)
                {
                    _logger.Error("Packed Size {0} during Serializtion", data.Length);
                    return NULL_ARRAY;
                }

                return data;
            }
            catch (Exception e)
            {
                // Failures are logged and turned into the empty array, so the caller cannot tell
                // them from a null struct.
                _logger.Error("Exeption during Serializtion: {0}", e.Message);
                return NULL_ARRAY;
            }
        }

        /// <summary>
        /// The write null.
        /// </summary>
        /// <returns>
        /// The System.Byte[].
        /// </returns>
        public static byte[] writeNull()
        {
            return NULL_ARRAY;
        }
    }
}
