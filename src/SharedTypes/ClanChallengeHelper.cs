/*
 * Builds and checks clan challenge content: it detects changed per-tier win counts, checks whether
 * a hero may enter a subchallenge, checks which units an army may or must field, and generates bot
 * armies for clan PvE subchallenges. GenerateClanPveSubchallanges builds, for each subchallenge, a
 * list of armies whose leadership rises from one to the next. GetChallengeBotArmy later picks one
 * of those armies by the clan's current win count. Army generation draws random stacks from the
 * subchallenge's bot unit pool and writes each decision into a StringBuilder that the caller gets
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common;
using DataStructs;
using Logic;

namespace SharedTypes
{
	public class ClanChallengeHelper
	{
		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ClanChallengeHelper));
		
		/// <summary>
		/// Number of armies generated per subchallenge; GetChallengeBotArmy indexes the resulting
		/// list by win count and falls back to its last entry.
		/// </summary>
		private static int SUBCHALLENGE_GENERATED_ARMIES_COUNT = 50;
        /// <summary>
        /// Inclusive bounds for the random stack count of a generated army; the maximum also limits
        /// when the filler stack may be added.
        /// </summary>
        public static int MIN_CLAN_PVE_STACKS_COUNT = 5;
        public static int MAX_CLAN_PVE_STACKS_COUNT = 7;

		/// <summary>
		/// Why a unit check failed; None is also reported when a required or stacked unit is simply
		/// not listed.
		/// </summary>
		public enum ChallengeUnitFailType
		{
			None = 0,
			insufficientLevel,
			insufficientStack,
			insufficientLeadershipPercent
		}

		/// <summary>
		/// Compares Bronze, Silver, then Gold win counts and stops at the first difference. A null
		/// description counts as zero wins in every tier, so two nulls give false, and null against
		/// a clan with no wins also gives false.
		/// </summary>
		public static bool isChangedWinsCount(ClanDescription oldData, ClanDescription newData)
		{
			bool result = false;
			if (oldData != null || newData != null)
			{
				if (!_isEqualSubchallengeWinsCount(oldData, newData, ClanPvPChallenge.Subchallenge.IndexNumber.Bronze))
				{
					result = true;
				}
				else if (!_isEqualSubchallengeWinsCount(oldData, newData, ClanPvPChallenge.Subchallenge.IndexNumber.Silver))
				{
					result = true;
				}
				else if (!_isEqualSubchallengeWinsCount(oldData, newData, ClanPvPChallenge.Subchallenge.IndexNumber.Gold))
				{
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// True only when progress exists, has the requested challenge id and reports the requested
		/// index as available; the byte is cast straight to IndexNumber. If an earlier condition
		/// fails, subchallenge stays null.
		/// </summary>
		public static bool checkProgress(uint reqChallengeId, byte reqChallengeIndex, ClanDescription.ChallengeProgress currProgress,
			out ClanDescription.ChallengeProgress.Subchallenge subchallenge)
		{
			subchallenge = null;
			return ((currProgress != null) && (reqChallengeId == currProgress.id) && currProgress.isAvailableSubchallenge((ClanPvPChallenge.Subchallenge.IndexNumber)(reqChallengeIndex), out subchallenge));
		}

		public static bool checkConditionStartSubchallenge(ClanPvPChallenge currClanChallenge,
			ClanPvPChallenge.Subchallenge.IndexNumber currSubchallengeIndex, HeroDescription hd, uint clanLevel, out TryJoinPvPPoolResult.JoinPoolResult error)
		{
			uint errorDescr, neccesaryCount;
			return checkConditionStartSubchallenge(currClanChallenge, currSubchallengeIndex, hd, clanLevel, out error, out errorDescr, out neccesaryCount);
		}

		/// <summary>
		/// Runs the checks in a fixed order (minimum Elo, maximum Elo, player level bounds, clan
		/// level bounds) and reports only the first failure. A bound of 0 disables that check,
		/// except minimum Elo, which is always compared. Null inputs, null active army stacks or an
		/// unknown index give false with Error_Unknown. Example: maxPlayerLevel 20 and hero level
		/// 25 give PlayerLevelAboveAllowable, even if the clan level is also out of range.
		/// </summary>
		public static bool checkConditionStartSubchallenge(ClanPvPChallenge currClanChallenge,
			ClanPvPChallenge.Subchallenge.IndexNumber currSubchallengeIndex, HeroDescription hd, uint clanLevel, 
			out TryJoinPvPPoolResult.JoinPoolResult error, out uint errorDesc, out uint neccesaryCount)
		{
			bool result = false;
			error = TryJoinPvPPoolResult.JoinPoolResult.Error_Unknown;
			errorDesc = 0;
			neccesaryCount = 0;
			if ((currClanChallenge != null) && (hd != null) && (hd.activeArmyDescription != null) && (hd.activeArmyDescription.stacks != null))
			{
				ClanPvPChallenge.Subchallenge currSubchallengeInfo;
				if (currClanChallenge.getChallengeByIndex(currSubchallengeIndex, out currSubchallengeInfo))
				{
					if (hd.pvpHeroInfo.eloRating < currSubchallengeInfo.eloRating)
					{
						error = TryJoinPvPPoolResult.JoinPoolResult.RatingLessAllowable;
					}
					else if((currSubchallengeInfo.maxEloRating > 0) && (hd.pvpHeroInfo.eloRating > currSubchallengeInfo.maxEloRating))
					{
						error = TryJoinPvPPoolResult.JoinPoolResult.RatingAboveAllowable;
					}
					else if ((currSubchallengeInfo.minPlayerLevel > 0) && (hd.level < currSubchallengeInfo.minPlayerLevel))
					{
						error = TryJoinPvPPoolResult.JoinPoolResult.PlayerLevelLessAllowable;
					}
					else if ((currSubchallengeInfo.maxPlayerLevel > 0) && (hd.level > currSubchallengeInfo.maxPlayerLevel))
					{
						error = TryJoinPvPPoolResult.JoinPoolResult.PlayerLevelAboveAllowable;
					}
					else if ((currSubchallengeInfo.minClanLevel > 0) && (clanLevel < currSubchallengeInfo.minClanLevel))
					{
						error = TryJoinPvPPoolResult.JoinPoolResult.ClanLevelLessAllowable;
					}
					else if ((currSubchallengeInfo.maxClanLevel > 0) && (clanLevel > currSubchallengeInfo.maxClanLevel))
					{
						error = TryJoinPvPPoolResult.JoinPoolResult.ClanLevelAboveAllowable;
					}
					else
					{
						error = TryJoinPvPPoolResult.JoinPoolResult.Ok;
						result = true;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the army at index WinCount, or the last army once WinCount reaches the list
		/// length. Example: with 50 armies, WinCount 3 gives index 3 and WinCount 60 gives index
		/// 49. Missing or empty data returns null and writes the reason to sb.
		/// </summary>
		internal static ArmyDescription GetChallengeBotArmy(PveClanChallengeInit clanPveInitData,
            ClanPvPChallenge.Subchallenge currentSubchallenge, List<GeneratedSubchallenge> generatedSubchallenges, out StringBuilder sb)
		{
            sb = new StringBuilder();
            if (generatedSubchallenges == null)
		    {
                sb.Append("[GetChallengeBotArmy] GeneratedSubchallenges is null \n");
                return null;
		    }
            GeneratedSubchallenge gs = generatedSubchallenges.FirstOrDefault(g => g.currIndex == currentSubchallenge.currIndex);

            if (gs == null || gs.generatedArmies == null)
		    {
                sb.Append("[GetChallengeBotArmy] Generated subchallenge is null \n");
                return null;
		    }
            if (gs.generatedArmies.Count < 1)
            {
                sb.Append("[GetChallengeBotArmy] No armies generated for subchallenge \n");
                return null;
            }
            GeneratedSubchallenge.SimpleArmyDescription army = null;
            if (gs.generatedArmies.Count > clanPveInitData.WinCount)
            {
                army = gs.generatedArmies[(int)clanPveInitData.WinCount];
            }
            else
            {
                army = gs.generatedArmies[gs.generatedArmies.Count - 1];    
            }
            ArmyDescription result = null;
            if (army != null)
            {
                result = army.ToArmyDescription();
            }
            return result;
		}

	    /// <summary>
	    /// Subchallenges that are null or have no bot units are left out, so the result can be
	    /// shorter than the challenge's list; every subchallenge logs into one shared builder.
	    /// </summary>
	    public static List<GeneratedSubchallenge> GenerateClanPveSubchallanges(ClanPvPChallenge challenge, float powerCurve, float powerTempo, out StringBuilder sb)
	    {
            sb = new StringBuilder();
            var result = new List<GeneratedSubchallenge>();

            foreach (var subchallenge in challenge.subchallenges)
            {
                var generatedSubchallenge = GenerateSubchallenge(subchallenge, powerCurve, powerTempo, sb);
                if (generatedSubchallenge != null)
                {
                    result.Add(generatedSubchallenge);
                }
            }
            return result;
	    }


        /// <summary>
        /// Armies that come out empty are dropped, which shifts every later army to a lower index
        /// in generatedArmies.
        /// </summary>
        static GeneratedSubchallenge GenerateSubchallenge(ClanPvPChallenge.Subchallenge subchallenge, float powerCurve, float powerTempo, StringBuilder sb)
	    {
            if (subchallenge == null || subchallenge.botUnits == null)
            {
                return null;
            }

            var generatedSubchallenge = new GeneratedSubchallenge();
            generatedSubchallenge.currIndex = subchallenge.currIndex;
            sb.Append(string.Format("\n _______Generating {0} subchallenge ___________ \n", generatedSubchallenge.currIndex.ToString()));
            var genArmies = new List<GeneratedSubchallenge.SimpleArmyDescription>();
            for (int i = 0; i < SUBCHALLENGE_GENERATED_ARMIES_COUNT; i++)
            {
                var ldToGenerate = subchallenge.minBotLeadership;
                if (i > 0)
                {
                    // Army 0 uses minBotLeadership unchanged; army i scales it by
                    // (powerTempo^(powerCurve + 1/win))^i. Example: powerTempo 1.1, powerCurve 1
                    // and win 1 give 1.21 per step, so from 1000 army 2 targets 1000 × 1.4641 =
                    // 1464 after truncation. The double cast keeps 1/win from being integer
                    // division, and when powerTempo is above 1 a larger win slows the growth.
                    double tempoPower = Math.Pow(powerTempo, powerCurve + (1/(double)subchallenge.win));
                    double multiplier = Math.Pow(tempoPower, i);
                    ldToGenerate = (ulong)(ldToGenerate * multiplier);
                }
                sb.Append(string.Format("____________ Generating army {0} with leadership {1}\n", i, ldToGenerate));
                var gArmy = GenerateArmyForSubchallenge(subchallenge, ldToGenerate, sb);
                if (gArmy != null)
                {
                    genArmies.Add(gArmy);
                }
            }
            generatedSubchallenge.generatedArmies = genArmies;

            return generatedSubchallenge;
            

	    }

	    /// <summary>
	    /// Picks a random stack count, splits the leadership evenly across the stacks, and randomly
	    /// selects pool units that can afford their minimum stack. It then sizes each stack from
	    /// its share and tops up with the cheapest unlimited unit. Returns null when no stack
	    /// results.
	    /// </summary>
	    private static GeneratedSubchallenge.SimpleArmyDescription GenerateArmyForSubchallenge(ClanPvPChallenge.Subchallenge subchallenge, ulong leadership, StringBuilder sb)
	    {
            if (subchallenge == null || subchallenge.botUnits == null)
            {
                return null;
            }
            // Next excludes its upper bound, so the +1 makes the range 5 to 7 inclusive.
            int stacksCount = new System.Random().Next(MIN_CLAN_PVE_STACKS_COUNT, MAX_CLAN_PVE_STACKS_COUNT + 1);
            // Integer division drops the remainder; for example, 1000 over 7 stacks gives 142
            // each, and the 6 left over stay available for the filler stack.
            ulong ldPerStack = (leadership / System.Convert.ToUInt64(stacksCount));
            sb.Append(string.Format("stacks coutn {0}, lead per stack {1} \n", stacksCount, ldPerStack));
            Dictionary<uint, DataStructs.ArmyUnit> unitInstances = new Dictionary<uint, DataStructs.ArmyUnit>();
            subchallenge.botUnits.ForEach(bu =>
            {
                if (bu != null)
                {
                    unitInstances[bu.unitId] = ArmyUnit.getDescByCreatureId(bu.unitId);
                }
            });
            Dictionary<uint, uint> unitPool = new Dictionary<uint, uint>();
            ClanPvPChallenge.Subchallenge.UnitDescription ud = null;
            ArmyUnit armyUnitDescription = null;
            for (int i = 0; i < subchallenge.botUnits.Count; i++)
            {
                ud = subchallenge.botUnits[i];
                if (ud == null)
                {
                    continue;
                }

                // The value is how many more stacks of this unit may be picked; maxStacksInArmy 0
                // means no limit and is stored as UInt32.MaxValue. For a repeated unit id, the
                // later entry's limit wins.
                unitPool[ud.unitId] = ud.maxStacksInArmy == 0 ? UInt32.MaxValue : ud.maxStacksInArmy;
            }
            sb.Append("Pool has: \n");
            foreach (var item in unitPool)
            {
                sb.Append(string.Format("{0} : {1} \n", item.Key, item.Value));
            }
            var selectedUnits = new List<ClanPvPChallenge.Subchallenge.UnitDescription>();
            // Each pass draws a random unit id still in the pool, so a unit can fill several
            // stacks until its count runs out. The loop ends at stacksCount picks or when the pool
            // is empty, so fewer stacks than planned are possible.
            while (selectedUnits.Count < stacksCount)
            {
                if (unitPool.Count < 1)
                {
                    sb.Append("Pool is empty \n");
                    break;
                }

                List<uint> keys = new List<uint>(unitPool.Keys);
                int randomIndex = RandomStatic.Next(keys.Count);
                uint randomUnitId = keys[randomIndex];
                uint unitInPoolCount = unitPool[randomUnitId];
                // A unit whose count has reached 0 is removed only when it is drawn again, not at
                // the moment it is decremented.
                if (!unitPool.ContainsKey(randomUnitId) || unitPool[randomUnitId] < 1)
                {
                    sb.Append(string.Format("Pool has no {0} unit \n", randomUnitId));
                    unitPool.Remove(randomUnitId);
                    continue;
                }
                ud = subchallenge.botUnits.FirstOrDefault(u => u != null && u.unitId == randomUnitId);
                armyUnitDescription = unitInstances[randomUnitId];
	            if (ud == null || armyUnitDescription == null)
	            {
                    sb.Append(string.Format("[ERROR] Can't find unit with id {0}", randomUnitId));
                    unitPool.Remove(randomUnitId);
                    continue;
	            }
                // Rejects the unit for this army if even its minimum stack (at least 1 unit) costs
                // more than one stack's share. Example: cost 30 and minStack 5 need 150, which
                // exceeds a share of 142.
                UInt64 minStackEntryLeadership = System.Convert.ToUInt64(ud.minStack == 0 ? 1 : ud.minStack);
                if (armyUnitDescription.leaderShipCost * minStackEntryLeadership > ldPerStack)
                {
                    sb.Append(string.Format("can't add unit {0} cause it's min leadership ({1}) \n {2}is greater than ld per stack \n", armyUnitDescription.name, string.Format("unit leadership: {0}, unit minStack: {1}", armyUnitDescription.leaderShipCost, ud.minStack), armyUnitDescription.leaderShipCost * System.Convert.ToUInt64(ud.minStack)));
                    unitPool.Remove(randomUnitId);
                    continue;
                }
	            sb.Append(string.Format("adding {0} unit to Selected \n", armyUnitDescription.name));
                selectedUnits.Add(ud);
                unitPool[randomUnitId]--;
                sb.Append(string.Format("pool has {0} of this units left \n", unitPool[randomUnitId]));
            }

            GeneratedSubchallenge.SimpleArmyDescription result = new GeneratedSubchallenge.SimpleArmyDescription();
            result.Stacks = new List<StackDescription>();
            for (int i = 0; i < selectedUnits.Count; i++)
            {
                ud = selectedUnits[i];
                armyUnitDescription = unitInstances[ud.unitId];

                // Stack size is the share divided by unit cost, rounded down and capped by
                // maxStack when one is set. Example: a share of 142 at cost 20 gives 7 units, or 5
                // if maxStack is 5. Units that can't reach minStack are skipped, so the army may
                // hold fewer stacks than were selected.
                uint unitCountInStack = (uint)(ldPerStack / armyUnitDescription.leaderShipCost);
                if (unitCountInStack < 1 || unitCountInStack < ud.minStack)
                {
                    sb.Append(string.Format("skip casue units in stack is {0} (mistack is {1})\n", ldPerStack / armyUnitDescription.leaderShipCost, ud.minStack));
                    continue;
                }

                if (ud.maxStack > 0)
                {
                    unitCountInStack = Math.Min(unitCountInStack, ud.maxStack);
                }
                var stack = new StackDescription(armyUnitDescription.uid, unitCountInStack);
                sb.Append(string.Format("adding stack {0} : {1} \n", armyUnitDescription.name, unitCountInStack));
                result.Stacks.Add(stack);
            }

            
            // The filler is the cheapest unit with no stacks-per-army limit. It spends the
            // leadership the stacks above left unused and is added only while the army has fewer
            // than MAX_CLAN_PVE_STACKS_COUNT stacks.
            var unlimitedUds = subchallenge.botUnits.Where(u => u != null && u.maxStacksInArmy == 0);
	        if (unlimitedUds != null && result.Stacks.Count < MAX_CLAN_PVE_STACKS_COUNT)
	        {
                sb.Append(string.Format("unlimited creatuires {0} \n", unlimitedUds.Count()));
                var critter = unlimitedUds.OrderBy(u => unitInstances[u.unitId].leaderShipCost).FirstOrDefault();
                if (critter != null)
                {
                    var critterUnit = unitInstances[critter.unitId];
                    sb.Append(string.Format("critter to top ld {0} \n", critterUnit.name));
                    var armyLd = ArmyDescription.getArmyMonsterLeadership(result.Stacks);
                    var leadershipLeft = leadership - armyLd;
                    _log.Warn(string.Format("Left leadership {0}",leadershipLeft));
                    // If the stacks already meet or exceed the target, the remainder becomes 0 and
                    // no filler is added. Example: a target of 1000 with stacks worth 850 and a
                    // filler cost of 20 gives 150 / 20 = 7 units.
                    leadershipLeft = armyLd < leadership ? leadershipLeft : 0;
                    uint amount = (uint)(leadershipLeft / critterUnit.leaderShipCost);
                    if (amount > 0)
                    {
                        var stack = new StackDescription(critterUnit.uid, amount);
                        sb.Append(string.Format("adding  {0} : {1} \n", critterUnit.name, amount));
                        result.Stacks.Add(stack);
                    }
                }
	        }
	        if (result.Stacks.Count == 0)
	        {
	            _log.Warn("Army for challenge is empty");
	            return null;
	        }
            return result;
	    }

	    /// <summary>
	    /// Each necessary unit must appear with a positive count, then meet minStack, its
	    /// leadership percentage and its minimum upgrade level; the first failure stops the check.
	    /// A missing unit gives false with fail type None. Example: leadership 500 at 20 percent
	    /// needs 100, and at a unit leadership of 15 the reported count is ceil(100 / 15) = 7. On
	    /// success creatureID stays UInt32.MaxValue.
	    /// </summary>
	    private static bool _checkNecessaryUnits(ClanPvPChallenge.Subchallenge ch, List<StackDescription> stacks, UpgradeUnitDataList upgrades, uint leadership,
			out ChallengeUnitFailType unitFailType, out uint creatureID, out uint neccesaryCount)
		{
			bool result = true;
			unitFailType = ChallengeUnitFailType.None;
			creatureID = UInt32.MaxValue;
			neccesaryCount = 0;
			if ((ch.necessaryUnits != null) && (ch.necessaryUnits.Count > 0))
			{
				foreach (var ud in ch.necessaryUnits)
				{
					// Null stacks, empty stacks and the UInt32.MaxValue id are ignored; the first
					// real stack of that unit is the one checked.
					StackDescription sd = stacks.Find(s =>
					{
						bool isFinded = false;
						if ((s != null) && (s.creature_id != UInt32.MaxValue) && (s.count > 0))
						{
							isFinded = (s.creature_id == ud.unitId);
						}
						return isFinded;
					});

					if (sd == null)
					{
						result = false;
						creatureID = ud.unitId;
						break;
					}

					if ((ud.minStack > 0) && (sd.count < ud.minStack))
					{
						result = false;
						unitFailType = ChallengeUnitFailType.insufficientStack;
						creatureID = ud.unitId;
						neccesaryCount = ud.minStack;
						break;
					}

					double minLd = leadership*(ud.minLeadershipPercent/100.0);
					if ((ud.minLeadershipPercent > 0) && (sd.getStackLeadership() < minLd))
					{
						result = false;
						unitFailType = ChallengeUnitFailType.insufficientLeadershipPercent;
						creatureID = ud.unitId;
						neccesaryCount = (uint) Math.Ceiling(minLd/sd.getUnitLeadership());
						break;
					}

					if (!_checkUnitUpgradeLevel(ud.minUpgradeLevel, sd.creature_id, upgrades))
					{
						result = false;
						unitFailType = ChallengeUnitFailType.insufficientLevel;
						creatureID = ud.unitId;
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// The reverse of the necessary check: every real stack must use a unit from availableUnits
		/// and meet that unit's minStack, leadership percentage and upgrade level. A null or empty
		/// availableUnits allows any army. The first failing stack decides the out values, and an
		/// unlisted unit gives fail type None.
		/// </summary>
		private static bool _checkAvailableUnits(ClanPvPChallenge.Subchallenge ch, List<StackDescription> stacks, UpgradeUnitDataList upgrades, uint leadership,
			out ChallengeUnitFailType unitFailType, out uint creatureID, out uint neccesaryCount)
		{
			bool result = true;
			unitFailType = ChallengeUnitFailType.None;
			creatureID = UInt32.MaxValue;
			neccesaryCount = 0;

			if ((ch.availableUnits != null) && (ch.availableUnits.Count > 0))
			{
				foreach (var st in stacks)
				{
					if ((st != null) && (st.creature_id != UInt32.MaxValue) && (st.count > 0))
					{
						ClanPvPChallenge.Subchallenge.UnitDescription ud = ch.availableUnits.Find(u => (st.creature_id == u.unitId));

						if (ud == null)
						{
							result = false;
							creatureID = st.creature_id;
							break;
						}

						if ((ud.minStack > 0) && (st.count < ud.minStack))
						{
							result = false;
							unitFailType = ChallengeUnitFailType.insufficientStack;
							creatureID = ud.unitId;
							neccesaryCount = ud.minStack;
							break;
						}

						double minLd = leadership * (ud.minLeadershipPercent / 100.0);
						if ((ud.minLeadershipPercent > 0) && (st.getStackLeadership() < minLd))
						{
							result = false;
							unitFailType = ChallengeUnitFailType.insufficientLeadershipPercent;
							creatureID = ud.unitId;
							neccesaryCount = (uint)Math.Ceiling(minLd / st.getUnitLeadership());
							break;
						}

						if (!_checkUnitUpgradeLevel(ud.minUpgradeLevel, st.creature_id, upgrades))
						{
							result = false;
							unitFailType = ChallengeUnitFailType.insufficientLevel;
							creatureID = st.creature_id;
							break;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// A minimum of 0 always passes; otherwise the creature's level must reach it, and a null
		/// upgrade list fails.
		/// </summary>
		private static bool _checkUnitUpgradeLevel(byte minUpgradeLevel, uint creatureId, UpgradeUnitDataList upgrades)
		{
			bool result = false;
			if (minUpgradeLevel == 0)
			{
				result = true;
			}
			else if (upgrades != null)
			{
				uint unitLevel = upgrades.getCreatureUpgradeLevel(creatureId);
				result = (unitLevel >= minUpgradeLevel);
			}
			return result;
		}

		private static bool _isEqualSubchallengeWinsCount(ClanDescription oldData, ClanDescription newData, ClanPvPChallenge.Subchallenge.IndexNumber indexNumber)
		{
			int oldWinsCount = 0;
			int newWinsCount = 0;
			if (oldData != null)
			{
				oldWinsCount = oldData.getWinsCountForSubchallenge(indexNumber);
			}

			if (newData != null)
			{
				newWinsCount = newData.getWinsCountForSubchallenge(indexNumber);
			}
			return (oldWinsCount == newWinsCount);
		}
	}
}
