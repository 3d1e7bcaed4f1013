/*
 * Reads a char from two bytes in the reverse order of CharReader_01: the first stream byte goes
 * into unions.byte1 and the second into byte0.
 */
namespace Network.Core.BinSaver.TypeReaders
{
    internal class CharReader_10 : ICharReader
    {
        #region ICharReader implementation

        public char read(byte[] buffer, ref int bufferPos, ref ManagedUnions unions)
        {
            unions.byte1 = buffer[bufferPos++];
            unions.byte0 = buffer[bufferPos++];
            return unions.charValue;
        }

        #endregion
    }
}
