/*
 * A parameterless void delegate type; any no-argument void method matches it.
 */
namespace Network.Core.Shared
{
    public delegate void ThreadTask();
}
