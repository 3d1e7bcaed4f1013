/*
 * Reads a char from a byte array at a ref position, using ManagedUnions.
 */
namespace Network.Core.BinSaver.TypeReaders
{
    internal interface ICharReader
    {
        char read(byte[] buffer, ref int bufferPos, ref ManagedUnions unions);
    }
}
