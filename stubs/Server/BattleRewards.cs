// The result of a finished battle as the server stand-in computes it from its copy of the battle: each side's losses
// (the stacks' start and current counts), the gold of the game's BattleReward.Gold rules and the experience of
// BattleReward.Experience for the winner (the killed enemies' leadership weighed by tier), the scrolls used; an escape
// earns nothing. A rated battle takes the stamina of the game's coefficients and moves the hero's rating by the Elo rule
// (the K of his legion in battle.xml); the result carries the hero's rating after it.
using System;
using System.Collections.Generic;
using Battle1;
using BattleLogic1;
using BattleReward;
using SharedTypes;
using Units;

namespace GameServer
{
    public static class BattleRewards
    {
        public static BattleResult compute(BattleService battle, BattleEndType endType, DateTime started)
        {
            BattleLogic bl = battle.arena.bl;
            Player player = battle.player;
            ArmyOwnerPlayer hero = bl.armyOwnerContainer.getPlayer(player.playerId);
            List<UnitStackBase> stacks = battle.arena.stacks(null);
            bool win = endType == BattleEndType.WinHero;

            BattleResult r = new BattleResult();
            r.battleEndType = endType;
            r.battleMode = bl.battleMode;
            r.battleId = battle.data.battleId;
            r.heroId = player.playerId.value;
            r.isOnline = true;
            r.playerLvlBeforeBattle = player.hero.level;
            r.startTime = (int)new DateTimeOffset(started).ToUnixTimeSeconds();
            r.endTime = Player.serverUnixTime;
            r.staminaForBattle = battle.army != null && endType != BattleEndType.EscapeHero ? battle.army.stamina
                : battle.rated ? Math.Abs(BattleLogic.getBaseCoefficients().staminaPerRatedPvPBattle) : 0;
            r.armiesState = new List<BattleResult.ArmyState>();
            r.addItems = hero.commonLootOfBattleItems ?? new List<InventoryItemDescription>();

            Gold.Data gold = new Gold.Data();
            gold.battleMode = bl.battleMode;
            gold.aggressorIsWin = win;
            gold.aggressor.desc = hero.battleHeroDesc;
            gold.aggressor.eloRating = (int)hero.battleHeroDesc.pvpHeroInfo.iEloRating;
            gold.aggressor.inArmyOnlyOneRace = ArmyDescription.isTheSameRace(hero.battleHeroDesc.activeArmyDescription.stacks);
            BattleHeroDescription enemy = null;
            bl.armyOwnerContainer.enumAll(owner =>
            {
                BattleResult.ArmyState state = new BattleResult.ArmyState(owner.objectId, owner.getLevel());
                List<Gold.StackState> goldStates = owner == hero ? gold.aggressor.armyState : gold.defenderMob.armyState;
                foreach (UnitStackBase us in stacks)
                {
                    if (us.owner != owner.objectId)
                        continue;
                    uint dead = (uint)Math.Max(0, us.startCount - us.currCount);
                    state.creatures.Add(new BattleResult.ArmyState.CreatureDesc(us.unitBase.creatureId, us.unitBase.tier)
                    {
                        livingCount = (uint)us.currCount, deadCountForServer = dead, deadCountForClient = dead, lostCount = dead,
                    });
                    goldStates.Add(new Gold.StackState(dead, (uint)us.startCount, (uint)us.unitBase.leaderCost, us.unitBase.tier));
                }
                r.armiesState.Add(state);
                if (owner != hero)
                {
                    r.enemyId = owner.objectId.value;
                    ArmyOwnerPlayer other = owner as ArmyOwnerPlayer;
                    enemy = other != null ? other.battleHeroDesc : new BattleHeroDescription { level = owner.getLevel() };
                }
            });
            if (bl.isAsyncPvp)
            {
                gold.defenderPlayer.desc = enemy;
                gold.defenderPlayer.armyState = gold.defenderMob.armyState;
                gold.defenderPlayer.eloRating = (int)enemy.pvpHeroInfo.iEloRating;
                if (GameCore.getSession().ratingsManagerData == null)
                    GameCore.getSession().ratingsManagerData = player.hero.ratings;
            }
            gold.defenderMob.objectId = new Protocol.ObjectId(r.enemyId);

            r.resetGoldReward();
            r.addExp = 0;
            if (endType != BattleEndType.EscapeHero)
            {
                Gold.calc(gold);
                r.goldReward = gold.aggressor.result;
                if (win)
                    r.addExp = (int)BattleReward.Experience.forWinner(hero.battleHeroDesc, enemy, _killed(gold.defenderMob.armyState), true, gold.aggressor.inArmyOnlyOneRace);
            }

            BattleResult.BattleScrollUsageInfo usage = new BattleResult.BattleScrollUsageInfo { heroId = r.heroId, scrollsUsageInfo = new List<SpellbookDescription.ScrollUsageInfo>() };
            foreach (BattleLogic1.HotSpells.HotSpellData spell in hero.hotSpells.hotSpells)
            {
                InventoryItemDescription owned = hero.battleHeroDesc.spellbook.findScroll(spell.scrollId);
                if (owned != null && (long)owned.count > spell.count)
                    usage.scrollsUsageInfo.Add(new SpellbookDescription.ScrollUsageInfo { scrollItemId = spell.scrollId, timesUsed = (uint)owned.count - (uint)spell.count });
            }
            r.battleScrollsUsageInfo = new List<BattleResult.BattleScrollUsageInfo> { usage };
            if (battle.rated)
                r.deltaEloRating = _eloChange(player, battle.rival.elo, win);
            r.newEloRating = (uint)Math.Round(player.social.elo + r.deltaEloRating);
            return r;
        }

        // The Elo rule: the K of the hero's legion times the score (1 a win, 0 else) less the score his rating and the
        // rival's led to expect, 1 / (1 + 10^((rival - hero) / 400)).
        private static int _eloChange(Player player, double rivalElo, bool win)
        {
            double elo = player.social.elo;
            double expected = 1 / (1 + Math.Pow(10, (rivalElo - elo) / 400));
            return (int)Math.Round(player.hero.legionK[player.hero.ratings.getLegion(elo)] * ((win ? 1 : 0) - expected));
        }

        // The killed foes' leadership, each weighed by its tier (BaseCoefficients.getExpTierMult), as the experience rules
        // take it.
        private static double _killed(List<Gold.StackState> states)
        {
            double killed = 0;
            foreach (Gold.StackState st in states)
                killed += BattleLogic.getBaseCoefficients().getExpTierMult(st.tier) * st.deadCount * st.leaderShipCost;
            return killed;
        }
    }
}
