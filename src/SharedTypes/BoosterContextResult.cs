/*
 * Carries the result of a cooldown booster operation over the binary saver. State and type are
 * kept as ints starting at -1 and exposed as enums through casts, and serialize fixes the order in
 * which the fields are written.
 */
using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
	public class BoosterContextResult : IDataStruct
	{
		private int state		= -1;
		private int type		= -1;

		public CastleActionState operationState
		{
			get { return (CastleActionState)state; }
			set { this.state = (int)value; }
		}

		public CooldownBoosterOperation operationType
		{
			get { return (CooldownBoosterOperation)this.type; }
			set { this.type = (int)value; }
		}

		public int uid = -1;
		public string tradeContext = String.Empty;
		public UInt32 itemId;


		virtual public void serialize(ISaver saver)
		{
			saver.Add(ref this.state);
			saver.Add(ref this.type);
			saver.Add(ref this.uid);
			saver.Add(ref this.tradeContext);
			saver.Add(ref this.itemId);
		}
	}
}
