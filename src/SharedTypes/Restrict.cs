/*
 * A restriction's time and reason codes, both -1 until set and serialized time first.
 */
using Network.Core.BinSaver;

namespace  SharedTypes
{
    public class Restrict : IDataStruct
    {
		public int time;
		public int reason;
        public Restrict()
        {
            time = reason = -1;
        }

		public void serialize(ISaver saver)
		{
            saver.Add(ref time);
			saver.Add(ref reason);
		}
 
    }
}
