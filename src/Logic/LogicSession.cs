/*
 * Keeps the client side of one player's session in one place: which scene is loaded and in which
 * mode, a queue of LogicTask objects, the remote server objects, the player's data and the static
 * game data. The constructor seeds the server clock from the local one, picks the currency, loads
 * the static data through _loadData, and only then builds the objects that take the session itself
 * (PlayerPersistentData, StoredEventProcessor, APvpCache). Most requests go out through
 * sendMessage as a ServerMessage id, a string argument and an int argument. Wait flags for moves,
 * battles and trades are set when a request leaves and cleared by the matching result handler.
 * Most update handlers finish by calling updateGuiState, which raises updatingGuiState.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AI;
using Common;
using Common.Logger;
using Experience;
using Gui;
using Loot;
using Protocol;
using SharedTypes;
using Shared.GlobalImpacts;
using Storage;
using ZalsaRio.UnityClient;
using ZENRAVIA.Server.Location;
using ZENRAVIA.Server.Location.ArmyManager;
using ZENRAVIA.Server.Location.CastleManager;
using ZENRAVIA.Server.Location.Neighbours;

using UnityEngine;

namespace Logic
{
    /// <summary>
    /// The player's session: scene state and mode, the task queue ticked every frame by GameCore,
    /// the server objects set by LocationClient, the player's data and the static game data loaded
    /// once at start.
    /// </summary>
    public class LogicSession
    {
        /// <summary>
        /// What the session is waiting for after asking to start a battle. NO_WAITING is the only
        /// value for which waitingForStartBattle is false. The ranked PvP requests set
        /// WAIT_PVP_RANKED without opening the start-battle timer form.
        /// </summary>
        public enum WaitBattleState
        {
            NO_WAITING,
            WAIT_PVE,
            WAIT_APVP,
            WAIT_PVP_RANKED,
        }

        /// <summary>
        /// One logger for the whole class, shared by every instance and by the static location
        /// loaders.
        /// </summary>
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(LogicSession));

        /// <summary>
        /// Folder of the session's data files (items, experience table, impacts...), read through
        /// CStorageSerializer: Resources/data/ beside the rest of the game's data. It ends with a
        /// separator because the loaders append file names.
        /// </summary>
        public static string DATA_PATH
        {
            // Built from Application.dataPath on every read rather than cached, so every loader
            // gets a fresh string with the same value.
            get { return Application.dataPath + "/Resources/data/"; }
        }

        /// <summary>
        /// Message ids of sendMessage for requests that RAILocation has no method of its own for.
        /// 3 + answer is a message box answer (LocationClient.onShowMessageBox) and 6 starts an army
        /// or dungeon battle (Location.moveToSubnode); the others follow on.
        /// </summary>
        private static class ServerMessage
        {
            /// <summary>
            /// This is a base rather than a single id: the invite dialog's answer code is added to
            /// it (onBattleInviteRequest), so an answer of 1 goes out as message 4.
            /// </summary>
            public const int MESSAGE_BOX_ANSWER = 3;
            public const int START_BATTLE = 6;
            public const int START_PVP_COMPETITION = 20;
            public const int START_CLAN_PVE = 21;
            public const int BUY_ITEM_IN_ITEM_MALL = 22;
            public const int BUY_ITEM_IN_NODE_SHOP = 23;
            public const int EVOLVE_ITEM = 24;
            public const int ACCEPT_MAIL_REWARD = 25;
            public const int FRIENDS_COUNT = 26;
        }

        #region static

        /// <summary>
        /// These flags are static, so they belong to no single session and keep their values when a
        /// new LogicSession is built; nothing in this class reads or writes them.
        /// </summary>
        public static bool inventoryButtonBlinking { get; set; }
        public static bool armyManagerButtonBlinking { get; set; }
        public static bool spellbookButtonBlinking { get; set; }
        public static bool questButtonBlinking { get; set; }
        public static bool workshopButtonBlinking { get; set; }

        // Location map folders are read once per location name and shared by every session.
        private static readonly Dictionary<string, WorldGraph> _locationGraphs = new Dictionary<string, WorldGraph>();
        /// <summary>
        /// Besides the on-demand callers, _loadData fills this cache for every location in
        /// locationDescriptions while the session is being built. The graph cache is separate, so a
        /// graph request still reads the map folder once more.
        /// </summary>
        private static readonly Dictionary<string, NodeContainer> _locationNodes = new Dictionary<string, NodeContainer>();

        /// <summary>
        /// The graph of the adventure location: folder "graph" of the location's map folder
        /// "game_location_map_c" (data/locations/adventure/&lt;name&gt;).
        /// </summary>
        public static WorldGraph getLocationWorldGraph(string locationName)
        {
            WorldGraph graph;
            // A cache hit hands back the same WorldGraph instance to every caller.
            if (_locationGraphs.TryGetValue(locationName, out graph))
                return graph;

            CStorageFolder mapFolder = _getLocationMapFolder(locationName);
            // A failed lookup is not cached, so a location without data is looked up again, and
            // logged again, on each call.
            if (mapFolder == null)
                return null;

            // The graph is built from the map folder's "graph" subfolder, with an empty string as
            // the second argument and the location name as the third.
            graph = new WorldGraph(mapFolder.GetFolder("graph"), string.Empty, locationName);
            _locationGraphs[locationName] = graph;
            return graph;
        }

        /// <summary>
        /// The nodes of the adventure location: folder "nodes" of the location's map folder.
        /// </summary>
        public static NodeContainer getLocationNodes(string locationName)
        {
            NodeContainer nodes;
            if (_locationNodes.TryGetValue(locationName, out nodes))
                return nodes;

            CStorageFolder mapFolder = _getLocationMapFolder(locationName);
            // As with the graph, a null here is not cached.
            if (mapFolder == null)
                return null;

            // A map folder without a "nodes" subfolder still caches and returns an empty
            // container. Callers therefore get null only when the location or its map folder is
            // missing.
            nodes = new NodeContainer();
            CStorageFolder nodesFolder = mapFolder.GetFolder("nodes");
            if (nodesFolder != null)
                nodes.Deserialize(nodesFolder);
            _locationNodes[locationName] = nodes;
            return nodes;
        }

        /// <summary>
        /// Shared lookup for both getters: it returns null, with an error logged, either when the
        /// location has no data or when that data has no "game_location_map_c" folder.
        /// </summary>
        private static CStorageFolder _getLocationMapFolder(string locationName)
        {
            CStorageFolder locData = ResourceLoader.getLocationData(locationName, false);
            if (locData == null)
            {
                _log.ErrorA("No data for location {0}", locationName);
                return null;
            }
            CStorageFolder mapFolder = locData.GetFolder("game_location_map_c");
            if (mapFolder == null)
                _log.ErrorA("No map folder in location {0}", locationName);
            return mapFolder;
        }

        #endregion

        #region scene state

        /// <summary>
        /// Scene state and mode change only through setSceneState and setSceneMode, so each
        /// transition is logged with its old and new value.
        /// </summary>
        public SceneState sceneState { get; private set; }
        public SceneMode sceneMode { get; private set; }
        public Location location { get; private set; }
        public Arena arena { get; private set; }

        public bool bInited { get; set; }
        public bool isInterfaceLocked { get; set; }
        /// <summary>
        /// Starts at, and is reset to, Protocol.Consts.INVALID_LOCATION_ID: by the constructor, and
        /// by Clear when a battle is entered.
        /// </summary>
        public int locationId { get; set; }
        /// <summary>
        /// Starts at uint.MaxValue; this class never changes it after the constructor.
        /// </summary>
        public uint lastNodUid { get; set; }
        /// <summary>
        /// Set to -1 by the constructor and by every Clear.
        /// </summary>
        public int fakeSubnodeIndex { get; set; }

        /// <summary>
        /// Raised only through updateGuiState, which most of the update and wait-state methods
        /// below call after their own work.
        /// </summary>
        public event Action updatingGuiState;

        public void setSceneState(SceneState state)
        {
            _log.Debug("Scene state {0} -> {1}", sceneState, state);
            sceneState = state;
        }

        public void setSceneMode(SceneMode mode)
        {
            _log.Debug("Scene mode {0} -> {1}", sceneMode, mode);
            sceneMode = mode;
        }

        public void setLocation(Location loc)
        {
            location = loc;
        }

        public void setArena(Arena a)
        {
            arena = a;
        }

        /// <summary>
        /// Drops the objects of the scene being left. Going into a battle also forgets the location
        /// id, so the next enterToLocation loads the map scene again.
        /// </summary>
        public void Clear(bool isBattle)
        {
            location = null;
            arena = null;
            // fakeSubnodeIndex is reset on every Clear, battle or not; locationId is kept unless a
            // battle is being entered.
            fakeSubnodeIndex = -1;
            if (isBattle)
                locationId = Protocol.Consts.INVALID_LOCATION_ID;
        }

        public void errorSceneLoading()
        {
            // The state is set to Failed before the dialog opens, so anything that checks
            // sceneState while the dialog is up already sees the failure.
            setSceneState(SceneState.Failed);
            GameCore.ShowDisconnectDialog(false, "MT_DisconnectedFromServer_Tablet");
        }

        public void updateGuiState()
        {
            // The null check covers the case where nobody has subscribed yet; raising an event
            // with no handlers would throw.
            if (updatingGuiState != null)
                updatingGuiState();
        }

        #endregion

        #region task queue

        /// <summary>
        /// Insertion order is processing order. Tasks leave the list only through the removing
        /// callback set in addTask.
        /// </summary>
        private readonly List<LogicTask> _tasks = new List<LogicTask>();

        public void addTask(LogicTask task)
        {
            // A null task is ignored. Adding the same task twice puts it in the list twice, and
            // each removal takes out one entry (List.Remove removes the first match).
            if (task == null)
                return;
            // The callback is wired before the task enters the list, so a later removeTask on it
            // always finds its way back to _onTaskRemoving.
            task.setRemovingCallback(_onTaskRemoving);
            _tasks.Add(task);
        }

        /// <summary>
        /// Called back by a task when it is removed. It may run while processTasks or removeTasks
        /// is walking the tasks, which is why both of them iterate a copy.
        /// </summary>
        private void _onTaskRemoving(LogicTask task)
        {
            _tasks.Remove(task);
        }

        /// <summary>
        /// One pass over the queue, in the order the tasks came: a task that can be handled is
        /// handled, and one whose handleTask reports it finished is removed. Tasks added during the
        /// pass wait for the next frame.
        /// </summary>
        public void processTasks()
        {
            // The pass walks a snapshot. Tasks add and remove entries while being handled, and
            // changing a List during foreach over that same list throws InvalidOperationException.
            LogicTask[] tasks = _tasks.ToArray();
            foreach (LogicTask task in tasks)
            {
                // A task removed earlier in this pass, by itself or by another task, is skipped
                // even though it is still in the snapshot.
                if (task.isRemoving || !_tasks.Contains(task))
                    continue;
                // The && short-circuits, so handleTask runs only when canHandle is true. A task
                // that cannot be handled yet stays queued and is asked again on the next pass.
                if (task.canHandle() && task.handleTask())
                    task.removeTask();
            }
        }

        /// <summary>
        /// True when a queued task of type T exists; with onlyExecuting, only a running one counts.
        /// </summary>
        public bool hasTaskOfType<T>(bool onlyExecuting = false) where T : LogicTask
        {
            // Unlike processTasks, this iterates the live list; it is safe only because nothing
            // here changes the list. A task marked isRemoving does not count even while it is
            // still queued.
            foreach (LogicTask task in _tasks)
            {
                if (task is T && !task.isRemoving && (!onlyExecuting || task.isExecuting))
                    return true;
            }
            return false;
        }

        public bool hasTaskOfType<T1, T2>(bool onlyExecuting = false) where T1 : LogicTask where T2 : LogicTask
        {
            // True when a task of either type qualifies; the same onlyExecuting filter applies to
            // both checks.
            return hasTaskOfType<T1>(onlyExecuting) || hasTaskOfType<T2>(onlyExecuting);
        }

        /// <summary>
        /// True when a running task carries all of the given flags.
        /// </summary>
        public bool hasExecutingTask(uint flags)
        {
            foreach (LogicTask task in _tasks)
            {
                // Only tasks that are running and not being removed are checked, and the first one
                // with the flags ends the search.
                if (task.isExecuting && !task.isRemoving && task.hasFlags(flags))
                    return true;
            }
            return false;
        }

        public void removeTasks(Predicate<LogicTask> match)
        {
            // The matches are collected into an array first. Each removeTask takes its task out of
            // _tasks through the callback, which would break a lazy Where still running over the
            // same list.
            LogicTask[] tasks = _tasks.Where(t => match(t)).ToArray();
            foreach (LogicTask task in tasks)
                task.removeTask();
        }

        #endregion

        #region server objects

        /// <summary>
        /// All of these stay null until the setters below are called. The methods that use
        /// serverLocation check for null: sendMessage logs an error, and the others return without
        /// sending.
        /// </summary>
        public RAILocation serverLocation { get; private set; }
        public RINeighbourManager neighbourManager { get; private set; }
        public RIArmyManager armyManager { get; private set; }
        public RICastleManager castleManager { get; private set; }
        public RICustomSettings customSettings { get; private set; }
        public RIChatService chatService { get; private set; }
        public ObjectId playerId { get; private set; }

        public void setServerLocation(RAILocation loc) { serverLocation = loc; }
        public void setRINeibourManager(RINeighbourManager manager) { neighbourManager = manager; }
        public void setRIArmyManager(RIArmyManager manager) { armyManager = manager; }
        public void setRICastleManager(RICastleManager manager) { castleManager = manager; }
        public void setRICustomSettings(RICustomSettings settings) { customSettings = settings; }
        public void setRIChatService(RIChatService service) { chatService = service; }
        public void setPlayerId(ObjectId id) { playerId = id; }

        /// <summary>
        /// Server time, kept as the difference to the local clock at the last sync.
        /// </summary>
        public DateTime serverTime
        {
            // For example, if a sync arrives at local time 100 s carrying server time T, the
            // stored base is T − 100 s. Reading this property at local time 160 s then gives T +
            // 60 s.
            get { return serverClientTimeDiff.AddSeconds(Time.realtimeSinceStartup); }
        }

        /// <summary>
        /// The server's time at local time 0 (Time.realtimeSinceStartup == 0).
        /// </summary>
        public DateTime serverClientTimeDiff { get; private set; }

        public void serverTimeSync(int unixTime)
        {
            // The int is read as seconds since the Unix epoch in UTC, so the result is a UTC
            // DateTime.
            DateTime server = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTime);
            // Subtracting the seconds elapsed since startup stores the server time for local time
            // 0, which serverTime later moves forward.
            serverClientTimeDiff = server.AddSeconds(-Time.realtimeSinceStartup);
        }

        #endregion

        #region data

        /// <summary>
        /// The static data below is set once, while the constructor runs. The properties with
        /// public setters, and matchMakerStats (set by the pool callback), change during the
        /// session.
        /// </summary>
        public PlayerPersistentData playerData { get; private set; }
        public BaseCoefficients baseCoefficients { get; private set; }
        public ItemsCollection itemsCollection { get; private set; }
        public ItemConstuctor itemsConstructor { get; private set; }
        public CQuestContainer questTemplates { get; private set; }
        public CActorsContainer actorsContainer { get; private set; }
        public CArmiesContainer armiesContainer { get; private set; }
        public CPlayerParamsContainer playerParams { get; private set; }
        public ExperienceTable experienceTable { get; private set; }
        public AchievementsData achievements { get; private set; }
        public Castle.CastleDescription castleDescription { get; private set; }
        public GlobalImpactsCollection globalImpacts { get; private set; }
        public PremiumLicenseShop premiumLicenseShop { get; private set; }
        public LocDescContainer locationDescriptions { get; private set; }
        public Dictionary<uint, ItemDesc> impactItems { get; private set; }
        public List<ItemDesc> scrollItems { get; private set; }
        public RatingsManagerData ratingsManagerData { get; set; }
        public TryJoinPvPPoolResult matchMakerStats { get; private set; }
        public List<PveChallenge> pveChallenges { get; private set; }
        public Dictionary<uint, PveChallengeLadder> pveLadders { get; private set; }
        public List<PvpCompetition> pvpCompetitions { get; private set; }
        public Dictionary<uint, PvpCompetitionLadder> pvpCompetitonLadders { get; private set; }
        public List<MailReward> mailRewards { get; private set; }
        public EventType currentEvent { get; private set; }
        public List<TextEventInfoSimple> currentEvents { get; set; }
        public MoneyType moneyType { get; private set; }
        public MessageInformerContainer _informer { get; private set; }
        public KontagentData _kontagent { get; private set; }
        public APvpCache aPvpCache { get; private set; }
        public StoredEventProcessor eventProcessor { get; private set; }
        public Dictionary<RPG.SpellbookCategory, int> spellbookRecentlyOpenPages { get; private set; }
        public SeekingRatedMatchForm seekingRatedMatchForm { get; set; }
        public bool waitForFriends { get; set; }

        /// <summary>
        /// Read only by getShareRewardInfo.
        /// </summary>
        private ShareRewardData _shareRewards;

        #endregion

        #region events

        public event Action heroDescUpdated;
        public event Action itemMallUpdated;
        /// <summary>
        /// Raised by onStartBattleFailed after the wait state has been cleared.
        /// </summary>
        public event Action<BattleStartErrorCodes> startBattleFailed;
        public event Action<NodeDescription> nodeReached;
        /// <summary>
        /// Its arguments are playerData's active and dungeon armies, read at the moment the event
        /// is raised.
        /// </summary>
        public event Action<List<NodeArmyDescription>, List<NodeArmyDescription>> armiesChanged;
        public event Action<bool> tradeOperationResultSet;
        public event Action<PlayerRuntimeEventsData> storedEventRecieved;

        #endregion

        public LogicSession()
        {
            sceneState = SceneState.Undefined;
            sceneMode = SceneMode.Undefined;
            locationId = Protocol.Consts.INVALID_LOCATION_ID;
            // uint.MaxValue is the starting value of lastNodUid.
            lastNodUid = uint.MaxValue;
            fakeSubnodeIndex = -1;
            currentEvent = EventType.None;
            currentEvents = new List<TextEventInfoSimple>();
            spellbookRecentlyOpenPages = new Dictionary<RPG.SpellbookCategory, int>();
            _informer = new MessageInformerContainer();
            impactItems = new Dictionary<uint, ItemDesc>();
            scrollItems = new List<ItemDesc>();
            pveChallenges = new List<PveChallenge>();
            pvpCompetitions = new List<PvpCompetition>();
            pveLadders = new Dictionary<uint, PveChallengeLadder>();
            pvpCompetitonLadders = new Dictionary<uint, PvpCompetitionLadder>();
            mailRewards = new List<MailReward>();
            // A fresh session has ObjectId.invalidId as its player until setPlayerId is called.
            playerId = ObjectId.invalidId;
            // Until the server's first time sync the local clock stands in for the server's.
            serverClientTimeDiff = DateTime.UtcNow.AddSeconds(-Time.realtimeSinceStartup);

            SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
            // The social network's currency is used only when its API exists and is initialised;
            // otherwise the session falls back to crystals.
            moneyType = snApi != null && snApi.Inited() ? snApi.GetCurrency() : MoneyType.Crystal;

            // Static data is loaded before the objects below, which take the session itself, so it
            // is already in place when they are built.
            _loadData();

            playerData = new PlayerPersistentData(this);
            // Called right after construction, before the event processor and the APvP cache are
            // created.
            playerData.fillUnitsStoreInfo();
            eventProcessor = new StoredEventProcessor(this);
            aPvpCache = new APvpCache(this);
        }

        /// <summary>
        /// Static game data; a file that fails to load is logged by its loader and leaves its part
        /// empty.
        /// </summary>
        private void _loadData()
        {
            baseCoefficients = new BaseCoefficients();
            // Coefficients are loaded first; setItemsForCredits later reads
            // premiumLicenseShopContent from them.
            baseCoefficients.Load(DATA_PATH);

            // The army screens read the army unit descriptions and their groups outside battle too.
            DataStructs.ArmyUnit.init(ResourceLoader.getArmyUnitData());
            DataStructs.GroupsArmyUnit.loadData(ResourceLoader.getGroupUnitsData());
            // So do the spellbook (spells and their upgrades), the runebook and the workshop (collection templates).
            RPG.AbilityBase.loadData();
            Runes.RuneManager.instance.loadRunesDataForClient();
            ItemsCollections.Manager.loadDataForClientCode();

            itemsCollection = new ItemsCollection();
            itemsCollection.loadItemsFromData(DATA_PATH);
            // The constructor takes the collection, so it has to come after loadItemsFromData.
            itemsConstructor = new ItemConstuctor(itemsCollection);

            experienceTable = new ExperienceTable();
            experienceTable.init(DATA_PATH);

            globalImpacts = new GlobalImpactsCollection();
            globalImpacts.loadAllData(DATA_PATH);

            achievements = new AchievementsData();
            // The XML loaders get full file names inside DATA_PATH; the folder-based data below
            // comes through ResourceLoader.loadData instead.
            achievements.Load(DATA_PATH + "achievements.xml");

            _kontagent = new KontagentData();
            _kontagent.Load(DATA_PATH + "kontagent.xml");

            _shareRewards = new ShareRewardData();
            _shareRewards.Load(DATA_PATH + "share_rewards.xml");

            questTemplates = new CQuestContainer();
            // A null folder leaves the container empty, with no error at this point. The same
            // pattern repeats for actors, armies, castle and location descriptions.
            CStorageFolder quests = ResourceLoader.loadData("quests", null, false, false);
            if (quests != null)
                questTemplates.Deserialize(quests);

            actorsContainer = new CActorsContainer();
            CStorageFolder actors = ResourceLoader.loadData("actors", null, false, false);
            if (actors != null)
                actorsContainer.Deserialize(actors);

            armiesContainer = new CArmiesContainer();
            CStorageFolder armies = ResourceLoader.loadData("armies", null, false, false);
            if (armies != null)
                armiesContainer.Deserialize(armies);

            castleDescription = new Castle.CastleDescription();
            CStorageFolder castle = ResourceLoader.loadData("castle", null, false, false);
            if (castle != null)
                castleDescription.Deserialize(castle);

            locationDescriptions = new LocDescContainer();
            CStorageFolder locations = ResourceLoader.loadData("location_descriptions", null, false, false);
            if (locations != null)
                locationDescriptions.Deserialize(locations);

            // The actors' places (the actor dialog and the quest journal show them): the nodes that name them.
            foreach (LocationDescription description in locationDescriptions.getLocations().Values)
            {
                // As a side effect, this fills the static node cache for every described location.
                // Locations whose map data is missing are skipped, and _getLocationMapFolder logs
                // them.
                NodeContainer nodes = getLocationNodes(description.clientName);
                if (nodes == null)
                    continue;
                foreach (NodeDescription node in nodes.Nodes.Values)
                {
                    if (node.actors != null)
                        node.actors.ForEach(actor => actorsContainer.addDislocation(description.clientName, actor, node));
                }
            }

            // Created empty here and never filled in this class.
            playerParams = new CPlayerParamsContainer();

            // Created empty; setItemsForCredits fills it each time prices arrive.
            premiumLicenseShop = new PremiumLicenseShop();

            // Licence items carry their impact's id in value.
            foreach (ItemDesc item in itemsCollection.itemDefaults)
            {
                // Only the first licence for a given value is kept, so a second licence with the
                // same value never replaces it.
                if (item.type == Loot.ItemDecl.ItemTypes.License && !impactItems.ContainsKey(item.value))
                    impactItems.Add(item.value, item);
                if (item.type == Loot.ItemDecl.ItemTypes.Scroll)
                    scrollItems.Add(item);
            }
        }

        #region hero and map updates (queued through UpdateCallbackTask)

        public void updateHeroDescription()
        {
            // Order: subscribers first, then the map scene if one is loaded, then the general GUI
            // refresh.
            if (heroDescUpdated != null)
                heroDescUpdated();
            if (location != null)
                location.updateHeroDescription();
            updateGuiState();
        }

        public void updateGiftsSate()
        {
            updateGuiState();
        }

        public void updateNodesVisibility()
        {
            // When no map scene is loaded (location is null), this and the next three update
            // methods do nothing, and nothing is queued for later.
            if (location != null)
                location.updateNodesVisibility();
        }

        public void updateNodesActivity()
        {
            if (location != null)
                location.updateNodesActivity();
        }

        public void updateActorStates()
        {
            if (location != null)
                location.updateActorsStates();
        }

        public void updateNodeMedal(uint globalNodeId)
        {
            if (location != null)
                location.updateNodeMedalState(globalNodeId);
        }

        public void updateQuestsInfo(bool bActive)
        {
            if (location != null)
                location.updateQuestsInfo(bActive);
            updateGuiState();
        }

        public void raiseArmiesChangedEvent()
        {
            // Listeners receive playerData's lists as they are now; after setNodeArmies these are
            // the lists just stored.
            if (armiesChanged != null)
                armiesChanged(playerData.activeArmies, playerData.dungeonArmies);
        }

        public void raiseNodeReachedEvent(NodeDescription node)
        {
            if (nodeReached != null)
                nodeReached(node);
        }

        public void raiseCastleUpdatedEvent()
        {
            updateGuiState();
        }

        public void raiseQuestAcceptedEvent(ActiveQuestDescription quest)
        {
            _log.Debug("Quest {0} accepted", quest.UID);
            updateGuiState();
        }

        public void setNodeArmies(uint nodeUid, List<NodeArmyDescription> activeArmies, List<NodeArmyDescription> dungeonArmies)
        {
            // The lists are stored in playerData before the scene and the listeners are told, so
            // both read the new armies.
            playerData.setActiveArmies(activeArmies);
            playerData.setDungeonArmies(dungeonArmies);
            if (location != null)
                location.updateSubNodesStates(activeArmies, dungeonArmies);
            raiseArmiesChangedEvent();
        }

        public void setLocationNodeShopsInfo(LocationNodesShopInfo info)
        {
            // Stored first, so the scene update and the item mall listeners both see the new shop
            // info.
            playerData.setNodeShopInfo(info);
            if (location != null)
                location.updateNodeShopInfo();
            if (itemMallUpdated != null)
                itemMallUpdated();
        }

        /// <summary>
        /// The price list for crystals; the premium licence shop offers the licences of
        /// premiumLicenseShopContent that are on it, one grade each in that order.
        /// </summary>
        public void setItemsForCredits(ItemForCreditList2 items)
        {
            playerData.setItemsForCredits(items);
            // The list is cleared before it is rebuilt, so repeated price lists do not pile up
            // items.
            premiumLicenseShop.items.Clear();
            List<uint> content = baseCoefficients.premiumLicenseShopContent;
            for (int i = 0; i < content.Count; ++i)
            {
                // The index doubles as the grade: with three content ids, they become grades 0, 1
                // and 2. A null from Create is skipped, so the shop can end up with fewer items
                // than there are ids.
                PremiumLicenseShop.Item item = PremiumLicenseShop.Item.Create((PremiumLicenseShop.Item.Grade)i, content[i]);
                if (item != null)
                    premiumLicenseShop.items.Add(item);
            }
            if (itemMallUpdated != null)
                itemMallUpdated();
        }

        public void processStoredEvent(PlayerRuntimeEventsData evt)
        {
            // The processor handles the event before the listeners are told about it.
            eventProcessor.processStoredEvent(evt);
            if (storedEventRecieved != null)
                storedEventRecieved(evt);
        }

        public void proceedGiftResult(GiftOperationResult result)
        {
            playerData.giftsManager.setGiftsState(result);
        }

        #endregion

        #region map moves

        /// <summary>
        /// While this is true, further move requests are dropped. Only dropWaitingForMoveResult
        /// clears it, so moves stay blocked until that is called.
        /// </summary>
        private bool _waitingForMoveResult;

        public void tryToMoveToVertex(uint nodeUid)
        {
            // The request is dropped silently when there is no server location or when a move is
            // still waiting for its result.
            if (serverLocation == null || _waitingForMoveResult)
                return;
            _waitingForMoveResult = true;
            serverLocation.tryToMoveToVertex(nodeUid);
        }

        public void dropWaitingForMoveResult()
        {
            _waitingForMoveResult = false;
        }

        /// <summary>
        /// data defaults to 0 for messages that carry only a string.
        /// </summary>
        public void sendMessage(int messageId, ObjectId objectTo, string strData, int data = 0)
        {
            if (serverLocation == null)
            {
                _log.ErrorA("sendMessage {0}: no server location", messageId);
                return;
            }
            serverLocation.sendMessage(messageId, objectTo, strData, data);
        }

        #endregion

        #region battle and PvP

        public bool waitingForStartBattle { get { return waitBattleState != WaitBattleState.NO_WAITING; } }
        public WaitBattleState waitBattleState { get; private set; }
        public bool tryRejoinToPvPPool { get; set; }

        public void setWaitingForStartBattle(WaitBattleState state)
        {
            setWaitingForStartBattle(state, true);
        }

        /// <summary>
        /// With showForm, a wait for a PvE or APvP battle opens the start-battle timer at once;
        /// without it the caller opens it later through setWaitingForStartBattleShowForm.
        /// </summary>
        public void setWaitingForStartBattle(WaitBattleState state, bool showForm)
        {
            waitBattleState = state;
            // Only PvE and APvP waits open the timer form here; NO_WAITING and WAIT_PVP_RANKED
            // never do.
            if (showForm && (state == WaitBattleState.WAIT_PVE || state == WaitBattleState.WAIT_APVP))
                setWaitingForStartBattleShowForm();
            updateGuiState();
        }

        public void setWaitingForStartBattleShowForm()
        {
            // The timer form is opened with a null argument.
            StartBattleTimerForm.show(null);
        }

        public void onStartBattleFailed(BattleStartErrorCodes errorCode)
        {
            _log.Warn("Start battle failed: {0}", errorCode);
            // Clearing the wait goes through the showForm overload, but NO_WAITING never opens the
            // form; it also refreshes the GUI before the event is raised.
            setWaitingForStartBattle(WaitBattleState.NO_WAITING);
            if (startBattleFailed != null)
                startBattleFailed(errorCode);
        }

        public bool isEmptyArmy()
        {
            // A missing player data, description or active army description all count as an empty
            // army.
            if (playerData == null || playerData.description == null || playerData.description.activeArmyDescription == null)
                return true;
            return playerData.description.activeArmyDescription.isArmyEmpty;
        }

        public void sendStartBattleWithArmy(uint sessionId, bool showForm, bool isDungeon)
        {
            // On the map the hero first walks to the army's subnode; the walk's end asks for the
            // battle (Location.moveToSubnode).
            if (location != null)
            {
                location.moveToSubnode(sessionId, isDungeon);
                // While the hero is still fake-moving, the method stops here, without setting a
                // wait or sending anything.
                if (Location.isPlayerFakeMoving())
                    return;
            }
            setWaitingForStartBattle(WaitBattleState.WAIT_PVE, showForm);
            // The session id travels as a decimal string; the int argument is 2 for a dungeon and
            // 1 otherwise.
            sendMessage(ServerMessage.START_BATTLE, ObjectId.invalidId, sessionId.ToString(), isDungeon ? 2 : 1);
        }

        public void sendStartBattleWithPlayer(bool fromPool)
        {
            // Whatever fromPool is, this sets the ranked wait without the timer form and asks to
            // join the pool.
            setWaitingForStartBattle(WaitBattleState.WAIT_PVP_RANKED, false);
            tryJoinPvPPool();
        }

        public void sendStartBattleWithPlayer(uint competitionId)
        {
            setWaitingForStartBattle(WaitBattleState.WAIT_PVP_RANKED, false);
            // The competition id travels in the int argument, with an empty string.
            sendMessage(ServerMessage.START_PVP_COMPETITION, ObjectId.invalidId, string.Empty, (int)competitionId);
        }

        public void sendStartBattleClanPve(uint challengeId, ClanPvPChallenge.Subchallenge.IndexNumber index, bool showForm)
        {
            setWaitingForStartBattle(WaitBattleState.WAIT_PVE, showForm);
            // Here the challenge id travels as a string and the subchallenge index as the int.
            sendMessage(ServerMessage.START_CLAN_PVE, ObjectId.invalidId, challengeId.ToString(), (int)index);
        }

        public void tryStartBattleWithHero(ObjectId heroId)
        {
            if (serverLocation != null)
                serverLocation.tryStartBattleWithPlayer(heroId);
        }

        public void onBattleInviteRequest(ObjectId agressor, int requestId)
        {
            addTask(new InviteRequestTask(InviteRequestTask.Mode.InviteToBattle, agressor, requestId,
                delegate(int id, int result)
                {
                    // The dialog's callback passes back the request id and the answer. The answer
                    // is added to the base id, the request id goes out as data, and the message is
                    // addressed to the aggressor.
                    sendMessage(ServerMessage.MESSAGE_BOX_ANSWER + result, agressor, string.Empty, id);
                }));
        }

        public void onBattleInviteRequestCanceled(ObjectId agressor, BattleStartErrorCodes errorCode)
        {
            _log.Debug("Battle invite of {0} canceled: {1}", agressor, errorCode);
            // The closing is queued as a task rather than done at once, so it runs on a later
            // processTasks pass.
            addTask(new ClosePvPBattleRequestTask(agressor));
        }

        public void clientCancelsPvPBattleRequest()
        {
            // The local wait is cleared even when there is no server location to tell.
            setWaitingForStartBattle(WaitBattleState.NO_WAITING);
            if (serverLocation != null)
                serverLocation.clientCancelsPvPBattleRequest();
        }

        public void tryJoinPvPPool()
        {
            // Without a server location this returns at once and leaves whatever wait state the
            // caller already set.
            if (serverLocation == null)
                return;
            serverLocation.tryJoinPvPPool(delegate(TryJoinPvPPoolResult result, int status)
            {
                // The result is kept even on failure, so matchMakerStats always holds the latest
                // answer.
                matchMakerStats = result;
                // A nonzero status, a null result or any result other than Ok counts as failure,
                // and the wait is cleared.
                if (status != 0 || result == null || result.result != TryJoinPvPPoolResult.JoinPoolResult.Ok)
                {
                    setWaitingForStartBattle(WaitBattleState.NO_WAITING);
                    return;
                }
                // On success the ranked wait is set again, still without the timer form, and the
                // matchmaking form is shown instead.
                setWaitingForStartBattle(WaitBattleState.WAIT_PVP_RANKED, false);
                SeekingRatedMatchForm.show();
            });
        }

        public void leavePvPPool()
        {
            setWaitingForStartBattle(WaitBattleState.NO_WAITING);
            if (serverLocation != null)
                serverLocation.leavePvPPool();
        }

        #endregion

        #region trade

        /// <summary>
        /// Set only by the two buy methods and cleared by setTradeOperationResult; selling and
        /// using items do not touch it.
        /// </summary>
        public bool waitingForTradeOperationResult { get; private set; }

        public void setTradeOperationResult(bool result)
        {
            waitingForTradeOperationResult = false;
            if (tradeOperationResultSet != null)
                tradeOperationResultSet(result);
        }

        public void onPurchaseResult(TradeSessionResultData result)
        {
            // A purchase counts as successful only when the result exists and its
            // tradeSessionResult is 0; the item mall listeners are told either way.
            setTradeOperationResult(result != null && result.tradeSessionResult == 0);
            if (itemMallUpdated != null)
                itemMallUpdated();
        }

        /// <summary>
        /// "Not enough money": offers the shop of that currency. The callback gets true once the
        /// shop closes after the player chose to buy, false when the player declined.
        /// </summary>
        public void buyMoneyMessage(string itemName, bool isUnit, MoneyType type, Action<bool> callback = null)
        {
            var task = new InfoMessageTask(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess, button =>
            {
                // Any button other than YES counts as declining.
                if (button != InfoMessageForm.InfoButton.YES)
                {
                    if (callback != null)
                        callback(false);
                    return;
                }
                Action onClose = () => { if (callback != null) callback(true); };
                // Money opens the game-money mini shop; every other currency type opens the
                // crystal one.
                if (type == MoneyType.Money)
                    GameMoneyMinishopForm.show(onClose);
                else
                    CrystalMinishopForm.show(onClose);
            });
            // The task is handled only on a later processTasks pass, so the title and text set
            // after addTask are in place before it shows.
            addTask(task);
            task.setTitle(type == MoneyType.Money ? "MT_NotEnoughMoney_Title" : "MT_NotEnoughCrystals_Title");
            task.setText(type == MoneyType.Money ? "MT_NotEnoughMoney" : "MT_NotEnoughCrystals", itemName);
        }

        public void sendBuyItemInItemMall(uint itemId, string context, int count, string lotId, uint price, int featureKey)
        {
            waitingForTradeOperationResult = true;
            // The fields are joined with ';' in a fixed order, and the count goes in the int
            // argument. For example, item 15, context "shop", lot "L1", price 200 and feature 0
            // give "15;shop;L1;200;0".
            sendMessage(ServerMessage.BUY_ITEM_IN_ITEM_MALL, ObjectId.invalidId,
                string.Join(";", new string[] { itemId.ToString(), context, lotId, price.ToString(), featureKey.ToString() }), count);
        }

        public void sendBuyItemInNodeShop(uint globalNodeId, uint itemId, int count, string lotId)
        {
            waitingForTradeOperationResult = true;
            // The node shop message carries "globalNodeId;itemId;lotId", with the count as the int
            // argument.
            sendMessage(ServerMessage.BUY_ITEM_IN_NODE_SHOP, ObjectId.invalidId,
                string.Join(";", new string[] { globalNodeId.ToString(), itemId.ToString(), lotId }), count);
        }

        public void sendSellInventoryItem(uint itemId, int count)
        {
            // The int count is cast to uint and handed to the other overload.
            sendSellInventoryItem(itemId, (uint)count);
        }

        public void sendSellInventoryItem(uint itemId, uint count)
        {
            if (serverLocation != null)
                serverLocation.sellEquipmentItem(itemId, count);
        }

        public void sendUseInventoryItem(uint itemId)
        {
            if (serverLocation != null)
                serverLocation.useInventoryItem(itemId);
        }

        public void sendEvolveItem(uint itemId, ItemInstanceDescription instance, Common.Statistics.Helpers.ItemEvolveData evolveData)
        {
            // The message carries only the item id, as a string, and the instance's energy, cast
            // to int.
            sendMessage(ServerMessage.EVOLVE_ITEM, ObjectId.invalidId, itemId.ToString(), (int)instance.energy);
        }

        public void sendUpdateArmyStacks(List<StackDescription> stacks, bool isActiveArmy)
        {
            // Does nothing until setRIArmyManager has been called.
            if (armyManager != null)
                armyManager.onSetArmyDescription(stacks, isActiveArmy);
        }

        public uint getFeatureItem(FeatureBuyType type)
        {
            return baseCoefficients.getFeatureItem(type);
        }

        public ShareRewardInfo getShareRewardInfo(uint giftId)
        {
            // Takes the first reward with a matching id. When there is none, it returns a new
            // default ShareRewardInfo, so callers never get null.
            ShareRewardInfo info = _shareRewards.rewards.FirstOrDefault(r => r.id == giftId);
            return info ?? new ShareRewardInfo();
        }

        #endregion

        #region gifts, mail, friends

        public bool acceptGiftFromPlayer(ulong playerFrom, uint time)
        {
            // The return value tells whether the request was sent at all.
            if (serverLocation == null)
                return false;
            serverLocation.acceptGiftFromPlayer(playerFrom, time);
            return true;
        }

        public bool acceptMailReward(uint rewardId)
        {
            // The server location is checked here, not left to sendMessage, so the caller can get
            // false instead of only a logged error.
            if (serverLocation == null)
                return false;
            sendMessage(ServerMessage.ACCEPT_MAIL_REWARD, ObjectId.invalidId, string.Empty, (int)rewardId);
            return true;
        }

        public void sendFriendsCount(int count)
        {
            // There is no check here; without a server location, sendMessage logs an error and
            // sends nothing.
            sendMessage(ServerMessage.FRIENDS_COUNT, ObjectId.invalidId, string.Empty, count);
        }

        /// <summary>
        /// Opens the social network's invite dialog; logStatistics reports the invited count.
        /// </summary>
        public void inviteFriends(bool logStatistics = false)
        {
            SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
            // Does nothing when there is no social network API or it cannot send invites.
            if (snApi == null || !snApi.IsSupportedInvite())
                return;
            // The dialog is opened with the "invite_friends" key and an empty list; the callback
            // only logs, and only when logStatistics is set and the returned list is not null.
            snApi.InviteFriends("invite_friends", new List<string>(), delegate(List<string> snIds)
            {
                if (logStatistics && snIds != null)
                    _log.Info("Invited {0} friends", snIds.Count);
            });
        }

        /// <summary>
        /// Loads the tutorial friend's avatar ahead, so the tutorial battle finds it loaded.
        /// </summary>
        public void tryGetAvatarTutorialFriend(string avatarUrl, int sex)
        {
            SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
            if (snApi != null)
                snApi.LoadAvatar(avatarUrl, sex, delegate(object param, Graphics.Image texture) { }, true, null);
        }

        public void executeCheatCommand(string command)
        {
            // Forwarded only when a server location is set.
            if (serverLocation != null)
                serverLocation.test_ExecuteCheatCommand(command);
        }

        #endregion

        #region tutorial

        /// <summary>
        /// A part is finished when its flag of the hero's settings is set (PlayerCustomSettings: Tutorial_Begin + the
        /// part); setting it stores the flag on the server too.
        /// </summary>
        public bool getTutorialDisabled(TutorialPart part)
        {
            // Reads the same flag that setTutorialDisabled writes; both go through _tutorialFlag.
            return playerData.customSettings.Is(_tutorialFlag(part));
        }

        public void setTutorialDisabled(TutorialPart part, bool disabled)
        {
            playerData.customSettings.Set(_tutorialFlag(part), disabled);
        }

        private static CustomFlag _tutorialFlag(TutorialPart part)
        {
            // The flag is found by offset: a part whose value is 2 maps to the flag two places
            // after Tutorial_Begin.
            return (CustomFlag)((int)CustomFlag.Tutorial_Begin + (int)part);
        }

        #endregion
    }
}
