/*
 * Reads a double from eight bytes in reversed order: the first stream byte fills unions.byte7 and
 * the last fills byte0 before unions.doubleValue is returned. It pairs with DoubleWriter_76543210,
 * which writes byte7 first.
 */
namespace Network.Core.BinSaver.TypeReaders
{
    class DoubleReader_76543210 : IDoubleReader
    {
        #region IDoubleReader implementation

        public double read(byte[] buffer, ref int bufferPos, ref ManagedUnions unions)
        {
            unions.byte7 = buffer[bufferPos++];
            unions.byte6 = buffer[bufferPos++];
            unions.byte5 = buffer[bufferPos++];
            unions.byte4 = buffer[bufferPos++];
            unions.byte3 = buffer[bufferPos++];
            unions.byte2 = buffer[bufferPos++];
            unions.byte1 = buffer[bufferPos++];
            unions.byte0 = buffer[bufferPos++];
            return unions.doubleValue;
        }

        #endregion
    }
}
