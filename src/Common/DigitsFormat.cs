using System;
using System.Globalization;

namespace Common
{
	/// <summary>
	/// A text context for numbers. Wrapped around another resolver, it passes each key on and
	/// writes a numeric answer as digits: whole numbers as they are, fractions rounded to at most
	/// two places ("0.15000001" shows as "0.15"); other answers pass unchanged. Built on a number,
	/// it has no resolver of its own.
	/// A key that lists word forms separated by '|' picks the form that fits the number: the one
	/// given to the constructor, else the last number the wrapped resolver answered. Two forms are
	/// singular and plural ("{hour|hours}"); three follow the Russian rule for 1, 2-4 and 5-20
	/// ("{час|часа|часов}": 1 час, 3 часа, 11 часов, 21 час).
	/// </summary>
	public class DigitsFormat
	{
		private ContextKeyResolver mContext;
		private double mNumber;

		public DigitsFormat(ContextKeyResolver theContext)
		{
			mContext = theContext;
		}

		public DigitsFormat(int theNumber)
		{
			mNumber = theNumber;
		}

		public void OnContextParam(string theName, ref string theValue, ref bool theResult)
		{
			if (theResult || theName == null)
				return;
			if (mContext != null)
			{
				mContext(theName, ref theValue, ref theResult);
				if (theResult)
				{
					double aNumber;
					if (theValue != null && double.TryParse(theValue, NumberStyles.Float, CultureInfo.InvariantCulture, out aNumber))
					{
						mNumber = aNumber;
						theValue = Math.Round(aNumber, 2).ToString("0.##", CultureInfo.InvariantCulture);
					}
					return;
				}
			}
			if (theName.IndexOf('|') >= 0)
			{
				string[] aForms = theName.Split('|');
				theValue = aForms[Math.Min(GetFormIndex(mNumber, aForms.Length), aForms.Length - 1)];
				theResult = true;
			}
		}

		private static int GetFormIndex(double theNumber, int theFormCount)
		{
			double aAbs = Math.Abs(theNumber);
			if (theFormCount < 3)
				return aAbs == 1.0 ? 0 : 1;
			if (aAbs != Math.Floor(aAbs))
				return 1;
			long n = (long)aAbs;
			if (n % 10 == 1 && n % 100 != 11)
				return 0;
			if (n % 10 >= 2 && n % 10 <= 4 && (n % 100 < 12 || n % 100 > 14))
				return 1;
			return 2;
		}
	}
}
