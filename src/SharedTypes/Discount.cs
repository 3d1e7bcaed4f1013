/*
 * Describes a percentage discount on a lot, limited by time window, remaining count, player level
 * and payment condition, and picks the best applicable one from a set. isActual combines those
 * checks into one verdict, and getActualDiscount scans a collection, keeping the highest-percent
 * discount that passes isActual. Serialization covers the fields from lotID onward; _id is not
 * written.
 */
using System.Collections.Generic;
using BattleLogic1;
using Logic;
using Network.Core.BinSaver;

namespace SharedTypes
{
	public class Discount : IDataStruct
	{
		public string _id;

		public string lotID;
		public uint startTime;
		public uint endTime;
		public uint percent;
		public uint remainingCount;
		public int minLevel;
		public int maxLevel;
		public uint payConditionType = 17;

		public Discount()
		{
		}

		/// <summary>
		/// Every check runs even after an earlier one fails, because res only goes from true to
		/// false. Example: startTime 100 with timeNow 50 gives false. An endTime of 0 means no end,
		/// and the level range applies only when both bounds are positive.
		/// </summary>
		public bool isActual(int timeNow, uint playerLevel, int lastPayTime, int payerStatusThreshold)
		{
			bool res = true;
			if (remainingCount <= 0)
				res = false;

			if (startTime > timeNow)
				res = false;

			if (endTime != 0 && timeNow >= endTime)
				res = false;

			if (minLevel > 0 && maxLevel > 0 && (playerLevel < minLevel || playerLevel > maxLevel))
				res = false;

			switch ((PAYMENT_CONDITION_TYPE)payConditionType)
			{
				case PAYMENT_CONDITION_TYPE.PLAYER_PAYER_ANY:
				{
					res = res && true;
					break;
				}
				case PAYMENT_CONDITION_TYPE.PLAYER_PAYER:
				{
					// PLAYER_PAYER fails while lastPayTime still equals the default taken from the
					// base coefficients.
					if (lastPayTime == BattleLogic.getBaseCoefficients().defaultLastPayUnixTime)
						res = false;
					break;
				}
				case PAYMENT_CONDITION_TYPE.PLAYER_NOT_PAYER:
				{
					// PLAYER_NOT_PAYER fails once a non-default lastPayTime is at least
					// payerStatusThreshold minutes old; with threshold 30 and lastPayTime 1000, it
					// rejects from timeNow 2800 on.
					if(lastPayTime != BattleLogic.getBaseCoefficients().defaultLastPayUnixTime && 
						timeNow >= lastPayTime + payerStatusThreshold * 60) 
						res = false;
					break;
				}
				// Any other condition value rejects the discount.
				default:
					res = false;
					break;
			}


			return res;
		}

		public static Discount getActualDiscount(IEnumerable<Discount> discounts, int timeNow, uint playerLevel, int lastPayTime, int payerStatusThreshold)
		{
			if (discounts == null)
				return null;

			Discount res = null;
			foreach (var d in discounts)
			{
				// isActual is evaluated only for candidates with a higher percent than the current
				// pick, so on equal percents the earlier one is kept.
				if (res == null || res.percent < d.percent)
					if (d.isActual(timeNow, playerLevel, lastPayTime, payerStatusThreshold))
						res = d;

			}
			return res;
		}

		public void serialize(ISaver saver)
		{
			saver.Add(ref lotID);
			saver.Add(ref startTime);
			saver.Add(ref endTime);
			saver.Add(ref percent);
			saver.Add(ref remainingCount);
			saver.Add(ref minLevel);
			saver.Add(ref maxLevel);
			saver.Add(ref payConditionType);
		}

		public Discount Clone()
		{
			return (Discount)MemberwiseClone();
		}
	}
}
