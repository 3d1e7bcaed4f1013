/*
 * Describes a custom lottery box by id, icon and three loot table ids, and turns it into an
 * ItemDesc. merge overwrites an ItemDesc with container fields and one loot content per table.
 * getItemDesc does the same on a fresh object, and updateBoxes registers every box of a list with
 * an ItemsCollection.
 */
namespace SharedTypes
{
    using Loot;

    using Network.Core.BinSaver;

    using System.Collections.Generic;

    using ItemContent = Loot.ItemDesc.ItemContent;

    public class CustomLotteryBox : IDataStruct
    {
        public uint uid = uint.MaxValue;
        public string icon = string.Empty;
        public uint leftLootTableId = uint.MaxValue;
        public uint centerLootTableId = uint.MaxValue;
        public uint rightLootTableId = uint.MaxValue;

        public CustomLotteryBox()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref uid);
            saver.Add(ref icon);
            saver.Add(ref leftLootTableId);
            saver.Add(ref centerLootTableId);
            saver.Add(ref rightLootTableId);
        }

        /// <summary>
        /// A null desc is ignored. uid is used both as the item id and as its base id.
        /// </summary>
        public void merge(ItemDesc desc)
        {
            if (desc == null)
            {
                return;
            }

            desc.uid = uid;
            desc.baseItemId = uid;
            desc.icon = icon;
            desc.category = ItemDecl.ItemCategories.Container;
            desc.type = ItemDecl.ItemTypes.CustomLotteryBox;

            desc.tier = 1;
            desc.heroLevel = 1;
            desc.isUsable = true;

            // Three contents in left, center, right order, each one loot roll of count 1 from its
            // table id.
            desc.itemContents = new List<ItemContent>(3)
            {
                new ItemContent()
                {
                    uid = leftLootTableId,
                    type = ItemDecl.ContentType.Loot,
                    count = 1
                },
                new ItemContent()
                {
                    uid = centerLootTableId,
                    type = ItemDecl.ContentType.Loot,
                    count = 1
                },
                new ItemContent()
                {
                    uid = rightLootTableId,
                    type = ItemDecl.ContentType.Loot,
                    count = 1
                }
            };

            // The tag getters run after uid, type and category are set, so they see the filled
            // desc.
            desc.name = desc.getNameTag();
            desc.textDescription = desc.getDescriptionTag();

            // The second description is the first one with "2" appended, so "X" becomes "X2".
            desc.textDescription2 = desc.textDescription + "2";
            desc.comment = desc.getCommentTag();
        }

        public ItemDesc getItemDesc()
        {
            ItemDesc res = new ItemDesc();
            merge(res);
            return res;
        }

        /// <summary>
        /// Does nothing when either argument is null; otherwise each box is passed to
        /// addCustomLotteryBox in list order.
        /// </summary>
        public static void updateBoxes(List<CustomLotteryBox> list, ItemsCollection itemsCollection)
        {
            if (itemsCollection != null && list != null)
            {
                foreach (CustomLotteryBox loot in list)
                {
                    itemsCollection.addCustomLotteryBox(loot);
                }
            }
        }
    }
}
