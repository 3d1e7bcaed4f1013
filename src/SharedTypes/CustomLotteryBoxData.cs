/*
 * Bundles the boxes, loot tables and localization entries that are sent together. Helpers pick
 * localization by language, push the boxes into the current session's item collection and build a
 * short log text.
 */
namespace SharedTypes
{
    using Network.Core.BinSaver;

    using System.Collections.Generic;

    public class CustomLotteryBoxData : IDataStruct
    {
        public List<CustomLotteryBox> listCustomLotteryBox;

        public List<CustomLootTable> listCustomLootTable;

        public List<LocalizeCustomLotteryBox> listLocalizeData;

        public CustomLotteryBoxData()
        {
        }

        public CustomLotteryBoxData(List<CustomLotteryBox> listCustomLotteryBox, List<CustomLootTable> listCustomLootTable, List<LocalizeCustomLotteryBox> listLocalizeData)
        {
            this.listCustomLootTable = listCustomLootTable;
            this.listCustomLotteryBox = listCustomLotteryBox;
            this.listLocalizeData = listLocalizeData;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref listCustomLotteryBox);
            saver.Add(ref listCustomLootTable);
            saver.Add(ref listLocalizeData);
        }
        
        /// <summary>
        /// The list position is used as the language index: entry 0 is read for Russian and entry 1
        /// for English, and the entry's own lng is not checked. Returns null for a null or empty
        /// list or an index at or past Count.
        /// </summary>
        public LocalizeCustomLotteryBox getLocalizeData(LanguageIds.eLanguage lng)
        {
            LocalizeCustomLotteryBox result = null;
            if (listLocalizeData != null && listLocalizeData.Count > 0 
                && (byte)lng >= 0 && (byte)lng < listLocalizeData.Count)
            {
                result = listLocalizeData[(byte)lng];
            }
            return result;
        }

        /// <summary>
        /// The session's collection is read even when data is null; a null list then makes
        /// updateBoxes do nothing.
        /// </summary>
        public static void updateData(CustomLotteryBoxData data)
        {
            var itemsCollection = GameCore.getSession().itemsCollection;
            var loots = data == null ? null : data.listCustomLotteryBox;

            CustomLotteryBox.updateBoxes(loots, itemsCollection);
        }

        /// <summary>
        /// Yields "null", "list null" or "count" followed by the number, for example "count3".
        /// </summary>
        public static string getDesc(CustomLotteryBoxData data)
        {
            var desc = "null";
            if (data != null)
            {
                if (data.listCustomLotteryBox == null)
                {
                    desc = "list null";
                }
                else
                {
                    desc = "count" + data.listCustomLotteryBox.Count;
                }
            }
            return desc;
        }
    }
}
