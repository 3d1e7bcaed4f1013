using System;
using Copy;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// A group of the PvP top: the heroes rated at least rating are in the top number. Field order
    /// is the wire format.
    /// </summary>
    public class RatingTopValue : ICopy, IDataStruct {
        public int number;
        public double rating;

        public RatingTopValue() {}

        public RatingTopValue(int number, double rating) {
            this.number = number;
            this.rating = rating;
        }

        public void serialize(ISaver saver) {
            saver.Add(ref number);
            saver.Add(ref rating);
        }

        public ICopy getCopy() {
            return new RatingTopValue(number, rating);
        }
    }
}
