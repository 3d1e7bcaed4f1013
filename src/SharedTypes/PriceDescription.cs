/*
 * A price made of an amount of money, flagged as gold or not, plus a list of fraction costs.
 * combinePriceDescription adds another price times a count into this one, merging fraction costs
 * by fractionId. Clone copies each FractionPrice, so the copy can be combined without touching the
 * source.
 */
using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class PriceDescription : IDataStruct
    {
        public PriceDescription()
        {
        }

		public void serialize( ISaver saver )
		{
            saver.Add(ref moneyPrice);
            saver.Add(ref isGold);
            saver.Add(ref fractionPrice);
		}
		
        /// <summary>
        /// Refuses and changes nothing only when this price already has money and the gold flags
        /// differ. Otherwise it adds pd.moneyPrice × count and takes pd's flag; with moneyPrice 0,
        /// the flag is overwritten even if it differed. For example, 0 money plus a 10-gold pd at
        /// count 3 gives 30 gold, and a later non-gold pd returns false. A count of 0 still sets
        /// the flag and appends unseen fraction ids with cost 0.
        /// </summary>
        public bool combinePriceDescription(PriceDescription pd, uint count)
        {
            if (moneyPrice > 0 && isGold != pd.isGold)
            {
                return false;
            }
            moneyPrice += (pd.moneyPrice * count);
            isGold = pd.isGold;

            // Each incoming fraction cost is added to the first entry with the same fractionId, or
            // appended as a new entry when none matches.
            for (int i = 0; i < pd.fractionPrice.Count; ++i)
            {
                bool contains = false;

                for (int j = 0; j < fractionPrice.Count; ++j)
                {
                    if (fractionPrice[j].fractionId == pd.fractionPrice[i].fractionId)
                    {
                        fractionPrice[j].fractionCost += (pd.fractionPrice[i].fractionCost * count);
                        contains = true;
                        break;
                    }
                }

                if (!contains)
                {
                    fractionPrice.Add(new FractionPrice { fractionId = pd.fractionPrice[i].fractionId, fractionCost = pd.fractionPrice[i].fractionCost * count });
                }
            }
            return true;
        }

        internal PriceDescription Clone()
        {
            PriceDescription pr = new PriceDescription();
            pr.isGold = isGold;
            pr.moneyPrice = moneyPrice;
            foreach (FractionPrice fp in fractionPrice)
            {
                pr.fractionPrice.Add(fp.Clone());
            }
            return pr;
        }
        public UInt64 moneyPrice;
        public bool isGold;
        public List<FractionPrice> fractionPrice = new List<FractionPrice>();
    }
}
