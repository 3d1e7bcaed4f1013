/*
 * Holds a fraction's id, reputation and currency for serialization, and can build the id from a
 * name that ends in digits.
 */
using System;
using Common.Logger;
using Network.Core.BinSaver;

namespace SharedTypes
{
	public class FractionInfo : IDataStruct
	{
		public uint fractionId;
		public long reputation;
		public long currency;
		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof (FractionInfo));

		public FractionInfo()
		{
		}

		public FractionInfo(uint fraction, long reputation, long currency)
		{
			this.fractionId = fraction;
			this.reputation = reputation;
			this.currency = currency;
		}

		public FractionInfo(string strFraction, long reputation, long currency)
		{
			fractionId = strFractionToUIntFraction(strFraction);
			this.reputation = reputation;
			this.currency = currency;
		}

		public static uint strFractionToUIntFraction(string strFraction)
		{
			uint fractionId = UInt32.MaxValue;
			try
			{
				int i = -1;
				// Scans backward to the last non-digit and keeps the digits after it. For example,
				// in "fraction12" 'n' is at index 7, which gives i = 8, and "12" parses to 12.
				for (int s = strFraction.Length - 1; s >= 0; s--)
				{
					if (!Char.IsDigit(strFraction[s]))
					{
						i = s + 1;
						break;
					}
				}
				string numberStr = strFraction.Substring(i);
				fractionId = Convert.ToUInt32(numberStr);
			}
			catch (Exception e)
			{
				// A null name, a name with no trailing digits, or a number above UInt32.MaxValue
				// ends up here; the error is logged and UInt32.MaxValue is returned.
				FractionInfo._log.ErrorA(String.Format("Can't convert fraction name '{0}' to integer value", strFraction), e);
			}

			return fractionId;
		}

		public void serialize(ISaver saver)
		{
			saver.Add(ref fractionId);
			saver.Add(ref reputation);
			saver.Add(ref currency);
		}
	}
}
