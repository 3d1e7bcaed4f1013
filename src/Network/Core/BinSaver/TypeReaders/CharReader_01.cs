/*
 * Reads a char from two bytes: the first stream byte goes into unions.byte0, the second into
 * byte1, and unions.charValue is returned.
 */
namespace Network.Core.BinSaver.TypeReaders
{
    class CharReader_01 : ICharReader
    {
        #region ICharReader implementation

        public char read(byte[] buffer, ref int bufferPos, ref ManagedUnions unions)
        {
            unions.byte0 = buffer[bufferPos++];
            unions.byte1 = buffer[bufferPos++];
            return unions.charValue;
        }

        #endregion
    }
}
