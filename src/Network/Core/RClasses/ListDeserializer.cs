namespace Network.Core.RClasses
{
    using System;
    using System.Collections.Generic;

    using Network.Core.BinSaver;

    using Common.Logger;

    /// <summary>
    /// The list deserializer.
    /// </summary>
    public static class ListDeserializer
    {
        /// <summary>
        /// The _logger.
        /// </summary>
        private static readonly Logger _logger = Logger.get(typeof(StructDeserializer));

        /// <summary>
        /// The from array_ int 32.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; System.Int32].
        /// </returns>
        public static List<Int32> fromArray_Int32(NetworkBase network, byte[] data)
        {
            // The flag is discarded, so an empty input and a failed decode both yield null here;
            // use the overload with checkFlag to tell them apart.
            bool checkFlag;
            return fromArray_Int32(network, data, out checkFlag);
        }

        /// <summary>
        /// The from array_ int 32.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="checkFlag">
        /// The check flag.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; System.Int32].
        /// </returns>
        public static List<Int32> fromArray_Int32(NetworkBase network, byte[] data, out bool checkFlag)
        {
            // Defaults to failure; only a full decode or an empty input sets it to true.
            checkFlag = false;
            List<Int32> list = null;
            // An empty array is how ListSerializer encodes a null list, so it decodes to null with
            // checkFlag true rather than as an error.
            if (data.Length != 0)
            {
                try
                {
                    byte[] dataReader;
                    Int32 bytesToRead;
                    // The packed payload is unpacked first; bytesToRead bounds the reader, not the
                    // length of dataReader.
                    Reader.unpackData(data, out dataReader, out bytesToRead);
                    var reader = new Reader(network, dataReader, bytesToRead);
                    reader.Add(ref list);
                    // Leftover bytes mean the payload was not a single List<int>, so the whole
                    // result is rejected instead of returning a partial list.
                    if (!reader.isEndOfBuffer)
                    {
                        throw new Exception();
                    }
                    
                    // Reached only after the reader consumed exactly the unpacked bytes.
                    checkFlag = true;
                }
                catch (Exception e)
                {
                    // Any exception, including the trailing-bytes check, yields null and checkFlag
                    // false, so callers never see a half-filled list.
                    list = null;
                    _logger.ErrorA("Failed to deserialize List<int>", e);
                }
            }
            else
            {
                checkFlag = true;
            }

            return list;
        }
        
        /// <summary>
        /// The from array_ UIn t 32.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; UInt32].
        /// </returns>
        public static List<UInt32> fromArray_UInt32(NetworkBase network, byte[] data)
        {
            // Same contract as the Int32 variant: null on empty input and on failure alike.
            bool checkFlag;
            return fromArray_UInt32(network, data, out checkFlag);
        }

        /// <summary>
        /// The from array_ UIn t 32.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="checkFlag">
        /// The check flag.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; UInt32].
        /// </returns>
        public static List<UInt32> fromArray_UInt32(NetworkBase network, byte[] data, out bool checkFlag)
        {
            checkFlag = false;
            List<UInt32> list = null;
            // Empty input is the encoded null list and counts as success.
            if (data.Length != 0)
            {
                try
                {
                    byte[] dataReader;
                    Int32 bytesToRead;
                    Reader.unpackData(data, out dataReader, out bytesToRead);
                    var reader = new Reader(network, dataReader, bytesToRead);
                    reader.Add(ref list);
                    // Trailing bytes make the whole decode fail.
                    if (!reader.isEndOfBuffer)
                    {
                        throw new Exception();
                    }

                    checkFlag = true;
                }
                catch (Exception e)
                {
                    list = null;
                    _logger.ErrorA("Failed to deserialize List<uint>", e);
                }
            }
            else
            {
                checkFlag = true;
            }

            return list;
        }

        /// <summary>
        /// The from array_ single.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; System.Single].
        /// </returns>
        public static List<Single> fromArray_Single(NetworkBase network, byte[] data)
        {
            // Same contract as the Int32 variant: null on empty input and on failure alike.
            bool checkFlag;
            return fromArray_Single(network, data, out checkFlag);
        }

        /// <summary>
        /// The from array_ single.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="checkFlag">
        /// The check flag.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; System.Single].
        /// </returns>
        public static List<Single> fromArray_Single(NetworkBase network, byte[] data, out bool checkFlag)
        {
            checkFlag = false;
            List<Single> list = null;
            // Empty input is the encoded null list and counts as success.
            if (data.Length != 0)
            {
                try
                {
                    byte[] dataReader;
                    Int32 bytesToRead;
                    Reader.unpackData(data, out dataReader, out bytesToRead);
                    var reader = new Reader(network, dataReader, bytesToRead);
                    reader.Add(ref list);
                    // Trailing bytes make the whole decode fail.
                    if (!reader.isEndOfBuffer)
                    {
                        throw new Exception();
                    }

                    checkFlag = true;
                }
                catch (Exception e)
                {
                    list = null;
                    _logger.ErrorA("Failed to deserialize List<float>", e);
                }
            }
            else
            {
                checkFlag = true;
            }

            return list;
        }

        /// <summary>
        /// The from array_ double.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; System.Double].
        /// </returns>
        public static List<Double> fromArray_Double(NetworkBase network, byte[] data)
        {
            // Same contract as the Int32 variant: null on empty input and on failure alike.
            bool checkFlag;
            return fromArray_Double(network, data, out checkFlag);
        }

        /// <summary>
        /// The from array_ double.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="checkFlag">
        /// The check flag.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; System.Double].
        /// </returns>
        public static List<Double> fromArray_Double(NetworkBase network, byte[] data, out bool checkFlag)
        {
            checkFlag = false;
            List<Double> list = null;
            // Empty input is the encoded null list and counts as success.
            if (data.Length != 0)
            {
                try
                {
                    byte[] dataReader;
                    Int32 bytesToRead;
                    Reader.unpackData(data, out dataReader, out bytesToRead);
                    var reader = new Reader(network, dataReader, bytesToRead);
                    reader.Add(ref list);
                    // Trailing bytes make the whole decode fail.
                    if (!reader.isEndOfBuffer)
                    {
                        throw new Exception();
                    }

                    checkFlag = true;
                }
                catch (Exception e)
                {
                    list = null;
                    _logger.ErrorA("Failed to deserialize List<double>", e);
                }
            }
            else
            {
                checkFlag = true;
            }

            return list;
        }
        
        /// <summary>
        /// The from array_ string.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; System.String].
        /// </returns>
        public static List<string> fromArray_String(NetworkBase network, byte[] data)
        {
            // Same contract as the Int32 variant: null on empty input and on failure alike.
            bool checkFlag;
            return fromArray_String(network, data, out checkFlag);
        }

        /// <summary>
        /// The from array_ string.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="checkFlag">
        /// The check flag.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; System.String].
        /// </returns>
        public static List<string> fromArray_String(NetworkBase network, byte[] data, out bool checkFlag)
        {
            checkFlag = false;
            List<string> list = null;
            // Empty input is the encoded null list and counts as success.
            if (data.Length != 0)
            {
                try
                {
                    byte[] dataReader;
                    Int32 bytesToRead;
                    Reader.unpackData(data, out dataReader, out bytesToRead);
                    var reader = new Reader(network, dataReader, bytesToRead);
                    reader.Add(ref list);
                    // Trailing bytes make the whole decode fail.
                    if (!reader.isEndOfBuffer)
                    {
                        throw new Exception();
                    }

                    checkFlag = true;
                }
                catch (Exception e)
                {
                    list = null;
                    _logger.ErrorA("Failed to deserialize List<string>", e);
                }
            }
            else
            {
                checkFlag = true;
            }

            return list;
        }

        /// <summary>
        /// The from array_ boolean.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; System.Boolean].
        /// </returns>
        public static List<bool> fromArray_Boolean(NetworkBase network, byte[] data)
        {
            // Same contract as the Int32 variant: null on empty input and on failure alike.
            bool checkFlag;
            return fromArray_Boolean(network, data, out checkFlag);
        }

        /// <summary>
        /// The from array_ boolean.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="checkFlag">
        /// The check flag.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; System.Boolean].
        /// </returns>
        public static List<bool> fromArray_Boolean(NetworkBase network, byte[] data, out bool checkFlag)
        {
            checkFlag = false;
            List<bool> list = null;
            // Empty input is the encoded null list and counts as success.
            if (data.Length != 0)
            {
                try
                {
                    byte[] dataReader;
                    Int32 bytesToRead;
                    Reader.unpackData(data, out dataReader, out bytesToRead);
                    var reader = new Reader(network, dataReader, bytesToRead);
                    reader.Add(ref list);
                    // Trailing bytes make the whole decode fail.
                    if (!reader.isEndOfBuffer)
                    {
                        throw new Exception();
                    }

                    checkFlag = true;
                }
                catch (Exception e)
                {
                    list = null;
                    _logger.ErrorA("Failed to deserialize List<bool>", e);
                }
            }
            else
            {
                checkFlag = true;
            }

            return list;
        }

        /// <summary>
        /// The from array_ int 16.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; System.Int16].
        /// </returns>
        public static List<Int16> fromArray_Int16(NetworkBase network, byte[] data)
        {
            // Same contract as the Int32 variant: null on empty input and on failure alike.
            bool checkFlag;
            return fromArray_Int16(network, data, out checkFlag);
        }

        /// <summary>
        /// The from array_ int 16.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="checkFlag">
        /// The check flag.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; System.Int16].
        /// </returns>
        public static List<Int16> fromArray_Int16(NetworkBase network, byte[] data, out bool checkFlag)
        {
            checkFlag = false;
            List<Int16> list = null;
            // Empty input is the encoded null list and counts as success.
            if (data.Length != 0)
            {
                try
                {
                    byte[] dataReader;
                    Int32 bytesToRead;
                    Reader.unpackData(data, out dataReader, out bytesToRead);
                    var reader = new Reader(network, dataReader, bytesToRead);
                    reader.Add(ref list);
                    // Trailing bytes make the whole decode fail.
                    if (!reader.isEndOfBuffer)
                    {
                        throw new Exception();
                    }

                    checkFlag = true;
                }
                catch (Exception e)
                {
                    list = null;
                    _logger.ErrorA("Failed to deserialize List<short>", e);
                }
            }
            else
            {
                checkFlag = true;
            }

            return list;
        }
        
        /// <summary>
        /// The from array_ UIn t 16.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; UInt16].
        /// </returns>
        public static List<UInt16> fromArray_UInt16(NetworkBase network, byte[] data)
        {
            // Same contract as the Int32 variant: null on empty input and on failure alike.
            bool checkFlag;
            return fromArray_UInt16(network, data, out checkFlag);
        }

        /// <summary>
        /// The from array_ UIn t 16.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="checkFlag">
        /// The check flag.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; UInt16].
        /// </returns>
        public static List<UInt16> fromArray_UInt16(NetworkBase network, byte[] data, out bool checkFlag)
        {
            checkFlag = false;
            List<UInt16> list = null;
            // Empty input is the encoded null list and counts as success.
            if (data.Length != 0)
            {
                try
                {
                    byte[] dataReader;
                    Int32 bytesToRead;
                    Reader.unpackData(data, out dataReader, out bytesToRead);
                    var reader = new Reader(network, dataReader, bytesToRead);
                    reader.Add(ref list);
                    // Trailing bytes make the whole decode fail.
                    if (!reader.isEndOfBuffer)
                    {
                        throw new Exception();
                    }

                    checkFlag = true;
                }
                catch (Exception e)
                {
                    list = null;
                    _logger.ErrorA("Failed to deserialize List<ushort>", e);
                }
            }
            else
            {
                checkFlag = true;
            }

            return list;
        }
        
        /// <summary>
        /// The from array_ byte.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; System.Byte].
        /// </returns>
        public static List<byte> fromArray_Byte(NetworkBase network, byte[] data)
        {
            // Same contract as the Int32 variant: null on empty input and on failure alike.
            bool checkFlag;
            return fromArray_Byte(network, data, out checkFlag);
        }

        /// <summary>
        /// The from array_ byte.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="checkFlag">
        /// The check flag.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; System.Byte].
        /// </returns>
        public static List<byte> fromArray_Byte(NetworkBase network, byte[] data, out bool checkFlag)
        {
            checkFlag = false;
            List<byte> list = null;
            // Empty input is the encoded null list and counts as success.
            if (data.Length != 0)
            {
                try
                {
                    byte[] dataReader;
                    Int32 bytesToRead;
                    Reader.unpackData(data, out dataReader, out bytesToRead);
                    var reader = new Reader(network, dataReader, bytesToRead);
                    reader.Add(ref list);
                    // Trailing bytes make the whole decode fail.
                    if (!reader.isEndOfBuffer)
                    {
                        throw new Exception();
                    }

                    checkFlag = true;
                }
                catch (Exception e)
                {
                    list = null;
                    _logger.ErrorA("Failed to deserialize List<byte>", e);
                }
            }
            else
            {
                checkFlag = true;
            }

            return list;
        }

        /// <summary>
        /// The from array_ s byte.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; System.SByte].
        /// </returns>
        public static List<SByte> fromArray_SByte(NetworkBase network, byte[] data)
        {
            // Same contract as the Int32 variant: null on empty input and on failure alike.
            bool checkFlag;
            return fromArray_SByte(network, data, out checkFlag);
        }

        /// <summary>
        /// The from array_ s byte.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="checkFlag">
        /// The check flag.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; System.SByte].
        /// </returns>
        public static List<SByte> fromArray_SByte(NetworkBase network, byte[] data, out bool checkFlag)
        {
            checkFlag = false;
            List<SByte> list = null;
            // Empty input is the encoded null list and counts as success.
            if (data.Length != 0)
            {
                try
                {
                    byte[] dataReader;
                    Int32 bytesToRead;
                    Reader.unpackData(data, out dataReader, out bytesToRead);
                    var reader = new Reader(network, dataReader, bytesToRead);
                    reader.Add(ref list);
                    // Trailing bytes make the whole decode fail.
                    if (!reader.isEndOfBuffer)
                    {
                        throw new Exception();
                    }

                    checkFlag = true;
                }
                catch (Exception e)
                {
                    list = null;
                    _logger.ErrorA("Failed to deserialize List<sbyte>", e);
                }
            }
            else
            {
                checkFlag = true;
            }

            return list;
        }

        /// <summary>
        /// The from array_ int 64.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; System.Int64].
        /// </returns>
        public static List<Int64> fromArray_Int64(NetworkBase network, byte[] data)
        {
            // Same contract as the Int32 variant: null on empty input and on failure alike.
            bool checkFlag;
            return fromArray_Int64(network, data, out checkFlag);
        }

        /// <summary>
        /// The from array_ int 64.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="checkFlag">
        /// The check flag.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; System.Int64].
        /// </returns>
        public static List<Int64> fromArray_Int64(NetworkBase network, byte[] data, out bool checkFlag)
        {
            checkFlag = false;
            List<Int64> list = null;
            // Empty input is the encoded null list and counts as success.
            if (data.Length != 0)
            {
                try
                {
                    byte[] dataReader;
                    Int32 bytesToRead;
                    Reader.unpackData(data, out dataReader, out bytesToRead);
                    var reader = new Reader(network, dataReader, bytesToRead);
                    reader.Add(ref list);
                    // Trailing bytes make the whole decode fail.
                    if (!reader.isEndOfBuffer)
                    {
                        throw new Exception();
                    }

                    checkFlag = true;
                }
                catch (Exception e)
                {
                    list = null;
                    _logger.ErrorA("Failed to deserialize List<long>", e);
                }
            }
            else
            {
                checkFlag = true;
            }

            return list;
        }
        
        /// <summary>
        /// The from array_ UIn t 64.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; UInt64].
        /// </returns>
        public static List<UInt64> fromArray_UInt64(NetworkBase network, byte[] data)
        {
            // Same contract as the Int32 variant: null on empty input and on failure alike.
            bool checkFlag;
            return fromArray_UInt64(network, data, out checkFlag);
        }

        /// <summary>
        /// The from array_ UIn t 64.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="checkFlag">
        /// The check flag.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; UInt64].
        /// </returns>
        public static List<UInt64> fromArray_UInt64(NetworkBase network, byte[] data, out bool checkFlag)
        {
            checkFlag = false;
            List<UInt64> list = null;
            // Empty input is the encoded null list and counts as success.
            if (data.Length != 0)
            {
                try
                {
                    byte[] dataReader;
                    Int32 bytesToRead;
                    Reader.unpackData(data, out dataReader, out bytesToRead);
                    var reader = new Reader(network, dataReader, bytesToRead);
                    reader.Add(ref list);
                    // Trailing bytes make the whole decode fail.
                    if (!reader.isEndOfBuffer)
                    {
                        throw new Exception();
                    }

                    checkFlag = true;
                }
                catch (Exception e)
                {
                    list = null;
                    _logger.ErrorA("Failed to deserialize List<ulong>", e);
                }
            }
            else
            {
                checkFlag = true;
            }

            return list;
        }

        /// <summary>
        /// The from array_ i data struct.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <typeparam name="T">
        /// </typeparam>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; T].
        /// </returns>
        public static List<T> fromArray_IDataStruct<T>(NetworkBase network, byte[] data) where T : IDataStruct, new()
        {
            // Same contract as the Int32 variant: null on empty input and on failure alike.
            bool checkFlag;
            return fromArray_IDataStruct<T>(network, data, out checkFlag);
        }

        /// <summary>
        /// The from array_ i data struct.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="checkFlag">
        /// The check flag.
        /// </param>
        /// <typeparam name="T">
        /// </typeparam>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -&gt; T].
        /// </returns>
        public static List<T> fromArray_IDataStruct<T>(NetworkBase network, byte[] data, out bool checkFlag) where T : IDataStruct, new()
        {
            // T needs a parameterless constructor so the reader can create each element before
            // filling it.
            checkFlag = false;
            List<T> list = null;
            // Empty input is the encoded null list and counts as success.
            if (data.Length != 0)
            {
                try
                {
                    byte[] dataReader;
                    Int32 bytesToRead;
                    Reader.unpackData(data, out dataReader, out bytesToRead);
                    var reader = new Reader(network, dataReader, bytesToRead);
                    reader.Add(ref list);
                    // Trailing bytes make the whole decode fail, so a struct layout mismatch is
                    // caught here.
                    if (!reader.isEndOfBuffer)
                    {
                        throw new Exception();
                    }

                    checkFlag = true;
                }
                catch (Exception e)
                {
                    // The log message does not name T, so the caller must know which struct type
                    // failed.
                    list = null;
                    _logger.ErrorA("Failed to deserialize List<IDataStruct>", e);
                }
            }
            else
            {
                checkFlag = true;
            }

            return list;
        }
    }
}
