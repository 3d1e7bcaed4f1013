/*
 * Non-generic dictionary contract that also exposes the wrapped object as UnderlyingDictionary,
 * typed only as object.
 */
using System.Collections;
using System.Collections.Generic;

namespace Newtonsoft.Json.Utilities
{
    internal interface IWrappedDictionary : IDictionary, ICollection, IEnumerable
    {
        object UnderlyingDictionary { get; }
    }
}
