/*
 * Implicit values run Default 0, AllowNull 1 and Always 2, so Default is what an unset field
 * holds.
 */
namespace Newtonsoft.Json
{
    public enum Required
    {
        Default,
        AllowNull,
        Always
    }
}
