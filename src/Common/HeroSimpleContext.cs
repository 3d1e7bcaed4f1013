/*
 * Resolves a smaller key set for a SimpleHeroDescription: rounded rating, legion index, name and
 * rank title. It returns at once when result is already set or the description is null.
 */
using System;
using Protocol;

namespace Common
{
	public class HeroSimpleContext : Context
	{
		private SimpleHeroDescription _heroDesc;

		public HeroSimpleContext(SimpleHeroDescription heroDesc)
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
				if (!(key == "hero.elo_rating"))
				{
					if (!(key == "hero.legion_index"))
					{
						if (!(key == "hero.name"))
						{
							if (key == "hero.rank")
							{
								// The title is appended to AS_PvP_Title_ to form the text id, so
								// title 2 looks up AS_PvP_Title_2.
								value = TextManager.Singleton.GetText("AS_PvP_Title_" + this._heroDesc.title);
								result = true;
							}
						}
						else
						{
							value = this._heroDesc.name;
							result = true;
						}
					}
					else
					{
						value = GameCore.getSession().ratingsManagerData.getLegion(this._heroDesc.eloRating).ToString();
						result = true;
					}
				}
				else
				{
					value = Math.Round(this._heroDesc.eloRating).ToString();
					result = true;
				}
			}
		}
	}
}
