/*
 * Works out how many resources a battle win grants and which item they are. getResources_tmp
 * derives a fixed count from the level gap and picks a random sphere item. getResources reads a
 * castle's built factory instead: production slots 0 and 1 give the minimum and maximum, and the
 * resource type with the highest production weight picks the item. Both return a Description, and
 * getResources returns null when there is no usable factory.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Logic;
using SharedTypes;
using Shared.GlobalImpacts;
using Castle;
using Shared;
using Protocol;

namespace BattleReward
{
	public static class FactoryResource
	{
		private static readonly Logger _log = Logger.@get(typeof(FactoryResource));

        public class Description
        {
            public uint minCount;
            public uint maxCount;
            /// <summary>
            /// Stays uint.MaxValue when no item could be chosen.
            /// </summary>
            public uint itemId = uint.MaxValue;
        }
        public static Description getResources_tmp(uint aggressorLevel, uint defenderLevel)
        {
            SimpleCastleCoeff coeffs = BattleLogic1.BattleLogic.getBaseCoefficients().simpleCastleCoeff;
            double coeff = coeffs.battleReward_Sphere_aggressor_deltaLevelCoeff;
            int term = coeffs.battleReward_Sphere_aggressor_deltaLevelAddin;
            int max = coeffs.battleReward_Sphere_aggressor_maxCount;
            // Defender minus aggressor, computed in uint then cast, so a stronger defender gives a
            // positive gap.
            int deltaLevel = (int)(defenderLevel - aggressorLevel);
            // Convert.ToInt32 rounds to nearest with ties to even, e.g. 0.5*4+1 gives 3 and 2.5
            // gives 2. The count is then clamped to the range 0 to max.
            int toGotCount = Convert.ToInt32(coeff * deltaLevel + term);
            toGotCount = Math.Min(max, Math.Max(toGotCount, 0));

            uint itemId = coeffs.getRandomSphereId();
            return new Description() { minCount = (uint)toGotCount, maxCount = (uint)toGotCount, itemId = itemId };
        }
		public static Description getResources(List<SharedTypes.CastleStructure> structures)
        {
            SharedTypes.CastleStructure factory = null;
            // Only the first Factory-type structure is used.
            foreach (SharedTypes.CastleStructure structure in structures)
            {
                if (structure.structureType == CastleStructureType.Factory)
                {
                    factory = structure;
                    break;
                }
            }

            if (factory == null || factory.isBuild != true)
            {
                return null;
            }
            
            Dictionary<uint, ProductionSlotDescription> productionSlots = null;
            ProductionTypeDescription productionType = null;
            Dictionary<uint, ResourceItemDescription> resourceItems = null;
            // Fills the three references from the factory's production data.
            factory.getProductionData(ref productionSlots, ref productionType, ref resourceItems);
            if (productionSlots == null)
            {
                return null;
            }

            Description out_ = new Description();
            
            ProductionSlotDescription description = null;
            // A missing or null slot leaves the bound at 0.
            if(productionSlots.TryGetValue(0, out description) && description != null)
            {
                out_.minCount = (uint)description.productionValue;
            }
            if (productionSlots.TryGetValue(1, out description) && description != null)
            {
                out_.maxCount = (uint)description.productionValue;
            }

            int maxWeight = 0;
            int maxResourceTypeId = -1;
            ResourceItemDescription descriptionItem = null;
            // Only weights above the current best win, so zero and negative weights never count
            // and ties keep the earliest entry enumerated.
            foreach (KeyValuePair<uint, ResourceTypeDescription> pair in productionType.resources)
            {
                int weight = pair.Value.productionWeight;
                if (weight == 0)
                {
                    continue;
                }
                if (weight <= maxWeight)
                {
                    continue;
                }
                maxWeight = weight;
                maxResourceTypeId = pair.Value.resourceTypeId;
            }

            // The winning resource type id is the lookup key into resourceItems; with no winner,
            // itemId stays uint.MaxValue.
            if (maxResourceTypeId >= 0 && resourceItems.TryGetValue((uint)maxResourceTypeId, out descriptionItem) && descriptionItem != null)
            {
                out_.itemId = descriptionItem.itemID;
            }

            return out_;
		}
	}
}
