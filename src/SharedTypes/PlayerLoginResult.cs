/*
 * A login reply made of a status flag and a Restrict. By default status is false and restrict is
 * null, and status is written first.
 */
using Network.Core.BinSaver;

namespace  SharedTypes
{
    public class PlayerLoginResult : IDataStruct
    {
        public bool status;
        public Restrict restrict;

        public PlayerLoginResult()
        {
            restrict = null;
            status = false;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref status);
            saver.Add(ref restrict);
        }
    }
}
