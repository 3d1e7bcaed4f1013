/*
 * Writes a double as eight bytes in reversed order, emitting unions.byte7 first and byte0 last
 * after setting unions.doubleValue. startPos advances by 8, and DoubleReader_76543210 restores the
 * value.
 */
namespace Network.Core.BinSaver.TypeWriters
{
    internal class DoubleWriter_76543210 : IDoubleWriter
    {
        #region IDoubleWriter implementation

        public void write(double value, byte[] buffer, ref int startPos, ref ManagedUnions unions)
        {
            unions.doubleValue = value;
            buffer[ startPos++ ] = unions.byte7;
            buffer[ startPos++ ] = unions.byte6;
            buffer[ startPos++ ] = unions.byte5;
            buffer[ startPos++ ] = unions.byte4;
            buffer[ startPos++ ] = unions.byte3;
            buffer[ startPos++ ] = unions.byte2;
            buffer[ startPos++ ] = unions.byte1;
            buffer[ startPos++ ] = unions.byte0;
        }

        #endregion
    }
}
