// The castle area's raid on a rival's castle (RAILocation getApvpOpponent and startApvpBattleRequest, answered by
// LocationService.Siege.cs): the raid is offered the rival whose level is nearest the hero's among those whose castle the
// data holds (Hero.Siege.cs), described with the garrison that defends it; the attack on him is a siege: an asynchronous
// battle against that garrison on the arena of his castle (data/asynch_pvp_battle through the game's AsyncPvpArenaList:
// the scene and the board), the garrison strengthened by the castle's structures (their battle values in data/castle, as
// ClientAPvpInfo's buffs). It opens at the level and takes the army and the stamina of the game's coefficients. A re-pick
// bought in the item mall passes over the opponent offered.
using System;
using System.Collections.Generic;
using BattleClientProtocol;
using Castle;
using Logic;
using SharedTypes;

namespace GameServer
{
    public partial class Player
    {
        private static AsyncPvpArenaList s_siegeArenas;
        /// <summary>The rival the hero passed over by a re-pick of the raid's opponent (null: none).</summary>
        private Hero.Rival _raidPassed;

        /// <summary>
        /// The rival the raid is offered: of those with a castle, the one whose level is nearest the hero's, other than the
        /// one passed over by a re-pick while another is left; null when none.
        /// </summary>
        public Hero.Rival raidOpponent()
        {
            return nearestRival(r => hero.castleOf(r) != null && r != _raidPassed) ?? nearestRival(r => hero.castleOf(r) != null);
        }

        /// <summary>
        /// The re-pick of the raid's opponent (RAILocation getRePickApvpOpponentTradeContext): the trade of base_coefficients'
        /// rePickApvpOpponentItemId at the price of the hero's legion (the lot's feature key); once paid, the item is spent,
        /// the opponent offered is passed over and the client drops the one it holds (MESSAGE_TYPE_RESET_APVP_OPPONENT).
        /// </summary>
        public RePickApvpOpponentContext raidRepickTrade()
        {
            uint item = ArmyRules.instance.coefficients.rePickApvpOpponentItemId;
            int legion = hero.ratings.getLegion(social.elo);
            Hero.Rival offered = raidOpponent();
            string context = offered == null ? string.Empty : mall.openTrade(hero, item, 1, () =>
            {
                Mall.take(hero, item);
                _raidPassed = offered;
                storedEvent(EVENT_MESSAGE_TYPES.MESSAGE_TYPE_RESET_APVP_OPPONENT, new UInt64DataStruct(rivalId(offered).value));
            }, legion);
            return new RePickApvpOpponentContext { tradeContextId = context, legion = legion };
        }

        /// <summary>
        /// The raid's opponent as the garrison's form shows him: the copy of the rival with his army and his castle's
        /// garrison; an empty description when no rival has a castle.
        /// </summary>
        public BattleHeroDescription describeRaidOpponent()
        {
            Hero.Rival rival = raidOpponent();
            if (rival == null)
                return new BattleHeroDescription();
            BattleHeroDescription d = rivalCopy(rival, rival.army);
            d.garrisonArmyDescription = rivalCopy(rival, hero.castleOf(rival).garrison).activeArmyDescription;
            return d;
        }

        /// <summary>
        /// The siege of the defender's castle (his hero id; fromPool: the raid's offered opponent): refused, with the
        /// reason logged, for a hero who is no rival with a castle (or not the one offered), below the raid's level, with
        /// fewer stacks than it asks or too little stamina; else the battle starts and its stamina is taken.
        /// </summary>
        public bool startSiege(ulong defender, bool fromPool)
        {
            BaseCoefficients rules = ArmyRules.instance.coefficients;
            int stamina = Math.Abs(rules.staminaPerAsyncPvPBattle);
            Hero.Rival rival = hero.rivals.Find(r => rivalId(r).value == defender);
            Hero.RivalCastle castle = hero.castleOf(rival);
            string refused = castle == null || (fromPool && rival != raidOpponent()) ? "no castle of hero " + defender + " to raid"
                : hero.level < rules.aPvPStartLevel ? "level " + hero.level + " is below " + rules.aPvPStartLevel
                : hero.army.FindAll(s => s.count > 0).Count < rules.minimumArmyStacksForRatedPvPBattle ? "too few stacks in the army"
                : hero.stamina < stamina ? "too little stamina" : null;
            AsyncPvpArenaConfig arena = refused == null ? _siegeArena(castle.arena) : null;
            if (refused == null && arena == null)
                refused = "no raid arena in the game's data";
            else if (refused == null && !startRivalBattle(rival, castle.garrison, arena.sceneName, arena.gridName,
                new ClientAPvpInfo { arenaId = arena.arenaId, buffsList = _castleBuffs(castle) }))
                refused = "the battle did not start";
            if (refused != null)
            {
                ServerHost.Log("raid on " + defender + " refused: " + refused);
                return false;
            }
            hero.stamina -= stamina;
            heroChanged();
            return true;
        }

        // The arena of the game's raid arenas (data/asynch_pvp_battle) the castle names, else the default one.
        private static AsyncPvpArenaConfig _siegeArena(string name)
        {
            if (s_siegeArenas == null)
            {
                s_siegeArenas = new AsyncPvpArenaList();
                s_siegeArenas.loadData(ResourceLoader.loadData(AsyncPvpArenaList.listFolderName, null, false, false));
            }
            return s_siegeArenas.getData(name, true);
        }

        // The defence each structure of the castle gives its defenders at its level (data/castle's battle values).
        private static List<ClientAPvpInfo.BuffInfo> _castleBuffs(Hero.RivalCastle castle)
        {
            List<ClientAPvpInfo.BuffInfo> buffs = new List<ClientAPvpInfo.BuffInfo>();
            if (CastleManagerService.description == null)
                return buffs;
            foreach (CastleStructure s in castle.structures)
            {
                StructureUpgradeDescription level = s.getUpgrade();
                if (level != null && level.battleParams != null && level.battleParams.defenceBuff != 0)
                    buffs.Add(new ClientAPvpInfo.BuffInfo(s.structureType, 0, level.battleParams.defenceBuff));
            }
            return buffs;
        }
    }
}
