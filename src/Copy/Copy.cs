/*
 * Copies lists for the getCopy methods. Items of ICopy lists are copied one by one through their
 * getCopy, while lists of value types and strings get a new list holding the same elements. Every
 * helper returns null for a null list.
 */
using System.Collections.Generic;

namespace Copy
{
    public static class Copy
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(Copy));
        /// <summary>
        /// The result keeps the length and order of the input; a null item throws when its getCopy
        /// is called.
        /// </summary>
        public static List<T> getListCopy<T>(List<T> list) where T : ICopy
        {
            if (list == null)
            {
                return null;
            }
            int cnt = list.Count;
            List<T> res = new List<T>(cnt);
            for (int i = 0; i < cnt; i++)
            {
                res.Add((T)list[i].getCopy());
            }
            return res;
        }

        public delegate T GetCopyItem<T>(T item);
        
        public static List<T> getListCopy<T>(List<T> list,Copy.GetCopyItem<T> copyMethod)
        {
            // A missing copy method is logged and yields null even for a non-null list, the same
            // result as a null input.
            if(copyMethod == null)
            {
                _log.ErrorA("Copy.getListCopy<T>(List<T>,GetCopyItem<T>): Error, not set copy method for item type='{0}'", typeof(T).Name);
                return null;
            }
            if(list == null)
            {
                return null;
            }
            int cnt = list.Count;
            List<T> res = new List<T>(cnt);
            for(int i = 0; i < cnt; i++)
            {
                res.Add(copyMethod(list[i]));
            }
            return res;
        }

        public static List<T> getListCopyStruct<T>(List<T> list) where T : struct
        {
            if (list == null)
            {
                return null;
            }
            // Struct elements are copied by value as the list is built, so the new list shares no
            // elements with the old one.
            return new List<T>(list);
        }

        public static List<string> getListStringCopy(List<string> list)
        {
            List<string> res = null;
            if (list != null)
            {
                res = new List<string>(list);
            }
            return res;
        }
    }
}
