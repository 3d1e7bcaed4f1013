// The server stand-in's RICastleManager: decodes the calls by the keys of the client's proxy RICastleManager and answers from the
// hero's state and the game's data. The castle lives in the hero's state (Hero.Shops.cs); its rules come from the game's
// castle description (data/castle, Castle.CastleDescription): the castle's and the structures' levels with the castle level
// they need and what they cost in war points and minutes, what the producing structures make per slot, the unlock price,
// the cooldown booster. A work that takes 0 minutes ends at once; the others end when their time has come (checked on each
// call). Every change goes to the client as the castle's new state (MESSAGE_TYPE_CASTLE_UPDATE_DATA) and, when the hero's
// war points, money or stamina changed, as his description.
using System;
using System.Collections.Generic;
using Castle;
using Logic;
using SharedTypes;
using ZENRAVIA.Server.Times;

namespace GameServer
{
    public partial class CastleManagerService : ServerEntity
    {
        private static CastleDescription s_description;
        private static Dictionary<uint, CastleUpgradeDescription> s_upgrades;
        private static List<BuildOrder> s_buildOrder;

        public CastleManagerService(Player player) : base(player, ZENRAVIA.Server.Location.CastleManager.RICastleManager._typeId, "RICastleManager")
        {
            on(0, "onSetCastleName", args => _castleAnswer(_rename((string)args[1])));
            on(1, "onClearLogMessages", args => _clearLog((int)args[1], (bool)args[2]));
            on(2, "onUpgradeStructure", args => _structureAnswer((int)args[1], s => _upgrade(s, false)));
            on(3, "onUpgradeCastle", args => _castleAnswer(_upgradeCastle()));
            on(4, "onStartLogCounterAttack", args => _counterattack((int)args[1]));
            on(5, "onBuildStructure", args => _structureAnswer((int)args[1], s => _upgrade(s, true)));
            on(6, "onGetBoosterCooldownContext", args => _boosterContext((CooldownBoosterOperation)(int)args[1], (int)args[2]));
            on(7, "onStartProduction", args => _structureAnswer((int)args[1], s => _startProduction(s, (int)args[2])));
            on(8, "onUnlockStructure", args => _structureAnswer((int)args[1], _unlock));
            on(9, "onCollectResources", args => _structureAnswer((int)args[1], _collect));
            if (description.upgradesCount == 0)
                ServerHost.Log("castle: no castle description in the game's data");
        }

        /// <summary>The game's castle description, read once (it is also CastleDescription.the, which the structures read).</summary>
        public static CastleDescription description
        {
            get
            {
                if (s_description == null)
                {
                    Storage.CStorageFolder data = ResourceLoader.loadData("castle", null, false, false);
                    s_description = new CastleDescription();
                    s_description.Deserialize(data);
                    // The castle's own levels and the build order, as the description reads them.
                    s_upgrades = Storage.InfoDictionaryLoader<CastleUpgradeDescription>.Load(data.GetFolder("upgrades"));
                    s_buildOrder = Storage.InfoListLoader<BuildOrder>.Load(data.GetFolder("build_order"));
                }
                return s_description;
            }
        }

        private Hero hero
        {
            get { return player.hero; }
        }

        private CastleData castle
        {
            get { return hero.castle; }
        }

        private static int now
        {
            get { return TimeManager.getUnixTime(); }
        }

        /// <summary>Ends the works whose time has come; true when one ended.</summary>
        public bool completeDueWorks()
        {
            bool changed = false;
            int time = now;
            if (castle.isUpgrading && castle.upgradeCompleteTime <= time)
            {
                castle.upgradeLevel++;
                castle.upgradeCompleteTime = 0;
                changed = true;
            }
            foreach (CastleStructure s in castle.structures)
            {
                if (s.isUpgrading && s.upgradeCompleteTime <= time)
                {
                    s.upgradeLevel++;
                    s.isBuild = true;
                    s.upgradeCompleteTime = 0;
                    changed = true;
                }
                if (s.isUnlocking && s.unlockCompleteTime <= time)
                {
                    s.isLocked = false;
                    s.unlockCompleteTime = 0;
                    changed = true;
                }
                if (s.isProducing && s.productionCompleteTime <= time)
                {
                    s.isResourcesReady = true;
                    s.productionCompleteTime = 0;
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>The castle's new state to the client, and the hero's description when his means changed.</summary>
        private void _changed(bool heroChanged)
        {
            completeDueWorks();
            player.storedEvent(EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CASTLE_UPDATE_DATA, castle);
            if (heroChanged)
                player.heroChanged();
        }

        private static int _endOf(int minutes)
        {
            return now + 60 * minutes;
        }

        private bool _pay(long warPoints)
        {
            if (hero.warPoints < warPoints)
                return false;
            hero.warPoints -= warPoints;
            return true;
        }

        private CastleOperationResult _rename(string name)
        {
            CastleOperationResult result = new CastleOperationResult { uid = CastleDescription.FakeCastleStructureId };
            if (name == null || name.Length < description.nameMinLength)
                result.operationState = CastleActionState.CastleNameIsTooShort;
            else if (name.Length > description.nameMaxLength)
                result.operationState = CastleActionState.CastleNameIsTooLong;
            else
            {
                castle.name = name;
                result.operationState = CastleActionState.Ok;
                _changed(false);
            }
            return result;
        }

        private CastleOperationResult _upgradeCastle()
        {
            completeDueWorks();
            CastleOperationResult result = new CastleOperationResult { uid = CastleDescription.FakeCastleStructureId };
            CastleUpgradeDescription next;
            if (castle.upgradeLevel >= description.upgradesCount || !s_upgrades.TryGetValue((uint)castle.upgradeLevel + 1, out next))
                next = null;
            if (castle.isUpgrading)
                result.operationState = CastleActionState.CastleIsUpgradingNow;
            else if (next == null)
                result.operationState = CastleActionState.MaxUpgradeLevelAchieved;
            else if (!_pay(next.upgradeCost_WP))
                result.operationState = CastleActionState.NotEnoughWarPoints;
            else
            {
                castle.upgradeCompleteTime = _endOf(next.upgradeTime);
                result.operationState = CastleActionState.Ok;
                _changed(true);
            }
            result.upgradeCompleteTime = castle.upgradeCompleteTime;
            return result;
        }

        /// <summary>Builds a structure (its level 1) or upgrades a built one to its next level.</summary>
        private CastleActionState _upgrade(CastleStructure s, bool build)
        {
            StructureDescription rules = s.getSructureDescription();
            StructureUpgradeDescription next = rules != null && s.upgradeLevel < rules.upgradesCount ? rules.getUpgradeDesc(s.upgradeLevel + 1) : null;
            if (build && s.isBuild)
                return CastleActionState.StructureIsAlreadyBuild;
            if (!build && !s.isBuild)
                return CastleActionState.StructureIsNotBuild;
            if (s.isUpgrading)
                return build ? CastleActionState.StructureIsBuildingNow : CastleActionState.StructureIsUpgradingNow;
            if (build && !_previousBuilt(s))
                return CastleActionState.PreviuosStructureNotBuild;
            if (next == null)
                return CastleActionState.MaxUpgradeLevelAchieved;
            if (next.castleLevel > castle.upgradeLevel)
                return CastleActionState.CastleLevelTooSmall;
            if (!_pay(next.upgradeCost_WP))
                return CastleActionState.NotEnoughWarPoints;
            s.upgradeCompleteTime = _endOf(next.upgradeTime);
            _changed(true);
            return CastleActionState.Ok;
        }

        /// <summary>The structures before this one in the castle's build order are built.</summary>
        private bool _previousBuilt(CastleStructure s)
        {
            List<BuildOrder> order = s_buildOrder;
            for (int i = 0; order != null && i < order.Count && order[i].structureType != s.structureType; i++)
            {
                if (!castle.structures.Exists(other => other.structureType == order[i].structureType && other.isBuild))
                    return false;
            }
            return true;
        }

        private CastleActionState _startProduction(CastleStructure s, int slotId)
        {
            Dictionary<uint, ProductionSlotDescription> slots = null;
            ProductionTypeDescription type = null;
            Dictionary<uint, ResourceItemDescription> resources = null;
            s.getProductionData(ref slots, ref type, ref resources);
            ProductionSlotDescription slot;
            if (!s.isBuild)
                return CastleActionState.StructureIsNotBuild;
            if (s.isProducing)
                return CastleActionState.ProductionIsActiveNow;
            if (s.isResourcesReady)
                return CastleActionState.ResourcesNotCollected;
            if (slots == null || slots.Count == 0)
                return CastleActionState.CannotProduceResources;
            if (slotId < 0 || !slots.TryGetValue((uint)slotId, out slot))
                return CastleActionState.IncorrectProductionSlot;
            if (!_pay(slot.startProductionCost_WP))
                return CastleActionState.NotEnoughWarPoints;
            s.activeSlotId = slotId;
            s.productionCompleteTime = _endOf(slot.productionTime);
            _changed(true);
            return CastleActionState.Ok;
        }

        /// <summary>What the structure made goes to the hero (the game's own production rule): gold, stamina or items.</summary>
        private CastleActionState _collect(CastleStructure s)
        {
            if (s.isProducing)
                return CastleActionState.ProductionIsActiveNow;
            if (!s.isResourcesReady)
                return CastleActionState.ResourcesAlreadyCollected;
            List<CastleResource> made = null;
            if (!CastleDescription.generateProductionResources(s, ref made))
                return CastleActionState.CannotProduceResources;
            foreach (CastleResource resource in made)
            {
                if (resource.resourceType == CastleStructureResource.Gold)
                    hero.money += resource.count;
                else if (resource.resourceType == CastleStructureResource.Stamina)
                    hero.stamina += resource.count;
                else if (resource.resourceType == CastleStructureResource.Sphere)
                    Mall.give(hero, resource.uid, (uint)resource.count);
            }
            s.isResourcesReady = false;
            s.activeSlotId = -1;
            _changed(true);
            return CastleActionState.Ok;
        }

        private CastleActionState _unlock(CastleStructure s)
        {
            StructureUpgradeDescription level = s.getUpgrade();
            if (!s.isLocked)
                return CastleActionState.StructureIsNotLocked;
            if (s.isUnlocking)
                return CastleActionState.StructureIsUnlockingNow;
            int price = level != null ? level.unlockCost_Money : 0;
            if (hero.money < price)
                return CastleActionState.NotEnoughMoney;
            hero.money -= price;
            s.unlockCompleteTime = _endOf(level != null ? level.unlockTime : 0);
            _changed(true);
            return CastleActionState.Ok;
        }

        private byte[] _clearLog(int lastClientLogId, bool clearAll)
        {
            // The hero's castle keeps no attack log in the stand-in: nothing was attacked, so there is nothing to clear.
            CastleLogOperationResult result = new CastleLogOperationResult { logId = lastClientLogId, operationState = CastleActionState.Ok };
            return Network.Core.RClasses.StructSerializer.toArray(ref result);
        }

        private byte[] _counterattack(int logId)
        {
            CastleLogCounterattackResult result = new CastleLogCounterattackResult { logId = logId, operationState = CastleActionState.LogIdNotFound };
            return Network.Core.RClasses.StructSerializer.toArray(ref result);
        }

        /// <summary>
        /// A trade for one cooldown booster (the castle's booster item, a lot of the mall) that ends the running work at once
        /// when the client buys it; no trade when that work is not running.
        /// </summary>
        private byte[] _boosterContext(CooldownBoosterOperation operation, int uid)
        {
            completeDueWorks();
            BoosterContextResult result = new BoosterContextResult { operationType = operation, uid = uid };
            CastleStructure s = castle.structures.Find(x => x.uid == uid);
            Action finish = null;
            if (uid == CastleDescription.FakeCastleStructureId && operation == CooldownBoosterOperation.ForceUpgradeCastle && castle.isUpgrading)
                finish = () => castle.upgradeCompleteTime = now;
            else if (s != null && s.isUpgrading && (operation == CooldownBoosterOperation.ForceUpgradeStructure || operation == CooldownBoosterOperation.ForceBuildStructure))
                finish = () => s.upgradeCompleteTime = now;
            else if (s != null && s.isProducing && operation == CooldownBoosterOperation.ForceCompleteProduction)
                finish = () => s.productionCompleteTime = now;
            else if (s != null && s.isUnlocking && operation == CooldownBoosterOperation.ForceUnlockStructure)
                finish = () => s.unlockCompleteTime = now;
            uint boosterItemId = description._booster != null ? description._booster.boosterItemId : 0;
            if (finish == null || boosterItemId == 0)
            {
                result.operationState = s == null && uid != CastleDescription.FakeCastleStructureId ? CastleActionState.UnknownError : CastleActionState.StructureIsNotUpgradingNow;
                return Network.Core.RClasses.StructSerializer.toArray(ref result);
            }
            result.itemId = boosterItemId;
            result.tradeContext = player.mall.openTrade(hero, boosterItemId, 1, () =>
            {
                Mall.take(hero, boosterItemId);
                finish();
                _changed(true);
            });
            result.operationState = result.tradeContext.Length > 0 ? CastleActionState.Ok : CastleActionState.UnknownError;
            return Network.Core.RClasses.StructSerializer.toArray(ref result);
        }

        private byte[] _castleAnswer(CastleOperationResult result)
        {
            ServerHost.Log("castle: " + result.operationState + ", level " + castle.upgradeLevel + ", war points " + hero.warPoints);
            return Network.Core.RClasses.StructSerializer.toArray(ref result);
        }

        /// <summary>An operation on one structure, answered with its state and the structure's times.</summary>
        private byte[] _structureAnswer(int uid, Func<CastleStructure, CastleActionState> operation)
        {
            completeDueWorks();
            StructureOperationResult result = new StructureOperationResult { uid = uid };
            CastleStructure s = castle.structures.Find(x => x.uid == uid);
            result.operationState = s != null ? operation(s) : CastleActionState.UnknownError;
            if (s != null)
            {
                result.completeTime = Math.Max(s.upgradeCompleteTime, Math.Max(s.productionCompleteTime, s.unlockCompleteTime));
                result.astiveSlotId = s.activeSlotId;
                ServerHost.Log("castle structure " + uid + " (" + s.structureType + "): " + result.operationState + ", level " + s.upgradeLevel +
                    ", war points " + hero.warPoints);
            }
            return Network.Core.RClasses.StructSerializer.toArray(ref result);
        }
    }
}
