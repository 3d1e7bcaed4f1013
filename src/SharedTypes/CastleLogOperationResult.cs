/*
 * Result of an attack-log operation: a state kept as an int starting at -1 and read as
 * CastleActionState, plus the log id. The counterattack variant appends the aggressor's hero id
 * after the base fields.
 */
using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
	public class CastleLogOperationResult : IDataStruct
	{
		private int state		= -1;
		
		public CastleActionState operationState
		{
			get { return (CastleActionState)state; }
			set { this.state = (int)value; }
		}
		
		public int logId;
		
		
		virtual public void serialize(ISaver saver)
		{
			saver.Add(ref this.state);
			saver.Add(ref this.logId);
		}
	}
	
	
	public class CastleLogCounterattackResult : CastleLogOperationResult
	{
		public UInt64 aggressorHeroId;
	
		
		override public void serialize(ISaver saver)
		{
			base.serialize(saver);
			saver.Add(ref this.aggressorHeroId);
		}
	}
}
