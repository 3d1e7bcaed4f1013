/*
 * A named storage item that holds one double under the "double" tag and reads it from text the
 * same way whatever the machine's culture.
 */
using System;
using System.Globalization;

namespace Storage
{
	public class CStorageDouble : CStorageValue<double>
	{
		public const string StorageTag = "double";

		#region Constructors
		public CStorageDouble()
			: base(eStags.eSTAG_DOUBLE)
		{
		}

		public CStorageDouble(double value)
			: base(eStags.eSTAG_DOUBLE, value)
		{
		}

		public CStorageDouble(string name)
			: base(name, eStags.eSTAG_DOUBLE)
		{
		}

		public CStorageDouble(string name, double value)
			: base(name, eStags.eSTAG_DOUBLE, value)
		{
		}
		#endregion

		public override string Datatag()
		{
			return StorageTag;
		}

		protected override bool IsEqualValues(double Val1, double Val2)
		{
			// Exact comparison, so a value computed as 0.1 + 0.2 differs from 0.3, and NaN never
			// equals NaN.
			return (Val1 == Val2);
		}

		public override CStorageItem Clone()
		{
			return new CStorageDouble(this.m_Name, this.m_Value);
		}

		// The decimal separator is always a dot.
		protected override double FromString(string val)
		{
			// A comma counts as a group separator here, so "1,5" reads as 15, not 1.5.
			return Convert.ToDouble(val, CultureInfo.InvariantCulture);
		}
	}
}
