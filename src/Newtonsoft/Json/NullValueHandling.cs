/*
 * Include is 0 and is therefore the default of an unset field; Ignore is 1.
 */
namespace Newtonsoft.Json
{
    public enum NullValueHandling
    {
        Include = 0,
        Ignore = 1
    }
}
