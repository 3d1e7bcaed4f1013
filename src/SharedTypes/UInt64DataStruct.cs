/*
 * Wraps a single UInt64 so it can travel as an IDataStruct; zero by default.
 */
using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class UInt64DataStruct : IDataStruct
    {
        public UInt64DataStruct()
        {
            this.data = 0;
        }

        public UInt64DataStruct(UInt64 data)
        {
            this.data = data;
        }

        public UInt64 data;

        public void serialize(ISaver saver)
        {
            saver.Add(ref data);
        }
    }
}
