/*
 * Resolves text placeholder keys for a BattleHeroDescription, such as hero.name, hero.level,
 * hero.elo_rating, hero.legion_index and garrison leadership. The ref flag result is both input
 * and output: once it is true, this resolver leaves value untouched, and it sets result to true
 * only for keys it answers.
 */
using System;
using SharedTypes;

namespace Common
{
	public class HeroBattleContext : Context
	{
		private BattleHeroDescription _heroDesc;

		public HeroBattleContext(BattleHeroDescription heroDesc)
		{
			this._heroDesc = heroDesc;
		}

		public override void resolve(string key, ref string value, ref bool result)
		{
			if (result || this._heroDesc == null)
			{
				return;
			}
			if (key != null)
			{
				if (!(key == "hero.name"))
				{
					if (!(key == "hero.level"))
					{
						if (!(key == "hero.elo_rating"))
						{
							if (!(key == "hero.legion_index"))
							{
								if (key == "hero.garrison.leadership")
								{
									// Leadership is summed from the garrison army's stacks, not
									// read from a stored hero field.
									value = ArmyDescription.getArmyMonsterLeadership(this._heroDesc.garrisonArmyDescription.stacks).ToString();
									result = true;
								}
							}
							else
							{
								// The legion index is worked out from the PvP rating through the
								// session's ratings data.
								value = GameCore.getSession().ratingsManagerData.getLegion(this._heroDesc.pvpHeroInfo.eloRating).ToString();
								result = true;
							}
						}
						else
						{
							value = Math.Round(this._heroDesc.pvpHeroInfo.eloRating).ToString();
							result = true;
						}
					}
					else
					{
						value = this._heroDesc.level.ToString();
						result = true;
					}
				}
				else
				{
					value = this._heroDesc.name;
					result = true;
				}
			}
		}
	}
}
