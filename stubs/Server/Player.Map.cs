// The map area's part of a connected client: the hero's moves along the location's graph (the server's rules: one move
// at a time, a node of the graph, a way through the nodes open to the hero, the stamina the way costs), the locks of the
// nodes (a node whose activity names a key item opens to the key's holder; the client hears of a lock when the hero
// heads that way and of its end when it ends), the node shops (their goods from the location's data, bought with game
// money), the actors' states and their talks (a quest offered, taken, handed in for its rewards), the quests' counters,
// the experience and the levels it passes, and the daily reward on the day's first login.
using System;
using System.Collections.Generic;
using AI;
using Logic;
using Loot;
using Protocol;
using SharedTypes;

namespace GameServer
{
    public partial class Player
    {
        /// <summary>An actor's talk the client shows (onShowChat): its id, the quest it is about and how.</summary>
        private class Talk
        {
            public int id;
            public uint quest;
            public Gui.ActorDialogForm.ChatFormState state;
        }

        /// <summary>The answer of a talk that takes the quest offered or hands in the quest done.</summary>
        public const uint AnswerApply = 1;
        private const string KingRewardFile = "king_reward.xml";

        private Talk _talk;
        private int _lastTalk;
        private readonly HashSet<uint> _lockedNodes = new HashSet<uint>();
        private readonly Dictionary<string, eSpecificLogicState> _actorStatesSent = new Dictionary<string, eSpecificLogicState>();

        /// <summary>Raised when the hero arrives at a node of his location (the node's id).</summary>
        public event Action<uint> nodeReached;

        private World world
        {
            get { return _lobby.world; }
        }

        private static BaseCoefficients coefficients
        {
            get { return ArmyRules.instance.coefficients; }
        }

        partial void describeMap(HeroDescription d)
        {
            d.kingRewardLevel = hero.dailyRewardLevel;
        }

        partial void loginMap()
        {
            _lockedNodes.Clear();
            _actorStatesSent.Clear();
            client.onSetNodeShoplInfo(nodeShops());
            sendActorStates();
            _sendEvents();
            _dailyReward();
        }

        /// <summary>The hero's quests, as the client keeps them (onInitQuestData).</summary>
        public QuestsInitData questsInit()
        {
            QuestsInitData data = new QuestsInitData();
            data.questsActive.AddRange(hero.quests);
            data.questsHistory.AddRange(hero.questsDone);
            return data;
        }

        #region moves

        /// <summary>
        /// The hero asks to walk to a node of his location (RAILocation.tryToMoveToVertex): refused with the reason
        /// (moveOnGraphError) when he is on his way already, the node is not one of the graph's named nodes, no way leads
        /// there through the nodes open to him or he has too little stamina for it; else he pays the way's stamina and
        /// walks it (moveObjectOnGraph), and arrives when its time has passed (setPlayerNodeId).
        /// </summary>
        public void moveTo(uint dest)
        {
            WorldGraph graph = world.graph(hero.locationId);
            NodeDescription node = world.node(hero.locationId, dest);
            WorldGraph.MultiLink path = null;
            long need = 0;
            ClientMoveOnGraphRequestError error = (ClientMoveOnGraphRequestError)(-1);
            if (hero.movingTo != uint.MaxValue)
                error = ClientMoveOnGraphRequestError.ObjectIsOnMove;
            else if (graph == null || graph.getVertex(hero.nodeId) == null)
                error = ClientMoveOnGraphRequestError.SourceVertexIsNotDefined;
            else if (graph.getVertex(dest) == null)
                error = ClientMoveOnGraphRequestError.VertexIndexIsOutOfRange;
            else if (dest == hero.nodeId || node == null || !node.isNamed)
                error = ClientMoveOnGraphRequestError.DestVertexIsNotValid;
            else if ((path = world.path(hero.locationId, hero.nodeId, dest, id => nodeLock(id) == 0)) == null)
                error = ClientMoveOnGraphRequestError.PathIsNotPassable;
            else if (hero.stamina < (need = staminaNeed(path)))
                error = ClientMoveOnGraphRequestError.NotEnoughStamina;
            if ((int)error >= 0)
            {
                ServerHost.Log("move of " + hero.name + " from node " + hero.nodeId + " to " + dest + " refused: " + error);
                reportLocks();
                client.moveOnGraphError((int)error);
                return;
            }

            double time = path.moveTime / world.speed(hero.locationId);
            uint from = hero.nodeId;
            hero.stamina -= need;
            hero.movingTo = dest;
            ServerHost.Log("move of " + hero.name + " from node " + from + " to " + dest + ": " + time.ToString("0.00") + " s, stamina " + need + ", left " + hero.stamina);
            client.moveObjectOnGraph(from, dest, 0, time, need, hero.stamina, false, true);
            heroChanged();
            _lobby.after(time, () => _arrive(dest));
        }

        private void _arrive(uint dest)
        {
            hero.nodeId = dest;
            hero.movingTo = uint.MaxValue;
            if (!new List<Player>(_lobby.players).Contains(this))
                return;
            ServerHost.Log("hero " + hero.name + " arrived at node " + dest);
            client.setPlayerNodeId(dest, false);
            if (nodeReached != null)
                nodeReached(dest);
        }

        /// <summary>The stamina a way costs: one point, and one more for each secondsOfMovePerStaminaPoint of its time.</summary>
        public long staminaNeed(WorldGraph.MultiLink path)
        {
            double time = path.moveTime / world.speed(hero.locationId);
            return (long)Math.Max(1d, 1d + time / coefficients.secondsOfMovePerStaminaPoint);
        }

        /// <summary>The lock of a node of the hero's location for him (NodeActivityFlags), 0 when he may pass.</summary>
        public uint nodeLock(uint nodeId)
        {
            NodeDescription node = world.node(hero.locationId, nodeId);
            if (node != null && node.activityInfo.unlockItemId != 0 && hero.itemCount(node.activityInfo.unlockItemId) == 0)
                return NodeActivityFlags.LOCK_BY_CONDITION;
            return 0;
        }

        /// <summary>Tells the client of the locks of the location's nodes that changed since it last heard.</summary>
        public void reportLocks()
        {
            List<EntityFlags> locked = new List<EntityFlags>();
            List<uint> open = new List<uint>();
            foreach (NodeDescription node in world.nodes(hero.locationId).Nodes.Values)
            {
                uint globalId = PlayerPersistentData.getGlobalNodeId((uint)hero.locationId, node.uid);
                uint flags = nodeLock(node.uid);
                if (flags != 0 && _lockedNodes.Add(globalId))
                {
                    EntityFlags entry = new EntityFlags { uid = globalId };
                    entry.flags.Set(flags);
                    locked.Add(entry);
                }
                else if (flags == 0 && _lockedNodes.Remove(globalId))
                    open.Add(globalId);
            }
            if (locked.Count > 0 || open.Count > 0)
                client.setHeroNodesActivity(locked, open);
        }

        #endregion

        #region node shops

        /// <summary>The node shops of the hero's location: each shop node's goods at the item's price in game money.</summary>
        public LocationNodesShopInfo nodeShops()
        {
            LocationNodesShopInfo info = new LocationNodesShopInfo { locationId = hero.locationId };
            foreach (NodeDescription node in world.nodes(hero.locationId).Nodes.Values)
            {
                if (node.shopInfo == null || node.shopInfo.Count == 0)
                    continue;
                NodeShopInfo shop = new NodeShopInfo { globalNodeId = PlayerPersistentData.getGlobalNodeId((uint)hero.locationId, node.uid) };
                foreach (ShopInfo goods in node.shopInfo)
                {
                    ItemDesc item = Mall.item(uint.Parse(goods.item));
                    if (item == null)
                        continue;
                    NodeShopItemDescription lot = new NodeShopItemDescription { itemId = item.uid, actualCount = (ulong)goods.count, isInfinite = goods.isInfinite };
                    lot.actualPrice.moneyPrice = (ulong)item.itemPrice;
                    lot.actualPrice.isGold = item.isGold;
                    shop.items.Add(lot);
                }
                info.nodesShop.Add(shop);
            }
            return info;
        }

        /// <summary>
        /// BUY_ITEM_IN_NODE_SHOP ("globalNodeId;itemId;lot" and the count): the hero, standing on the shop's node, pays
        /// the goods' price in game money; a creature joins his army (or his reserve), any other item his inventory.
        /// </summary>
        public Mall.Result buyInNodeShop(string strData, int count)
        {
            string[] parts = (strData ?? string.Empty).Split(';');
            uint globalNodeId, itemId;
            if (parts.Length < 2 || !uint.TryParse(parts[0], out globalNodeId) || !uint.TryParse(parts[1], out itemId) || count < 1)
                return _bought(Mall.Result.NoTrade, strData, count, null);
            if (PlayerPersistentData.getLocationId(globalNodeId) != hero.locationId || PlayerPersistentData.getNodeId(globalNodeId) != hero.nodeId
                || hero.movingTo != uint.MaxValue)
                return _bought(Mall.Result.NoTrade, strData, count, null);
            NodeShopInfo shop = nodeShops().nodesShop.Find(s => s.globalNodeId == globalNodeId);
            NodeShopItemDescription lot = shop != null ? shop.items.Find(i => i.itemId == itemId) : null;
            if (lot == null || lot.actualPrice.isGold || (!lot.isInfinite && lot.actualCount < (ulong)count))
                return _bought(Mall.Result.NoLot, strData, count, null);
            long total = (long)lot.actualPrice.moneyPrice * count;
            if (hero.money < total)
                return _bought(Mall.Result.NotEnoughMoney, strData, count, null);

            hero.money -= total;
            ItemDesc item = Mall.item(itemId);
            uint creature = item.category == ItemDecl.ItemCategories.Creature && item.itemContents != null && item.itemContents.Count == 1
                ? item.itemContents[0].uid : uint.MaxValue;
            if (creature != uint.MaxValue)
                _addUnits(creature, (uint)count);
            else
                Mall.give(hero, itemId, (uint)count);
            heroChanged();
            TryPurchaseItem purchase = new TryPurchaseItem
            {
                itemId = itemId, moneyType = MoneyType.Money, count = (uint)count, context = string.Empty, lotID = string.Empty,
                visiblePrice = (uint)total, featurePrices = new List<FeatureTablePriceItem>(), featureKey = int.MinValue,
            };
            storedEvent(EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PURCHASE_FOR_VIRTUAL_MONEY, purchase);
            countQuests(CCounter.getItemPrefixName() + "_" + itemId, count);
            // Creatures hired in a node shop count toward the tutorial event CreatureBuy (param_13_0_2).
            if (creature != uint.MaxValue)
                countQuests(CCounter.getParam(ePlayerParamType.Events) + "_" + (int)eEventsParam.Tutorial + "_" + (int)eEventsTutorialParam.CreatureBuy, count);
            reportLocks();
            return _bought(Mall.Result.Bought, strData, count, purchase);
        }

        private Mall.Result _bought(Mall.Result result, string strData, int count, TryPurchaseItem purchase)
        {
            ServerHost.Log("node shop: " + strData + " x " + count + ": " + result + ", money " + hero.money);
            client.onPurchaseResult(new TradeSessionResultData { tradeSessionResult = (int)result, lotId = string.Empty });
            return result;
        }

        /// <summary>Units join the army's stack of their creature, else its first free place, else the reserve.</summary>
        private void _addUnits(uint creature, uint count)
        {
            Hero.Stack stack = hero.army.Find(s => s.creature == creature)
                ?? hero.army.Find(s => s.creature == uint.MaxValue || s.count == 0);
            if (stack == null && hero.army.Count < ArmyDescription.MAX_ARMY_SIZE)
                hero.army.Add(stack = new Hero.Stack { creature = creature });
            if (stack == null)
            {
                stack = hero.store.Find(s => s.creature == creature);
                if (stack == null)
                    hero.store.Add(stack = new Hero.Stack { creature = creature });
            }
            if (stack.creature != creature)
            {
                stack.creature = creature;
                stack.count = 0;
            }
            stack.count += count;
        }

        #endregion

        #region actors and quests

        /// <summary>The state of each actor of the location's nodes for the hero (setSpecificStates).</summary>
        public List<ActorLogicState> actorStates()
        {
            List<ActorLogicState> states = new List<ActorLogicState>();
            string location = world.locationName(hero.locationId);
            foreach (NodeDescription node in world.nodes(hero.locationId).Nodes.Values)
            {
                if (!node.isNamed || node.actors == null)
                    continue;
                foreach (uint actor in node.actors)
                {
                    uint actorId = CActor.getUid(actor);
                    states.Add(new ActorLogicState { actorUid = actorId, embrioName = location + "." + node.tag, state = actorState(actorId) });
                }
            }
            return states;
        }

        /// <summary>Tells the client of the actors whose state changed since it last heard (setSpecificStates).</summary>
        public void sendActorStates()
        {
            List<ActorLogicState> changed = actorStates().FindAll(a =>
            {
                eSpecificLogicState sent;
                return !_actorStatesSent.TryGetValue(a.embrioName + "/" + a.actorUid, out sent) || sent != a.state;
            });
            changed.ForEach(a => _actorStatesSent[a.embrioName + "/" + a.actorUid] = a.state);
            if (changed.Count > 0)
                client.setSpecificStates(changed);
        }

        /// <summary>A quest done and not handed in first, then a quest on offer, then a quest under way.</summary>
        public eSpecificLogicState actorState(uint actorId)
        {
            if (hero.quests.Exists(q => world.quests.Find(q.UID).ActorUID == actorId && isDone(q)))
                return eSpecificLogicState.MobQuestCurrent;
            CQuest offer = questOffered(actorId);
            if (offer != null)
            {
                long delta = (long)offer.Difficulty - hero.level;
                return delta > coefficients.questsParams.questLevelDelta ? eSpecificLogicState.MobQuestOfferingHard
                    : delta < -(long)coefficients.questsParams.questLevelDelta ? eSpecificLogicState.MobQuestOfferingEasy
                    : eSpecificLogicState.MobQuestOffering;
            }
            if (hero.quests.Exists(q => world.quests.Find(q.UID).ActorUID == actorId))
                return eSpecificLogicState.MobQuestCurrentPassive;
            return eSpecificLogicState.Normal;
        }

        /// <summary>The actor's first quest (by id) the hero neither holds nor has done, or null.</summary>
        public CQuest questOffered(uint actorId)
        {
            CQuest offer = null;
            foreach (CQuest quest in world.quests)
            {
                if (quest.ActorUID == actorId && !hero.quests.Exists(q => q.UID == quest.UID) && !hero.questsDone.Exists(q => q.UID == quest.UID)
                    && (offer == null || quest.UID < offer.UID))
                    offer = quest;
            }
            return offer;
        }

        public static bool isDone(ActiveQuestDescription quest)
        {
            return quest.counters.TrueForAll(c => c.value >= c.checkValue);
        }

        /// <summary>
        /// talkToActor (the node's mob id and the actor): the hero, standing on the actor's node, hears him: the quest
        /// done to hand in, else the quest on offer, else a word on the quest under way or a greeting (onShowChat).
        /// </summary>
        public void talkToActor(long nodeMob, string actor)
        {
            uint actorId;
            NodeDescription node = world.node(hero.locationId, hero.nodeId);
            if (!uint.TryParse(actor, out actorId) || hero.movingTo != uint.MaxValue || node == null || node.actors == null
                || (ulong)nodeMob != ObjectId.getObjectIdByMobUid(hero.nodeId).value || !node.actors.Exists(a => CActor.getUid(a) == actorId))
            {
                ServerHost.Log("talk to actor " + actor + " refused: the hero is not on his node");
                return;
            }
            ChatDataDescription chat = new ChatDataDescription { actorUid = actorId, header = string.Empty, voice = string.Empty, close = "0" };
            _talk = new Talk { id = ++_lastTalk };
            ActiveQuestDescription done = hero.quests.Find(q => world.quests.Find(q.UID).ActorUID == actorId && isDone(q));
            CQuest offer = questOffered(actorId);
            ActiveQuestDescription held = hero.quests.Find(q => world.quests.Find(q.UID).ActorUID == actorId);
            if (done != null || offer != null)
            {
                _talk.quest = done != null ? done.UID : offer.UID;
                _talk.state = done != null ? Gui.ActorDialogForm.ChatFormState.QuestEnd : Gui.ActorDialogForm.ChatFormState.QuestBegin;
                Gui.ActorDialogForm.AnswerState answer = done != null ? Gui.ActorDialogForm.AnswerState.EndQuest : Gui.ActorDialogForm.AnswerState.BeginQuest;
                chat.answers.Add(new ChatAnswerDataDescription { chatId = (uint)_talk.id, answerId = AnswerApply, answerLabel = world.quests.Find(_talk.quest).NameLabel, answerState = (int)answer });
            }
            else
            {
                _talk.state = Gui.ActorDialogForm.ChatFormState.ChatMode;
                chat.header = held != null ? world.quests.Find(held.UID).TaskLabel : world.actors.getActor(actorId).descLabel;
                chat.answers.Add(new ChatAnswerDataDescription { chatId = (uint)_talk.id, answerId = 0, answerLabel = "CloseButton", answerState = (int)Gui.ActorDialogForm.AnswerState.Talk });
            }
            chat.questUid = _talk.quest;
            chat.questState = (int)_talk.state;
            ServerHost.Log("actor " + actorId + " talks to " + hero.name + ": " + _talk.state + (_talk.quest != 0 ? " quest " + _talk.quest : string.Empty));
            client.onShowChat(chat, _talk.id);
        }

        /// <summary>
        /// CHAT ("talk/answer[/reward]" and the talk's id; empty when the hero leaves the talk): the apply answer takes the
        /// quest offered or hands in the quest done.
        /// </summary>
        public void answerTalk(string answer, int talkId)
        {
            Talk talk = _talk;
            if (talk == null || talk.id != talkId)
                return;
            _talk = null;
            string[] parts = (answer ?? string.Empty).Split('/');
            uint answerId;
            if (parts.Length < 2 || !uint.TryParse(parts[1], out answerId) || answerId != AnswerApply)
            {
                ServerHost.Log("talk " + talkId + " left");
                return;
            }
            if (talk.state == Gui.ActorDialogForm.ChatFormState.QuestBegin)
                takeQuest(talk.quest);
            else if (talk.state == Gui.ActorDialogForm.ChatFormState.QuestEnd)
                handInQuest(talk.quest);
        }

        /// <summary>The hero takes the quest: its first stage under way, its counters at 0.</summary>
        public void takeQuest(uint questId)
        {
            CQuest quest = world.quests.Find(questId);
            ActiveQuestDescription desc = new ActiveQuestDescription
            {
                UID = questId, orderID = (uint)(hero.quests.Count + hero.questsDone.Count + 1), qState = (uint)eQuestState.QUEST_RUNNING,
                stages = new List<RemoteQuestStage>(), counters = new List<RemoteQuestCounter>(), logicVars = new List<LogicVar>(),
                nodeChipStates = new List<bool>(), startPlayerLevel = hero.level, isDaily = quest.isDaily,
            };
            foreach (CQuestStage stage in quest.StageList.Items)
                desc.stages.Add(new RemoteQuestStage { uid = stage.uid, state = (uint)(desc.stages.Count == 0 ? eQuestStageState.QSS_ENABLED : eQuestStageState.QSS_INVISIBLE) });
            if (quest.counters != null)
            {
                foreach (CCounter counter in quest.counters)
                    desc.counters.Add(new RemoteQuestCounter { name = counter.name, stageUID = counter.stageUID, checkValue = counter.checkValue, isGlobal = counter.isGlobal });
            }
            hero.quests.Add(desc);
            ServerHost.Log(hero.name + " took quest " + questId);
            client.onAddNewQuest(desc);
            sendActorStates();
            // The armies it counts list it now.
            sendNodeArmies();
        }

        /// <summary>The hero's quests with a counter of that name still to fill (an army's description lists them).</summary>
        public List<uint> questsCounting(string counterName)
        {
            List<uint> quests = new List<uint>();
            foreach (ActiveQuestDescription quest in hero.quests)
            {
                if (quest.counters.Exists(c => c.name == counterName && c.value < c.checkValue))
                    quests.Add(quest.UID);
            }
            return quests;
        }

        /// <summary>Counts what the hero did toward the counters of that name of his quests (onUpdateQuestCounter).</summary>
        public void countQuests(string counterName, long count)
        {
            bool changed = false;
            foreach (ActiveQuestDescription quest in hero.quests)
            {
                foreach (RemoteQuestCounter counter in quest.counters)
                {
                    if (counter.name != counterName || counter.value >= counter.checkValue)
                        continue;
                    counter.value = Math.Min(counter.checkValue, counter.value + count);
                    changed = true;
                    client.onUpdateQuestCounter(new RemoteQuestsCounterDesc { questUID = quest.UID, counter = new RemoteQuestCounter(counter) });
                }
            }
            if (changed)
                sendActorStates();
        }

        /// <summary>
        /// The hero hands in the quest he has done: it goes to his quests done (onAddHistoryQuest) and he gets its
        /// rewards (game money and experience by the quest's level, QuestsParams).
        /// </summary>
        public void handInQuest(uint questId)
        {
            ActiveQuestDescription desc = hero.quests.Find(q => q.UID == questId);
            if (desc == null || !isDone(desc))
                return;
            CQuest quest = world.quests.Find(questId);
            hero.quests.Remove(desc);
            ArchiveQuest done = new ArchiveQuest
            {
                UID = questId, orderID = desc.orderID, endTime = (uint)serverUnixTime, qState = (uint)eQuestState.QUEST_SUCCEED,
                runCount = 1, playerLevel = hero.level, isDaily = desc.isDaily,
            };
            hero.questsDone.Add(done);
            client.onAddHistoryQuest(done);
            storedEvent(EVENT_MESSAGE_TYPES.MESSAGE_TYPE_QUEST_END, new QuestEndMessage(questId, (uint)eQuestState.QUEST_SUCCEED));
            long exp = 0;
            foreach (CReward reward in quest.Rewards)
            {
                long value = string.IsNullOrEmpty(reward.BaseParamName) ? reward.Value
                    : coefficients.questsParams.getRewardValue(quest.Difficulty, reward.BaseParamName, (uint)reward.Value, desc.startPlayerLevel);
                if (reward.Name == CCounter.getParam(ePlayerParamType.GameMoney))
                    hero.money += value;
                else if (reward.Name == CCounter.getParam(ePlayerParamType.Experience))
                    exp += value;
            }
            ServerHost.Log(hero.name + " handed in quest " + questId + ": money " + hero.money + ", experience +" + exp);
            gainExperience(exp);
            sendActorStates();
        }

        /// <summary>
        /// The hero's experience grows; each level of the experience table it passes raises his level (the game's
        /// ExperienceTable.reCalcExperience), his leadership and stamina by the table, and the client hears of it
        /// (MESSAGE_TYPE_HERO_LEVELUP).
        /// </summary>
        public void gainExperience(long exp)
        {
            int level = (int)hero.level;
            ulong total = hero.exp + (ulong)Math.Max(0, exp);
            world.experience.reCalcExperience(ref level, ref total);
            uint old = hero.level;
            hero.exp = (uint)total;
            if (level > old)
            {
                int leadership = (int)world.experience.getLeadershipByLvl(level) - (int)world.experience.getLeadershipByLvl((int)old);
                int stamina = (int)world.experience.getStaminaMaxByLvl(level) - (int)world.experience.getStaminaMaxByLvl((int)old);
                hero.level = (uint)level;
                hero.leadership = (uint)Math.Max(0, hero.leadership + leadership);
                ServerHost.Log(hero.name + " reached level " + level);
                storedEvent(EVENT_MESSAGE_TYPES.MESSAGE_TYPE_HERO_LEVELUP, new LevelUpData(level, level - (int)old, leadership, stamina, 0, 0));
            }
            heroChanged();
        }

        #endregion

        /// <summary>
        /// On the day's first login the hero gets his daily reward: game money by his level, more for each day in a row
        /// (king_reward.xml: (moneyBaseValue + moneyBaseCoeff x level) x moneyBaseCoeffA of the day, five days at most).
        /// </summary>
        private void _dailyReward()
        {
            long today = Hero.today;
            if (hero.lastLoginDay >= today)
                return;
            KingRewardDescription table = new KingRewardDescription();
            if (!table.Load(LogicSession.DATA_PATH + KingRewardFile) || table.moneyBaseCoeffA == null)
                return;
            hero.dailyRewardLevel = hero.lastLoginDay == today - 1 ? Math.Min((uint)table.moneyBaseCoeffA.Length, hero.dailyRewardLevel + 1) : 1;
            hero.lastLoginDay = today;
            KingReward reward = new KingReward { rewardLevel = hero.dailyRewardLevel };
            reward.moneyReward = (long)Math.Round((table.moneyBaseValue + table.moneyBaseCoeff * hero.level) * table.moneyBaseCoeffA[hero.dailyRewardLevel - 1]);
            hero.money += reward.moneyReward;
            ServerHost.Log(hero.name + "'s daily reward, day " + reward.rewardLevel + ": money " + reward.moneyReward);
            storedEvent(EVENT_MESSAGE_TYPES.MESSAGE_TYPE_KING_REWARD, reward);
            heroChanged();
        }
    }
}
