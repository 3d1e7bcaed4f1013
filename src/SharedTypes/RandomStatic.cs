/*
 * Process-wide random source that exposes System.Random calls through static wrappers. It is
 * seeded once from a new Guid's hash, so separate runs start from different seeds.
 */
using System;

namespace SharedTypes
{
    public static class RandomStatic
    {
        private static Random _rnd = new Random(Guid.NewGuid().GetHashCode());

        public static int Next()
        {
            return _rnd.Next();
        }

        public static int Next(int maxValue)
        {
            return _rnd.Next(maxValue);
        }

        /// <summary>
        /// maxValue is exclusive, as in System.Random, so Next(1, 7) returns a value from 1 to 6.
        /// </summary>
        public static int Next(int minValue, int maxValue)
        {
            return _rnd.Next(minValue, maxValue);
        }

        public static void NextBytes(byte[] buffer)
        {
            _rnd.NextBytes(buffer);
        }

        public static double NextDouble()
        {
            return _rnd.NextDouble();
        }
    }
}
