/*
 * Flags enum in which IgnoreAndPopulate is 3, the OR of Ignore (1) and Populate (2), and Include
 * (0) means no bit is set.
 */
using System;

namespace Newtonsoft.Json
{
    [Flags]
    public enum DefaultValueHandling
    {
        Include = 0,
        Ignore = 1,
        Populate = 2,
        IgnoreAndPopulate = Populate | Ignore
    }
}
