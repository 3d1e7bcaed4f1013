/*
 * Writes an Int32 as four bytes by setting unions.intValue and emitting unions.byte0 through
 * byte3; startPos ends 4 past where it began.
 */
namespace Network.Core.BinSaver.TypeWriters
{
    internal class IntWriter_0123 : IIntWriter
    {
        #region IIntWriter implementation

        public void write(int value, byte[] buffer, ref int startPos, ref ManagedUnions unions)
        {
            unions.intValue = value;
            buffer[ startPos++ ] = unions.byte0;
            buffer[ startPos++ ] = unions.byte1;
            buffer[ startPos++ ] = unions.byte2;
            buffer[ startPos++ ] = unions.byte3;
        }

        #endregion
    }
}
