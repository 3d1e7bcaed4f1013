/*
 * Describes one army stack as a creature id and a count, with UInt32.MaxValue as the empty id, and
 * derives leadership, race and balance figures from it. Creature data comes from
 * DataStructs.ArmyUnit.getDescByCreatureId, and tier and balance coefficients come from
 * GameCore.getSession(), so the derived methods need a live session. ArmyDescription sums these
 * per-stack figures into army totals. Only creature_id and count are serialized.
 */
using System;
using Common.Logger;
using Logic;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;
using UnitClass = Units.UnitClass;

namespace SharedTypes
{
	[BsonIgnoreExtraElements]
	public class StackDescription : IDataStruct
	{
		public uint creature_id;
        public uint count;

        /// <summary>
        /// The default stack is empty: no creature and a zero count.
        /// </summary>
        public StackDescription() { count = 0; creature_id = UInt32.MaxValue;}
        public StackDescription(uint creature_id, uint count)
        { 
			this.creature_id = creature_id;
			this.count = count;
        }
		public StackDescription(StackDescription st)
		{
			creature_id = st.creature_id;
			count = st.count;
		}

		private static readonly Common.Logger.Logger _logger = Common.Logger.Logger.get(typeof (StackDescription));
		public static UInt32 getCreatureLeadershipCost(UInt32 creatureId)
		{
			// An empty id costs 0. An id with no unit description logs a warning and also costs 0.
			if (creatureId == UInt32.MaxValue)
				return 0;

			var unit = DataStructs.ArmyUnit.getDescByCreatureId(creatureId);
			if (unit != null)
				return unit.leaderShipCost;

			_logger.Warn("Invalid leadership cost for creature {0}", creatureId);
			return 0;
		}

		/// <summary>
		/// The leadership cost of one creature of the stack.
		/// </summary>
		public UInt32 getUnitLeadership()
		{
			return getCreatureLeadershipCost(creature_id);
		}

		public UInt32 getStackLeadership()
        {
			UInt32 ret = 0;
			// Empty stacks give 0; for example, 10 creatures costing 4 each give 40.
			if (creature_id != UInt32.MaxValue && 0 < count)
			{
				ret = count * getCreatureLeadershipCost(creature_id);
			}
            return ret;
        }

		public UInt64 getStackMonsterLeadership()
		{
			return getStackMonsterLeadership(creature_id, count);
		}
		public static UInt64 getStackMonsterLeadership(UInt32 creatureId, UInt32 count)
		{
			UInt64 ret = 0;
			// Empty stacks and unknown creatures give 0.
			if (creatureId != UInt32.MaxValue && 0 < count)
			{
				var unit = DataStructs.ArmyUnit.getDescByCreatureId(creatureId);
				if (unit != null)
				{
					ret = getStackMonsterLeadership(unit, count);
				}
			}
			return ret;
		}

		/// <summary>
		/// Использовать с осторожностью, предполагается вызывать в цикле для одного юнита с множеством армий. Не содержит проверок.
		/// </summary>
		public static UInt64 getStackMonsterLeadership(DataStructs.ArmyUnit unit, UInt32 count)
		{
			UInt64 ret = 0;
			if (unit != null && 0 < count)
			{
				BaseCoefficients tCoef = null;
				tCoef = GameCore.getSession().baseCoefficients;
				float tierMult = tCoef.getExpTierMult(unit.tier);
				// Scales the total cost by the tier multiplier and rounds the result; count 10,
				// cost 4 and multiplier 1.5 give 60. Math.Round rounds halves to even, so 2.5
				// becomes 2.
				ret = (UInt64)Math.Round((float)(count * unit.leaderShipCost) * tierMult);
			}
			return ret;
		}

		//     поправка(по типу + по тиру)
		// (сумма1) * (сумма 2) / (сумма2_противника)
		public UInt64 getLeadershipComparative(StackDescription otherStack, double revOtherArmyMonsterLeadership)
		{
			// Worked case: my stack 60, their stack 40 and their army total 100 give 60 × 40 ×
			// 0.01 = 24.
			double ret = getStackMonsterLeadership() * otherStack.getStackMonsterLeadership() * revOtherArmyMonsterLeadership;

			BaseCoefficients tCoef = null;
			tCoef = GameCore.getSession().baseCoefficients;
			var thisUnit = DataStructs.ArmyUnit.getDescByCreatureId(this.creature_id);
			var otherUnit = DataStructs.ArmyUnit.getDescByCreatureId(otherStack.creature_id);
			// If either creature is unknown, the balance factor is skipped. Otherwise the matrix
			// row is this stack's class and the column is the other stack's class; for example, 24
			// × 1.2 = 28.8 rounds to 29.
			if (thisUnit != null && otherUnit != null)
			{
				float ballanceMult = tCoef.patrolModeBallanceCoeff.matrix[getUnitClassIndex(thisUnit.unitClass), getUnitClassIndex(otherUnit.unitClass)];
				ret *= ballanceMult;
			}

			return (UInt64)Math.Round(ret);
		}

		public Units.UnitRace getStackRace()
		{
			var ret = Units.UnitRace.MAX_VAL;
			// Empty stacks and unknown creatures report MAX_VAL, which isTheSameRace treats as a
			// mismatch.
			if (creature_id != UInt32.MaxValue && 0 < count)
			{
				var unit = DataStructs.ArmyUnit.getDescByCreatureId(creature_id);
				if (unit != null)
				{
					ret = unit.race;
				}
			}
			return ret;
		}

		//---------------------
		//
		// Сериализация
		//
		//---------------------
        public void serialize(ISaver saver)
        {
            // The wire order is creature_id, then count.
            saver.Add(ref creature_id);
            saver.Add(ref count);
        }

		public StackDescription Clone()
		{
			// Both fields are value types, so this shallow copy is a full copy.
			StackDescription clone = (StackDescription)this.MemberwiseClone();
			return clone;
		}


		public bool isEqualTo(StackDescription to)
		{
			// Stacks are equal only when both the creature id and the count match.
			if (creature_id == to.creature_id && 
				count == to.count) {
					return true;
			}
			return false;
		}

		// Порядок UnitClass'ов в матрице балланса
		public static int getUnitClassIndex(UnitClass unitClass)
		{
			// Any class not listed logs a fatal message and falls back to Warrior's index 0.
			switch (unitClass)
			{
				case Units.UnitClass.Warrior:
					return 0;
				case Units.UnitClass.Defender:
					return 1;
				case Units.UnitClass.Gunner:
					return 2;
				case Units.UnitClass.Mage:
					return 3;
				case Units.UnitClass.Support:
					return 4;
				default:
					_logger.FatalA("Unknow UnitClass={0}", unitClass);
					return 0;
			}
		}
	}
}
