// The server stand-in's RICastleManager: decodes the calls by the keys of the client's proxy RICastleManager and answers from the
// hero's state and the game's data.

namespace GameServer
{
    public partial class CastleManagerService : ServerEntity
    {
        public CastleManagerService(Player player) : base(player, ZENRAVIA.Server.Location.CastleManager.RICastleManager._typeId, "RICastleManager")
        {
        }
    }
}
