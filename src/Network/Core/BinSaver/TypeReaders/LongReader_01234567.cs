/*
 * Reads an Int64 from eight bytes copied in stream order into unions.byte0 through byte7 and
 * returns unions.longValue; the cursor advances by 8. ManagedReader also casts this result to
 * UInt64 for unsigned values.
 */
namespace Network.Core.BinSaver.TypeReaders
{
    internal class LongReader_01234567 : ILongReader
    {
        #region ILongReader implementation

        public long read(byte[] buffer, ref int bufferPos, ref ManagedUnions unions)
        {
            unions.byte0 = buffer[bufferPos++];
            unions.byte1 = buffer[bufferPos++];
            unions.byte2 = buffer[bufferPos++];
            unions.byte3 = buffer[bufferPos++];
            unions.byte4 = buffer[bufferPos++];
            unions.byte5 = buffer[bufferPos++];
            unions.byte6 = buffer[bufferPos++];
            unions.byte7 = buffer[bufferPos++];
            return unions.longValue;
        }

        #endregion
    }
}
