// The battle area's RAILocation calls (keys as AI/RProxy.AI.RAILocation.cs sends them): message 6 starts a battle on a
// node's army (the army's session id; 1 an army, 2 a dungeon); message 2 the unit picked from a medal of valor
// (Player.Valor.cs); the friends a dungeon asks for, bought in the item mall
// (getDungeonTradeContext); the PvP pool (tryJoinPvPPool answers with the pool's
// figures and pairs the hero with a rival when the seek's time has passed, leavePvPPool takes the hero out); the PvP
// top (the hero and the rivals by the ratings the server holds, the highest first); the scrolls of the hot spells panel.
using System.Collections.Generic;
using Network.Core.RClasses;
using SharedTypes;

namespace GameServer
{
    public partial class LocationService
    {
        private bool _seeking;

        partial void registerBattle()
        {
            message(6, "START_BATTLE", (objectTo, strData, data) =>
            {
                uint sessionId;
                if (uint.TryParse(strData, out sessionId))
                    player.startNodeBattle(sessionId, data == 2);
                else
                    player.client.onStartBattleFailed((int)ZalsaRio.UnityClient.BattleStartErrorCodes.CantFindArmyById);
            });
            message(Protocol.MessageTypes.ValorMedalSelectUnit, "VALOR_MEDAL_SELECT_UNIT", (objectTo, strData, data) => player.pickValorUnit(strData, data));
            on(0, "getDungeonTradeContext", args =>
            {
                string context = player.dungeonTrade((uint)(int)args[1], (int)args[2]);
                ServerHost.Log("dungeon friends: trade of " + args[2] + " for army " + args[1] + (context.Length > 0 ? ": " + context : ": refused"));
                return context;
            });
            on(53, "tryJoinPvPPool", args =>
            {
                TryJoinPvPPoolResult result = new TryJoinPvPPoolResult(_joinPool());
                result.playersOnServer = hero.rivals.Count + 1;
                result.avrSeekTime = 2f;
                _seeking = result.result == TryJoinPvPPoolResult.JoinPoolResult.Ok;
                if (_seeking)
                {
                    // The pool pairs the hero once the seek's time has passed.
                    player.lobby.after(result.avrSeekTime, () =>
                    {
                        if (_seeking && !player.startRivalBattle())
                            player.client.onStartBattleFailed((int)ZalsaRio.UnityClient.BattleStartErrorCodes.OpponentIsOffline);
                        _seeking = false;
                    });
                }
                return StructSerializer.toArray(ref result);
            });
            on(43, "leavePvPPool", args =>
            {
                bool was = _seeking;
                _seeking = false;
                if (was)
                    player.client.onStartBattleFailed((int)ZalsaRio.UnityClient.BattleStartErrorCodes.ImCanceledMyBattleRequest);
                return null;
            });
            on(9, "getPvpTop", args =>
            {
                PvpTopHeroes top = new PvpTopHeroes();
                top.topHeroes.Add(new PvpTopHeroEntry(player.playerId.value, hero.name, player.social.elo));
                foreach (Hero.Rival rival in hero.rivals)
                    top.topHeroes.Add(new PvpTopHeroEntry(Player.rivalId(rival).value, rival.name, rival.elo));
                top.topHeroes.Sort((a, b) => b.heroRating.CompareTo(a.heroRating));
                return StructSerializer.toArray(ref top);
            });
            on(5, "setScrollOnHotSpellsPanel", args =>
            {
                int position = (int)args[1];
                uint scroll = (uint)(int)args[2];
                while (hero.hotSpells.Count <= position && position < SharedTypes.HotSpells.DEFAULT_HOT_SPELLS * SharedTypes.HotSpells.HOT_SPELLS_PER_ROW)
                    hero.hotSpells.Add(uint.MaxValue);
                if (position >= 0 && position < hero.hotSpells.Count)
                {
                    int old = hero.hotSpells.IndexOf(scroll);
                    if (old >= 0)
                        hero.hotSpells[old] = uint.MaxValue;
                    hero.hotSpells[position] = scroll;
                    player.heroChanged();
                }
                return null;
            });
        }

        // The pool's conditions: the level PvP opens at, an army, the stamina a rated battle takes.
        private TryJoinPvPPoolResult.JoinPoolResult _joinPool()
        {
            Logic.BaseCoefficients coefficients = new Logic.BaseCoefficients();
            coefficients.Load(Logic.LogicSession.DATA_PATH);
            if (hero.level < coefficients.minPvPLevel)
                return TryJoinPvPPoolResult.JoinPoolResult.PlayerLevelTooSmallForBattle;
            if (!hero.army.Exists(s => s.count > 0))
                return TryJoinPvPPoolResult.JoinPoolResult.Error_ArmyTooSmall;
            if (hero.stamina < coefficients.staminaPerRatedPvPBattle)
                return TryJoinPvPPoolResult.JoinPoolResult.Error_NotEnoughStamina;
            return player.battle != null || hero.rivals.Count == 0 ? TryJoinPvPPoolResult.JoinPoolResult.Error_Unknown : TryJoinPvPPoolResult.JoinPoolResult.Ok;
        }
    }
}
