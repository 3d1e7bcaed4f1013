/*
 * Flags enum in which All is 3, the OR of Objects (1) and Arrays (2), so tests should check bits
 * rather than compare against one member.
 */
using System;

namespace Newtonsoft.Json
{
    [Flags]
    public enum PreserveReferencesHandling
    {
        None = 0,
        Objects = 1,
        Arrays = 2,
        All = Arrays | Objects
    }
}
