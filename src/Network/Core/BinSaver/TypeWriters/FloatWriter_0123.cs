/*
 * Writes a float as four bytes by setting unions.floatValue and emitting byte0 to byte3 in that
 * order, which advances startPos by 4.
 */
namespace Network.Core.BinSaver.TypeWriters
{
    internal class FloatWriter_0123 : IFloatWriter
    {
        #region IFloatWriter implementation

        public void write(float value, byte[] buffer, ref int startPos, ref ManagedUnions unions)
        {
            unions.floatValue = value;
            buffer[ startPos++ ] = unions.byte0;
            buffer[ startPos++ ] = unions.byte1;
            buffer[ startPos++ ] = unions.byte2;
            buffer[ startPos++ ] = unions.byte3;
        }

        #endregion
    }
}
