/*
 * Non-generic list contract that also exposes the wrapped object through UnderlyingList.
 */
using System.Collections;
using System.Collections.Generic;

namespace Newtonsoft.Json.Utilities
{
    internal interface IWrappedList : IList, ICollection, IEnumerable
    {
        object UnderlyingList { get; }
    }
}
