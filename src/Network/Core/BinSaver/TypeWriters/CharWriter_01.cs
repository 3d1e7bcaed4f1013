/*
 * Writes a char as two bytes by setting unions.charValue and then emitting byte0 before byte1;
 * CharReader_01 reads them back in that order.
 */
namespace Network.Core.BinSaver.TypeWriters
{
    internal class CharWriter_01 : ICharWriter
    {
        #region ICharWriter implementation

        public void write(char value, byte[] buffer, ref int startPos, ref ManagedUnions unions)
        {
            unions.charValue = value;
            buffer[ startPos++ ] = unions.byte0;
            buffer[ startPos++ ] = unions.byte1;
        }

        #endregion
    }
}
