// The castle area's RAILocation calls of the raid on a rival's castle (keys as AI/RProxy.AI.RAILocation.cs sends them):
// getApvpOpponent (18) answers with the opponent the raid is offered, startApvpBattleRequest (1: the defender's hero id,
// whether he is the offered opponent) starts the siege of his castle and answers whether it started,
// getRePickApvpOpponentTradeContext (46) answers with the trade that buys another opponent (Player.Siege.cs).
using Network.Core.RClasses;
using SharedTypes;

namespace GameServer
{
    public partial class LocationService
    {
        private void registerSiege()
        {
            on(18, "getApvpOpponent", args =>
            {
                BattleHeroDescription opponent = player.describeRaidOpponent();
                ServerHost.Log("raid opponent: " + (opponent.clientId >= 0 ? opponent.name + ", level " + opponent.level : "none"));
                return StructSerializer.toArray(ref opponent);
            });
            on(1, "startApvpBattleRequest", args => player.startSiege((ulong)(long)args[1], (bool)args[2]));
            on(46, "getRePickApvpOpponentTradeContext", args =>
            {
                RePickApvpOpponentContext context = player.raidRepickTrade();
                ServerHost.Log("raid re-pick: " + (context.tradeContextId.Length > 0 ? context.tradeContextId + ", legion " + context.legion : "refused"));
                return StructSerializer.toArray(ref context);
            });
        }
    }
}
