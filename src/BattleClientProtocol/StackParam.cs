/*
 * Holds one changed stack parameter as a ChangedPrms code and a float value.
 */
using System;
using Battle1;
using Network.Core.BinSaver;

namespace BattleClientProtocol
{
	public class StackParam : IDataStruct
	{
		/// <summary>
		/// Kept as an int so serialize writes a plain integer; the property casts without checking
		/// range.
		/// </summary>
		private int _prm = 17;
		public ChangedPrms paramName
		{
			get
			{
				return (ChangedPrms)_prm;
			}
			set
			{
				_prm = (int)value;
			}
		}
		public float value = Single.Epsilon;

		
		public StackParam()
		{
		}

		public StackParam(ChangedPrms paramName, float value)
		{
			this.paramName = paramName;
			this.value = value;
		}

		public void serialize(ISaver saver)
		{
			saver.Add(ref _prm);
			saver.Add(ref value);
		}

		public StackParam getCopy()
		{
			var copy = new StackParam();
			// Copies the raw int, so codes outside the enum survive the copy.
			copy._prm = _prm;
			copy.value = value;
			return copy;
		}
		public override string ToString()
		{
			return string.Format("{0}-{1} ", paramName,value);
		}
	}
}
