/*
 * Builds ItemDef records from base item descriptions kept in an ItemsCollection, which is set once
 * in the constructor and is the only state. The single-argument makeItem looks up the base item,
 * then passes uint.MaxValue for both prefix and suffix to the four-argument form. That form copies
 * the id and quality from the description and stores the prefix and suffix. It first clears both
 * when isCanHavePrefixOrSuffix rejects the description.
 */
using Protocol;

using Loot;

using SharedTypes;


namespace Loot {
    public class ItemConstuctor {


        private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ItemConstuctor));
        public ItemConstuctor(ItemsCollection itemsCollection) {
            _itemsCollection = itemsCollection;
        }

        public ItemDesc getBaseItemDesc(uint baseItemId) {
            ItemDesc baseItem = _itemsCollection.getItemDefaults(baseItemId);
            return baseItem;
        }

        /// <summary>
        /// Создание случайного лута.
        /// </summary>
        /// <param name="baseItemId">Id of base item.</param>
        [System.Obsolete]
        public ItemDef makeItem(uint baseItemId) {

            ItemDesc baseItem = getBaseItemDesc(baseItemId);
            if (null == baseItem) {
                _log.ErrorA(ToString() + " can't find base item id=" + baseItemId + ".");
                return null;
            }

            uint prefix = uint.MaxValue;
            uint suffix = uint.MaxValue;

            return makeItem(baseItemId, prefix, suffix, out baseItem);
        }

        [System.Obsolete]
        public ItemDef makeItem(uint baseItemId, uint prefixId, uint suffixId, out ItemDesc baseItem) {

            var item            = new ItemDef();

            baseItem = getBaseItemDesc(baseItemId);
            if (null == baseItem) {
                _log.ErrorA("ItemsCollection can't find base item id={0}", baseItemId);
                return null;
            }

            // itemId is set to 0 and isPersonal to false here; only baseItemId, quality, prefix
            // and suffix come from the inputs.
            item.itemId         = 0;
            item.baseItemId     = baseItem.uid;

            item.isPersonal     = false;
            item.quality        = (int)baseItem.quality;


            // Items that are not base items, or are quest items, keep uint.MaxValue in both slots.
            // A request such as prefix 7 on such an item is logged and dropped, and the call still
            // returns the item.
            if (!isCanHavePrefixOrSuffix(baseItem)) {

                if (prefixId != uint.MaxValue || suffixId != uint.MaxValue) {
                    _log.ErrorA("ItemsCollection: item baseId=" + baseItemId + " can't have any prefix or suffix,\tprefix=" + prefixId + ",\tsuffix=" + suffixId + ",\tignored.");
                }
                prefixId = uint.MaxValue;
                suffixId = uint.MaxValue;
            }

            item.prefix         = prefixId;
            item.suffix         = suffixId;

            return item;
        }

        public bool isCanHavePrefixOrSuffix(ItemDesc desc) {
            return desc.isBaseItem && !desc.isQuestItem;
        }
        
        private readonly ItemsCollection  _itemsCollection;

    }
}
