// The battle area's part of a connected client: the armies that stand on the location's nodes (from the nodes' data:
// the army templates of "farm" and "fdun", the arenas of "fare"), sent at login, on each arrival at a node and after each
// battle; the dungeons whose battle asks for friends (OnSetDungeons at login) and the friends hired for them in the item
// mall; a battle the hero starts on a node's army or against a rival (the asynchronous PvP of the pool, or the siege of
// the rival's castle: Player.Siege.cs); the hero's PvP record (rating, rated wins and losses) in his description; and what
// a finished battle changes in the hero (experience, money, scrolls, army losses to the graveyard, the army's cooldown, a
// won dungeon's friends, a rated battle's stamina and rating) before the hero is back on the map.
using System;
using System.Collections.Generic;
using Battle1;
using BattleClientProtocol;
using Logic;
using Network.Core.BinSaver;
using Network.Core.RClasses;
using Protocol;
using SharedTypes;
using ZalsaRio.UnityClient;
using ZENRAVIA.Server.Battle;

namespace GameServer
{
    public partial class Player
    {
        private static uint _nextBattleId = 1;

        /// <summary>The battle the hero is in, or null.</summary>
        public BattleService battle { get; private set; }

        /// <summary>The result of the hero's last battle.</summary>
        public BattleResult lastBattle { get; private set; }

        /// <summary>
        /// The dungeons whose battle asks for friends (the node data's "friends" of its "fdun" entry), each with the friends
        /// the hero has for it (a friend bought in the item mall is int.MinValue, HeroDungeonInfo.addFriend).
        /// </summary>
        public readonly HeroDungeons dungeons = new HeroDungeons();

        // The armies again each time the hero arrives at a node: the client marks the subnodes of the node it stands on.
        partial void loginBattle()
        {
            BattleArena.ensureSession();
            client.onSetRatingsManagerData(hero.ratings);
            foreach (NodeArmy army in nodeArmies())
            {
                if (army.isDungeon && army.friends > 0 && army.template != null)
                {
                    dungeons.requests.Add(new HeroDungeonInfo
                    {
                        nodeId = army.node.uid, armyId = army.template.uid, limitCount = army.friends,
                        acceptedClients = new List<int>(), requestId = string.Empty,
                    });
                }
            }
            client.OnSetDungeons(dungeons);
            sendValorMedals();
            sendNodeArmies();
            nodeReached += node => sendNodeArmies();
        }

        partial void describeBattle(HeroDescription d)
        {
            d.hotSpells = new SharedTypes.HotSpells();
            d.hotSpells.scrolls.AddRange(hero.hotSpells);
            while (d.hotSpells.scrolls.Count < SharedTypes.HotSpells.DEFAULT_HOT_SPELLS)
                d.hotSpells.scrolls.Add(uint.MaxValue);
            d.hotSpellsRows = 1;
            d.hotSpellsSlots = SharedTypes.HotSpells.DEFAULT_HOT_SPELLS;
            d.pvpHeroInfo = pvpInfo(social.elo, hero.ratedWins, hero.ratedLosses);
        }

        /// <summary>
        /// A PvP record as the client reads it: PvpHeroInfo's setters are its own, so the record goes through the wire's
        /// encoding in its field order (rating, rated wins and losses, asynchronous wins and losses).
        /// </summary>
        public static PvpHeroInfo pvpInfo(double elo, uint wins, uint losses)
        {
            PvpRecord record = new PvpRecord { elo = elo, wins = wins, losses = losses };
            return StructDeserializer.fromArray<PvpHeroInfo>(null, StructSerializer.toArray(ref record));
        }

        private class PvpRecord : IDataStruct
        {
            public double elo;
            public uint wins, losses, asyncWins, asyncLosses;

            public void serialize(ISaver saver)
            {
                saver.Add(ref elo);
                saver.Add(ref wins);
                saver.Add(ref losses);
                saver.Add(ref asyncWins);
                saver.Add(ref asyncLosses);
            }
        }

        /// <summary>The armies on the hero's location, as the map's subnodes show them.</summary>
        public List<NodeArmy> nodeArmies()
        {
            List<NodeArmy> armies = new List<NodeArmy>();
            NodeContainer nodes = lobby.world.nodes(hero.locationId);
            if (nodes == null)
                return armies;
            foreach (NodeDescription node in nodes.Nodes.Values)
            {
                if (node.armyInfo != null)
                {
                    foreach (NodeArmyInfo info in node.armyInfo)
                    {
                        if (info.questId == 0)
                            armies.Add(new NodeArmy(node, info.armyId, info.index, false, info.stamina, info.cooldownPeriod));
                    }
                }
                if (node.dungeonArmyInfo != null)
                {
                    foreach (NodeDungeonArmyInfo info in node.dungeonArmyInfo)
                        armies.Add(new NodeArmy(node, info.armyId, info.index, true, info.stamina, 0) { friends = (int)info.friends });
                }
            }
            return armies;
        }

        public void sendNodeArmies()
        {
            List<NodeArmyDescription> normal = new List<NodeArmyDescription>(), dungeon = new List<NodeArmyDescription>();
            foreach (NodeArmy army in nodeArmies())
            {
                DateTime end;
                hero.armyCooldowns.TryGetValue(army.sessionId, out end);
                NodeArmyDescription description = army.describe(end);
                // The hero's quests that count this army (the map's quest guide looks for its marker by them).
                if (army.template != null)
                    description.army.quests = questsCounting(Logic.CCounter.getKilledArmyCounterName(army.template.uid));
                (army.isDungeon ? dungeon : normal).Add(description);
            }
            client.onSetNodeArmies(hero.nodeId, normal, dungeon);
        }

        /// <summary>
        /// The hero attacks a node's army (RAILocation message 6: the army's session id, 1 an army, 2 a dungeon): the hero
        /// must stand on its node with an army, the army must be off its cooldown and the hero must have its stamina.
        /// </summary>
        public void startNodeBattle(uint sessionId, bool isDungeon)
        {
            NodeArmy army = nodeArmies().Find(a => a.sessionId == sessionId && a.isDungeon == isDungeon);
            DateTime end;
            BattleStartErrorCodes error = BattleStartErrorCodes.NoError;
            if (army == null)
                error = BattleStartErrorCodes.CantFindArmyById;
            else if (battle != null)
                error = BattleStartErrorCodes.PlayerIsInBattle;
            else if (army.node.uid != hero.nodeId || (hero.armyCooldowns.TryGetValue(sessionId, out end) && end > DateTime.UtcNow))
                error = BattleStartErrorCodes.CantFindArmyById;
            else if (!hero.army.Exists(s => s.count > 0))
                error = BattleStartErrorCodes.CantStartBattleWithEmptyPlayerArmy;
            else if (hero.stamina < army.stamina)
                error = BattleStartErrorCodes.InternalServerError;
            else if (isDungeon && dungeon(army) != null && !dungeon(army).canStartBattle())
                error = BattleStartErrorCodes.CantFindArmyById;
            if (error != BattleStartErrorCodes.NoError)
            {
                ServerHost.Log("battle on army " + sessionId + " not started: " + error);
                client.onStartBattleFailed((int)error);
                return;
            }
            InitBattleData data = _battleData(BattleMode.Pve, army.arena);
            data.mobs.Add(new Mob
            {
                objectId = ObjectId.getObjectIdByMobUid(army.node.uid), side = SideType.DEFENDER, army = army.stacks(),
                armyTemplateId = army.template.uid, mobLevel = army.level,
            });
            _startBattle(data, army, null);
        }

        /// <summary>The friends' record of the dungeon's army, or null when its battle asks for none.</summary>
        public HeroDungeonInfo dungeon(NodeArmy army)
        {
            return dungeons.requests.Find(d => d.nodeId == army.node.uid && army.template != null && d.armyId == army.template.uid);
        }

        /// <summary>
        /// Friends for the dungeon of the army template on the hero's node, bought in the item mall (RAILocation
        /// getDungeonTradeContext: the trade of the BuyDungeonFriend feature item, count friends): once paid, the items are
        /// spent on the friends and the client hears of them as of a friend's accept (MESSAGE_TYPE_DUNGEON_ACCEPT).
        /// </summary>
        public string dungeonTrade(uint armyTemplate, int count)
        {
            HeroDungeonInfo info = dungeons.requests.Find(d => d.nodeId == hero.nodeId && d.armyId == armyTemplate);
            uint item = ArmyRules.instance.coefficients.getFeatureItem(FeatureBuyType.BuyDungeonFriend);
            if (info == null || count <= 0 || count > info.getNeededFriends())
                return string.Empty;
            return mall.openTrade(hero, item, count, () =>
            {
                for (int i = 0; i < count; i++)
                    Mall.take(hero, item);
                int bought = int.MinValue + count;
                info.addFriend(bought);
                storedEvent(EVENT_MESSAGE_TYPES.MESSAGE_TYPE_DUNGEON_ACCEPT, new HeroDungeonRequest
                {
                    nodeId = info.nodeId, armyId = info.armyId, limitCount = info.limitCount, acceptedClient = bought, needClientUpdate = true,
                });
            });
        }

        /// <summary>
        /// The pool pairs the hero with a rival (RAILocation.tryJoinPvPPool): an asynchronous battle against the copy of
        /// the rival whose level is nearest the hero's, fought by the server: a rated battle.
        /// </summary>
        public bool startRivalBattle()
        {
            Hero.Rival rival = nearestRival(null);
            if (rival == null || !startRivalBattle(rival, rival.army, null, null, new ClientAPvpInfo()))
                return false;
            battle.rated = true;
            return true;
        }

        /// <summary>The rival whose level is nearest the hero's, of those the condition takes (null: all); null when none.</summary>
        public Hero.Rival nearestRival(Predicate<Hero.Rival> cond)
        {
            Hero.Rival nearest = null;
            foreach (Hero.Rival r in hero.rivals)
            {
                if ((cond == null || cond(r)) && (nearest == null || Math.Abs((long)r.level - hero.level) < Math.Abs((long)nearest.level - hero.level)))
                    nearest = r;
            }
            return nearest;
        }

        /// <summary>
        /// An asynchronous battle against the copy of the rival, fought by the server: its stacks (the rival's army, or
        /// the garrison of his castle in a raid) on the arena's scene and grid (the location's first arena where none is
        /// named), with the APvP info that strengthens the defenders. The copy's id is the rival's with the fake player
        /// flag (Protocol.ObjectId.isFakePlayer).
        /// </summary>
        public bool startRivalBattle(Hero.Rival rival, List<Hero.Stack> stacks, string scene, string grid, ClientAPvpInfo info)
        {
            if (battle != null || !hero.army.Exists(s => s.count > 0))
                return false;
            InitBattleData data = _battleData(BattleMode.AsyncPvp, scene, grid);
            data.players.Add(new BattleClientProtocol.Player { objectId = rivalId(rival), side = SideType.DEFENDER, battleHeroDesc = rivalCopy(rival, stacks) });
            data.aPvpInfo = info;
            return _startBattle(data, null, rival);
        }

        /// <summary>The copy of the rival as a battle describes him: his stacks as its active army.</summary>
        public static BattleHeroDescription rivalCopy(Hero.Rival rival, List<Hero.Stack> stacks)
        {
            BattleHeroDescription copy = new BattleHeroDescription { name = rival.name, level = rival.level, clientId = rival.clientId, money = rival.money };
            copy.heroId = rivalId(rival).value;
            copy.pvpHeroInfo = pvpInfo(rival.elo, 0, 0);
            for (int i = 0; i < stacks.Count && i < copy.activeArmyDescription.stacks.Count; i++)
                copy.activeArmyDescription.stacks[i] = new StackDescription(stacks[i].creature, stacks[i].count);
            return copy;
        }

        public static ObjectId rivalId(Hero.Rival rival)
        {
            return new ObjectId((1UL << 33) | (uint)rival.clientId);
        }

        // The arena the node's data names.
        private InitBattleData _battleData(BattleMode mode, NodeArenaInfo arena)
        {
            return _battleData(mode, arena != null ? arena.name : null, arena != null ? arena.grid : null);
        }

        // The arena's scene and grid (the location's first arena where none is named), the hero as the aggressor.
        private InitBattleData _battleData(BattleMode mode, string scene, string grid)
        {
            InitBattleData data = new InitBattleData();
            data.battleId = _nextBattleId++;
            data.battleMode = mode;
            data.arenaSceneName = !string.IsNullOrEmpty(scene) ? scene : "city";
            data.arenaGridName = !string.IsNullOrEmpty(grid) ? grid : "test_arena";
            data.players.Add(new BattleClientProtocol.Player { objectId = playerId, side = SideType.AGGRESSOR, battleHeroDesc = new BattleHeroDescription(describe()) });
            return data;
        }

        private bool _startBattle(InitBattleData data, NodeArmy army, Hero.Rival rival)
        {
            BattleService service = BattleService.create(this, data, army, rival);
            if (service == null)
            {
                client.onStartBattleFailed((int)BattleStartErrorCodes.CantInitBattleArenaOnServerSide);
                return false;
            }
            battle = service;
            ServerHost.Log("battle " + data.battleId + " (" + data.battleMode + ") on " + data.arenaSceneName + "/" + data.arenaGridName);
            client.onStartBattle((RBattleInstance)lobby.ptr(service), rival != null);
            return true;
        }

        /// <summary>
        /// What the battle's result changes in the hero: the gold, the scrolls used, the stacks lost (to the graveyard),
        /// the experience (and the levels it passes: the map area's gainExperience); a beaten army rests for its cooldown, a
        /// beaten rival loses the gold taken from him; a rated battle moves the hero's rating (the rival's by as much the
        /// other way) and counts as his rated win or loss. The client gets onFinishBattle, the hero
        /// and the armies again, and enters the location.
        /// </summary>
        public void onBattleFinished(BattleService finished)
        {
            BattleResult result = finished.result;
            battle = null;
            lastBattle = result;
            hero.money = Math.Max(0, hero.money + result.goldReward.getSumm());
            hero.stamina = Math.Max(0, hero.stamina - result.staminaForBattle);
            foreach (BattleResult.BattleScrollUsageInfo usage in result.battleScrollsUsageInfo)
            {
                foreach (SpellbookDescription.ScrollUsageInfo used in usage.scrollsUsageInfo)
                {
                    Hero.Item scroll = hero.scrolls.Find(s => s.item == used.scrollItemId);
                    if (scroll != null)
                        scroll.count = (uint)Math.Max(0, (int)scroll.count - (int)used.timesUsed);
                }
                hero.scrolls.RemoveAll(s => s.count == 0);
            }
            BattleResult.ArmyState losses;
            if (result.getArmyState(playerId, out losses))
            {
                foreach (BattleResult.ArmyState.CreatureDesc creature in losses.creatures)
                {
                    uint dead = creature.deadCountForServer;
                    foreach (Hero.Stack stack in hero.army)
                    {
                        if (stack.creature != creature.creatureId || dead == 0)
                            continue;
                        uint lost = Math.Min(dead, stack.count);
                        stack.count -= lost;
                        dead -= lost;
                        Hero.Stack grave = hero.graveyard.Find(g => g.creature == stack.creature);
                        if (grave == null)
                            hero.graveyard.Add(grave = new Hero.Stack { creature = stack.creature });
                        grave.count += lost;
                    }
                }
                hero.army.RemoveAll(s => s.count == 0);
            }
            if (finished.army != null && result.battleEndType == BattleEndType.WinHero && finished.army.cooldownPeriod > 0)
                hero.armyCooldowns[finished.army.sessionId] = DateTime.UtcNow.AddSeconds(finished.army.cooldownPeriod);
            // The gold a won asynchronous battle takes is the rival's loss.
            if (finished.rival != null)
                finished.rival.money = Math.Max(0, finished.rival.money - result.goldReward.stolenGold);
            if (finished.rated)
            {
                social.elo += result.deltaEloRating;
                finished.rival.elo -= result.deltaEloRating;
                if (result.battleEndType == BattleEndType.WinHero)
                    hero.ratedWins++;
                else
                    hero.ratedLosses++;
            }
            // A beaten army counts for the quests that ask for it.
            if (finished.army != null && finished.army.template != null && result.battleEndType == BattleEndType.WinHero)
                countQuests(Logic.CCounter.getKilledArmyCounterName(finished.army.template.uid), 1);
            // A won dungeon has had its friends: the next battle there asks for them again.
            HeroDungeonInfo done = finished.army != null && finished.army.isDungeon ? dungeon(finished.army) : null;
            if (done != null && result.battleEndType == BattleEndType.WinHero)
            {
                done.acceptedClients.Clear();
                storedEvent(EVENT_MESSAGE_TYPES.MESSAGE_TYPE_DUNGEON_COMPLETE, done.getSimpleInfo());
            }
            client.onFinishBattle(result);
            if (finished.army != null && result.battleEndType == BattleEndType.WinHero)
                valorWin(finished.army);
            gainExperience(result.addExp);
            sendNodeArmies();
            client.enterToLocation((AI.RAILocation)lobby.ptr(location), hero.locationId);
            location.sendPlayerNode();
        }
    }

    /// <summary>
    /// An army on a node of the location (the node's "farm" or "fdun" entry): its template of data/armies, the arena it is
    /// fought on, and the stacks the template makes. Its session id is its node and slot, so it is the same at every
    /// login: node &lt;&lt; 8, the dungeon flag 0x80, the subnode index.
    /// </summary>
    public class NodeArmy
    {
        private static CArmiesContainer _templates;

        public readonly NodeDescription node;
        public readonly ArmyTemplate template;
        public readonly int index;
        public readonly bool isDungeon;
        public readonly int stamina;
        public readonly int cooldownPeriod;

        /// <summary>The friends a dungeon's battle asks for (its data's "friends").</summary>
        public int friends;

        public NodeArmy(NodeDescription node, uint templateId, int index, bool isDungeon, int stamina, int cooldownPeriod)
        {
            if (_templates == null)
            {
                _templates = new CArmiesContainer();
                _templates.Deserialize(ResourceLoader.loadData("armies", null, false, false));
            }
            this.node = node;
            template = _templates.getArmy(templateId);
            this.index = index;
            this.isDungeon = isDungeon;
            this.stamina = stamina;
            this.cooldownPeriod = cooldownPeriod;
        }

        public uint sessionId
        {
            get { return (node.uid << 8) | (isDungeon ? 0x80u : 0u) | (uint)index; }
        }

        public NodeArenaInfo arena
        {
            get { return node.arenaInfo != null && node.arenaInfo.Count > 0 ? node.arenaInfo[0] : null; }
        }

        /// <summary>
        /// The template's stacks: its count of stacks, its items in turn, the template's leadership shared out by the
        /// items' weights, a stack's units as many as its share pays for (the unit's leadership cost, at least one).
        /// </summary>
        public List<StackDescription> stacks()
        {
            List<StackDescription> list = new List<StackDescription>();
            if (template == null || template.units.Count == 0)
                return list;
            uint weights = 0;
            foreach (ArmyItemDesc item in template.units)
                weights += item.weight;
            int count = (int)Math.Max(1, template.count);
            for (int i = 0; i < count && i < ArmyDescription.MAX_ARMY_SIZE; i++)
            {
                ArmyItemDesc item = template.units[i % template.units.Count];
                int sameItem = (count - 1 - i % template.units.Count) / template.units.Count + 1;
                DataStructs.ArmyUnit unit = DataStructs.ArmyUnit.getDescByCreatureId(item.uid);
                uint cost = unit != null && unit.leaderShipCost > 0 ? unit.leaderShipCost : 1;
                uint units = (uint)Math.Max(1, template.leadership * item.weight / Math.Max(1, weights) / sameItem / cost);
                list.Add(new StackDescription(item.uid, units));
            }
            return list;
        }

        public uint level
        {
            get
            {
                ArmyDescription army = new ArmyDescription();
                List<StackDescription> list = stacks();
                for (int i = 0; i < list.Count; i++)
                    army.stacks[i] = list[i];
                return (uint)Helper.getArmyLevel(army);
            }
        }

        public NodeArmyDescription describe(DateTime cooldownEnd)
        {
            ArmyDescription army = new ArmyDescription();
            army.armyId = template != null ? template.uid : uint.MaxValue;
            army.armySessionId = sessionId;
            List<StackDescription> list = stacks();
            for (int i = 0; i < list.Count; i++)
                army.stacks[i] = list[i];
            long cooldown = cooldownEnd > DateTime.UtcNow ? cooldownEnd.ToBinary() : DateTime.MinValue.ToBinary();
            return new NodeArmyDescription(node.uid, army, cooldown, cooldownPeriod, stamina);
        }
    }
}
