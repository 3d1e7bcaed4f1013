/*
 * Reads an int from a byte array at a ref position, using ManagedUnions.
 */
namespace Network.Core.BinSaver.TypeReaders
{
    internal interface IIntReader
    {
        int read(byte[] buffer, ref int bufferPos, ref ManagedUnions unions);
    }
}
