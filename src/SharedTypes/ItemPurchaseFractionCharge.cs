/*
 * A fraction id and a currency amount in private fields, so they are filled and read only through
 * serialize.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class ItemPurchaseFractionCharge : IDataStruct
    {
        uint fractionId;
        ulong currency;

        public ItemPurchaseFractionCharge()
        {

        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref fractionId);
            saver.Add(ref currency);
        }
    }
}
