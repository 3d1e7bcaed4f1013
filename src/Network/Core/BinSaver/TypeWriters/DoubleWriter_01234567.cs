/*
 * Writes a double as eight bytes: the value goes into unions.doubleValue, and its byte fields are
 * emitted from byte0 to byte7, moving startPos forward by 8. The buffer needs room for all eight
 * bytes.
 */
namespace Network.Core.BinSaver.TypeWriters
{
    class DoubleWriter_01234567 : IDoubleWriter
    {
        #region IDoubleWriter implementation

        public void write(double value, byte[] buffer, ref int startPos, ref ManagedUnions unions)
        {
            unions.doubleValue = value;
            buffer[ startPos++ ] = unions.byte0;
            buffer[ startPos++ ] = unions.byte1;
            buffer[ startPos++ ] = unions.byte2;
            buffer[ startPos++ ] = unions.byte3;
            buffer[ startPos++ ] = unions.byte4;
            buffer[ startPos++ ] = unions.byte5;
            buffer[ startPos++ ] = unions.byte6;
            buffer[ startPos++ ] = unions.byte7;
        }

        #endregion
    }
}
