namespace Network.Core.RClasses
{
    using System;
    using System.Collections.Generic;

    using Network.Core.BinSaver;

    /// <summary>
    /// The list serializer.
    /// </summary>
    public static class ListSerializer
    {
        /// <summary>
        /// The to array.
        /// </summary>
        /// <param name="list">
        /// The list.
        /// </param>
        /// <returns>
        /// The System.Byte[].
        /// </returns>
        public static byte[] toArray(List<Int32> list)
        {
            // A null list is sent as the shared empty array, which the matching ListDeserializer
            // call decodes back to null.
            if (list == null)
            {
                return StructSerializer.NULL_ARRAY;
            }

            // The writer comes from a shared Writers instance; the packed bytes are read before
            // anything else uses it.
            var writer = Writers.the.getWriter();
            writer.Add(ref list);
            return writer.packAndGetByteData();
        }

        /// <summary>
        /// The to array.
        /// </summary>
        /// <param name="list">
        /// The list.
        /// </param>
        /// <returns>
        /// The System.Byte[].
        /// </returns>
        public static byte[] toArray(List<UInt32> list)
        {
            // Null encodes as the shared empty array.
            if (list == null)
            {
                return StructSerializer.NULL_ARRAY;
            }

            var writer = Writers.the.getWriter();
            writer.Add(ref list);
            return writer.packAndGetByteData();
        }

        /// <summary>
        /// The to array.
        /// </summary>
        /// <param name="list">
        /// The list.
        /// </param>
        /// <returns>
        /// The System.Byte[].
        /// </returns>
        public static byte[] toArray(List<Single> list)
        {
            // Null encodes as the shared empty array.
            if (list == null)
            {
                return StructSerializer.NULL_ARRAY;
            }

            var writer = Writers.the.getWriter();
            writer.Add(ref list);
            return writer.packAndGetByteData();
        }

        /// <summary>
        /// The to array.
        /// </summary>
        /// <param name="list">
        /// The list.
        /// </param>
        /// <returns>
        /// The System.Byte[].
        /// </returns>
        public static byte[] toArray(List<Double> list)
        {
            // Null encodes as the shared empty array.
            if (list == null)
            {
                return StructSerializer.NULL_ARRAY;
            }

            var writer = Writers.the.getWriter();
            writer.Add(ref list);
            return writer.packAndGetByteData();
        }

        /// <summary>
        /// The to array.
        /// </summary>
        /// <param name="list">
        /// The list.
        /// </param>
        /// <returns>
        /// The System.Byte[].
        /// </returns>
        public static byte[] toArray(List<string> list)
        {
            // Null encodes as the shared empty array.
            if (list == null)
            {
                return StructSerializer.NULL_ARRAY;
            }

            var writer = Writers.the.getWriter();
            writer.Add(ref list);
            return writer.packAndGetByteData();
        }

        /// <summary>
        /// The to array.
        /// </summary>
        /// <param name="list">
        /// The list.
        /// </param>
        /// <returns>
        /// The System.Byte[].
        /// </returns>
        public static byte[] toArray(List<bool> list)
        {
            // Null encodes as the shared empty array.
            if (list == null)
            {
                return StructSerializer.NULL_ARRAY;
            }

            var writer = Writers.the.getWriter();
            writer.Add(ref list);
            return writer.packAndGetByteData();
        }

        /// <summary>
        /// The to array.
        /// </summary>
        /// <param name="list">
        /// The list.
        /// </param>
        /// <returns>
        /// The System.Byte[].
        /// </returns>
        public static byte[] toArray(List<Int16> list)
        {
            // Null encodes as the shared empty array.
            if (list == null)
            {
                return StructSerializer.NULL_ARRAY;
            }

            var writer = Writers.the.getWriter();
            writer.Add(ref list);
            return writer.packAndGetByteData();
        }

        /// <summary>
        /// The to array.
        /// </summary>
        /// <param name="list">
        /// The list.
        /// </param>
        /// <returns>
        /// The System.Byte[].
        /// </returns>
        public static byte[] toArray(List<UInt16> list)
        {
            // Null encodes as the shared empty array.
            if (list == null)
            {
                return StructSerializer.NULL_ARRAY;
            }

            var writer = Writers.the.getWriter();
            writer.Add(ref list);
            return writer.packAndGetByteData();
        }

        /// <summary>
        /// The to array.
        /// </summary>
        /// <param name="list">
        /// The list.
        /// </param>
        /// <returns>
        /// The System.Byte[].
        /// </returns>
        public static byte[] toArray(List<byte> list)
        {
            // Null encodes as the shared empty array.
            if (list == null)
            {
                return StructSerializer.NULL_ARRAY;
            }

            var writer = Writers.the.getWriter();
            writer.Add(ref list);
            return writer.packAndGetByteData();
        }

        /// <summary>
        /// The to array.
        /// </summary>
        /// <param name="list">
        /// The list.
        /// </param>
        /// <returns>
        /// The System.Byte[].
        /// </returns>
        public static byte[] toArray(List<sbyte> list)
        {
            // Null encodes as the shared empty array.
            if (list == null)
            {
                return StructSerializer.NULL_ARRAY;
            }

            var writer = Writers.the.getWriter();
            writer.Add(ref list);
            return writer.packAndGetByteData();
        }

        /// <summary>
        /// The to array.
        /// </summary>
        /// <param name="list">
        /// The list.
        /// </param>
        /// <returns>
        /// The System.Byte[].
        /// </returns>
        public static byte[] toArray(List<Int64> list)
        {
            // Null encodes as the shared empty array.
            if (list == null)
            {
                return StructSerializer.NULL_ARRAY;
            }

            var writer = Writers.the.getWriter();
            writer.Add(ref list);
            return writer.packAndGetByteData();
        }

        /// <summary>
        /// The to array.
        /// </summary>
        /// <param name="list">
        /// The list.
        /// </param>
        /// <returns>
        /// The System.Byte[].
        /// </returns>
        public static byte[] toArray(List<UInt64> list)
        {
            // Null encodes as the shared empty array.
            if (list == null)
            {
                return StructSerializer.NULL_ARRAY;
            }

            var writer = Writers.the.getWriter();
            writer.Add(ref list);
            return writer.packAndGetByteData();
        }

        /// <summary>
        /// The to array.
        /// </summary>
        /// <param name="list">
        /// The list.
        /// </param>
        /// <typeparam name="T">
        /// </typeparam>
        /// <returns>
        /// The System.Byte[].
        /// </returns>
        public static byte[] toArray<T>(List<T> list) where T : IDataStruct, new()
        {
            // Null encodes as the shared empty array; there is no size limit here as in
            // StructSerializer.
            if (list == null)
            {
                return StructSerializer.NULL_ARRAY;
            }

            var writer = Writers.the.getWriter();
            writer.Add(ref list);
            return writer.packAndGetByteData();
        }
    }
}
