// RAILocation's army, item and spell calls (keys as src/AI/RProxy.AI.RAILocation.cs sends them): wearing and taking off
// equipment, selling it, upgrading a creature, assembling a workshop collection, upgrading a spell and moving runes
// between the runebook and its quick panels. Each changes the hero by the game's data and the rules the client's code
// checks too, then sends the hero's description again; a refused request changes nothing. A creature or spell upgraded
// counts toward the quests' tutorial counters CreatureUpgrade (param_13_0_5) and SpellUpgrade (param_13_0_6). A creature's
// upgrade is also bought for crystals in the item mall (getUnitUpgradeTradeContext).
using System;
using System.Collections.Generic;
using System.Linq;
using DataStructs;
using DataStructs.UpgradeUnit;
using ItemsCollections;
using Loot;
using Network.Core.RClasses;
using RPG;
using SharedTypes;

namespace GameServer
{
    public partial class LocationService
    {
        private static readonly Random s_random = new Random();

        partial void registerArmy()
        {
            on(10, "wearInventoryItem", args =>
            {
                bool worn = wear(hero, (uint)(int)args[1], (uint)(int)args[2]);
                ServerHost.Log("equipment slot " + args[1] + (worn ? " wears " : " refused ") + (uint)(int)args[2]);
                player.heroChanged();
                return worn;
            });
            on(33, "sellEquipmentItem", args =>
            {
                sell(hero, (uint)(int)args[1], (uint)(int)args[2]);
                player.heroChanged();
                return null;
            });
            on(31, "upgradeCreatureRequest", args =>
            {
                UpgradeCreatureResult result = upgradeCreature(hero, (uint)(int)args[1], s_random.Next(100));
                ServerHost.Log("creature " + result.creatureId + (result.isOk ? " upgraded to level " : " stays at level ") + result.newUpgradeLevel);
                player.heroChanged();
                if (result.isOk)
                    player.countQuests(tutorialCounter(Logic.eEventsTutorialParam.CreatureUpgrade), 1);
                return StructSerializer.toArray(ref result);
            });
            on(51, "getUnitUpgradeTradeContext", args =>
            {
                uint creatureId = (uint)(int)args[1];
                string context = _upgradeTrade(creatureId);
                ServerHost.Log("creature " + creatureId + ": upgrade trade" + (context.Length > 0 ? ": " + context : " refused"));
                return context;
            });
            on(17, "createCollectionItemRequest", args =>
            {
                CreateCollectionItem made = assemble(hero, (int)args[1], s_random.NextDouble());
                ServerHost.Log("collection " + args[1] + (made != null ? " made " + made.count + " of item " + made.itemId : " refused"));
                player.heroChanged();
                return made != null ? StructSerializer.toArray(ref made) : StructSerializer.writeNull();
            });
            on(34, "upgradeSpellRequest", args =>
            {
                uint ability = (uint)(int)args[1];
                uint level = upgradeSpell(hero, ability);
                ServerHost.Log("spell " + ability + (level != 0 ? " upgraded to level " + level : " not upgraded"));
                player.heroChanged();
                player.client.upgradeSpellAnswer(level != 0 ? 1 : 0, ability, level);
                if (level != 0)
                    player.countQuests(tutorialCounter(Logic.eEventsTutorialParam.SpellUpgrade), 1);
                return null;
            });
            on(55, "resurrectCreaturesFitCurrentLeadership", args =>
            {
                bool done = resurrectIntoArmy(hero, player.describe());
                ServerHost.Log("fallen of the army " + (done ? "resurrected into it" : "not resurrected"));
                player.heroChanged();
                return done ? 1 : 0;
            });
            on(4, "changeActiveRuneRequest", args =>
            {
                RunesData.Panels panels = StructDeserializer.fromArray<RunesData.Panels>(player.lobby, (byte[])args[1]);
                uint request = (uint)(int)args[2];
                bool moved = moveRunes(hero, panels);
                ServerHost.Log("runes " + (moved ? "moved: " + _runes(hero.runes) : "refused"));
                player.heroChanged();
                return (int)(moved ? request : request | 0x80000000u);
            });
        }

        /// <summary>The quests' counter of a tutorial event (param_13_0_N: the Events param, Tutorial, the event).</summary>
        public static string tutorialCounter(Logic.eEventsTutorialParam tutorialEvent)
        {
            return Logic.CCounter.getParam(Logic.ePlayerParamType.Events) + "_" + (int)Logic.eEventsParam.Tutorial + "_" + (int)tutorialEvent;
        }

        private static string _runes(RunesData runes)
        {
            Func<IEnumerable<RunesData.Item>, string> list = items => string.Join(" ", items.Select(i => i.id == uint.MaxValue ? "-" : i.id + "x" + i.count));
            return "book " + list(runes.store) + ", attack " + list(runes.activePanels.attackPanel) + ", castle " + list(runes.activePanels.castlePanel);
        }

        /// <summary>
        /// Puts the item from the bag on the slot (what the slot wore goes back to the bag), or takes the slot's item off
        /// with uint.MaxValue. Only an item the hero has and of a type the slot takes (data/equipment_desc) is worn.
        /// </summary>
        public static bool wear(Hero hero, uint slotId, uint itemId)
        {
            EquipmentDescription slots = ArmyRules.instance.equipment;
            if (!slots.hasActiveSlotId(slotId))
                return false;
            if (itemId != uint.MaxValue && (!slots.checkSlotItemType(slotId, itemId) || !hero.addItem(itemId, -1)))
                return false;
            uint worn;
            if (hero.equipment.TryGetValue(slotId, out worn) && worn != uint.MaxValue)
                hero.addItem(worn, 1);
            else if (itemId == uint.MaxValue)
                return false;
            hero.equipment[slotId] = itemId;
            return true;
        }

        /// <summary>Sells count of the item from the bag for its price times the game's sellEquipmentCoeff each.</summary>
        public static bool sell(Hero hero, uint itemId, uint count)
        {
            ItemDesc item = ArmyRules.instance.items.getItemDefaults(itemId);
            if (item == null || count == 0 || !hero.addItem(itemId, -(long)count))
                return false;
            hero.money += (long)(item.itemPrice * ArmyRules.instance.coefficients.sellEquipmentCoeff) * count;
            return true;
        }

        /// <summary>
        /// The creature's next upgrade level for its gold and the tactic books of its tier and level; the chance of the
        /// level decides (roll: 0..99) whether the spent resources raise it. Without the resources nothing is spent.
        /// </summary>
        public static UpgradeCreatureResult upgradeCreature(Hero hero, uint creatureId, int roll)
        {
            uint level;
            hero.creatureUpgrades.TryGetValue(creatureId, out level);
            int books, chance;
            UpgradeDescOneLevel next = ArmyRules.instance.nextUpgrade(creatureId, level, out books, out chance);
            uint bookId = ArmyRules.instance.coefficients.tacticBookItemId;
            if (next == null || books == int.MaxValue || hero.money < next.cost || hero.countItem(bookId) < books)
                return new UpgradeCreatureResult(creatureId, level, false);
            hero.money -= next.cost;
            hero.addItem(bookId, -books);
            if (roll >= chance)
                return new UpgradeCreatureResult(creatureId, level, false);
            hero.creatureUpgrades[creatureId] = level + 1;
            return new UpgradeCreatureResult(creatureId, level + 1, true);
        }

        /// <summary>
        /// The creature's next upgrade level bought in the item mall (the item of its tier, base_coefficients
        /// upgradeCreatureItemId, priced by the level as its lot's feature key): once paid, the item is spent on the level.
        /// </summary>
        private string _upgradeTrade(uint creatureId)
        {
            uint level;
            hero.creatureUpgrades.TryGetValue(creatureId, out level);
            int books, chance;
            DataStructs.ArmyUnit unit = ArmyRules.instance.unit(creatureId);
            if (unit == null || ArmyRules.instance.nextUpgrade(creatureId, level, out books, out chance) == null)
                return string.Empty;
            uint item = Logic.BaseCoefficients.getUpgradeCreatureItemIdByTier(unit.tier);
            return player.mall.openTrade(hero, item, 1, () =>
            {
                Mall.take(hero, item);
                hero.creatureUpgrades[creatureId] = level + 1;
                ServerHost.Log("creature " + creatureId + " upgraded to level " + (level + 1) + " for crystals");
                player.countQuests(tutorialCounter(Logic.eEventsTutorialParam.CreatureUpgrade), 1);
            }, (int)level + 1);
        }

        /// <summary>
        /// The collection's components leave the bag and its item comes in (the special item instead when the roll,
        /// 0..1, falls under its chance); null when the hero's level or bag falls short.
        /// </summary>
        public static CreateCollectionItem assemble(Hero hero, int templateId, double roll)
        {
            ItemCollectionTemplate template = Manager.hasCollectionTemplate(templateId) ? Manager.getCollectionTemplate(templateId) : null;
            if (template == null || hero.level < template.minPlayerLevel
                || !template.listItems.TrueForAll(c => hero.countItem(c.itemId) >= c.countItems))
                return null;
            foreach (ComponentData component in template.listItems)
                hero.addItem(component.itemId, -(long)component.countItems);
            CreateCollectionItem made = new CreateCollectionItem { itemId = template.collectionItemId, count = template.collectionItemCount };
            made.createItemResult = ItemCollectionConsts.CreateItemResult.Normal;
            if (template.specialCollectionItemId != uint.MaxValue && roll < template.specialCollectionItemChance)
            {
                made.itemId = template.specialCollectionItemId;
                made.count = template.specialCollectionItemCount;
                made.createItemResult = ItemCollectionConsts.CreateItemResult.Special;
            }
            hero.addItem(made.itemId, made.count);
            return made;
        }

        /// <summary>
        /// The spell's next upgrade level (data/abilities: its upgrades) for its gold, when the hero has the spell's scroll
        /// and its level; the new level, or 0 when refused.
        /// </summary>
        public static uint upgradeSpell(Hero hero, uint abilityId)
        {
            uint level;
            hero.spellUpgrades.TryGetValue(abilityId, out level);
            RPG.UpgradeSpellData data = UpgradeSpellManager.getDataForAbility(abilityId);
            RPG.UpgradeSpellData.OneLevel next = data != null ? data.getUpgradeDataByLevel(level + 1) : null;
            bool hasScroll = hero.scrolls.Exists(s => s.count > 0 && ArmyRules.instance.items.getItemDefaults(s.item) != null
                && ArmyRules.instance.items.getItemDefaults(s.item).abilityToCast == abilityId);
            if (next == null || !hasScroll || next.minLevel > hero.level || (long)next.cost > hero.money)
                return 0;
            hero.money -= (long)next.cost;
            hero.spellUpgrades[abilityId] = level + 1;
            return level + 1;
        }

        /// <summary>
        /// The fallen of each army stack's creature go back into the stack as far as the leadership holds it, for their
        /// resurrection gold each and the stamina of their tier a stack, as the game's ResurrectHelper.calculateFitCurrentLeadershipCost
        /// counts them for the client (the hero's buffed leadership, the units as his upgrades and equipment make them);
        /// refused, with nothing changed, when nothing fits or the hero can't pay.
        /// </summary>
        public static bool resurrectIntoArmy(Hero hero, HeroDescription described)
        {
            List<ArmyStoreDescription> back;
            uint gold, stamina;
            described.impacts.calcImpacts(described);
            if (!ResurrectHelper.calculateFitCurrentLeadershipCost(described, out back, out gold, out stamina) || gold > hero.money || stamina > hero.stamina)
                return false;
            hero.money -= gold;
            hero.stamina -= stamina;
            foreach (ArmyStoreDescription b in back)
            {
                hero.army.Find(s => s.creature == b.creature_id).count += b.count;
                Hero.Stack dead = hero.graveyard.Find(s => s.creature == b.creature_id);
                dead.count -= b.count;
                if (dead.count == 0)
                    hero.graveyard.Remove(dead);
            }
            return true;
        }

        /// <summary>
        /// The quick panels become the ones the client sent: the runes they hold more come from the runebook, the ones
        /// they hold less go back to it. Refused when the panels break the game's rules (RunesData.Panels.isValid) or
        /// the runebook lacks runes.
        /// </summary>
        public static bool moveRunes(Hero hero, RunesData.Panels panels)
        {
            if (!RunesData.Panels.isValid(panels))
                return false;
            RunesData next = (RunesData)hero.runes.getCopy();
            next.returnRunesToStore();
            foreach (RunesData.Item slot in panels.attackPanel.FindAll(s => s.id != uint.MaxValue).Concat(panels.castlePanel.FindAll(s => s.id != uint.MaxValue)))
            {
                RunesData.Item kept = next.findRuneInStore(slot.id);
                if (kept == null || kept.count < slot.count)
                    return false;
                kept.count -= slot.count;
            }
            hero.runes.store.Clear();
            hero.runes.store.AddRange(next.store);
            hero.runes.activePanels = (RunesData.Panels)panels.getCopy();
            return true;
        }
    }
}
