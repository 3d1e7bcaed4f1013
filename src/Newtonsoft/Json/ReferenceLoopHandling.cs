/*
 * Error is set to 0, and Ignore and Serialize follow as 1 and 2.
 */
namespace Newtonsoft.Json
{
    public enum ReferenceLoopHandling
    {
        Error = 0,
        Ignore,
        Serialize
    }
}
