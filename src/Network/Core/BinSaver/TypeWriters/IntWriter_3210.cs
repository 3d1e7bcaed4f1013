/*
 * Writes an Int32 as four bytes in reversed order, unions.byte3 first, so IntReader_3210, which
 * also fills byte3 first, gets the same value back.
 */
namespace Network.Core.BinSaver.TypeWriters
{
    internal class IntWriter_3210 : IIntWriter
    {
        #region IIntWriter implementation

        public void write(int value, byte[] buffer, ref int startPos, ref ManagedUnions unions)
        {
            unions.intValue = value;
            buffer[ startPos++ ] = unions.byte3;
            buffer[ startPos++ ] = unions.byte2;
            buffer[ startPos++ ] = unions.byte1;
            buffer[ startPos++ ] = unions.byte0;
        }

        #endregion
    }
}
