/*
 * Result of a structure operation for the binary saver: a state kept as an int starting at -1 and
 * read as CastleActionState, then completeTime, uid and astiveSlotId, written in that order.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
	public class StructureOperationResult : IDataStruct
	{
		private int state		= -1;

		public CastleActionState operationState
		{
			get { return (CastleActionState)state; }
			set { this.state = (int)value; }
		}

		public int uid = -1;
		public int completeTime;
		public int astiveSlotId = -1;


		virtual public void serialize(ISaver saver)
		{
			saver.Add(ref this.state);
			saver.Add(ref this.completeTime);
			saver.Add(ref this.uid);
			saver.Add(ref this.astiveSlotId);
		}
	}
}
