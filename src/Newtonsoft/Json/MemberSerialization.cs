/*
 * Two member selection modes, with OptOut as 0 and therefore the default value.
 */
namespace Newtonsoft.Json
{
    public enum MemberSerialization
    {
        OptOut,
        OptIn
    }
}
