using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// The top of clans: ids, ratings and names are parallel lists, one entry a clan; each name is
    /// a Names record in its string form. selfClanPlaceInTheTop is the place of the asking player's
    /// clan (0 when it has none). Field order is the wire format.
    /// </summary>
    public class ClanTop : IDataStruct
    {
        /// <summary>
        /// A clan's full and short name in one string, "[full][short]"; clan names can hold no
        /// brackets (CheckClanSymbols), so the string splits back unambiguously.
        /// </summary>
        public class Names
        {
            public string fullName;
            public string shortName;

            public Names()
            {
            }

            public Names(string fullName, string shortName)
            {
                this.fullName = fullName;
                this.shortName = shortName;
            }

            public string serialiseToString()
            {
                return "[" + fullName + "][" + shortName + "]";
            }

            /// <summary>
            /// Null for a string not of the form "[full][short]".
            /// </summary>
            public static Names deserialiseFromString(string str)
            {
                if (string.IsNullOrEmpty(str) || str[0] != '[' || str[str.Length - 1] != ']')
                    return null;

                int middle = str.IndexOf("][", StringComparison.Ordinal);
                if (middle < 0)
                    return null;

                return new Names(str.Substring(1, middle - 1), str.Substring(middle + 2, str.Length - middle - 3));
            }
        }

        public List<string> ids = new List<string>();
        public List<double> ratings = new List<double>();
        public List<string> names = new List<string>();
        public int selfClanPlaceInTheTop;

        public ClanTop()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref ids);
            saver.Add(ref ratings);
            saver.Add(ref names);
            saver.Add(ref selfClanPlaceInTheTop);
        }
    }
}
