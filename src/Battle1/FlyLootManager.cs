/*
 * Looks up loot item display data and launches the flying-loot effect. getLootItemData gives an
 * item's name and a texture path built from its icon, and reports missing data as an error log
 * plus empty strings. startFlyLoot spawns the fly prefab above the looter and creates a GUI widget
 * bound to that object and the arena camera. It then picks a landing cell next to the looter and
 * starts the flight toward it. Callers pass the same prevLootCell by ref across calls, so the next
 * drop avoids the cell the last one landed on while other free cells remain.
 */
using System.Collections.Generic;
using UnityEngine;
using Battle;
using Battle1;
using SharedTypes;
using Common.Logger;
using Loot;
using Units;
using System;

namespace Battle1 {
    public class FlyLootManager {

        private static readonly Logger _log = Logger.get(typeof(FlyLootManager));

        public static void getLootItemData(ItemDesc desc, out string iconPath, out string name) {
            if (null == desc) {
                _log.Error("FlyLootManager.getLootItemData(): Not set item description instance.");
                iconPath = string.Empty;
                name = string.Empty;
                return;
            }
            iconPath = desc.icon;
            if (string.IsNullOrEmpty(iconPath)) {
                _log.Error("FlyLootManager.getLootItemData(): Not set 'item icon' for itemId={0}", desc.baseItemId);
                iconPath = string.Empty;
            }
            name = desc.name;
            if (string.IsNullOrEmpty(name)) {
                _log.Error("FlyLootManager.getLootItemData(): Not set 'item name' for itemId={0}", desc.baseItemId);
                name = string.Empty;
            }
            try {
                // Drops the extension, prefixes "textures/" and turns backslashes into slashes.
                // Example: icon "items\sword.png" becomes "textures/items/sword". Any exception
                // here is logged and yields an empty path.
                string tmp = System.IO.Path.GetDirectoryName(iconPath);
                tmp = System.IO.Path.Combine(tmp, System.IO.Path.GetFileNameWithoutExtension(iconPath));
                tmp = System.IO.Path.Combine("textures/", tmp);
                iconPath = tmp.Replace('\\', '/');
            }
            catch (Exception exc) {
                _log.Error("FlyLootManager.getLootItemData(): Can't prepare 'item icon path' for intrm id={0}. Exception msg: {1}", desc.baseItemId, exc.Message);
                iconPath = string.Empty;
            }
        }

        public static void getLootItemData(uint itemId, out string iconPath, out string name) {
            // Resolves the id through the current session's item constructor. An unknown id logs
            // an error and returns empty strings without calling the overload above.
            var desc = GameCore.getSession().itemsConstructor.getBaseItemDesc(itemId);
            if (null == desc) {
                _log.Error("FlyLootManager.getLootItemData(): can't get item by id={0}.", itemId);
                iconPath = string.Empty;
                name = string.Empty;
                return;
            }
            getLootItemData(desc, out iconPath, out name);
        }

        public static void startFlyLoot(
            Arena arena,
            BattleClientProtocol.BattleLootInfo.Item lootItem,
            UnitStackBase looter,
            bool needNotifyWorkshop,
			ref CellBase prevLootCell
        ) {
            #region Pre code
            // Any null argument aborts silently and leaves prevLootCell unchanged.
            if (null == arena || null == lootItem || null == looter) {
                return;
            }
            #endregion

            #region 1) Create instance of fly ruby on map
            GameObject tmp = null;
            // The spawn point is the looter model's position offset by its effect head point, with
            // the model's rotation.
            tmp = UnityEngine.Object.Instantiate(
                arena.flyLootPrafab,
                looter.unitModel.gameObj.transform.position + looter.unitModel.player.effectHeadPoint,
                looter.unitModel.gameObj.transform.rotation
            ) as GameObject;
            if (null == tmp) {
                _log.Error("FlyLootManager.startFlyLoot(): Can't create 'FlyLootGo'");
                return;
            }
            var flyLootGo = tmp.GetComponent<FlyLootGo>();
            if (null == flyLootGo) {
                _log.Error("FlyLootManager.startFlyLoot(): Can't get component 'FlyLootGo' from '{0}'", tmp.name);
                return;
            }
            #endregion

            #region 2) Init widget
            var widget = Gui.ArenaFlyLootWidget.create(lootItem, arena.arenaForm);
            if (null == widget) {
                _log.Error("FlyLootManager.startFlyLoot(): Error create ArenaFlyLootWidget");
                return;
            }
            widget.Visible = true;
            widget.ObjectTransform = tmp.transform;
            widget.Camera = arena.arenaCamera; 
            // The widget's linear-phase duration is copied from the spawned FlyLootGo component,
            // so both use the prefab's value.
            widget.lifeTimeLinear = flyLootGo.lifeTimeLinear;

            widget.lootItem = lootItem;
            widget.needNotifyWorkshop = needNotifyWorkshop;

            {
                flyLootGo.widget = widget; // must after usage Visible
            }
            #endregion

            #region 3) Set finish pos and start pos
            var cell = _findTargetCell(arena, looter, prevLootCell);
			// prevLootCell is updated before the flight starts, so the next call on the same
			// variable excludes this cell.
			prevLootCell = cell;
            flyLootGo.init(cell.cellClient.transform.position);
            #endregion
        }

        /// <summary>
        /// Candidates are the LEFT, LEFT_DOWN, RIGHT and RIGHT_DOWN neighbours of the stack's cell
        /// (or its dead cell) that exist, are not busy and pass isPassabilityAll. The previous
        /// landing cell is then removed from that list.
        /// </summary>
        internal static CellBase _findTargetCell(
            Arena arena,
            UnitStackBase us,
            CellBase prevLootCell
        ) {
            // 1) init
            List<CellBase> cells = new List<CellBase>(4);

            // 2) fill
            _getCellLoot(us, Neighbors.LEFT, cells);
            _getCellLoot(us, Neighbors.LEFT_DOWN, cells);
            _getCellLoot(us, Neighbors.RIGHT, cells);
            _getCellLoot(us, Neighbors.RIGHT_DOWN, cells);

            // 3) remove prev item
			if (null != prevLootCell) {
	            var index = cells.IndexOf(prevLootCell);
	            if (index >= 0) {
	                cells.RemoveAt(index);
	            }
			}

            // 4) main code
            CellBase cell = null;
            // Example: if the previous landing cell was the only candidate, the list empties and
            // the loot lands on the stack's own or dead cell.
            if (0 == cells.Count) {
                cell = null != us.cell ? us.cell : us.deadCell;
            }
            else {
                // Picks one remaining candidate at random, using the candidate count as the bound.
                cell = cells[SharedTypes.RandomStatic.Next(cells.Count)];
            }
            return cell;
        }

        private static void _getCellLoot(UnitStackBase us, Neighbors nb, List<CellBase> list) {
            // A stack without a live cell falls back to its deadCell, so loot from a stack that
            // died still finds a position.
            var cell = null != us.cell ? us.cell : us.deadCell;
            var tmp = cell.neighbors[(int)nb];
            if (null != tmp && !tmp.isBusy && tmp.isPassabilityAll) {
                list.Add(tmp);
            }
        }
    }
}
