/*
 * Loads Steam DLC descriptions from a storage folder tree and looks them up by DLC id. Each child
 * of the root is one DLC named by its id, holding an "items" folder with one "item" folder per
 * reward carrying an id and a count. DlcContainer.create reads these through the deserialize
 * methods and rejects the whole tree on a repeated id.
 */
using System;
using System.Collections.Generic;
using Storage;
using Common.Logger;

namespace SteamDlc
{
    public class DlcDescription
    {
        public class Item
        {
            public uint id = UInt32.MaxValue;

            public uint count = 0;

            private const string _itemIdName = "id";

            private const string _itemCountName = "count";

            private const string _itemFolderName = "item";

            public Item()
            {
            }

            /// <summary>
            /// Builds an "item" folder holding the id and count as unsigned values.
            /// </summary>
            public CStorageFolder serialize()
            {
                CStorageFolder dataFolder = new CStorageFolder(_itemFolderName);

                dataFolder.AddItem(new CStorageUInt(_itemIdName, id));

                dataFolder.AddItem(new CStorageUInt(_itemCountName, count));

                return dataFolder;
            }

            /// <summary>
            /// Missing values fall back to UInt32.MaxValue for id and 0 for count; a null folder
            /// leaves the item unchanged.
            /// </summary>
            public void deserialize(CStorageFolder folder)
            {
                if (null != folder)
                {
                    this.id = folder.GetItemAsUInt(_itemIdName, uint.MaxValue);

                    this.count = folder.GetItemAsUInt(_itemCountName, uint.MinValue);
                }
            }
        }

        public string dlcId;

        public List<Item> items;

        private const string _itemsFolderName = "items";

        public DlcDescription()
        {
        }
        /// <summary>
        /// Writes item folders under a nested "items" folder, matching what deserialize reads.
        /// </summary>
        public CStorageFolder serialize(string dlcId)
        {
            // The folder is named by the argument, not by the dlcId field; a null items list
            // yields a folder with no items child.
            CStorageFolder dataFolder = new CStorageFolder(dlcId);

            if (null != items)
            {
                CStorageFolder itemsFolder = new CStorageFolder(_itemsFolderName);

                foreach (Item i in items)
                {
                    if (null != i)
                    {
                        itemsFolder.AddItem(i.serialize());
                    }
                }

                dataFolder.AddItem(itemsFolder);
            }

            return dataFolder;
        }

        /// <summary>
        /// The DLC id comes from the folder's own name. Without an items subfolder the list is left
        /// as it was, which is null on a new instance; null child folders are skipped.
        /// </summary>
        public void deserialize(CStorageFolder folder)
        {
            if (null != folder)
            {
                this.dlcId = folder.Name;

                CStorageFolder itemsFolder = folder.GetFolder(_itemsFolderName);

                if (null != itemsFolder)
                {
                    this.items = new List<Item>(itemsFolder.Count);

                    foreach (CStorageFolder f in itemsFolder.Items)
                    {
                        if (null != f)
                        {
                            Item i = new Item();
                            i.deserialize(f);
                            this.items.Add(i);
                        }
                    }
                }
            }
        }
    }

    public class DlcContainer
    {
        public const string DLC_FOLDER_NAME = "steam_dlc";

        private List<DlcDescription> _listItems;

        private List<string> _ids;

        public DlcContainer() { }

        /// <summary>
        /// Logs and returns null when the folder is null or two children share a DLC id, so a
        /// caller gets a complete container or none. Since _find ignores null or empty ids, such
        /// entries are never flagged as duplicates.
        /// </summary>
        public static DlcContainer create(CStorageFolder folder)
        {
            if (null == folder)
            {
                _log.Error("DlcContainer.create(): not set folder data.");
                return null;
            }

            DlcContainer container = new DlcContainer();
            container._listItems = new List<DlcDescription>(folder.Count);
            // _ids is kept in step with _listItems, one entry per loaded description in load
            // order.
            container._ids = new List<string>(folder.Count);

            foreach (CStorageFolder f in folder.Items)
            {
                if (null != f)
                {
                    DlcDescription item = new DlcDescription();

                    item.deserialize(f);

                    if (container.containsDlc(item.dlcId))
                    {
                        _log.Error("DlcContainer.create(): dublicate DLC description, DlcId={0}.", item.dlcId);
                        return null;
                    }
                    container._listItems.Add(item);
                    container._ids.Add(item.dlcId);
                }
            }

            return container;
        }

        /// <summary>
        /// Hands out the container's own list, not a copy; it is null on an instance made with the
        /// public constructor instead of create.
        /// </summary>
        public List<string> getIds()
        {
            return _ids;
        }

        public bool containsDlc(string id)
        {
            return (null != _find(id));
        }

        public bool tryGetDlc(string id, out DlcDescription description)
        {
            description = _find(id);
            return (null != description);
        }

        /// <summary>
        /// Linear search using string.CompareTo, a culture-sensitive comparison; a null or empty
        /// id, or a container without loaded lists, gives null.
        /// </summary>
        private DlcDescription _find(string id)
        {
            DlcDescription res = null;
            if (false == String.IsNullOrEmpty(id) && null != _listItems)
            {
                res = _listItems.Find(delegate(DlcDescription d)
                {
                    return 0 == id.CompareTo(d.dlcId);
                });
            }

            return res;
        }

        private static readonly Logger _log = Logger.get(typeof(DlcContainer));
    }
}
