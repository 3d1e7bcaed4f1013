/*
 * Writes a char as two bytes, emitting unions.byte1 before byte0, which is the order CharReader_10
 * expects when reading.
 */
namespace Network.Core.BinSaver.TypeWriters
{
    internal class CharWriter_10 : ICharWriter
    {
        #region ICharWriter implementation

        public void write(char value, byte[] buffer, ref int startPos, ref ManagedUnions unions)
        {
            unions.charValue = value;
            buffer[ startPos++ ] = unions.byte1;
            buffer[ startPos++ ] = unions.byte0;
        }

        #endregion
    }
}
