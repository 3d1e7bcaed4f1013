// The server stand-in's RIChatService: decodes the calls by the keys of the client's proxy RIChatService (key 1).
// requestChatWithPlayer answers with the code the client shows as MT_PrivateChatError_<code>: the stand-in's one hero
// asking for itself gets 2; any other hero is not connected (the neighbours never connect), 1. No private room opens.

namespace GameServer
{
    public partial class ChatService : ServerEntity
    {
        public const byte NotOnline = 1;
        public const byte WithHimself = 2;

        public ChatService(Player player) : base(player, ZENRAVIA.Server.Location.RIChatService._typeId, "RIChatService")
        {
            on(0, "requestChatWithPlayer", args => (int)args[1] == player.hero.clientId ? WithHimself : NotOnline);
        }
    }
}
