/*
 * Holds the configuration of async PvP arenas read from a storage folder. AsyncPvpArenaList
 * deserializes one AsyncPvpArenaConfig per child folder and finds arenas by lower-cased folder
 * name. Each arena has a scene name, a grid name and a list of Items that place a prefab, and
 * optionally a unit, on a cell with a facing direction. Loading counts as done only when an arena
 * named default_arena is present, and getData can fall back to that arena. Item deserialization
 * resolves creature shortcuts through ArmyUnit, so unit descriptions need to be loaded before the
 * arenas.
 */
using System.Collections.Generic;
using Battle1;
using Storage;
using DataStructs;
using Common.Logger;

namespace Logic
{
    // Хранилище данных о всех арен доступных в игре
    public class AsyncPvpArenaList
    {
        // имя каталога
        public const string listFolderName = "asynch_pvp_battle";
        /// <summary>
        /// Folder name of the fallback arena. Arena ids are lower-cased folder names, so the folder
        /// name must lower-case to exactly this string.
        /// </summary>
        private const string _defaultArenaName = "default_arena";
        // данные
        private List<AsyncPvpArenaConfig> _list = new List<AsyncPvpArenaConfig>();
        private static readonly Logger _log = Logger.get(typeof(AsyncPvpArenaList));


        public AsyncPvpArenaList()
        {
            this.isInit = false;
        }

        public bool isInit
        {
            get;
            private set;
        }

        /// <summary>
        /// получить данные об арене
        /// </summary>
        public AsyncPvpArenaConfig getData(string aPvpArenaName, bool retDefaultIfError)
        {
            // Returns the arena whose id equals the lower-cased name, so getData("Forest", false)
            // searches for "forest". When the name is empty or unknown, retDefaultIfError returns
            // default_arena; otherwise an error is logged and null is returned.
            if (this.isInit == false)
            {
                _log.Error("AsyncPvpArenaConfig.getData(): list while not inited");
                return null;
            }
            if (string.IsNullOrEmpty(aPvpArenaName) == true)
            {
                if (retDefaultIfError == true)
                    return this._list.Find((AsyncPvpArenaConfig d) => { return d.arenaId == AsyncPvpArenaList._defaultArenaName; });
                else
                    _log.Error("AsyncPvpArenaConfig.getData(): not set arena name");
            }
            else
            {
                aPvpArenaName = aPvpArenaName.ToLower();
                AsyncPvpArenaConfig res = this._list.Find((AsyncPvpArenaConfig d) => { return d.arenaId == aPvpArenaName; });
                if (res == null)
                {
                    if (retDefaultIfError == true)
                        return this._list.Find((AsyncPvpArenaConfig d) => { return (d.arenaId == AsyncPvpArenaList._defaultArenaName); });
                    else
                        _log.Error("AsyncPvpArenaConfig.getData(): data for arenaName={0} not found", aPvpArenaName);
                }
                return res;
            }
            return null;
        }
        /// <summary>
        /// заполнить из данных полученных от Web 
        /// </summary>
        public void loadData(CStorageFolder fld)
        {
            // A null folder logs an error and returns; a call after a successful load does
            // nothing.
            if (fld == null)
            {
                _log.Error("AsyncPvpArenaConfig.loadData(): not set folder for asyncPvpDataList");
                return;
            }
            if (this.isInit == true)
            {
                return;
            }
            
            // Arenas are parsed and added before the default check, so they stay in the list even
            // when isInit remains false.
            this._loadAll(fld);

            if (this._list.Find((AsyncPvpArenaConfig d) => { return d.arenaId == AsyncPvpArenaList._defaultArenaName; }) == null)
            {
                _log.Error("AsyncPvpArenaConfig.loadData(): after loading not found default arena");
                return;
            }

            this.isInit = true;
        }

        /// <summary>
        /// Every child of the folder is treated as an arena folder, and ids are not checked for
        /// duplicates, so getData returns the first arena with a given id.
        /// </summary>
        private void _loadAll(Storage.CStorageFolder folder)
        {
            foreach (CStorageFolder arenaFolder in folder.Items)
            {
                AsyncPvpArenaConfig ad = new AsyncPvpArenaConfig();
                ad.deserialize(arenaFolder);
                this._list.Add(ad);
            }
        }
    }

    // Конфигурация арены. Каждая арена хранится в отдельной папке из хранилища AsyncPvpArenaList
    public class AsyncPvpArenaConfig
    {
        public string arenaId = string.Empty; // id арены - берется из названия папки
        public string sceneName = string.Empty; // имя сцены
        public string gridName = string.Empty; // имя гридбаттла(атома)
        public List<Item> items = new List<Item>(); // список предметов сцены
        public const string wallName = "wall_"; // имя префабов изображающих стену

        private static readonly Logger _log = Logger.get(typeof(AsyncPvpArenaConfig));

        public void deserialize(CStorageFolder folder)
        {
            // The id is the lower-cased folder name, which is what getData compares against.
            this.arenaId = folder.Name.ToLower();

            this.sceneName = folder.GetItemAsString("scene_name", string.Empty);
            this.gridName = folder.GetItemAsString("grig_name", string.Empty);

            // Each child of the items sub-folder becomes one Item, in file order.
            CStorageFolder itemsFolder = folder.GetFolder("items");
            foreach (CStorageFolder f in itemsFolder.Items)
            {
                Item item = new Item();
                item.deserialize(f);
                this.items.Add(item);
            }
        }

        // получить по имени
        public Item getItem(string name)
        {
            // Item names are stored lower-cased, so lower-casing the argument makes the match
            // ignore case; null is returned when there is no match.
            name = name.ToLower();
            return this.items.Find((Item it) => { return name == it.name; });
        }

        // получить по частичному имени
        public List<Item> getItems(string nameStartsWith)
        {
            // Prefix match after lower-casing. For example, getItems(wallName) returns every item
            // whose name starts with "wall_", or an empty list when none do.
            nameStartsWith = nameStartsWith.ToLower();
            return this.items.FindAll((Item it) => { return it.name.StartsWith(nameStartsWith); });
        }

        public class Item
        {
            public string name = string.Empty; // имя атома
            public int cellId = -1; // позиция в скрипте(координата)
            public string pawnPrefabName = string.Empty; // имя префаба для пешки
            public uint creatureId = uint.MaxValue; // uid юнита, из описания юнитов army_units.txt (при необходимости)
            public Neighbors direction = Neighbors.MAX_VAL; // позиция, куда юнит должен смотреть

            public void deserialize(CStorageFolder folder)
            {
                this.name = folder.Name.ToLower();
                this.cellId = folder.GetItemAsInt("cell_id");
                this.pawnPrefabName = folder.GetItemAsString("prefab");
                string creaturdeIdStr = folder.GetItemAsString("creature_shortcut");
                // Needs ArmyUnit to be initialized first. An unknown shortcut, or a table that is
                // not loaded, only logs an error, and creatureId keeps uint.MaxValue.
                ArmyUnit creatureDesc = ArmyUnit.getDescByShortcut(creaturdeIdStr);
                if (creatureDesc == null)
                {
                    _log.Error("AsyncPvpArenaConfig.Item.deserialize(): can't get creature description by shortcut ('{0}')", creaturdeIdStr);
                }
                else
                {
                    this.creatureId = creatureDesc.uid;
                }
                string dir = folder.GetItemAsString("direction");
                // Only these six strings set a direction; any other value leaves
                // Neighbors.MAX_VAL.
                switch (dir)
                {
                    case "right_up": this.direction = Neighbors.RIGHT_UP; break;
                    case "right": this.direction = Neighbors.RIGHT; break;
                    case "right_down": this.direction = Neighbors.RIGHT_DOWN; break;
                    case "left_down": this.direction = Neighbors.LEFT_DOWN; break;
                    case "left": this.direction = Neighbors.LEFT; break;
                    case "left_up": this.direction = Neighbors.LEFT_UP; break;
                }
            }
        }
    }
}
