/*
 * Reads an Int16 from two bytes in reversed order: the first goes into unions.byte1 and the second
 * into byte0.
 */
namespace Network.Core.BinSaver.TypeReaders
{
    class ShortReader_10 : IShortReader
    {
        #region IShortReader implementation

        public short read(byte[] buffer, ref int bufferPos, ref ManagedUnions unions)
        {
            unions.byte1 = buffer[bufferPos++];
            unions.byte0 = buffer[bufferPos++];
            return unions.shortValue;
        }

        #endregion
    }
}
