/*
 * Wraps a single Int64 so it can travel as an IDataStruct; zero by default.
 */
using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class Int64DataStruct : IDataStruct
    {
        public Int64DataStruct()
        {
            data = 0;
        }
        public Int64DataStruct(Int64 _data)
        {
            data = _data;
        }
        public void serialize(ISaver saver)
        {
            saver.Add(ref data);
        }

        public Int64 data;
    }
}
