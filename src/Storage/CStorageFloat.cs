/*
 * A named storage item that holds one single-precision float under the "float" tag and reads it
 * from text the same way whatever the machine's culture.
 */
using System;
using System.Globalization;

namespace Storage
{
	public class CStorageFloat : CStorageValue<float>
	{
		public const string StorageTag = "float";

		#region Constructors
		public CStorageFloat()
			: base(eStags.eSTAG_FLOAT)
		{
		}

		public CStorageFloat(float value)
			: base(eStags.eSTAG_FLOAT, value)
		{
		}

		public CStorageFloat(string name)
			: base(name, eStags.eSTAG_FLOAT)
		{
		}

		public CStorageFloat(string name, float value)
			: base(name, eStags.eSTAG_FLOAT, value)
		{
		}
		#endregion

		public override string Datatag()
		{
			return StorageTag;
		}

		protected override bool IsEqualValues(float Val1, float Val2)
		{
			// Exact comparison of the stored floats, so NaN never equals NaN.
			return (Val1 == Val2);
		}

		public override CStorageItem Clone()
		{
			return new CStorageFloat(this.m_Name, this.m_Value);
		}

		// The decimal separator is always a dot.
		protected override float FromString(string val)
		{
			// Single precision keeps about seven significant digits, so "16777217" reads as
			// 16777216.
			return Convert.ToSingle(val, CultureInfo.InvariantCulture);
		}
	}
}
