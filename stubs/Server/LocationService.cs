// The server stand-in's RAILocation (the client's proxy AI/RProxy.AI.RAILocation.cs is the contract: method ids and
// argument keys, most starting at 1): the map and what the jobs ask of it, answered from the hero's state and the
// game's data. The handlers of each area are registered by the partial files beside this one.
using System.Collections.Generic;
using Logic;
using SharedTypes;

namespace GameServer
{
    public partial class LocationService : ServerEntity
    {
        public LocationService(Player player) : base(player, AI.RAILocation._typeId, "RAILocation")
        {
            on(30, "setTutorialFriendData", args =>
            {
                hero.tutorialFriend.setData((string)args[1], (string)args[2], (string)args[3], (int)args[4]);
                player.heroChanged();
                return null;
            });
            on(3, "sendMessage", args =>
            {
                KeyValuePair<string, MessageHandler> handler;
                int messageId = (int)args[1];
                if (!_messages.TryGetValue(messageId, out handler))
                {
                    ServerHost.Log("RAILocation message " + messageId + ": not answered by the stand-in");
                    return null;
                }
                ServerHost.Log("RAILocation message " + handler.Key);
                handler.Value((long)args[2], (string)args[3], (int)args[4]);
                return null;
            });
            on(52, "useInventoryItem", args =>
            {
                uint item = (uint)(int)args[1];
                foreach (ItemUser user in _itemUsers)
                {
                    if (user(item))
                        return null;
                }
                ServerHost.Log("useInventoryItem " + item + ": no user of that item in the stand-in");
                return null;
            });
            registerMap();
            registerBattle();
            registerArmy();
            registerShops();
            registerSocial();
            registerSession();
        }

        /// <summary>One of the client's messages (RAILocation.sendMessage: the object's id, a text, a number).</summary>
        public delegate void MessageHandler(long objectTo, string strData, int data);

        private readonly Dictionary<int, KeyValuePair<string, MessageHandler>> _messages = new Dictionary<int, KeyValuePair<string, MessageHandler>>();

        /// <summary>Registers the handler of a message id (LogicSession.ServerMessage; a message box's answer is 3 + its button).</summary>
        private void message(int messageId, string name, MessageHandler handler)
        {
            _messages[messageId] = new KeyValuePair<string, MessageHandler>(name, handler);
        }

        /// <summary>Uses an item of the hero's inventory (RAILocation.useInventoryItem): true when the item is of its kind.</summary>
        public delegate bool ItemUser(uint itemId);

        private readonly List<ItemUser> _itemUsers = new List<ItemUser>();

        /// <summary>Registers a user of inventory items; each area uses the kinds of items it owns.</summary>
        private void itemUser(ItemUser user)
        {
            _itemUsers.Add(user);
        }

        // Each area of the jobs registers its own handlers (LocationService.<Area>.cs beside this file).
        partial void registerMap();
        partial void registerBattle();
        partial void registerArmy();
        partial void registerShops();
        partial void registerSocial();
        partial void registerSession();

        private Hero hero
        {
            get { return player.hero; }
        }

        private World world
        {
            get { return player.lobby.world; }
        }

        /// <summary>
        /// What the map needs to draw, sent at login before enterToLocation: the nodes of the hero's location the hero
        /// sees (all of them) and may enter (all of them), the node medals, the quests, the stamina timer.
        /// </summary>
        public void sendMapState()
        {
            List<uint> nodes = world.globalNodeIds(hero.locationId);
            player.client.setHeroNodesVisible(nodes);
            player.client.setHeroNodesActivity(new List<EntityFlags>(), nodes);
            player.client.initHeroNodesMedal(new List<uint>(), new List<CountLimitPair>());
            player.client.onInitQuestData(player.questsInit());
            player.client.setStaminaIncrementTimer(new StaminaIncrementTimer());
        }

        /// <summary>Where the hero stands, sent once the client has entered the location.</summary>
        public void sendPlayerNode()
        {
            player.client.setPlayerNodeId(hero.nodeId, false);
        }
    }
}
