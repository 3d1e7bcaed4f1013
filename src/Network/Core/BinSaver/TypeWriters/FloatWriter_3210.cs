/*
 * Writes a float as four bytes in reversed order, byte3 first and byte0 last, after storing it in
 * unions.floatValue; FloatReader_3210 reverses this.
 */
namespace Network.Core.BinSaver.TypeWriters
{
    internal class FloatWriter_3210 : IFloatWriter
    {
        #region IFloatWriter implementation

        public void write(float value, byte[] buffer, ref int startPos, ref ManagedUnions unions)
        {
            unions.floatValue = value;
            buffer[ startPos++ ] = unions.byte3;
            buffer[ startPos++ ] = unions.byte2;
            buffer[ startPos++ ] = unions.byte1;
            buffer[ startPos++ ] = unions.byte0;
        }

        #endregion
    }
}
