using Loot;
using RPG;
using Runes;
using SharedTypes;

namespace Common
{
	/// <summary>
	/// Text context of item tooltips and item texts. A key is asked of the item first, then of its
	/// rune, its shop offer and last of the ability it casts; the first that answers wins, and an
	/// answered key (theResult already true) is left alone.
	/// </summary>
	public static class ItemTooltipHelper
	{
		public static void OnContextParam(ItemDesc itemDesc, AbilityBase ability, ItemForCredits2 shopItem, Rune rune, string theName, ref string theValue, ref bool theResult)
		{
			OnContextParam(itemDesc, ability, shopItem, rune, false, theName, ref theValue, ref theResult);
		}

		/// <summary>
		/// withColor colours the rune values (see formatValue).
		/// </summary>
		public static void OnContextParam(ItemDesc itemDesc, AbilityBase ability, ItemForCredits2 shopItem, Rune rune, bool withColor, string theName, ref string theValue, ref bool theResult)
		{
			if (theResult || string.IsNullOrEmpty(theName))
			{
				return;
			}
			if (itemDesc != null)
			{
				switch (theName)
				{
					case "item_name":
						theValue = TextManager.Singleton.GetText(itemDesc.name);
						theResult = true;
						return;
					case "item_desc":
						theValue = TextManager.Singleton.GetText(itemDesc.textDescription);
						theResult = true;
						return;
					case "item_desc2":
						theValue = TextManager.Singleton.GetText(itemDesc.textDescription2);
						theResult = true;
						return;
					case "item_level":
						theValue = itemDesc.heroLevel.ToString();
						theResult = true;
						return;
					case "item_price":
						theValue = itemDesc.itemPrice.ToString();
						theResult = true;
						return;
				}
				new ItemContext(itemDesc).resolve(theName, ref theValue, ref theResult);
				if (theResult)
				{
					return;
				}
			}
			if (rune != null)
			{
				rune.getContextParam(theName, ref theValue, ref theResult, withColor);
				if (theResult)
				{
					return;
				}
			}
			if (shopItem != null && theName.StartsWith("shop_item."))
			{
				new PremiumShopItemContext(shopItem).resolve(theName, ref theValue, ref theResult);
				if (theResult)
				{
					return;
				}
			}
			if (ability != null)
			{
				Helper.GetAbilityContextParam(ability, theName, ref theValue, ref theResult);
			}
		}

		/// <summary>
		/// A signed effect value: "+15", "-3", "+10%" when relative; green when it adds, red when it
		/// takes away, if withColor.
		/// </summary>
		public static string formatValue(bool withColor, bool isRelative, int value)
		{
			string text = (value > 0 ? "+" : string.Empty) + value.ToString() + (isRelative ? "%" : string.Empty);
			if (!withColor)
			{
				return text;
			}
			return (value < 0 ? "<color=FF0000>" : "<color=00FF00>") + text + "</color>";
		}
	}
}
