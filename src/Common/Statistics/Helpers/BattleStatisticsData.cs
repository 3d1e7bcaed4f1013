/*
 * Turns battle and unit events into flat string-keyed dictionaries for statistics reporting. Each
 * class captures its data at construction, mostly from protocol structures or the current
 * session's arena. A ToDictionary-style method later turns ids into readable names through item
 * defaults and creature descriptions, and falls back to the raw numeric id when no description is
 * found. Repeated entries such as items, creatures, trophies and costs become numbered keys like
 * playerA_item3. Unit-based classes share UnitStatisticsData, which resolves a creature id to its
 * description once, in its constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BattleClientProtocol;
using SharedTypes;

namespace Common.Statistics.Helpers
{
    //нач бой
    public class BattleStartedEventData
    {
        /// <summary>
        /// Not set by the constructor; callers assign it, and ToDictionary does not emit it.
        /// </summary>
        public int loadTime;
        /// <summary>
        /// Each of these four lists stays null when the matching player, hero or section is missing
        /// from the init data, and ToDictionary then skips that group; when set, they reference the
        /// init data's own list objects.
        /// </summary>
        public readonly List<EquipmentItemDescription> PlayerAItems;
        public readonly List<EquipmentItemDescription> PlayerBItems;
        public readonly List<StackDescription> PlayerACreatures;
        public readonly List<StackDescription> PlayerBCreatures;
        private readonly InitBattleData battleInitData;

        /// <summary>
        /// Takes the first aggressor as player A and the first defender as player B. If a side has
        /// no player, the first mob entry can supply that side's creatures, but only when the mob's
        /// side matches; a mob never supplies items.
        /// </summary>
        public BattleStartedEventData(InitBattleData data)
        {
            battleInitData = data;
            var players = battleInitData.players;

            // With no player list the constructor stops here, so the mob fallback below is not
            // reached either.
            if (players == null)
                return;

            var playerA = players.FirstOrDefault(p => p.side == Battle1.SideType.AGGRESSOR);
            if (playerA != null && playerA.battleHeroDesc != null)
            {
                if (playerA.battleHeroDesc.activeArmyDescription != null)
                    PlayerACreatures = playerA.battleHeroDesc.activeArmyDescription.stacks;

                if (playerA.battleHeroDesc.equipment != null)
                    PlayerAItems = playerA.battleHeroDesc.equipment.items;
            }

            var playerB = players.FirstOrDefault(p => p.side == Battle1.SideType.DEFENDER);
            if (playerB != null && playerB.battleHeroDesc != null)
            {
                if (playerB.battleHeroDesc.activeArmyDescription != null)
                    PlayerBCreatures = playerB.battleHeroDesc.activeArmyDescription.stacks;

                if (playerB.battleHeroDesc.equipment != null)
                    PlayerBItems = playerB.battleHeroDesc.equipment.items;
            }

            // Only mobs[0] is examined: a defender-side mob with no defender player gives
            // PlayerBCreatures = mobs[0].army, while a second mob is ignored.
            var mobs = data.mobs;
            if (mobs != null && mobs.Count > 0)
            {
                if (playerA == null && mobs[0].side == Battle1.SideType.AGGRESSOR)
                    PlayerACreatures = mobs[0].army;

                if (playerB == null && mobs[0].side == Battle1.SideType.DEFENDER)
                    PlayerBCreatures = mobs[0].army;
            }
        }

        /// <summary>
        /// Returns null when there is no session, because item names come from the session's item
        /// collection.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            var session = GameCore.getSession();

            if (session == null)
                return null;

            var dict = new Dictionary<string, object>();

            var thisItems = PlayerAItems;
            if (thisItems != null)
            {
                // At most the first ten equipment entries are reported. An empty entry (null or id
                // uint.MaxValue) is keyed by its list position, a filled one by its slotId:
                // entries [item in slot 4, empty] give playerA_item4 and playerA_item1. A later
                // entry with the same key overwrites an earlier one.
                for (var i = 0; i < 10; i++)
                {
                    if (thisItems.Count <= i)
                        break;

                    if (thisItems[i] == null || thisItems[i].itemId == uint.MaxValue)
                        dict[$"playerA_item{i}"] = "empty";
                    else
                    {
                        var itemDef = session.itemsCollection.getItemDefaults(thisItems[i].itemId);
                        // Prefers the item's statName; without one the numeric item id is stored,
                        // so values may be strings or uints.
                        if (itemDef != null && !string.IsNullOrEmpty(itemDef.statName))
                            dict[$"playerA_item{thisItems[i].slotId}"] = itemDef.statName;
                        else
                            dict[$"playerA_item{thisItems[i].slotId}"] = thisItems[i].itemId;
                    }
                }
            }

            // Player B's items follow the same ten-entry limit and keying rules.
            thisItems = PlayerBItems;
            if (thisItems != null)
            {
                for (var i = 0; i < 10; i++)
                {
                    if (thisItems.Count <= i)
                        break;

                    if (thisItems[i] == null || thisItems[i].itemId == uint.MaxValue)
                        dict[$"playerB_item{i}"] = "empty";
                    else
                    {
                        var itemDef = session.itemsCollection.getItemDefaults(thisItems[i].itemId);
                        if (itemDef != null && !string.IsNullOrEmpty(itemDef.statName))
                            dict[$"playerB_item{thisItems[i].slotId}"] = itemDef.statName;
                        else
                            dict[$"playerB_item{thisItems[i].slotId}"] = thisItems[i].itemId;
                    }
                }
            }

            var thisCreatures = PlayerACreatures;
            if (thisCreatures != null)
            {
                // Creature stacks have no cap. Stacks that are null, have id uint.MaxValue or
                // count below 1 are skipped and leave gaps in the numbering: stacks [valid, empty,
                // valid] give creature_id0 and creature_id2.
                for (var i = 0; i < thisCreatures.Count; i++)
                {
                    if (i >= thisCreatures.Count
                        || thisCreatures[i] == null
                        || thisCreatures[i].creature_id == uint.MaxValue
                        || thisCreatures[i].count < 1)
                        continue;

                    // Creatures are named here by the description's name, while UnitStatisticsData
                    // uses the icon.
                    var unitDesc = DataStructs.ArmyUnit.getDescByCreatureId(thisCreatures[i].creature_id);
                    if (unitDesc != null)
                        dict[$"playerA_creature_id{i}"] = unitDesc.name;
                    else
                        dict[$"playerA_creature_id{i}"] = thisCreatures[i].creature_id;
                }
            }

            // Player B's creatures follow the same skipping and numbering rules.
            thisCreatures = PlayerBCreatures;
            if (thisCreatures != null)
            {
                for (var i = 0; i < thisCreatures.Count; i++)
                {
                    if (i >= thisCreatures.Count
                        || thisCreatures[i] == null
                        || thisCreatures[i].creature_id == uint.MaxValue
                        || thisCreatures[i].count < 1)
                        continue;

                    var unitDesc = DataStructs.ArmyUnit.getDescByCreatureId(thisCreatures[i].creature_id);
                    if (unitDesc != null)
                        dict[$"playerB_creature_id{i}"] = unitDesc.name;
                    else
                        dict[$"playerB_creature_id{i}"] = thisCreatures[i].creature_id;
                }
            }

            return dict;
        }
    }

    //нач раунда
    public class BattleActionStartData
    {
        public readonly int roundNumber;
        public readonly uint creatureId;
        public readonly string playerId;
        public readonly UnitStatisticsData unit;

        /// <summary>
        /// Resolves the creature description right away through UnitStatisticsData.
        /// </summary>
        public BattleActionStartData(int roundNumber, uint creatureId, string playerId)
        {
            this.roundNumber = roundNumber;
            this.creatureId = creatureId;
            this.playerId = playerId;
            unit = new UnitStatisticsData(creatureId);
        }

        public Dictionary<string, object> ToDictionary()
        {
            var dict = new Dictionary<string, object>();

            dict["round_n"] = roundNumber;

            // current_creature holds StatisticName, which is the unit's icon, or its creature id
            // as text when no description exists.
            if (unit != null)
                dict["current_creature"] = unit.StatisticName;
            else
                dict["current_creature"] = creatureId;

            dict["current_player"] = playerId;

            return dict;
        }
    }

    //дейтсвие в бою здесь могут быть отображены атака, спелы, действия с предметами
    //мана и стойки подсчитываются отдельно
    public class BattleActionData
    {
        /// <summary>
        /// Holds a creature id for unit actions but the local player's clientId for spell actions;
        /// ToDictionary treats 0 or uint.MaxValue as absent.
        /// </summary>
        public readonly uint casterId;
        public readonly UnitStatisticsData casterUnitStatistics;
        public readonly uint targetId;
        public readonly UnitStatisticsData targetUnitStatistics;
        /// <summary>
        /// abilityId and spellId hold display names, not numeric ids. No constructor sets
        /// damageAmount, healingAmount, statusApplied or trophiesDropped, so they are reported only
        /// when the caller assigns them.
        /// </summary>
        public string abilityId;
        public string spellId;
        public int damageAmount;
        public int healingAmount;
        public string statusApplied;
        public List<BattleLootInfo.Item> trophiesDropped;
        /// <summary>
        /// Resolves the ability name first, then maps the caster and target unit stack ids to
        /// creature ids through the session's arena. With no arena only the ability name is kept.
        /// </summary>
        public BattleActionData(ActionMovedAttack action)
        {
            var ability = RPG.AbilityBase.getAbilityById(action.abilityId);
            if (ability != null)
                abilityId = ability.name;

            var arena = GameCore.getSession().arena;
            if (arena == null)
                return;

            var stack = arena.units.getUnitStackById(action.casterUnitId);
            if (stack != null)
            {
                casterId = stack.unitStackBase.unitBase.creatureId;
                casterUnitStatistics = new UnitStatisticsData(casterId);
            }

            stack = arena.units.getUnitStackById(action.targetUnitId);
            if (stack != null)
            {
                targetId = stack.unitStackBase.unitBase.creatureId;
                targetUnitStatistics = new UnitStatisticsData(targetId);
            }
        }

        /// <summary>
        /// Resolves the ability, caster and target the same way as the moved-attack constructor.
        /// </summary>
        public BattleActionData(ActionNotmovedAttack action)
        {
            var ability = RPG.AbilityBase.getAbilityById(action.abilityId);
            if (ability != null)
                abilityId = ability.name;

            var arena = GameCore.getSession().arena;
            if (arena == null)
                return;

            var stack = arena.units.getUnitStackById(action.casterUnitId);
            if (stack != null)
            {
                casterId = stack.unitStackBase.unitBase.creatureId;
                casterUnitStatistics = new UnitStatisticsData(casterId);
            }

            stack = arena.units.getUnitStackById(action.targetUnitId);
            if (stack != null)
            {
                targetId = stack.unitStackBase.unitBase.creatureId;
                targetUnitStatistics = new UnitStatisticsData(targetId);
            }
        }

        /// <summary>
        /// Looks up the scroll among the hot spells of the player who owns the unit whose turn it
        /// is. spellId becomes the spell's ability name, or the scroll id as text when no match is
        /// found. The caster is the local player's client id with no unit statistics, so
        /// ToDictionary reports caster_id as that number.
        /// </summary>
        public BattleActionData(ActionUseSpell action)
        {
            var roundSystem = GameCore.getSession().arena.bl.roundSystem;
            var stack = roundSystem.currMover.stack;
            var owner = stack.armyOwnerPlayer;
            var spellData = owner.hotSpells.hotSpells.Find(sd => sd.scrollId == action.scrollId);
            if (spellData != null)
            {
                var ability = spellData.ability.id;
                var abilityName = spellData.ability.name;
                spellId = abilityName;
            }
            else
            {
                spellId = action.scrollId.ToString();
            }

            var session = GameCore.getSession();
            if (session != null && session.playerData != null)
                casterId = (uint)session.playerData.description.clientId;

            var arena = GameCore.getSession().arena;
            if (arena == null)
                return;

            var targetStack = arena.units.getUnitStackById(action.targetUnitId);
            if (targetStack != null)
            {
                targetId = targetStack.unitStackBase.unitBase.creatureId;
                targetUnitStatistics = new UnitStatisticsData(targetId);
            }
        }

        /// <summary>
        /// Finds the friend spell by hero id in the current mover's owner's list and falls back to
        /// the literal "friend spell". Caster and target are resolved as in the hot-spell
        /// constructor.
        /// </summary>
        public BattleActionData(ActionUseFriendSpell action)
        {
            var roundSystem = GameCore.getSession().arena.bl.roundSystem;
            var stack = roundSystem.currMover.stack;
            var owner = stack.armyOwnerPlayer;
            var spellData = owner.friendSpells.spellsList.Find(sd => sd.heroId == action.heroId);
            if (spellData != null)
            {
                var ability = spellData.abilityId;
                var abilityName = spellData.spellInstance.name;
                spellId = abilityName;
            }
            else
            {
                spellId = "friend spell";
            }

            var session = GameCore.getSession();
            if (session != null && session.playerData != null)
                casterId = (uint)session.playerData.description.clientId;

            var arena = GameCore.getSession().arena;
            if (arena == null)
                return;

            var targetStack = arena.units.getUnitStackById(action.targetUnitId);
            if (targetStack != null)
            {
                targetId = targetStack.unitStackBase.unitBase.creatureId;
                targetUnitStatistics = new UnitStatisticsData(targetId);
            }
        }

        /// <summary>
        /// isUnit decides whether the id is resolved to a creature description or reported later as
        /// a bare number.
        /// </summary>
        public BattleActionData(uint actionCasterId, string actionName, bool isUnit)
        {
            casterId = actionCasterId;
            if (isUnit)
                casterUnitStatistics = new UnitStatisticsData(actionCasterId);

            abilityId = actionName;
        }

        /// <summary>
        /// Emits only fields that carry data. A caster or target is named by its icon when unit
        /// statistics exist, otherwise by the raw id when that is neither 0 nor uint.MaxValue.
        /// Damage and healing appear only when positive.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            var dictionary = new Dictionary<string, object>();
            if (casterUnitStatistics != null)
                dictionary["caster_id"] = casterUnitStatistics.StatisticName;
            else if (casterId > 0 && casterId != uint.MaxValue)
                dictionary["caster_id"] = casterId;

            if (targetUnitStatistics != null)
                dictionary["target_id"] = targetUnitStatistics.StatisticName;
            else if (targetId > 0 && targetId != uint.MaxValue)
                dictionary["target_id"] = targetId;

            if (!string.IsNullOrEmpty(abilityId))
                dictionary["used_ablity_id"] = abilityId;

            if (!string.IsNullOrEmpty(spellId))
                dictionary["used_spell_id"] = spellId;

            if (damageAmount > 0)
                dictionary["damage_dealt"] = damageAmount;

            if (healingAmount > 0)
                dictionary["heal_dealt"] = healingAmount;

            if (!string.IsNullOrEmpty(statusApplied))
                dictionary["status_applied"] = statusApplied;

            // Each trophy adds a numbered id/quantity pair. A trophy whose item has no defaults or
            // a null statName is reported as "unknown".
            if (trophiesDropped != null)
            {
                var dropedItems = trophiesDropped;
                var session = GameCore.getSession();
                for (var i = 0; i < dropedItems.Count; i++)
                {
                    dictionary[$"trophies_dropped_id{i}"] =
                        session.itemsCollection.getItemDefaults(trophiesDropped[i].id)?.statName ?? "unknown";
                    dictionary[$"trophies_dropped_qtN{i}"] = trophiesDropped[i].count;
                }
            }

            return dictionary;
        }
    }

    //кон боя
    public class BattleEndEventData
    {
        /// <summary>
        /// Every property reads this result on each access, so nothing is cached.
        /// </summary>
        readonly BattleResult battleResult;

        public BattleEndEventData(BattleResult battleResult)
        {
            this.battleResult = battleResult;
        }

        public BattleEndType BattleEndType => battleResult.heroBattleEndType;

        // длительность боя, миллисекунды
        public long Duration => (battleResult.endTime - battleResult.startTime) * 1000;

        // награда за победу, опыт
        public int ExpReward => battleResult.addExp;

        // награда за победу, золото
        public int GoldReward => battleResult.goldReward.getSumm();
        // награда за победу, рейтинг
        public int EloChange => battleResult.deltaEloRating;

        // награды за победу, предметы
        public List<InventoryItemDescription> ItemRewards => battleResult.addItems;

        // награды за победу, существа
        public List<ArmyStoreDescription> CreatureRewards
        {
            // Builds a new list on each read, with the stolen creature first and then any extra
            // reward armies in their order.
            get
            {
                var creatures = new List<ArmyStoreDescription>();

                // полонённое существо
                var stolenCreature = battleResult.stolenCreature;
                if (stolenCreature != null)
                {
                    var stolenCreatureDescription = new ArmyStoreDescription(stolenCreature.creatureId, stolenCreature.count);
                    creatures.Add(stolenCreatureDescription);
                }

                // дополнительные существа, полученные на карте
                if (battleResult != null && battleResult.rewardArmyes != null)
                    foreach (var description in battleResult.rewardArmyes)
                        creatures.Add(description);

                return creatures;
            }
        }

        //кон боя
        public Dictionary<string, object> ToBattleCompleteDictionary()
        {
            // Reports the end type by its enum name, plus the duration: start 20 and end 95 give
            // completion_time_ms 75000.
            return new Dictionary<string, object>()
            {
                {"result", BattleEndType.ToString()},
                {"completion_time_ms", Duration}
            };
        }

        //победа по бою
        public Dictionary<string, object> ToBattleVictoryDictionary()
        {
            // Adds the three fixed rewards, then numbered item and creature reward pairs.
            var dictionary = new Dictionary<string, object>();
            dictionary["exp_reward"] = ExpReward;
            dictionary["gold_reward"] = GoldReward;
            dictionary["rating_reward"] = EloChange;

            // Item rewards are reported by raw itemId, with no name lookup.
            var items = ItemRewards;
            if (items != null)
            {
                for (var i = 0; i < items.Count; i++)
                {
                    dictionary[$"item_reward_id{i}"] = items[i].itemId;
                    dictionary[$"item_reward_qt{i}"] = items[i].count;
                }
            }

            var creatures = CreatureRewards;
            if (creatures != null)
            {
                for (var i = 0; i < creatures.Count; i++)
                {
                    // Creatures are named by icon and fall back to the numeric creature id.
                    var unitDesc = DataStructs.ArmyUnit.getDescByCreatureId(creatures[i].creature_id);
                    if (unitDesc != null)
                        dictionary[$"creature_reward_id{i}"] = unitDesc.icon;
                    else
                        dictionary[$"creature_reward_id{i}"] = creatures[i].creature_id;

                    dictionary[$"creature_reward_qt{i}"] = creatures[i].count;
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Reports the same three reward values as a victory, without item or creature lists.
        /// </summary>
        public Dictionary<string, object> ToBattleDefeatDictionary()
        {
            return new Dictionary<string, object>()
            {
                {"exp_reward", ExpReward},
                {"gold_reward", GoldReward},
                {"rating_reward", EloChange},
            };
        }
    }

    //статистика юнита, в бою или вне
    public class UnitStatisticsData
    {
        /// <summary>
        /// Resolved once in the constructor; null when the creature id has no description.
        /// </summary>
        public readonly DataStructs.ArmyUnit UnitDesc;
        /// <summary>
        /// The only constructor always overwrites this uint.MaxValue initializer.
        /// </summary>
        public readonly uint CreatureId = uint.MaxValue;

        public UnitStatisticsData(uint creatureId)
        {
            CreatureId = creatureId;
            UnitDesc = DataStructs.ArmyUnit.getDescByCreatureId(CreatureId);
        }

        public string StatisticName
        {
            // For id 57 with no description this returns "57".
            get { return UnitDesc != null ? UnitDesc.icon : CreatureId.ToString(); }
        }

        public string Rarity
        {
            // Falls back to the name of Units.UnitTir.MAX_VAL when no description is found.
            get { return UnitDesc != null ? UnitDesc.tier.ToString() : Units.UnitTir.MAX_VAL.ToString(); }
        }
    }

    //получен новый юнит ->создан
    public class NewUnitTakenData : UnitStatisticsData
    {
        /// <summary>
        /// Adds a caller-supplied source string to the resolved creature.
        /// </summary>
        public NewUnitTakenData(uint creatureId, string source) : base(creatureId)
        {
            Source = source;
        }

        public string Source { get; set; }
    }

    //юнит поставлен в армию
    public class ArmySlotFilledData : UnitStatisticsData
    {
        /// <summary>
        /// Pairs the resolved creature with the army slot it was placed in.
        /// </summary>
        public ArmySlotFilledData(uint creatureId, uint slotId)
            : base(creatureId)
        {
            SlotId = slotId;
        }

        public uint SlotId { get; set; }
    }

    //повышение уровня юнита
    public class UnitPromotedData : UnitStatisticsData
    {
        public readonly int Success;
        public readonly int ToLevel;

        /// <summary>
        /// Resolves the upgraded creature, records the outcome as 1 for success or 0 for failure,
        /// and keeps the new upgrade level.
        /// </summary>
        public UnitPromotedData(UpgradeCreatureResult result) : base(result.creatureId)
        {
            Success = result.isOk ? 1 : 0;
            ToLevel = result.newUpgradeLevel;
        }
    }

    //эвол предмета - костыль - у нас нет по определению id предмета которым будем эволвить
    public class ItemEvolveData
    {
        private readonly uint _evolvedItemid;
        private readonly Loot.ItemDecl.EvolveDirection _evolveDiretion;
        private readonly Loot.EnergyItemDesc.EvolveSettingsContainer.EvolveSettings.EvolveCost _evolveCost;
        public ItemEvolveData(uint evolvedItemid, Loot.ItemDecl.EvolveDirection evolveDiretion, Loot.EnergyItemDesc.EvolveSettingsContainer.EvolveSettings.EvolveCost evolveCost)
        {
            _evolvedItemid = evolvedItemid;
            _evolveDiretion = evolveDiretion;
            _evolveCost = evolveCost;
        }

        /// <summary>
        /// ContentID is left out when the item id is uint.MaxValue. Up is written as "max", Down as
        /// "min", and any other direction as its enum name.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            var dict = new Dictionary<string, object>();
            if (_evolvedItemid != uint.MaxValue)
                dict["ContentID"] = _evolvedItemid;

            switch (_evolveDiretion)
            {
                case Loot.ItemDecl.EvolveDirection.Up:
                {
                    dict["direction"] = "max";
                    break;
                }
                case Loot.ItemDecl.EvolveDirection.Down:
                {
                    dict["direction"] = "min";
                    break;
                }
                default:
                    dict["direction"] = _evolveDiretion.ToString();
                    break;
            }

            // Gold and crystal costs appear only when positive. Item costs are numbered in the
            // order ItemsCost enumerates them, with each Key under evolve_cost_idN and each Value
            // under evolve_cost_qtN.
            if (_evolveCost != null)
            {
                if (_evolveCost.GoldCost > 0)
                    dict["evolve_cost_gold"] = _evolveCost.GoldCost;

                if (_evolveCost.CrystalCost > 0)
                    dict["evolve_cost_crys"] = _evolveCost.CrystalCost;

                if (_evolveCost.ItemsCost != null)
                {
                    var i = 0;
                    foreach (var itemCost in _evolveCost.ItemsCost)
                    {
                        dict[$"evolve_cost_idN{i}"] = itemCost.Key;
                        dict[$"evolve_cost_qtN{i}"] = itemCost.Value;
                        i++;
                    }
                }
            }

            return dict;
        }
    }
}
