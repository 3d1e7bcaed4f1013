/*
 * Reads a float from four bytes by placing them in stream order into unions.byte0 to byte3 and
 * returning unions.floatValue; the cursor moves by 4.
 */
namespace Network.Core.BinSaver.TypeReaders
{
    class FloatReader_0123 : IFloatReader
    {
        #region IFloatReader implementation

        public float read(byte[] buffer, ref int bufferPos, ref ManagedUnions unions)
        {
            unions.byte0 = buffer[bufferPos++];
            unions.byte1 = buffer[bufferPos++];
            unions.byte2 = buffer[bufferPos++];
            unions.byte3 = buffer[bufferPos++];
            return unions.floatValue;
        }

        #endregion
    }
}
