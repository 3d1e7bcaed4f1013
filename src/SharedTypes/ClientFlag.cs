/*
 * A typed flag value that serializes type then value, and that Clone copies field by field into a
 * new instance.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
	public class ClientFlag : IDataStruct
	{
		public int flagType;
		public uint flagValue;

        public ClientFlag()
        { }

        public ClientFlag Clone()
        {
            var f = new ClientFlag();
            f.flagType = flagType;
            f.flagValue = flagValue;
            return f;
        }

		public void serialize(ISaver saver)
		{
			saver.Add(ref flagType);
			saver.Add(ref flagValue);
		}
	}
}
