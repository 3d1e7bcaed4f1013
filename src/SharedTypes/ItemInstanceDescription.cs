/*
 * Holds an item's energy and applies signed changes to it with saturation, then clamps it into the
 * bounds from an EnergyItemDesc. AddRemoveEnergy logs and returns false on a null description;
 * otherwise it adjusts, clamps and returns true.
 */
using System;
using Loot;
using Network.Core.BinSaver;
using Common.Logger;

namespace SharedTypes
{
    public class ItemInstanceDescription : IDataStruct 
    {
		public uint energy;

    	public ItemInstanceDescription()
        {
        }
        
		public ItemInstanceDescription(uint energy)
		{
			this.energy = energy;
		}

		public void serialize(ISaver saver)
		{
			saver.Add(ref energy);
		}
		
		public bool AddRemoveEnergy(EnergyItemDesc energyItemDesc, long change)
		{
            if (energyItemDesc == null)
            {
                _log.Error("ItemInstanceDescription.AddRemoveEnergy() energyItemDesc is null");
                return false;
            }

            // The change is applied in steps of at most int.MaxValue so each step fits uint
            // arithmetic. An addition that wraps saturates at uint.MaxValue, and a subtraction
            // that wraps saturates at zero. Example: energy 10 with change -25 wraps above 10, so
            // energy becomes 0.
            while (change != 0)
            {
                if (change >= int.MaxValue)
                {
                    uint e = energy + int.MaxValue;
                    energy = e < energy ? uint.MaxValue : e;
                    change -= int.MaxValue;
                }
                else if (change > 0)
                {
                    uint v = System.Convert.ToUInt32(change);
                    uint e = energy + v;
                    energy = e < energy ? uint.MaxValue : e;
                    change = 0;
                }
                else if (change <= int.MinValue)
                {
                    // Large negative steps subtract int.MaxValue and add it back to change, so a
                    // change of int.MinValue leaves -1 for the next pass.
                    uint e = energy - int.MaxValue;
                    energy = e > energy ? uint.MinValue : e;
                    change += int.MaxValue;
                }
                else if (change < 0)
                {
                    uint c = System.Convert.ToUInt32(change * (-1));
                    uint e = energy - c;
                    energy = e > energy ? uint.MinValue : e;
                    change = 0;
                }
                else
                {
                    change = 0;
                }
            }

            ClampEnergy(energyItemDesc);

            return true;
		}

        private void ClampEnergy(EnergyItemDesc energyItemDesc)
        {
            energy = Math.Min(energy, energyItemDesc.maxEnergy);
            energy = Math.Max(energy, energyItemDesc.minEnergy);
        }

        private static readonly Logger _log = Logger.get(typeof(ItemInstanceDescription));
    }
}
