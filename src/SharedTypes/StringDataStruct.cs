/*
 * Wraps a single string so it can travel as an IDataStruct; null unless one is given.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class StringDataStruct : IDataStruct
    {
        public StringDataStruct()
        {}

        public StringDataStruct(string _data)
        {
            data = _data;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref data);
        }

        public string data;
    }
}
