/*
 * Reads an Int32 from four bytes in reversed order, with the first stream byte landing in
 * unions.byte3, so it undoes what IntWriter_3210 writes.
 */
namespace Network.Core.BinSaver.TypeReaders
{
    internal class IntReader_3210 : IIntReader
    {
        #region IIntReader implementation

        public int read(byte[] buffer, ref int bufferPos, ref ManagedUnions unions)
        {
            unions.byte3 = buffer[bufferPos++];
            unions.byte2 = buffer[bufferPos++];
            unions.byte1 = buffer[bufferPos++];
            unions.byte0 = buffer[bufferPos++];
            return unions.intValue;
        }

        #endregion
    }
}
