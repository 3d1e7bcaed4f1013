/*
 * Turns a packed byte array into a data struct. The bytes are unpacked and read into T, and they
 * must be consumed exactly. Any failure is logged with the input and yields default(T) with
 * checkFlag false. ReadersLock offers one shared object for callers to lock on.
 */
using Common.Logger;
using Network.Core.BinSaver;
using Network.Types;

namespace Network.Core.RClasses
{
    public static class ReadersLock
    {
        public static readonly object readersLock = new object();
    }

    public static class StructDeserializer
    {
        private static readonly Logger _logger = Logger.get(typeof(StructDeserializer));

        public static T fromArray<T>(NetworkBase network, byte[] data) where T : IDataStruct, new()
        {
            bool checkFlag;
            return fromArray<T>(network, data, out checkFlag);
       }

        public static T fromArray<T>(NetworkBase network, byte[] data, out bool checkFlag) where T : IDataStruct, new()
        {
            checkFlag = false;
            T result = default(T);
            // An empty array is not an error and returns default(T) with checkFlag true; data must
            // not be null, because Length is read outside the try.
            if (data.Length > 0)
            {
                try
                {
                    byte[] inputData;
                    int len;
                    Reader.unpackData(data, out inputData, out len);

                    var reader = new Reader(network, inputData, len);
                    reader.Add(ref result);

                    // Bytes left over after the struct count as a failure and reach the same
                    // handler as a read error.
                    if (!reader.isEndOfBuffer)
                        throw new System.Exception();

                    checkFlag = true;
                }
                catch (System.Exception e)
                {
                    // The raw input is logged as Base64 together with the encoder's debug output.
                    var strData = System.Convert.ToBase64String(data);
                    _logger.ErrorA(
                        string.Format("Failed to deserialize struct of type {0}:\nEncoder: {1}\nInputData: {2}\n",
                            typeof(T).FullName,
                            EndianIndependentSerializer.debugLog(),
                            strData), e);
                    result = default(T);
                }
            }
            else
            {
                checkFlag = true;
            }
            return result;
        }
    }

}
