/*
 * Plain container for a list of shop entries, created empty.
 */
using System.Collections.Generic;

namespace Logic
{
    public class ShopDescription
    {
        public List<ShopInfo> items = new List<ShopInfo>();
    }
}
