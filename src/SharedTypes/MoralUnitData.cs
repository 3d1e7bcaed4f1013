/*
 * Tracks per-creature morale as a list of records keyed by creature id, each holding a current
 * morale and the unix time of its next restore step. Limits and restore periods come from
 * BaseCoefficients by the creature's tier, looked up through ArmyUnit. checkMoral restores one
 * point per elapsed period up to the tier maximum. changeMoral applies a delta, clamps it and then
 * calls checkMoral, so the restore timer starts or stops to match.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;
using DataStructs;
using Logic;
using ZENRAVIA.Server.Times;

namespace SharedTypes
{
    public class MoralUnitDataList : IDataStruct
    {
		public List<MoralUnitData> listMoral = new List<MoralUnitData>();

		public MoralUnitDataList()
		{
		}

		public void serialize(ISaver saver)
		{
            saver.Add(ref listMoral);
		}
        
		public MoralUnitDataList getCopy()
		{
			var listMoralCopy = new MoralUnitDataList();
            
			if(listMoral == null)
				listMoralCopy.listMoral = null;
			else {
				int listSize                          = listMoral.Count;
                listMoralCopy.listMoral = new List<MoralUnitData>(listSize);
				for(int i = 0; i < listSize; i++)
                    listMoralCopy.listMoral.Add(listMoral[i].getCopy());
			}
			return listMoralCopy;
		}

		/// <summary>
		/// Returns the first record for creatureId, or null if the list is null, empty or lacks it.
		/// </summary>
		public MoralUnitData findData(uint creatureId)
		{
			if(listMoral != null) {
				int list_size = listMoral.Count;
				if(list_size > 0)
				{
					return listMoral.Find(
						u => { return creatureId == u.creatureId; });
				}
			}
			return null;
		}

        /// <summary>
        /// A creature with no record is treated as being at its tier maximum, scaled by
        /// maxMoralModifier.
        /// </summary>
        public float getCreatureMoral(uint creatureId, float maxMoralModifier)
        {
            MoralUnitData moralData = findData(creatureId);
            if (moralData != null)
            {
                return moralData.moral;
            }

            ArmyUnit armyUnit = ArmyUnit.getDescByCreatureId(creatureId);
            return BaseCoefficients.getMaxCreatureMoralByTier(armyUnit.tier, maxMoralModifier);
        }

        /// <summary>
        /// A creature with no record is never at minimum; otherwise it is at minimum when moral is
        /// at or below the tier minimum.
        /// </summary>
        public bool isCreatureMoralMin(uint creatureId)
        {
            ArmyUnit armyUnit = ArmyUnit.getDescByCreatureId(creatureId);
            MoralUnitData moralData = findData(creatureId);
            if (moralData == null)
            {
                return false;
            }
            return BaseCoefficients.getMinCreatureMoralByTier(armyUnit.tier) >= moralData.moral;
        }
    }

    public class MoralUnitData : IDataStruct
    {
        public uint creatureId;
        public float moral;
        /// <summary>
        /// Unix time of the next +1 morale step; zero means no restore is pending.
        /// </summary>
        public int restoreTime;

        public MoralUnitData() {}
        public MoralUnitData(uint creatureId,float moral)
        {
            this.creatureId = creatureId;
            this.moral = moral;
        }
        
        public void serialize(ISaver saver)
        {
            saver.Add(ref creatureId);
            saver.Add(ref moral);
            saver.Add(ref restoreTime);
		}
    
		public MoralUnitData getCopy()
		{
            return new MoralUnitData()
            {
                creatureId = this.creatureId,
                moral = this.moral,
                restoreTime = this.restoreTime
            };
		}

        /// <summary>
        /// Returns whether moral or restoreTime changed. Above the maximum, moral is cut down. At
        /// the maximum with no timer, nothing happens. Below the maximum with no timer, a timer is
        /// started one period ahead and nothing is restored yet. With a timer running, each elapsed
        /// step adds one point and moves the timer one period on.
        /// </summary>
        public bool checkMoral(int now ,float maxMoralModifier,float timeModifier)
        {
            ArmyUnit armyUnit = ArmyUnit.getDescByCreatureId(creatureId);
            float maxMoral = BaseCoefficients.getMaxCreatureMoralByTier(armyUnit.tier,maxMoralModifier);

            if (moral > maxMoral)
            {
                moral = maxMoral;
                return true;
            }

            if (restoreTime == 0 && moral >= maxMoral)
            {
                return false;
            }

            if (restoreTime == 0)
            {
                restoreTime = moral < maxMoral ? TimeManager.getFutureTimeFromMinutes(BaseCoefficients.getRestoreCreatureMoralPeriodByTier(armyUnit.tier,timeModifier)) : 0;
                return true;
            }

			System.DateTime timeNowDate       = TimeManager.getDateTimeFromUnixTime(now);
			System.DateTime restoreMoralAt = TimeManager.getDateTimeFromUnixTime(restoreTime);

            bool changed = false;

			// Example: restoreTime 1000, a 10-minute period and now 2300 fire steps at 1000, 1600
			// and 2200, adding 3 points and leaving restoreTime 2800, unless the maximum is hit
			// first, which clears the timer. The comparison is strict, so a timer exactly equal to
			// now waits.
			while (restoreMoralAt < timeNowDate)
			{
                moral += 1;
                changed = true;
                if (moral >= maxMoral)
                {
                    moral = maxMoral;
                    restoreTime = 0;
                    break;
                }
                
                restoreMoralAt = restoreMoralAt.AddMinutes(BaseCoefficients.getRestoreCreatureMoralPeriodByTier(armyUnit.tier, timeModifier));
                restoreTime = TimeManager.convertDateTimeToUnixTime(restoreMoralAt);
            }

            return changed;
        }

        public bool isMoralMax(float maxMoralModifier)
        {
            ArmyUnit armyUnit = ArmyUnit.getDescByCreatureId(creatureId);
            float maxMoral = BaseCoefficients.getMaxCreatureMoralByTier(armyUnit.tier, maxMoralModifier);
            
            return moral >= maxMoral;
        }

        /// <summary>
        /// Jumps straight to the tier maximum and cancels any pending restore.
        /// </summary>
        public void restoreMoral(float maxMoralModifier)
        {
            ArmyUnit armyUnit = ArmyUnit.getDescByCreatureId(creatureId);
            float maxMoral = BaseCoefficients.getMaxCreatureMoralByTier(armyUnit.tier, maxMoralModifier);

            moral = maxMoral;
            restoreTime = 0;
        }

        /// <summary>
        /// Adds count, clamps the result into the tier's min..max range, then calls checkMoral with
        /// the current time so that a drop below the maximum starts the restore timer.
        /// </summary>
        public void changeMoral(int count, float maxMoralModifier, float timeModifier)
        {
            ArmyUnit armyUnit = ArmyUnit.getDescByCreatureId(creatureId);
            float maxMoral = BaseCoefficients.getMaxCreatureMoralByTier(armyUnit.tier, maxMoralModifier);
            float minMoral = BaseCoefficients.getMinCreatureMoralByTier(armyUnit.tier);

            moral += count;

            moral = System.Math.Max(moral, minMoral);
            moral = System.Math.Min(moral, maxMoral);

            checkMoral(TimeManager.getUnixTime(), maxMoralModifier, timeModifier);
        }
    }
}
