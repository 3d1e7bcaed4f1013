/*
 * Binary-serialized reply to a promo code activation: the result, then the item id and count.
 */
using Common.Logger;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class PromoCodeActivationData : IDataStruct
    {
        /// <summary>
        /// Values travel as their int position, so inserting or reordering members changes what
        /// each received number means.
        /// </summary>
        public enum ActivationResult
        {
            InvalideCode,
            Succses,
            AlreadyUsed,
            WrongPlatform
        }

        public uint itemId;
        public long count;
        /// <summary>
        /// Backing int for result, because the serializer takes the value as an int by ref.
        /// </summary>
        int _result;

        public ActivationResult result
        {
            get
            {
                return (ActivationResult)_result;
            }

            set
            {
                _result = (int)value;
            }
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref _result);
            saver.Add(ref itemId);
            saver.Add(ref count);
        }
    }
}
