/*
 * Describes an army as a fixed set of MAX_ARMY_SIZE creature stacks plus quest, loot and weight
 * data, and derives figures from those stacks. A slot is empty when its creature_id is
 * UInt32.MaxValue or its count is zero. Leadership totals are summed from StackDescription values,
 * and the level comes from the current session's experience table. BsonIgnore keeps only stacks in
 * Mongo documents, while serialize writes every field in a fixed order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Common.Logger;
using Logic;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;
using Units;

namespace SharedTypes
{
	[BsonIgnoreExtraElements]
	public class ArmyDescription : IDataStruct
	{
		public const int MAX_ARMY_SIZE = 5;

		[BsonIgnore]
		public UInt32 armyId = UInt32.MaxValue; //id в таблице wargroups, для квестовых 
		[BsonIgnore]
		public UInt32 armySessionId = 0;

		public List<StackDescription> stacks = new List<StackDescription>(MAX_ARMY_SIZE);
		[BsonIgnore]
		public List<UInt32> quests = new List<uint>();
		[BsonIgnore]
		public List<LootTableSimple> loot;
		[BsonIgnore]
		public ulong armyWeight;

		/// <summary>
		/// Pre-fills all five slots with empty stacks, so getNonEmptyStackCount, which reads
		/// indexes 0 to 4 directly, finds each slot present.
		/// </summary>
		public ArmyDescription()
		{
			for (var x = 0; x < MAX_ARMY_SIZE; x++)
				stacks.Add(new StackDescription());
		}

		public bool isArmyEmpty 
		{
			get 
			{
				if (stacks == null || 0 == stacks.Count)
					return true;

				// Null entries are skipped here, and the army stops being empty as soon as one
				// stack has a real creature with a positive count.
				foreach (var item in stacks)
					if (item != null && UInt32.MaxValue != item.creature_id && 0 < item.count)
						return false;

				return true;
			}
		}


		/// <summary>
		/// Counts slots that hold a real creature with a positive count, whereas
		/// getNonEmptyStackCount counts by creature_id alone.
		/// </summary>
		public int countNonEmptyStacks
		{
			get
			{
				int ret = 0;
				if (stacks != null)
				{
					foreach (var st in stacks)
					{
						if (st.creature_id != UInt32.MaxValue && 0 < st.count)
							ret++;
					}
				}
				return ret;
			}
		}

		public bool isQuestArmy { get { return quests != null && 0 < quests.Count; } }

		public bool isTheSameRace()
		{
			return isTheSameRace(stacks);
		}
		public static bool isTheSameRace(List<StackDescription> stacks)
		{
			var race = UnitRace.MAX_VAL;
			var firstStack = true;
			if (stacks != null)
			{
				foreach (var s in stacks)
				{
					// Any empty slot ends the scan with MAX_VAL, so only a list whose every stack
					// is filled can pass. For example, a default five-slot army with three filled
					// stacks of one race returns false.
					if (s.creature_id == UInt32.MaxValue || s.count == 0)
					{
						race = UnitRace.MAX_VAL;
						break;
					}

					var tmpRace = s.getStackRace();
					if (firstStack) race = tmpRace;
					firstStack = false;
					if (race != tmpRace)
					{
						race = UnitRace.MAX_VAL;
						break;
					}
				}
			} 
			// A null or empty list leaves firstStack true and returns false. A creature with no
			// known race also yields MAX_VAL and returns false.
			return !firstStack && (UnitRace.MAX_VAL != race);
		}

		/// <summary>
		/// The binary order is armyId, armySessionId, stacks, quests, loot, armyWeight, and it
		/// includes the fields that Mongo ignores.
		/// </summary>
		public void serialize(ISaver saver)
		{
			saver.Add(ref armyId);
			saver.Add(ref armySessionId);
			saver.Add(ref stacks);
			saver.Add(ref quests);
			saver.Add(ref loot);
			saver.Add(ref armyWeight);
		}

		public int getNonEmptyStackCount()
		{
			int count = 0;
			// Walks exactly MAX_ARMY_SIZE indexes, so stacks must hold at least five entries. A
			// slot with a creature but a zero count is still counted.
			for (var i = 0; i < ArmyDescription.MAX_ARMY_SIZE; i++)
			{
				if (stacks[i].creature_id != UInt32.MaxValue) count++;
			}
			return count;
		}

		// Уровень армии
		public UInt32 getArmyLevel()
		{
			var table = GameCore.getSession().experienceTable;
			return table.getLevelByMonsterLeadership(this.getArmyMonsterLeadership());
		}
		public static UInt32 getArmyLevel(UInt64 armyMonsterLeadership)
		{
			var table = GameCore.getSession().experienceTable;
			return table.getLevelByMonsterLeadership(armyMonsterLeadership);
		}

		public UInt64 getArmyMonsterLeadership()
		{
			UInt64 ret = 0;
			// Null stacks add nothing; each other stack adds its count times its leadership cost,
			// scaled by its tier multiplier.
			stacks.ForEach(sd => { if (sd != null) ret += sd.getStackMonsterLeadership(); });
			return ret;
		}
		public static UInt64 getArmyMonsterLeadership(List<StackDescription> stacks)
		{
			UInt64 ret = 0;
			stacks.ForEach(sd => { if (sd != null) ret += sd.getStackMonsterLeadership(); });
			return ret;
		}

		// Правильное сравнение числа монстров моей и противной армии
		public static UInt64 getArmyLeadershipComparative(List<StackDescription> myStacks, List<StackDescription> otherStacks)
		{
			UInt64 ret = 0;

			UInt64 otherArmyMonsterLeadership = getArmyMonsterLeadership(otherStacks);
			double revOtherArmyMonsterLeadership = 1.0 / otherArmyMonsterLeadership;
			// Every stack of mine is paired with every enemy stack, so two stacks against three
			// give six terms. Each term is mine × theirs / enemy army total, times the class
			// balance factor.
			foreach (var thisStack in myStacks)
			{
				foreach (var otherStack in otherStacks)
				{
					ret += thisStack.getLeadershipComparative(otherStack, revOtherArmyMonsterLeadership);
				}
			}

			return ret;
		}

		public ArmyDescription Clone()
		{
			// MemberwiseClone is shallow: the clone shares the same stacks, quests and loot lists,
			// so changing a stack through one is seen through the other.
			ArmyDescription clone = (ArmyDescription)this.MemberwiseClone();
			return clone;
		}
	}
}
