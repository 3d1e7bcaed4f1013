/*
 * Reads an Int16 from two bytes, placing the first in unions.byte0 and the second in byte1, then
 * returns unions.shortValue.
 */
namespace Network.Core.BinSaver.TypeReaders
{
    internal class ShortReader_01 : IShortReader
    {
        #region IShortReader implementation

        public short read(byte[] buffer, ref int bufferPos, ref ManagedUnions unions)
        {
            unions.byte0 = buffer[bufferPos++];
            unions.byte1 = buffer[bufferPos++];
            return unions.shortValue;
        }

        #endregion
    }
}
