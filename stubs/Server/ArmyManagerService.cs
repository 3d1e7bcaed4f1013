// The server stand-in's RIArmyManager: decodes the calls by the keys of the client's proxy RIArmyManager and answers from the
// hero's state and the game's data.

namespace GameServer
{
    public partial class ArmyManagerService : ServerEntity
    {
        public ArmyManagerService(Player player) : base(player, ZENRAVIA.Server.Location.ArmyManager.RIArmyManager._typeId, "RIArmyManager")
        {
        }
    }
}
