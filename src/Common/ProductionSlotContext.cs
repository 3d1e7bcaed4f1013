/*
 * Resolves production_slot.time, production_slot.cost and production_slot.value from a
 * ProductionSlotDescription as plain ToString text. A prior match or a null description makes it
 * return at once, and unknown keys leave result false.
 */
using Castle;

namespace Common
{
	public class ProductionSlotContext : Context
	{
		private ProductionSlotDescription _slotDesc;

		public ProductionSlotContext(ProductionSlotDescription slotDesc)
		{
			this._slotDesc = slotDesc;
		}

		public override void resolve(string key, ref string value, ref bool result)
		{
			if (result || this._slotDesc == null)
			{
				return;
			}
			if (key != null)
			{
				if (!(key == "production_slot.time"))
				{
					if (!(key == "production_slot.cost"))
					{
						if (key == "production_slot.value")
						{
							value = this._slotDesc.productionValue.ToString();
							result = true;
							return;
						}
					}
					else
					{
						// The cost key reads startProductionCost_WP.
						value = this._slotDesc.startProductionCost_WP.ToString();
						result = true;
						return;
					}
				}
				else
				{
					value = this._slotDesc.productionTime.ToString();
					result = true;
					return;
				}
			}
		}
	}
}
