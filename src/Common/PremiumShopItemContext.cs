/*
 * Resolves shop_item keys for a premium shop entry: actual and full price, price icon, discount
 * percent, remaining discounted count and time left on the discount. Unlike the other contexts it
 * also answers when the item is null. It then uses "#" as the value, or "$" for the end date, and
 * still sets result.
 */
using ZENRAVIA.Server.Times;
using Logic;
using SharedTypes;

namespace Common
{
	public class PremiumShopItemContext : Context
	{
		private ItemForCredits2 _shopItem;

		/// <summary>
		/// int.MinValue means no feature key was given. The two-argument constructor replaces it,
		/// and actual_price then reads the feature's price item instead of the item's own price.
		/// </summary>
		private int _featureKey = int.MinValue;

		public PremiumShopItemContext(ItemForCredits2 shopItem)
		{
			this._shopItem = shopItem;
		}

		public PremiumShopItemContext(ItemForCredits2 shopItem, int featureKey) : this(shopItem)
		{
			this._featureKey = featureKey;
		}

		public override void resolve(string key, ref string value, ref bool result)
		{
			if (result)
			{
				return;
			}
			if (key != null)
			{
				if (!(key == "shop_item.actual_price"))
				{
					if (!(key == "shop_item.full_price"))
					{
						if (!(key == "shop_item.price_icon"))
						{
							if (!(key == "shop_item.discount"))
							{
								if (!(key == "shop_item.end_count"))
								{
									if (key == "shop_item.end_date")
									{
										if (this._shopItem != null)
										{
											// The discount end minus the current Unix time is
											// passed as an int to TimeSpanContext, so an end of
											// 1000 with a current time of 400 gives 600. The
											// result is formatted with time_span.auto_format.
											value = TextManager.Singleton.ParseAndFormat("time_span.auto_format", new TimeSpanContext((int)this._shopItem.discountEndDate - TimeManager.getUnixTime()));
										}
										else
										{
											value = "$";
										}
										result = true;
										return;
									}
								}
								else
								{
									if (this._shopItem != null)
									{
										value = this._shopItem.discountItemsCount.ToString();
									}
									else
									{
										value = "#";
									}
									result = true;
									return;
								}
							}
							else
							{
								if (this._shopItem != null)
								{
									value = (int)this._shopItem.discount + "%";
								}
								else
								{
									value = "#";
								}
								result = true;
								return;
							}
						}
						else
						{
							if (this._shopItem != null)
							{
								value = ShopHelper.getPriceIconId(this._shopItem.credits, true);
							}
							else
							{
								// With no item, the icon lookup gets false in place of the item's
								// credits flag.
								value = ShopHelper.getPriceIconId(false, true);
							}
							result = true;
							return;
						}
					}
					else
					{
						if (this._shopItem != null)
						{
							value = this._shopItem.price.ToString();
						}
						else
						{
							value = "#";
						}
						result = true;
						return;
					}
				}
				else
				{
					if (this._shopItem != null)
					{
						if (this._featureKey != -2147483648)
						{
							value = this._shopItem.getFeaturePriceItem(this._featureKey).actualPrice.ToString();
						}
						else
						{
							value = this._shopItem.actualPrice.ToString();
						}
					}
					else
					{
						value = "#";
					}
					result = true;
				}
			}
		}
	}
}
