/*
 * Writes a char into a byte array at a ref position, using ManagedUnions.
 */
namespace Network.Core.BinSaver.TypeWriters
{
    internal interface ICharWriter
    {
        void write(char value, byte[] buffer, ref int startPos, ref ManagedUnions unions);
    }
}
