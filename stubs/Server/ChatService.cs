// The server stand-in's RIChatService: decodes the calls by the keys of the client's proxy RIChatService and answers from the
// hero's state and the game's data.

namespace GameServer
{
    public partial class ChatService : ServerEntity
    {
        public ChatService(Player player) : base(player, ZENRAVIA.Server.Location.RIChatService._typeId, "RIChatService")
        {
        }
    }
}
