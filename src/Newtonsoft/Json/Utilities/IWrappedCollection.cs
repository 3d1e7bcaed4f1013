/*
 * Non-generic list contract that also exposes the wrapped object as UnderlyingCollection, typed
 * only as object.
 */
using System.Collections;
using System.Collections.Generic;

namespace Newtonsoft.Json.Utilities
{
    internal interface IWrappedCollection : IList, ICollection, IEnumerable
    {
        object UnderlyingCollection { get; }
    }
}
