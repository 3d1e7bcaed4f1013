/*
 * Guides the player toward an army whose loot can yield a given item, reusing KillSomeone's flow
 * and overriding only the army check. create reads the item id out of the counter name and returns
 * null when none can be extracted. _checkWidget scans each army node's loot tables and, on the
 * first match, stores that army's id in _armyId for the base class. _onStop resets the item id to
 * uint.MaxValue, the same value as its initializer, before the base stop.
 */
namespace Goto
{
    using Gui;
    using Logic;
    using System.Collections.Generic;

    public class GetItem : KillSomeone
    {
        private uint _itemId = 0xffffffff;
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(GetItem));

        /// <summary>
        /// The base gets 0xffffffff as its last argument; the item id is kept here instead.
        /// </summary>
        protected GetItem(CQuest quest, CQuestStage questStage, uint itemId) : base(ScriptType.KilledUnit, quest, questStage, 0xffffffff)
        {
            this._itemId = itemId;
        }

        public static GetItem create(CQuest quest, CQuestStage questStage, CCounter counter)
        {
            uint num = Logic.CCounter.extractCounterID(counter.name);
            if (num == 0)
            {
                _log.Error("GetItem.create(): Can't extract item id from counter name='{0}', questId={1}", new object[] { counter.name, quest.UID });
                return null;
            }
            return new GetItem(quest, questStage, num);
        }

        protected override bool _checkWidget(ArmyNodeWidget anw)
        {
            List<SharedTypes.LootTableSimple> loot = anw.data.armyDesc.army.loot;
            if (loot != null)
            {
                foreach (SharedTypes.LootTableSimple simple in loot)
                {
                    if ((simple != null) && (simple.chances != null))
                    {
                        foreach (SharedTypes.LootTableItemsSimple simple2 in simple.chances)
                        {
                            // Groups with zero chance, and items with zero maxCount below, cannot
                            // drop the item and are skipped.
                            if ((simple2 != null) && ((simple2.items != null) && (simple2.chance > 0)))
                            {
                                foreach (SharedTypes.LootTableRecSimple simple3 in simple2.items)
                                {
                                    if (((simple3 != null) && (this._itemId == simple3.id)) && (simple3.maxCount > 0))
                                    {
                                        this._armyId = anw.data.armyId;
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        protected override void _onStop()
        {
            this._itemId = uint.MaxValue;
            base._onStop();
        }
    }
}
