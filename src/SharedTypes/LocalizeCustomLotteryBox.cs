/*
 * Localized names and descriptions for custom lottery boxes in one language. Each item pairs an id
 * with its texts, and the language is kept as a byte behind the lng property.
 */
namespace SharedTypes
{
    using Network.Core.BinSaver;

    using System.Collections.Generic;

    public class LocalizeCustomLotteryBox : IDataStruct
    {
        public List<Item> items;

        /// <summary>
        /// Starts at MaxVal, the no-language value from LanguageIds.
        /// </summary>
        private byte _lng = (byte)LanguageIds.eLanguage.MaxVal;

        public LocalizeCustomLotteryBox()
        {
        }

        public LanguageIds.eLanguage lng
        {
            get
            {
                return (LanguageIds.eLanguage)_lng;
            }
            set
            {
                _lng = (byte)value;
            }
        }

        /// <summary>
        /// Items come before the language byte in the binary layout.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref items);
            saver.Add(ref _lng);
        }

        public class Item : IDataStruct
        {
            public uint id = uint.MaxValue;
            public string name = string.Empty;
            public string description = string.Empty;

            public Item()
            {
            }

            public void serialize(ISaver saver)
            {
                saver.Add(ref id);
                saver.Add(ref name);
                saver.Add(ref description);
            }
        }
    }
}
