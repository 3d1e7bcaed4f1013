/*
 * Computes each side's gold reward after a battle. A caller fills a Data with both sides'
 * PlayerInfo or MobInfo, with createPlayerData and createMobData loading army losses, then calc
 * picks the formula by battle mode and writes the amounts into each PlayerInfo.result. Players are
 * paid from the opponent's dead leadership cost, scaled by level and rating gap, and bonuses
 * derive from that base. Asynchronous PvP scales everything and then moves stolen gold from loser
 * to winner, while PvE pays only a winning aggressor. Coefficients come from the BattleLogic base
 * coefficients and the session's experience and rating tables.
 */
using System;
using System.Collections.Generic;

using uint64 = System.UInt64;

using Logger = Common.Logger.Logger;

namespace BattleReward {

    // базовое вознаграждения оценивается независимо для каждого столкнувшегося с противником
    public static class Gold {

        private static readonly Logger _log = Logger.get(typeof(Gold));

        /// <summary>
        /// Per-player breakdown of the reward; the bonus fields are derived from baseGold by
        /// _calcBonus, and getSumm folds everything into one signed total.
        /// </summary>
        public class Reward : Network.Core.BinSaver.IDataStruct {

            public uint baseGold           = 0;   // награда с убитых отрядов для данной битвы
            public uint onlyOneRaceBonusGold = 0;   // бонус, если в армии отряды одной расы
            public uint friendBonusGold      = 0;   // бонус, если битву задружился
            public uint legionBonusGold      = 0;   // бонус за легион по рейтингу
            public uint otherBonusGold       = 0;   // бонус от модификаторов героя (относительный и абсолютный)
            public int  stolenGold        = 0;   // для PvP - сколько золота отобрали, знак соответственно (отняли или добавили)
            /// <summary>
            /// Set true by _calcBonus when the friend bonus is granted; after a lost PvE battle it
            /// only copies PlayerInfo.giveFriendBonus.
            /// </summary>
            public bool giveFriendBonusGold = false;

            /// <summary>
            /// Fields are written in this fixed order, so adding, removing or reordering a field
            /// changes what the saver emits.
            /// </summary>
            void Network.Core.BinSaver.IDataStruct.serialize(Network.Core.BinSaver.ISaver saver) {
                saver.Add(ref baseGold);
                saver.Add(ref onlyOneRaceBonusGold);
                saver.Add(ref friendBonusGold);
                saver.Add(ref legionBonusGold);
                saver.Add(ref otherBonusGold);
                saver.Add(ref stolenGold);
                saver.Add(ref giveFriendBonusGold);
            }

            /// <summary>
            /// The five uint fields add in uint arithmetic, then the signed stolenGold promotes the
            /// sum to long before clamping into int range; base 200 with stolen -500 gives -300.
            /// </summary>
            public int getSumm() {
                long summ = baseGold + onlyOneRaceBonusGold + friendBonusGold + legionBonusGold + otherBonusGold + stolenGold;
                return (int)System.Math.Max(int.MinValue, System.Math.Min(summ, int.MaxValue));
            }

            /// <summary>
            /// calc assigns only the fields its mode computes and never calls this, so a Reward
            /// reused across battles needs reset first.
            /// </summary>
            public void reset() {
                baseGold = 0;
                onlyOneRaceBonusGold = 0;
                friendBonusGold = 0;
                legionBonusGold = 0;
                otherBonusGold = 0;
                stolenGold = 0;
                giveFriendBonusGold = false;
            }

            /// <summary>
            /// Placeholder indices do not follow argument order, but each still matches its label,
            /// so change labels and arguments together.
            /// </summary>
            public override string ToString() {
                return string.Format("baseGold={0}, onlyOneRaceBonusGold={1}, friendBonusGold={2}, legionBonusGold={5}, otherBonusGold={3}, stolenGold={4}, giveFriendBonusGold={6}",
                                      baseGold, onlyOneRaceBonusGold, friendBonusGold, otherBonusGold, stolenGold, legionBonusGold, giveFriendBonusGold);
            }
        }


        /// <summary>
        /// Input and output of calc for one battle: both sides' info plus mode flags, with results
        /// landing in the PlayerInfo.result objects.
        /// </summary>
        public class Data {
            /// <summary>
            /// Defaults describe a won asynchronous PvP with stolen gold enabled; both defender
            /// objects start allocated, and ToString prefers defenderPlayer while it is non-null.
            /// </summary>
            public Battle1.BattleMode   battleMode          = Battle1.BattleMode.AsyncPvp;
            public bool                 aggressorIsWin      = true;
            public bool                 calcStolenGold      = true;
            // для игроков должны быть заполнены - desc, inArmyOnlyOneRace, eloRating и armyState
            public PlayerInfo           aggressor           = new PlayerInfo();        // активный - может быть победитель или проигравший
            public PlayerInfo           defenderPlayer      = new PlayerInfo();        // защищающий - может быть победитель или проигравший
            public MobInfo              defenderMob         = new MobInfo();           // PVE - защищет моб

            /// <summary>
            /// Returns the live Reward object, not a copy, so callers see later changes made by
            /// calc.
            /// </summary>
            public Reward               getReward(Battle1.SideType sideType) {
                Reward result = null;
                if(sideType == Battle1.SideType.AGGRESSOR) {
                    result = aggressor.result;
                }
                else if(sideType == Battle1.SideType.DEFENDER) {
                    // A null defenderPlayer yields null here, and so does any side other than
                    // aggressor or defender, after an error is logged.
                    if(null != defenderPlayer) {
                        result = defenderPlayer.result;
                    }
                }
                else {
                    _log.ErrorA("BattleReward.Gold.Data.getReward(): try get reward for unknown side = '{0}'", sideType);
                }

                return result;
            }

            public override string ToString() {
                object defender = null != defenderPlayer ? ((object)defenderPlayer) : ((object)defenderMob);
                return string.Format("battleMode={0}, aggressorIsWin={1}, calcStolenGold={2}{3}aggressor:{4}{5}defender:{6}",
                                      battleMode, aggressorIsWin, calcStolenGold,
                                      System.Environment.NewLine, aggressor.ToString(),
                                      System.Environment.NewLine, defender);
            }
        }

        /// <summary>
        /// One player's battle state and reward; desc must be set before calc or ToString, since
        /// both read level, money and bonus modifiers from it.
        /// </summary>
        public class PlayerInfo {
            public SharedTypes.BattleHeroDescription    desc                = null;
            public List<StackState>                     armyState           = new List<StackState>();   // заполняется в функции BattleReward.Gold.createPlayerData()
            public bool                                 inArmyOnlyOneRace   = false;
            public bool                                 giveFriendBonus     = false;    // указывает - бонус с задружившихся следует учитывать (если игрок был атакующим напр.)
            public int                                  eloRating           = 0;
            public Reward                               result              = new Reward();

            /// <summary>
            /// The army prints as "null", "empty" or one StackState per line.
            /// </summary>
            public override string ToString() {
                string army = "null";
                if(null != armyState) {
                    if(0 == armyState.Count) {
                        army = "empty";
                    }
                    else {
                        army = System.Environment.NewLine;
                        armyState.ForEach((StackState st) => {
                            army += string.Format("{0}{1}", st.ToString(), System.Environment.NewLine);
                        });
                    }
                }

                return string.Format("giveFriendBonus={0}, inArmyOnlyOneRace={1}, armyState:{2}, heroDesc:{3}, reward:{4}{5}",
                                      giveFriendBonus, inArmyOnlyOneRace, army, 
                                      _getHeroDesc(),
                                      System.Environment.NewLine, result.ToString());
            }

            /// <summary>
            /// Dereferences desc and desc.pvpHeroInfo directly, so a PlayerInfo not yet filled by
            /// createPlayerData fails here.
            /// </summary>
            private string _getHeroDesc() {
                return string.Format("{0}heroLevel={1}, money={2}, {3}{4}", 
                    System.Environment.NewLine, desc.level, desc.money, desc.pvpHeroInfo.ToString(), System.Environment.NewLine);
            }
        }

        /// <summary>
        /// PvE opponent: only its id and per-stack losses, with no reward of its own.
        /// </summary>
        public class MobInfo {
            public Protocol.ObjectId    objectId    = Protocol.ObjectId.invalidId;
            public List<StackState>     armyState   = new List<StackState>();   // заполняется в функции BattleReward.Gold.createMobData()

            public override string ToString() {
                string tmp = "null";
                if(null != armyState) {
                    if(0 == armyState.Count) {
                        tmp = "empty";
                    }
                    else {
                        tmp = System.Environment.NewLine;
                        armyState.ForEach((StackState st) => {
			                tmp += string.Format("{0}{1}", st.ToString(), System.Environment.NewLine);
                        });
                    }
                }

                return string.Format("MobObjectId={0}, creatures:{1}", objectId, tmp);
            }
        }

        // состояние юнита при окончании битвы
        public class StackState {
            public uint         deadCount       = 0;
            public uint         startCount      = 0;
            public uint         leaderShipCost  = 0;
            /// <summary>
            /// MAX_VAL is the default before the constructor assigns a real tier.
            /// </summary>
            public Units.UnitTir tier           = Units.UnitTir.MAX_VAL;

            public StackState(uint deadCount, uint startCount, uint leaderShipCost, Units.UnitTir tier) {
                this.deadCount       = deadCount;
                this.startCount      = startCount;
                this.leaderShipCost  = leaderShipCost;
                this.tier            = tier;
            }

            public override string ToString() {
                return string.Format("deadCount={0}, startCount={1}, leaderShipCost={2}, tier={3}",
                    deadCount, startCount, leaderShipCost, tier);
            }
        }


        /// <summary>
        /// Entry point: dispatches on battleMode and writes rewards into data's PlayerInfo results;
        /// PvP modes need aggressor and defenderPlayer both filled, PvE needs aggressor and
        /// defenderMob.
        /// </summary>
        public static void calc(Data data) {
            switch(data.battleMode) {
            case Battle1.BattleMode.AsyncPvp:
                float eloDiffForAggr, eloDiffForDef;
                // The order matters here: base gold and bonuses first, then the asynchronous
                // scaling of those, then stolen gold, which is therefore never scaled.
                _calcGoldOfKilledCreatures(data, out eloDiffForAggr, out eloDiffForDef, true);
                _correctGoldOfKilledCreaturesForAPvp(data.aggressor);
                _correctGoldOfKilledCreaturesForAPvp(data.defenderPlayer);
                if(data.calcStolenGold) { _calcStolenGold(data, eloDiffForAggr, eloDiffForDef); }
                break;
            case Battle1.BattleMode.FriendPvp:
                // Friend battles get no legion bonus; rated matchmaking battles below do.
                _calcGoldOfKilledCreatures(data, false);
                break;
            case Battle1.BattleMode.MmPvp:
                _calcGoldOfKilledCreatures(data, true);                
                break;
            case Battle1.BattleMode.Pve:
                _calcGoldForPve(data);
                break;
            default:
                // Unknown modes log and return, leaving every Reward untouched.
                _log.Error("BattleReward.Gold.calc(): Unknown 'BattleMode' = {0}", data.battleMode);
                return;
            }
        }

        /// <summary>
        /// Rounds to the nearest multiple of range with halves going up: round(1234, 100) is 1200
        /// and round(1250, 100) is 1300; a zero range throws DivideByZeroException.
        /// </summary>
        public static uint round(uint srcVal, uint range) {
            uint delta = srcVal % range;
            uint halfDelta = range / 2;
            uint roundDelta = delta < halfDelta ? 0 : range;

            return ((srcVal / range) * range) + roundDelta;
        }

        /// <summary>
        /// Math.Round uses banker's rounding, so 2.5 becomes 2; negatives become 0 and results
        /// above int.MaxValue are capped.
        /// </summary>
        public static int roundToPositiveInt32(double sourceValue) {
            return (int)System.Math.Min(System.Math.Max(System.Math.Round(sourceValue), 0.0), int.MaxValue);
        }

        /// <summary>
        /// Pays for the mob's losses at the foes rate and the player's own losses at the allies
        /// rate, both chosen by mob army level; with mob losses 200 at 0.5 and player losses 100 at
        /// 0.2, the result is 120 times leadershipToGold.
        /// </summary>
        public static double getGoldByLeadership(uint64 playerLeadershipLosses, ulong mobLeadershipLosses, 
            uint mobArmyLevel
            )
        {
	        global::Experience.ExperienceTable expTable = GameCore.getSession().experienceTable;

	        double mobToGoldFoes = expTable.getMonsterLeadershipToGoldFoes((int)mobArmyLevel);
	        double mobToGoldAllies = expTable.getMonsterLeadershipToGoldAllies((int)mobArmyLevel);

            double resultGold = mobLeadershipLosses * mobToGoldFoes + playerLeadershipLosses* mobToGoldAllies;

	        return resultGold * BattleLogic1.BattleLogic.getBaseCoefficients().leadershipToGold;
        }

        // этот метод заполняет desc, eloRating, inArmyOnlyOneRace, giveFriendBonus и armyState
        internal static bool createPlayerData(BattleLogic1.ArmyOwnerPlayer player, PlayerInfo info, List<Units.UnitStackBase> stacksInBattle) {
            // Returns false and leaves info unchanged when any argument is null.
            bool result = false;
            if(null != player && null != info && null != stacksInBattle) {
                info.desc                   = player.battleHeroDesc;
                info.eloRating              = (int)player.battleHeroDesc.pvpHeroInfo.iEloRating;
         
                info.inArmyOnlyOneRace      = SharedTypes.ArmyDescription.isTheSameRace(player.battleHeroDesc.activeArmyDescription.stacks);
                // Any positive doubled-reward count enables the friend bonus, then the mode rules
                // below may turn it off.
                info.giveFriendBonus        = player.battleHeroDesc.doubledRewardCount > 0;

                // модификаторы бонусов по правилам (asyncPvp : только атакующий, ratedPvp и friendPvp : нет)
                if(info.giveFriendBonus) {
                    // Asynchronous PvP keeps it only for the attacker, rated and friend PvP always
                    // drop it, and any other mode keeps the value from the hero description.
                    if(player.bl.isAsyncPvp) {
                        info.giveFriendBonus = Battle1.SideType.AGGRESSOR == player.startSide;
                    }
                    else if(player.bl.isRatedPvp) {
                        info.giveFriendBonus = false;
                    }
                    else if(player.bl.isFriendPvp) {
                        info.giveFriendBonus = false;
                    }
                }

                // Appends to armyState without clearing it, so calling this twice on one
                // PlayerInfo duplicates every stack.
                _fillStacksState(player.objectId, info.armyState, stacksInBattle);
                result = true;
            }

            return result;
        }

        // этот метод сетит objectId и armyState
        internal static bool createMobData(Protocol.ObjectId objectId, MobInfo info, List<Units.UnitStackBase> stacksInBattle) {
            // Does not check objectId; an invalid id simply matches no stack owners, leaving
            // armyState as it was.
            bool result = false;
            if(null != info && null != stacksInBattle) {
                info.objectId = objectId;
                _fillStacksState(info.objectId, info.armyState, stacksInBattle);
                result = true;
            }

            return result;
        }

        // этот метод добавляет в destination информацию о потерях (погибшие и всего) из source для юнитов которые стояли за владельца objectId
        private static void _fillStacksState(Protocol.ObjectId objectId, List<StackState> destination, List<Units.UnitStackBase> source) {
            // Keeps only stacks whose owner equals objectId and records each one's dead count
            // (start minus current count), start count, leadership cost and tier.
            source.ForEach((Units.UnitStackBase us) => {
                if(objectId == us.owner) {
                    uint deadCount = (uint)System.Math.Max(0, us.startCount - us.currCount);
                    destination.Add(new StackState(deadCount, (uint)us.startCount, 
                                                    (uint)us.unitBase.leaderCost, us.unitBase.tier));
                }
            });
        }

        /// <summary>
        /// Sums tier multiplier times dead count times leadership cost on top of float.Epsilon; one
        /// stack with multiplier 1.5, 4 dead and cost 10 gives 60, and a null or empty list returns
        /// just the epsilon.
        /// </summary>
        private static float _calcDeadLeadershipCost(List<StackState> list) {
            float result = float.Epsilon; // пусть даже нулевой, но надо что бы не было деления на ноль, для этого используем "эпсилон"
            if(null != list && 0 != list.Count) {
                Logic.BaseCoefficients baseCoefficients = BattleLogic1.BattleLogic.getBaseCoefficients();
                list.ForEach((StackState st) => {
                    result += baseCoefficients.getExpTierMult(st.tier) * st.deadCount * st.leaderShipCost;
                });
            }
            return result;
        }

        /// <summary>
        /// Same sum as _calcDeadLeadershipCost but over start counts, giving the whole army's
        /// weighted value rather than its losses.
        /// </summary>
        private static float _calcCommonLeadershipCost(List<StackState> list) {
            float result = float.Epsilon; // пусть даже нулевой, но надо что бы не было деления на ноль, для этого используем "эпсилон"
            if(null != list && 0 != list.Count) {
                Logic.BaseCoefficients baseCoefficients = BattleLogic1.BattleLogic.getBaseCoefficients();
                list.ForEach((StackState st) => {
                    result += baseCoefficients.getExpTierMult(st.tier) * st.startCount * st.leaderShipCost;
                });
            }
            return result;
        }

        /// <summary>
        /// PvE reward goes only to the aggressor and only on a win; the mob side has no Reward.
        /// </summary>
        private static void _calcGoldForPve(Data data) {
            if(data.aggressorIsWin) {
                float mobLeadershipCost = _calcCommonLeadershipCost(data.defenderMob.armyState);
                // The mob's full starting value, truncated to an integer, picks the army level
                // that selects the exchange rates.
                uint mobArmyLevel = SharedTypes.ArmyDescription.getArmyLevel((uint64)mobLeadershipCost);

	            // Casting to uint64 truncates, so the float.Epsilon floor of an empty list becomes
	            // 0 here.
	            uint64 mobLeadershipLosses = (uint64)(_calcDeadLeadershipCost(data.defenderMob.armyState));
	            uint64 playerLeadershipLosses = (uint64)(_calcDeadLeadershipCost(data.aggressor.armyState));
                double goldAmount = getGoldByLeadership(playerLeadershipLosses, mobLeadershipLosses, mobArmyLevel);

                // Math.Max with an int 0 and a double keeps the comparison in double, so a
                // negative amount becomes 0 before the uint cast.
                data.aggressor.result.baseGold = (uint)System.Math.Max(0, System.Math.Round(goldAmount));
                // PvE never adds the legion bonus.
                _calcBonus(data.aggressor, false);
            }
            else {
                // A lost PvE battle sets no gold amounts; only the friend flag is copied.
                data.aggressor.result.giveFriendBonusGold = data.aggressor.giveFriendBonus;
            }
        }

        /// <summary>
        /// Variant for modes that do not need the rating factors afterwards; the out values are
        /// discarded.
        /// </summary>
        private static void _calcGoldOfKilledCreatures(Data data, bool bAddLegionBonus) {
            float _1, _2;
            _calcGoldOfKilledCreatures(data, out _1, out _2, bAddLegionBonus);
        }

        /// <summary>
        /// Both players are paid crosswise: each one's base gold comes from the other side's dead
        /// creatures, that side's level factor and that side's rating factor.
        /// </summary>
        private static void _calcGoldOfKilledCreatures(Data data, out float eloDiffForAggr, out float eloDiffForDef, bool bAddLegionBonus) {
            Logic.BaseCoefficients baseCoefficients = BattleLogic1.BattleLogic.getBaseCoefficients();

            // Reads defenderPlayer and both desc objects directly, so these must be filled before
            // calc reaches any PvP branch.
            float aggressorLeadershipCost = _calcDeadLeadershipCost(data.aggressor.armyState);
            float defenderLeadershipCost = _calcDeadLeadershipCost(data.defenderPlayer.armyState);
            float factorPerLvlAggressor = baseCoefficients.getCreatureCostByLvlCoeff(data.aggressor.desc.level);
            float factorPerLvlDefender = baseCoefficients.getCreatureCostByLvlCoeff(data.defenderPlayer.desc.level);

            // Each factor grows when the named side is rated above its opponent, so beating a
            // higher-rated defender pays the aggressor more.
            eloDiffForAggr = _calcEloDiff(data.aggressor.eloRating - data.defenderPlayer.eloRating);
            eloDiffForDef = _calcEloDiff(data.defenderPlayer.eloRating - data.aggressor.eloRating);

            float goldCoeff = baseCoefficients.battleReward_Gold_CoeffForKilledCreature;

            // With defender losses 500, level factor 2, rating factor 1.2 and gold coefficient
            // 0.1, the aggressor's base is round(120.0), which is 120.
            data.aggressor.result.baseGold = (uint)System.Math.Max(0, System.Math.Round(defenderLeadershipCost * factorPerLvlDefender * eloDiffForDef * goldCoeff));
            data.defenderPlayer.result.baseGold = (uint)System.Math.Max(0, System.Math.Round(aggressorLeadershipCost * factorPerLvlAggressor * eloDiffForAggr * goldCoeff));

            // Bonuses must follow the base gold assignment because each is a share of baseGold.
            _calcBonus(data.aggressor, bAddLegionBonus);
            _calcBonus(data.defenderPlayer, bAddLegionBonus);
        }

        /// <summary>
        /// Linear factor 1 + diff * coefficient, floored at the configured minimum; with
        /// coefficient 0.001 and minimum 0.5, a diff of +200 gives 1.2 and a diff of -800 gives
        /// 0.5.
        /// </summary>
        private static float _calcEloDiff(float eloDiff) {
            Logic.BaseCoefficients baseCoefficients = BattleLogic1.BattleLogic.getBaseCoefficients();
            float minEloDiff = baseCoefficients.battleReward_Gold_EloDiffMin;
            float eloCoeff = baseCoefficients.battleReward_Gold_EloDiffCoeff;

	        return System.Math.Max(minEloDiff, eloDiff * eloCoeff + 1);
        }

        /// <summary>
        /// Fields whose condition is false are not written and keep whatever they held before.
        /// </summary>
        private static void _calcBonus(PlayerInfo playerInfo, bool bAddLegionBonus) {
            Logic.BaseCoefficients baseCoefficients = BattleLogic1.BattleLogic.getBaseCoefficients();
            Reward reward = playerInfo.result;
            if(playerInfo.inArmyOnlyOneRace) {
                // sameRaceExtraBattleReward is a percentage: 20 with a base of 150 gives 30.
                reward.onlyOneRaceBonusGold = (uint)System.Math.Max(0, System.Math.Round(0.01f * baseCoefficients.sameRaceExtraBattleReward * reward.baseGold));
            }
            if(bAddLegionBonus) {
                int iLegion = _getLegion(playerInfo.eloRating);
                reward.legionBonusGold = (uint)System.Math.Max(0, System.Math.Round(baseCoefficients.getLegionBonusGoldCoeff(iLegion) * reward.baseGold));
            }
            // Relative modifier times base plus an absolute amount; base 100, relative 0.1 and
            // absolute 5 give 15.
            reward.otherBonusGold = (uint)System.Math.Max(0, System.Math.Round(reward.baseGold * playerInfo.desc.impactBonus.moneyBattleBonusRelModifer + playerInfo.desc.impactBonus.moneyBattleBonusAbsModifer));

            // Must run last: the friend bonus equals the sum of the four amounts above, doubling
            // the reward before stolen gold.
            if(playerInfo.giveFriendBonus) {
                reward.friendBonusGold = reward.baseGold + reward.onlyOneRaceBonusGold + reward.legionBonusGold + reward.otherBonusGold;
                reward.giveFriendBonusGold = true;
            }
        }

        /// <summary>
        /// Scales every amount except stolenGold by the asynchronous PvP coefficient; each is
        /// rounded on its own, so friendBonusGold can drift by one from the sum of the others, and
        /// with coefficient 0.5 a base of 101 becomes 50 by banker's rounding.
        /// </summary>
        private static void _correctGoldOfKilledCreaturesForAPvp(PlayerInfo info) {
            float asyncPvpCoeff = BattleLogic1.BattleLogic.getBaseCoefficients().battleReward_Gold_AsyncPvpCoeff;
            info.result.baseGold = (uint)System.Math.Round(info.result.baseGold * asyncPvpCoeff);
            info.result.friendBonusGold = (uint)System.Math.Round(info.result.friendBonusGold * asyncPvpCoeff);
            info.result.legionBonusGold = (uint)System.Math.Round(info.result.legionBonusGold * asyncPvpCoeff);
            info.result.onlyOneRaceBonusGold = (uint)System.Math.Round(info.result.onlyOneRaceBonusGold * asyncPvpCoeff);
            info.result.otherBonusGold = (uint)System.Math.Round(info.result.otherBonusGold * asyncPvpCoeff);
        }

        /// <summary>
        /// The loser forfeits a share of its own money, scaled by its rating factor and by the
        /// legion coefficient for its rating, and the winner gains the same amount.
        /// </summary>
        private static void _calcStolenGold(Data data, float eloDiffForAggr, float eloDiffForDef) {
            float stolenGoldByLegionCoeff = 0;
            float eloDiffCoeff = 1.0f;
            long money = 0;
            Logic.BaseCoefficients baseCoefficients = BattleLogic1.BattleLogic.getBaseCoefficients();

            // Every input below is taken from the losing side.
            if(data.aggressorIsWin) {
                int iLegion = _getLegion(data.defenderPlayer.eloRating);
                stolenGoldByLegionCoeff = baseCoefficients.getStolenGoldByLegionCoeff(iLegion);
                eloDiffCoeff = eloDiffForDef;
                money = data.defenderPlayer.desc.money;
            }
            else {
                int iLegion = _getLegion(data.aggressor.eloRating);
                stolenGoldByLegionCoeff = baseCoefficients.getStolenGoldByLegionCoeff(iLegion);
                eloDiffCoeff = eloDiffForAggr;
                money = data.aggressor.desc.money;
            }

            // Loser money 10000, rating factor 1.2 and legion coefficient 0.05 give 600.
            int stolenGold = roundToPositiveInt32(money * eloDiffCoeff * stolenGoldByLegionCoeff);

            // The sign carries direction: +600 for the winner, -600 for the loser.
            if(data.aggressorIsWin) {
                data.aggressor.result.stolenGold = stolenGold;
                data.defenderPlayer.result.stolenGold = -stolenGold;
            }
            else {
                data.aggressor.result.stolenGold = -stolenGold;
                data.defenderPlayer.result.stolenGold = stolenGold;
            }
        }

        /// <summary>
        /// Maps a rating to a legion index through the session's ratings data; the index selects
        /// legion and stolen-gold coefficients.
        /// </summary>
        private static int _getLegion(double eloRating) {
            return GameCore.getSession().ratingsManagerData.getLegion(eloRating);
        }
    }
}
