/*
 * Pairs a scroll id with a count, serialized in that order, and copies itself through ICopy.
 */
using Copy;
using Network.Core.BinSaver;

namespace BattleClientProtocol
{
	public class ScrollData : ICopy, IDataStruct
	{
        // Id of the scroll
		public uint scrollId;
		public int count;

		public void serialize(ISaver saver)
		{
			saver.Add(ref scrollId);
            saver.Add(ref count);
		}

		public override string ToString()
		{
			return string.Format("scrollId={0} count={1}", scrollId, count);
		}

		#region ICopy implementation
		public ICopy getCopy()
		{
			return new ScrollData{scrollId = scrollId, count = count};
		}
		#endregion
	}
}
