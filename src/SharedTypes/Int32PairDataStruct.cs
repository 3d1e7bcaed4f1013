/*
 * Wraps two Int32 values as an IDataStruct; data1 is written before data2, and both default to
 * zero.
 */
using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class Int32PairDataStruct : IDataStruct
    {
        public Int32PairDataStruct()
        {
            data1 = data2 = 0;
        }

        public Int32PairDataStruct(Int32 _data1, Int32 _data2)
        {
            data1 = _data1;
            data2 = _data2;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref data1);
            saver.Add(ref data2);
        }

        public Int32 data1;
        public Int32 data2;
    }
}
