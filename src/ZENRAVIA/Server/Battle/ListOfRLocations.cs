/*
 * Serializable data struct with no fields; serialize writes nothing through the saver.
 */
using Network.Core.BinSaver;


namespace ZENRAVIA.Server.Battle
{
	public struct ListOfRLocations : IDataStruct
	{
        public void serialize(ISaver saver)
        {
        }
    };
}
