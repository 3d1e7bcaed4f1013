// The social part of the server stand-in's store, read from the "social" folder of hero.xml and kept in memory with
// the rest of the hero: the neighbours it knows (other heroes, who never connect), the clans, the gift letters waiting
// for the hero, the friends the hero gave a gift today and the gift by the giver's level, the clan invitations to the
// hero; and the chat rooms of the running server. The clan rules come from the game's base coefficients.
using System.Collections.Generic;
using Logic;
using Protocol;
using SharedTypes;
using Storage;

namespace GameServer
{
    public class Social
    {
        public class Neighbour
        {
            public int clientId;
            public string name;
            public uint level;
            public string socNetworkId;
            public bool online;
            public double elo;
            /// <summary>The gifts the hero gave this neighbour.</summary>
            public readonly List<PlayerGiftInfo> gifts = new List<PlayerGiftInfo>();
        }

        public class Clan
        {
            public ulong id;
            public string name;
            public string chevron;
            public int leader;
            public double rating;
            public string message = string.Empty;
            public long points;
            /// <summary>The members besides the leader (the client adds the leader to its copy itself).</summary>
            public readonly List<ClanDescription.ClanMember> members = new List<ClanDescription.ClanMember>();
            /// <summary>The heroes the clan invited, not answered yet.</summary>
            public readonly List<int> invited = new List<int>();

            public bool contains(int clientId)
            {
                return leader == clientId || members.Exists(m => m.clientId == clientId);
            }
        }

        public readonly List<Neighbour> neighbours = new List<Neighbour>();
        public readonly List<Clan> clans = new List<Clan>();
        /// <summary>The gift letters to the hero, not taken yet.</summary>
        public readonly List<PlayerGiftInfo> gifts = new List<PlayerGiftInfo>();
        /// <summary>The friends (client ids) the hero gave a gift today.</summary>
        public readonly List<int> gifted = new List<int>();
        /// <summary>The gift a hero gives: from a level on, that item.</summary>
        public readonly SortedDictionary<uint, uint> giftItems = new SortedDictionary<uint, uint>();
        public uint maxGiftsPerDay;
        /// <summary>The hero's PvP rating, as clan lists show it.</summary>
        public double elo;
        public readonly BaseCoefficients coefficients = new BaseCoefficients();
        public readonly Dictionary<long, ChatRoom> rooms = new Dictionary<long, ChatRoom>();

        public static Social Read(CStorageFolder folder)
        {
            Social social = new Social();
            social.coefficients.Load(LogicSession.DATA_PATH);
            if (folder == null)
                return social;
            social.maxGiftsPerDay = folder.GetItemAsUInt("max_gifts_per_day", 0);
            social.elo = folder.GetItemAsDouble("elo", 0);
            foreach (CStorageFolder f in Hero.folders(folder, "gift_items"))
                social.giftItems[f.GetItemAsUInt("level")] = f.GetItemAsUInt("item");
            foreach (CStorageFolder f in Hero.folders(folder, "neighbours"))
            {
                social.neighbours.Add(new Neighbour
                {
                    clientId = f.GetItemAsInt("client_id"),
                    name = f.GetItemAsString("name"),
                    level = f.GetItemAsUInt("level"),
                    socNetworkId = f.GetItemAsString("soc_network_id", string.Empty),
                    online = f.GetItemAsBool("online"),
                    elo = f.GetItemAsDouble("elo", 0)
                });
            }
            foreach (CStorageFolder f in Hero.folders(folder, "clans"))
            {
                Clan clan = new Clan
                {
                    id = f.GetItemAsUInt64("id", 0),
                    name = f.GetItemAsString("name"),
                    chevron = f.GetItemAsString("chevron"),
                    leader = f.GetItemAsInt("leader"),
                    rating = f.GetItemAsDouble("rating", 0),
                    message = f.GetItemAsString("message", string.Empty),
                    points = f.GetItemAsInt64("points", 0)
                };
                foreach (CStorageFolder m in Hero.folders(f, "members"))
                {
                    int clientId = m.GetItemAsInt("client_id");
                    clan.members.Add(new ClanDescription.ClanMember { heroId = (ulong)clientId, clientId = clientId, memberType = (ClanDescription.ClanMember.MemberType)m.GetItemAsInt("type", 0) });
                }
                foreach (CStorageFolder m in Hero.folders(f, "invited"))
                    clan.invited.Add(m.GetItemAsInt("client_id"));
                social.clans.Add(clan);
            }
            foreach (CStorageFolder f in Hero.folders(folder, "gifts"))
                social.gifts.Add(new PlayerGiftInfo { fromPlayer = (ulong)f.GetItemAsInt("from"), itemId = f.GetItemAsUInt("item"), time = f.GetItemAsUInt("time") });
            foreach (CStorageFolder f in Hero.folders(folder, "gifted"))
                social.gifted.Add(f.GetItemAsInt("client_id"));
            return social;
        }

        public Neighbour neighbour(int clientId)
        {
            return neighbours.Find(n => n.clientId == clientId);
        }

        public Clan clanOf(int clientId)
        {
            return clans.Find(c => c.contains(clientId));
        }

        public Clan clan(ulong id)
        {
            return clans.Find(c => c.id == id);
        }

        /// <summary>The gift a hero of this level gives: the item of the highest level entry not above it, or 0.</summary>
        public uint giftItem(uint level)
        {
            uint item = 0;
            foreach (KeyValuePair<uint, uint> entry in giftItems)
            {
                if (entry.Key <= level)
                    item = entry.Value;
            }
            return item;
        }

        /// <summary>The chat room of this type and id, made on first use.</summary>
        public ChatRoom room(ChatRoomTypes type, long id)
        {
            long key = ((long)type << 56) ^ id;
            ChatRoom room;
            if (!rooms.TryGetValue(key, out room))
            {
                room = new ChatRoom(type, id);
                rooms.Add(key, room);
            }
            return room;
        }
    }
}
