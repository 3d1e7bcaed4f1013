/*
 * A MongoDB record of one purchase, built from a hero, a gift recipient id, the item and its cost.
 * It has no serialize method and is only stored through BSON mapping.
 */
using ZENRAVIA.Server.Times;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;
using Protocol;
using Units;

namespace SharedTypes
{
    [BsonIgnoreExtraElements]
    public class PurchaseLog
    {
        /// <summary>
        /// hero must not be null, because its id and level are read. item and cost are kept as
        /// references rather than copied, so later changes to those objects show in this log before
        /// it is saved. time is taken from TimeManager when the log is built.
        /// </summary>
        public PurchaseLog(HeroDescription hero, ObjectId giftHeroId, TryPurchaseItem item, PriceDescription cost)
        {
            this.heroId = hero.heroId;
            this.heroLevel = hero.level;
            this.giftHeroId = giftHeroId.value;
            this.item = item;
            this.cost = cost;
            this.time = TimeManager.getUnixTime();
        }

        [BsonId]
        public MongoDB.Bson.ObjectId _id { get; set; }
        
        [BsonElement("heroId", Order = 1)]
        public ulong heroId;
        
        [BsonElement("giftHeroId", Order = 2)]
        public ulong giftHeroId;

        public uint heroLevel;

        public TryPurchaseItem item;

        public PriceDescription cost;

        public int time;
    }
}
