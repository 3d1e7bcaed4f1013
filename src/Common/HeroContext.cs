/*
 * Fills text placeholders for the player's own HeroDescription: level, war points, money,
 * crystals, buffed leadership and several PvP rating values. If result is already true, or the
 * hero or key is null, nothing changes; each matched key sets result to true. The rating keys read
 * legionRatingNeed and getLegion from the current session's ratings data. hero.rating_tooltip
 * formats its chosen text against this context, so resolve can call itself again through
 * TextManager.
 */
using System;
using SharedTypes;

namespace Common
{
	public class HeroContext : Context
	{
		private HeroDescription _heroDesc;

		public HeroContext(HeroDescription hero)
		{
			this._heroDesc = hero;
		}

		public override void resolve(string key, ref string value, ref bool result)
		{
			if (result || this._heroDesc == null)
			{
				return;
			}
			if (key == null)
			{
				return;
			}
			if (!(key == "hero.level"))
			{
				if (!(key == "hero.wp"))
				{
					if (!(key == "hero.money"))
					{
						if (!(key == "hero.crystals"))
						{
							if (!(key == "hero.leadership"))
							{
								if (!(key == "hero.elo_rating"))
								{
									if (!(key == "hero.legion_index"))
									{
										if (!(key == "hero.rating_next"))
										{
											if (!(key == "hero.rating_tooltip"))
											{
												if (key == "hero.rating_legion")
												{
													result = true;
													RatingsManagerData ratingsManagerData = GameCore.getSession().ratingsManagerData;
													// The text id is built from the legion index, so
													// legion 3 looks up AS_PvP_Legion_3, and it is
													// formatted with no context.
													value = TextManager.Singleton.ParseAndFormat(string.Format("AS_PvP_Legion_{0}", ratingsManagerData.getLegion(this._heroDesc.pvpHeroInfo.eloRating)));
												}
											}
											else
											{
												RatingsManagerData ratingsManagerData2 = GameCore.getSession().ratingsManagerData;
												// Picks l1 when the rating is at or below the last
												// legionRatingNeed entry, otherwise l2.
												// legionRatingNeed must not be empty. The chosen
												// text is formatted against this same context, so it
												// must not itself contain hero.rating_tooltip.
												value = ((ratingsManagerData2.legionRatingNeed[ratingsManagerData2.legionRatingNeed.Count - 1] >= this._heroDesc.pvpHeroInfo.eloRating) ? "elo_rating.tooltip.l1" : "elo_rating.tooltip.l2");
												result = true;
												value = TextManager.Singleton.ParseAndFormat(value, this);
											}
										}
										else
										{
											// The value is the first threshold, in list order,
											// that is above the rating, truncated to int first.
											// With thresholds 1000, 1500 and 2000 and a rating of
											// 1499.6, the value is 1500. If the rating is at or
											// above every threshold, the default 0 stays.
											value = "0";
											result = true;
											RatingsManagerData ratingsManagerData3 = GameCore.getSession().ratingsManagerData;
											using (global::System.Collections.Generic.List<double>.Enumerator enumerator = ratingsManagerData3.legionRatingNeed.GetEnumerator())
											{
												while (enumerator.MoveNext())
												{
													int num2 = (int)enumerator.Current;
													if (this._heroDesc.pvpHeroInfo.eloRating < (double)num2)
													{
														value = num2.ToString();
														break;
													}
												}
												return;
											}
										}
									}
									else
									{
										value = GameCore.getSession().ratingsManagerData.getLegion(this._heroDesc.pvpHeroInfo.eloRating).ToString();
										result = true;
									}
								}
								else
								{
									// Math.Round with no mode rounds halves to even, so 1500.5
									// shows as 1500 and 1501.5 as 1502.
									value = Math.Round(this._heroDesc.pvpHeroInfo.eloRating).ToString();
									result = true;
								}
							}
							else
							{
								// The value shown includes buffs from the hero's impacts, not just
								// the base leadership.
								value = this._heroDesc.impacts.getBuffedLeadership(this._heroDesc.leadership).ToString();
								result = true;
							}
						}
						else
						{
							// Crystals, money and war points all go through the same money
							// formatter after a cast to uint.
							value = Helper.GetFormattedMoneyString((uint)this._heroDesc.GetMoney(MoneyType.Crystal));
							result = true;
						}
					}
					else
					{
						value = Helper.GetFormattedMoneyString((uint)this._heroDesc.GetMoney(MoneyType.Money));
						result = true;
					}
				}
				else
				{
					value = Helper.GetFormattedMoneyString((uint)this._heroDesc.warPoints);
					result = true;
				}
			}
			else
			{
				value = this._heroDesc.level.ToString();
				result = true;
			}
		}
	}
}
