/*
 * Keeps a list of hero ids and names, with at most one entry per id, which serialize hands to the
 * saver as a single list. The list starts null and is created by the first add; contains treats
 * null as an empty list.
 */
namespace SharedTypes
{
    using System.Collections.Generic;
    using Network.Core.BinSaver;

    public class ClanHeroNames : IDataStruct
    {
        public List<Name> list;

        #region serialization

        /// <summary>
        /// Only the list is passed to the saver, and a null list is passed as is.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref list);
        }

        #endregion

        public bool contains(ulong heroId)
        {
            bool result = false;
            if (null != list)
                result = _contains(heroId);
            return result;
        }

        /// <summary>
        /// An add with an id already present is ignored, so the first name given for an id stays.
        /// </summary>
        public void add(ulong heroId, string heroName)
        {
            if (null == list)
                list = new List<Name>();
            if (!_contains(heroId))
                list.Add(new Name(heroId, heroName));
        }

        /// <summary>
        /// Linear scan; it needs list to be non-null, which both callers check or ensure first.
        /// </summary>
        private bool _contains(ulong heroId)
        {
            var last = list.Find((n) => { return heroId == n.heroId; });
            return null != last;
        }

        public class Name : IDataStruct
        {
            /// <summary>
            /// Default is uint.MaxValue widened to ulong.
            /// </summary>
            public ulong heroId = uint.MaxValue;
            public string heroName = string.Empty;

            /// <summary>
            /// Copy of heroName with '&lt;' and '&gt;' turned into '_', so "&lt;b&gt;Ann" gives
            /// "_b_Ann"; a null name stays null.
            /// </summary>
            public string SaferHeroName
            {
                get
                {
                    string formatName = null;
                    if (heroName != null)
                    {
                        formatName = heroName.Replace('<', '_');
                        formatName = formatName.Replace('>', '_');
                    }
                    return formatName;
                }
            }

            public Name()
            {
            }

            public Name(ulong heroId, string heroName)
            {
                this.heroId = heroId;
                this.heroName = heroName;
            }

            #region serialization

            public void serialize(ISaver saver)
            {
                saver.Add(ref heroId);
                saver.Add(ref heroName);
            }

            #endregion
        }
    }
}
