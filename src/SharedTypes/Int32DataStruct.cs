/*
 * Wraps a single Int32 so it can travel as an IDataStruct; zero by default.
 */
using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class Int32DataStruct : IDataStruct
    {
        public Int32DataStruct()
        {
            data = 0;
        }
        public Int32DataStruct(Int32 _data)
        {
            data = _data;
        }
        public void serialize(ISaver saver)
        {
            saver.Add(ref data);
        }
        
        public Int32 data;
    }
}
