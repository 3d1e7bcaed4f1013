/*
 * Auto is 0 and the default; Reuse and Replace are 1 and 2.
 */
namespace Newtonsoft.Json
{
    public enum ObjectCreationHandling
    {
        Auto = 0,
        Reuse = 1,
        Replace = 2,
    }
}
