/*
 * Reads a float from four bytes in reversed order: the first byte goes to unions.byte3 and the
 * last to byte0, matching what FloatWriter_3210 writes.
 */
namespace Network.Core.BinSaver.TypeReaders
{
    internal class FloatReader_3210 : IFloatReader
    {
        #region IFloatReader implementation

        public float read(byte[] buffer, ref int bufferPos, ref ManagedUnions unions)
        {
            unions.byte3 = buffer[bufferPos++];
            unions.byte2 = buffer[bufferPos++];
            unions.byte1 = buffer[bufferPos++];
            unions.byte0 = buffer[bufferPos++];
            return unions.floatValue;
        }

        #endregion
    }
}
