/*
 * Flags enum in which All is 3, the OR of Objects and Arrays, and Auto is the separate bit 4, so
 * All does not include Auto.
 */
using System;

namespace Newtonsoft.Json
{
    [Flags]
    public enum TypeNameHandling
    {
        None = 0,
        Objects = 1,
        Arrays = 2,
        All = Objects | Arrays,
        Auto = 4,
    }
}
