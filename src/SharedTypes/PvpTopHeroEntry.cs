using System;
using Copy;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// One row of the PvP top: a hero and his elo rating. Field order is the wire format.
    /// </summary>
    public class PvpTopHeroEntry : ICopy, IDataStruct {
        public ulong heroId;
        public string heroName;
        public double heroRating;

        public PvpTopHeroEntry() {}

        public PvpTopHeroEntry(ulong heroId, string heroName, double heroRating) {
            this.heroId = heroId;
            this.heroName = heroName;
            this.heroRating = heroRating;
        }

        public void serialize(ISaver saver) {
            saver.Add(ref heroId);
            saver.Add(ref heroName);
            saver.Add(ref heroRating);
        }

        public ICopy getCopy() {
            return new PvpTopHeroEntry(heroId, heroName, heroRating);
        }
    }
}
