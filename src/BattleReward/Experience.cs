/*
 * Computes the experience a winning hero earns from a battle. The result comes from the kill
 * factor, the level gap and global coefficients, and is then adjusted by the hero's impact bonuses
 * and a same-race extra.
 */
using System;
using Common.Logger;
using Logic;
using SharedTypes;
using Shared.GlobalImpacts;

namespace BattleReward
{
	public static class Experience
	{
		private static readonly Logger _log = Logger.@get(typeof(Experience));

		/// <summary>
		/// This method calculate how much experience will give winner hero</summary>
		/// <param name="aggressor">description of aggressor player hero</param>
		/// <param name="defender">description of defender player hero</param>
		/// <returns>How much experience hero will get for battle</returns>
		public static uint forWinner(BattleHeroDescription aggressor, BattleHeroDescription defender, double killsKoeff, bool forAggressor, bool isTheSameRace)
		{
			// The level gap always uses aggressor minus defender, whichever side is being
			// rewarded.
			uint aggressorLevel = aggressor.level;
			uint defenderLevel = defender.level;

			BattleHeroDescription heroDescription = null;
			if (forAggressor)
			{
				heroDescription = aggressor;
			}
			else
			{
				heroDescription = defender;
			}

			int bonusAbsolute = heroDescription.impactBonus.expBattleBonusAbsModifer;
			double bonusRelative = heroDescription.impactBonus.expBattleBonusRelModifer;

			if(isTheSameRace)
			{
				// The coefficient is a percent, so it is scaled by 0.01 and added to the relative
				// bonus.
				bonusRelative += BattleLogic1.BattleLogic.getBaseCoefficients().sameRaceExtraBattleReward * 0.01;
			}

			BaseCoefficients coeffs = BattleLogic1.BattleLogic.getBaseCoefficients();
			// The subtraction is done in uint and then cast. In the default unchecked context,
			// levels 5 and 8 give -3.
			int deltaLevel = (int)(aggressorLevel - defenderLevel);
			// Beating an opponent at least this many levels below you earns nothing.
			if (deltaLevel >= coeffs.noExpForOpponentLevelBelow)
			{
				return 0;
			}

			SharedTypes.GlobalImpacts.GlobalImpactDescription licenseImpact;
			if (SharedTypes.GlobalImpacts.licenseIsPresent(heroDescription.licenses, GlobalImpactsIds.GlobalLicenseNullExperience, out licenseImpact))
			{
				return 0;
			}
			
			float deltaLevelLeadership = 1f;
			// Only a higher aggressor level reduces the factor, e.g. gap 2 with mult 0.1 gives
			// 0.8; the factor is floored at 0.
			if (deltaLevel > 0)
			{
				deltaLevelLeadership = Math.Max(0f, 1f - deltaLevel * coeffs.expLevelDeltaMultChange);
			}

			// For example, kills 10, leadershipToExp 5 and factor 0.8 give 40. A relative bonus of
			// 0.25 makes it 50, and an absolute bonus of 3 makes it 53.
			double result = killsKoeff * coeffs.leadershipToExp * deltaLevelLeadership;
			result = Math.Round(result);
			result += result * bonusRelative;
			result += bonusAbsolute;

			// Once the zero-experience checks are passed the award is at least 1, even when
			// bonuses push it negative, and at most uint.MaxValue.
			return (uint)Math.Max(1L, Math.Min(uint.MaxValue, (long)Math.Round(result)));
		}

		private static uint _calcBonus(uint srcExp, int expBonusAbs, double expBonusRel)
		{
			double result = (1.0 + expBonusRel) * srcExp + expBonusAbs;
			return Convert.ToUInt32(Math.Max(result, 0));
		}
	}
}
