// The server stand-in's chat rooms: a room (global, a clan's, a private one) holds the players in it, each through its
// own RIChatRoomForClient object (keys as the client's proxy ZENRAVIA/Server/ChatServer sends them: sendMessage key 1,
// removeMe none), so that a call tells who sent it. A line sent to a room goes to every player in it through the
// client's ChatClient (RIChatClient.onChatMsg), the sender included: the client shows its own line only then. A line
// that starts with the megaphone command goes to every player of the server (onMegaphoneMsg) when the sender holds the
// megaphone licence.
using System.Collections.Generic;
using Network.Core.RClasses;
using Protocol;
using ZalsaRio.UnityClient;
using ZENRAVIA.Server.ChatServer;

namespace GameServer
{
    public class ChatRoom
    {
        private readonly List<ChatRoomService> _members = new List<ChatRoomService>();

        public ChatRoom(ChatRoomTypes type, long id)
        {
            this.type = type;
            this.id = id;
        }

        public ChatRoomTypes type { get; private set; }
        public long id { get; private set; }

        public bool has(Player player)
        {
            return _members.Exists(m => m.player == player);
        }

        /// <summary>Puts the player in the room and gives its client the room (setChatRoom).</summary>
        public void join(Player player)
        {
            if (player.chatClient == null || has(player))
                return;
            ChatRoomService member = new ChatRoomService(player, this);
            _members.Add(member);
            player.chatClient.setChatRoom((byte)type, id, (RIChatRoomForClient)player.lobby.ptr(member));
        }

        public void leave(Player player)
        {
            _members.RemoveAll(m => m.player == player);
        }

        public void say(Player from, string text)
        {
            ChatCacheEntry entry = new ChatCacheEntry();
            entry.nick = from.hero.name;
            entry.chevron = from.clanChevron;
            entry.id = from.hero.clientId;
            entry.heroId = from.playerId.value;
            entry.message = text;
            byte[] data = StructSerializer.toArray(ref entry);
            _members.RemoveAll(m => !m.player.connected);
            foreach (ChatRoomService member in _members)
                member.player.chatClient.onChatMsg((byte)type, id, data);
        }
    }

    public class ChatRoomService : ServerEntity
    {
        /// <summary>The chat's megaphone command (Chat.Consts.CHAT_CMD_MEGAPHONE).</summary>
        public const string Megaphone = "/mphone ";

        public ChatRoomService(Player player, ChatRoom room) : base(player, RIChatRoomForClient._typeId, "RIChatRoomForClient")
        {
            on(0, "removeMe", args =>
            {
                room.leave(player);
                return 0;
            });
            on(1, "sendMessage", args =>
            {
                string text = (string)args[1] ?? string.Empty;
                if (text.StartsWith(Megaphone))
                    _megaphone(text.Substring(Megaphone.Length).Trim());
                else
                    room.say(player, text);
                return null;
            });
        }

        private void _megaphone(string text)
        {
            SharedTypes.GlobalImpacts.GlobalImpactDescription licence;
            if (text.Length == 0 || !SharedTypes.GlobalImpacts.licenseIsPresent(player.describe().licenses, Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicenseMegaphone, out licence))
            {
                ServerHost.Log("megaphone refused: " + (text.Length == 0 ? "no text" : "no megaphone licence"));
                return;
            }
            foreach (Player other in player.lobby.players)
            {
                if (other.chatClient != null)
                    other.chatClient.onMegaphoneMsg(false, player.hero.name, player.clanChevron, text);
            }
        }
    }
}
