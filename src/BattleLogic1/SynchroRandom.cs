/*
 * Deterministic pseudo-random source for battle rolls. Every instance starts from the same fixed
 * seed, so two sides that make the same calls in the same order get the same results. setSeed
 * realigns the state to a supplied value and logs when the local state had drifted from it.
 */
using System;
using Common.Logger;

namespace BattleLogic1
{
    public class SynchroRandom
    {
        // LCG
        // x[n+1] = (a * x[n] + c) % m

        private const ulong _startRndSeed = 4179159;
        private ulong _x;

        private static readonly Logger _log = Logger.get(typeof (SynchroRandom));

        // -----------------------------------
        public SynchroRandom()
        {
            _init(_startRndSeed);
        }

        // -----------------------------------
        public void setSeed(ulong seed)
        {
            if (seed != _x)
            {
                _log.Error("Unsynchronised random generator, curentVal={0}, expectedVal={1}", _x, seed);
            }
            _init(seed);
        }

        // -----------------------------------
        public ulong getCurrSeed()
        {
            return _x;
        }

        // -----------------------------------
        // [minVal, maxVal]
        public int next(float minVal, float maxVal)
        {
            // Both bounds are rounded to integers and are inclusive: next(2, 4) draws one of 2, 3
            // or 4.
            int realMinVal = Convert.ToInt32(minVal);
            int realMaxVal = Convert.ToInt32(maxVal);
            return _next(realMinVal, realMaxVal);
        }

        // -----------------------------------
        public bool checkChance(int chance) // входное число - 0..100 пример: 10 = 10% на успех
        {
            // Succeeds when the 0..99 roll is below chance, so 0 never succeeds and 100 always
            // does.
            return chance > _next(100);
        }

        // -----------------------------------
        private int _next(int maxVal)
        {
            // Returns a value from 0 to maxVal - 1. A maxVal of zero returns 0 without advancing
            // the state.
            if (0 == maxVal)
            {
                return 0;
            }

            uint x = _rand();
            x = x & 0x7fffffff;
            var ret = (int) (x%maxVal);
            return ret;
        }

        // -----------------------------------
        // [minVal, maxVal]
        private int _next(int minVal, int maxVal)
        {
            int len = maxVal - minVal + 1;
            return _next(len) + minVal;
        }

        // -----------------------------------
        private void _init(ulong seed)
        {
            _x = seed;
        }

        // -----------------------------------
        private uint _rand()
        {
            // The state is masked to its low 16 bits after each step, so raw draws range from 0 to
            // 65535.
            _x = ((25214903917 * _x + 11) & (65536 - 1));
            return (uint) _x;
        }
    }
}
