/*
 * Ignore is 0, so an unset value of this enum means Ignore rather than Error.
 */
namespace Newtonsoft.Json
{
    public enum MissingMemberHandling
    {
        Ignore = 0,
        Error = 1
    }
}
