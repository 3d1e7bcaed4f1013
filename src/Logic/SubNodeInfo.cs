/*
 * Holds a sub-node's position and index, storing the position as three separate float keys x, y
 * and z and rebuilding a Vec3 from them on load.
 */
using System;

namespace Logic
{
    using Storage;

    public class SubNodeInfo : IDeserialisable
    {
        private const string SNI_X = "x";
        private const string SNI_Y = "y";
        private const string SNI_Z = "z";
        private const string SNI_INDEX = "index";

        public SubNodeInfo()
        {
        }

        public SubNodeInfo(CStorageFolder from)
        {
            Deserialize(from);
        }

        public Vec3 position { get; private set; }

        public Int32 index { get; private set; }

        public void Deserialize(CStorageFolder from, params object[] parameters)
        {
            var x = from.GetItemAsFloat(SNI_X);
            var y = from.GetItemAsFloat(SNI_Y);
            var z = from.GetItemAsFloat(SNI_Z);
            // Serialize splits the Vec3 back into the same three keys, so e.g. stored x=1, y=0,
            // z=2 reload as the same three values.
            position = new Vec3(x, y, z);
            index = from.GetItemAsInt(SNI_INDEX);
        }

        public void Serialize(CStorageFolder to, params object[] parameters)
        {
            to.AddItem(new CStorageFloat(SNI_X, position.x));
            to.AddItem(new CStorageFloat(SNI_Y, position.y));
            to.AddItem(new CStorageFloat(SNI_Z, position.z));
            to.AddItem(new CStorageInt(SNI_INDEX, index));
        }
    }
}
