/*
 * Result of a castle operation for the binary saver; the write order is state,
 * upgradeCompleteTime, then uid, which differs from the declaration order.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
	public class CastleOperationResult : IDataStruct
	{
		private int state		= -1;

		public CastleActionState operationState
		{
			get { return (CastleActionState)state; }
			set { this.state = (int)value; }
		}

		public int uid = -1;
		public int upgradeCompleteTime;


		virtual public void serialize(ISaver saver)
		{
			saver.Add(ref this.state);
			saver.Add(ref this.upgradeCompleteTime);
			saver.Add(ref this.uid);
		}
	}
}
