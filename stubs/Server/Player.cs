// One connected client of the server stand-in: its node, the client's LocationClient, the objects it is given to call
// (the five managers and its RAILocation), and the login sequence that brings it to the map.
using System;
using System.Collections.Generic;
using AI;
using Common;
using Network.Core;
using Network.Core.RClasses;
using Protocol;
using SharedTypes;
using ZalsaRio.UnityClient;
using ZENRAVIA.Server.Location;
using ZENRAVIA.Server.Location.ArmyManager;
using ZENRAVIA.Server.Location.CastleManager;
using ZENRAVIA.Server.Location.Neighbours;

namespace GameServer
{
    public partial class Player
    {
        private readonly Lobby _lobby;

        public Player(Lobby lobby, Node node, Hero hero)
        {
            _lobby = lobby;
            this.node = node;
            this.hero = hero;
            location = new LocationService(this);
            neighbours = new NeighbourManagerService(this);
            army = new ArmyManagerService(this);
            castle = new CastleManagerService(this);
            settings = new CustomSettingsService(this);
            chat = new ChatService(this);
        }

        public Node node { get; private set; }
        public Hero hero { get; private set; }
        public Lobby lobby { get { return _lobby; } }
        /// <summary>The client's LocationClient: the server's calls to the client go through it.</summary>
        public RILocationClient client { get; private set; }

        public LocationService location { get; private set; }
        public NeighbourManagerService neighbours { get; private set; }
        public ArmyManagerService army { get; private set; }
        public CastleManagerService castle { get; private set; }
        public CustomSettingsService settings { get; private set; }
        public ChatService chat { get; private set; }

        /// <summary>The hero as the client reads it (setHeroDescription), from the hero's state.</summary>
        public HeroDescription describe()
        {
            HeroDescription d = new HeroDescription();
            d.heroId = (ulong)hero.clientId;
            d.clientId = hero.clientId;
            d.name = hero.name;
            d.level = hero.level;
            d.Exp = hero.exp;
            d.money = hero.money;
            d.crystal = hero.crystal;
            d.stamina = hero.stamina;
            d.leadership = hero.leadership;
            d.locationId = hero.locationId;
            d.currentNodeId = hero.nodeId;
            d.isOnline = true;
            d.tutorialFriendData = hero.tutorialFriend;
            _fillArmy(d.activeArmyDescription, hero.army);
            _fillArmy(d.garrisonArmyDescription, hero.garrison);
            foreach (Hero.Item item in hero.inventory)
                d.inventory.items.Add(new InventoryItemDescription(item.item, item.count));
            foreach (Hero.Item scroll in hero.scrolls)
                d.spellbook.scrolls.Add(new InventoryItemDescription(scroll.item, scroll.count));
            foreach (KeyValuePair<int, uint> flag in hero.clientFlags)
                d.clientFlags.Add(new ClientFlag { flagType = flag.Key, flagValue = flag.Value });
            describeMap(d);
            describeBattle(d);
            describeArmy(d);
            describeShops(d);
            describeSocial(d);
            describeSession(d);
            return d;
        }

        // Each area of the jobs fills its own part of the description, and sends what its screens need at login.
        partial void describeMap(HeroDescription d);
        partial void describeBattle(HeroDescription d);
        partial void describeArmy(HeroDescription d);
        partial void describeShops(HeroDescription d);
        partial void describeSocial(HeroDescription d);
        partial void describeSession(HeroDescription d);
        partial void loginMap();
        partial void loginBattle();
        partial void loginArmy();
        partial void loginShops();
        partial void loginSocial();
        partial void loginSession();

        private static void _fillArmy(ArmyDescription army, List<Hero.Stack> stacks)
        {
            for (int i = 0; i < stacks.Count && i < army.stacks.Count; i++)
                army.stacks[i] = new StackDescription(stacks[i].creature, stacks[i].count);
        }

        /// <summary>The hero as others see it (the neighbour manager's answers).</summary>
        public SimpleHeroDescription describeSimple()
        {
            SimpleHeroDescription d = new SimpleHeroDescription();
            d.heroId = playerId;
            d.clientId = hero.clientId;
            d.name = hero.name;
            d.level = hero.level;
            d.socNetworkId = hero.socNetworkId;
            d.isOnline = true;
            d.nodeId = hero.nodeId;
            return d;
        }

        /// <summary>Sends the hero's description again after a call changed the hero.</summary>
        public void heroChanged()
        {
            if (client != null)
                client.setHeroDescription(describe());
        }

        /// <summary>
        /// The login, once the client has asked for LobbySrv: its LocationClient by name, then the managers (with the
        /// version hash computed as the client does), the server time, the hero, playerInited, and the location.
        /// </summary>
        public void login()
        {
            node.getRInterface(LocationClientName, (robj, status) =>
            {
                client = robj as RILocationClient;
                if (client == null)
                {
                    ServerHost.Log("client " + hero.clientId + " has no " + LocationClientName);
                    return;
                }
                VersionChecking.doCheck(_lobby.versionCheck);
                client.setManagers(
                    (RINeighbourManager)_lobby.ptr(neighbours), (RIArmyManager)_lobby.ptr(army), (RICastleManager)_lobby.ptr(castle),
                    (RICustomSettings)_lobby.ptr(settings), (RIChatService)_lobby.ptr(chat), _lobby.versionCheck.versionHashCode);
                client.serverTimeSync(serverUnixTime);
                client.setHeroDescription(describe());
                client.playerInited(playerId);
                location.sendMapState();
                loginMap();
                loginBattle();
                loginArmy();
                loginShops();
                loginSocial();
                loginSession();
                client.enterToLocation((RAILocation)_lobby.ptr(location), hero.locationId);
                location.sendPlayerNode();
                ServerHost.Log("hero " + hero.name + " entered location " + hero.locationId + " at node " + hero.nodeId);
            });
        }

        public const string LocationClientName = "LocationClient";

        public ObjectId playerId
        {
            get { return new ObjectId((ulong)hero.clientId); }
        }

        public static int serverUnixTime
        {
            get { return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
        }
    }
}
