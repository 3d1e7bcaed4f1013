/*
 * Maps a win count to a title index and an Elo rating to a legion index using ascending threshold
 * lists. Those two lists are the only serialized data.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;
using RPG;


namespace SharedTypes
{
    public class RatingsManagerData : IDataStruct
    {
        public List<double> legionRatingNeed;
        public List<uint> titleWinCounts;

        public int getTitle(uint winsCount)
        {
            return getTitleInternal(winsCount, titleWinCounts);
        }

        public int getLegion(double eloRating)
        {
            return getLegionInternal(eloRating, legionRatingNeed);
        }

        /// <summary>
        /// Returns the index of the last threshold not above winsCount and stops at the first
        /// larger one. It returns 0 for a null or empty list or a value below the first threshold.
        /// For list [0, 10, 25] and 12 wins, indices 0 and 1 pass, 25 stops the loop, and the
        /// result is 1.
        /// </summary>
        public static int getTitleInternal(uint winsCount, List<uint> list)
        {
            int retValue = 0;
            if(null != list && list.Count > 0)
            {
                for (int i = 0, imax = list.Count; i < imax; ++i)
                {
                    if (winsCount < list[i])
                        break;

                    retValue = i;
                }
            }

            return retValue;
        }

        /// <summary>
        /// Same search over doubles. For [1000, 1500], an Elo of 1499 gives 0 and 1500 gives 1,
        /// because a value equal to a threshold passes it.
        /// </summary>
        public static int getLegionInternal(double eloRating, List<double> list)
        {
            int retValue = 0;
            if (null != list && list.Count > 0)
            {
                for (int i = 0, imax = list.Count; i < imax; ++i)
                {
                    if (eloRating < list[i])
                        break;

                    retValue = i;
                }
            }

            return retValue;
        }

        /// <summary>
        /// Returns the first threshold strictly above currElo, or double.Epsilon when the list is
        /// null, empty or fully passed. For [1000, 1500], 1200 gives 1500 and 1600 gives
        /// double.Epsilon.
        /// </summary>
        public double getEloForNextLegion(double currElo)
        {
            double retValue = double.Epsilon;
            if(null != legionRatingNeed && legionRatingNeed.Count > 0)
            {
                for (int i = 0; i < legionRatingNeed.Count; ++i)
                {
                    double val = legionRatingNeed[i];
                    if (currElo < val)
                    {
                        retValue = val;
                        break;
                    }
                }
            }

            return retValue;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref legionRatingNeed);
            saver.Add(ref titleWinCounts);
        }
    }
}
