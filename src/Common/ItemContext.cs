/*
 * Resolves item.name, item.description and item.description2 by passing the matching text id from
 * the ItemDesc to TextManager.GetText. It does nothing when result is already set or when the item
 * or key is null.
 */
using Loot;

namespace Common
{
	public class ItemContext : Context
	{
		private ItemDesc _item;

		public ItemContext(ItemDesc item)
		{
			this._item = item;
		}

		public override void resolve(string key, ref string value, ref bool result)
		{
			if (result || this._item == null)
			{
				return;
			}
			if (key == null)
			{
				return;
			}
			if (!(key == "item.name"))
			{
				if (!(key == "item.description"))
				{
					if (key == "item.description2")
					{
						value = TextManager.Singleton.GetText(this._item.textDescription2);
						result = true;
					}
				}
				else
				{
					value = TextManager.Singleton.GetText(this._item.textDescription);
					result = true;
				}
			}
			else
			{
				value = TextManager.Singleton.GetText(this._item.name);
				result = true;
			}
		}
	}
}
