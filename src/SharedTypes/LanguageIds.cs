/*
 * Maps between two-letter language codes and the eLanguage enum. The static constructor fills an
 * array indexed by enum value and a dictionary keyed by code; enum2str reads the array and
 * str2enum reads the dictionary.
 */
namespace SharedTypes
{
    using System.Collections.Generic;
    using Network.Core.BinSaver;

    public class LanguageIds
    {
        public const string russian = "ru";
        public const string english = "en";
        public const string french = "fr";
        public const string polish = "pl";
        public const string german = "de";
        public const string korean = "ko";

        /// <summary>
        /// Values run up from 0, so they double as array indexes. MaxVal is the count and stands
        /// for no language.
        /// </summary>
        public enum eLanguage : byte
        {
            Russian = 0
            , English
            , French
            , Polish
            , German
            , Korean

            , MaxVal
        }

        public const string defaultLng = english;

        static string[] _list;
        static Dictionary<string, eLanguage> _dict;

        static LanguageIds()
        {
            _list = new string[(int)eLanguage.MaxVal];
            _list[(int)eLanguage.Russian] = russian;
            _list[(int)eLanguage.English] = english;
            _list[(int)eLanguage.French] = french;
            _list[(int)eLanguage.Polish] = polish;
            _list[(int)eLanguage.German] = german;
            _list[(int)eLanguage.Korean] = korean;

            _dict = new Dictionary<string, eLanguage>((int)eLanguage.MaxVal);
            _dict.Add(russian, eLanguage.Russian);
            _dict.Add(english, eLanguage.English);
            _dict.Add(french, eLanguage.French);
            _dict.Add(polish, eLanguage.Polish);
            _dict.Add(german, eLanguage.German);
            _dict.Add(korean, eLanguage.Korean);
        }
        
        /// <summary>
        /// Out-of-range values such as MaxVal give "en".
        /// </summary>
        public static string enum2str(eLanguage val)
        {
            string result = english;
            if ((byte)val >= 0 && (byte)val < (byte)eLanguage.MaxVal)
            {
                result = _list[(byte)val];
            }
            return result;
        }

        /// <summary>
        /// A null or empty code gives MaxVal, while a non-empty code not in the table gives
        /// English. The dictionary uses the default case-sensitive string comparer, so "RU" does
        /// not match "ru" and yields English.
        /// </summary>
        public static eLanguage str2enum(string val)
        {
            eLanguage result = eLanguage.MaxVal;

            bool ok = !string.IsNullOrEmpty(val);
            if (ok)
            {
                ok = _dict.TryGetValue(val, out result);
                if (!ok)
                {
                    result = eLanguage.English;
                }
            }
            return result;
        }
    }
}
