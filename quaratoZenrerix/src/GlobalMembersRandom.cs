/*
 * All the helpers draw from one shared Random instance. NextDouble lies in [0, 1), so each float
 * range starts at its low end and reaches the high end only through float rounding.
 */
using System;

namespace quarato.Zenrerix
{
    public static partial class GlobalMembersRandom
    {
        static Random gRandom = new Random();

        /// <summary>
        /// 0 .. 1
        /// </summary>
        public static float RandomFloat()
        {
            return (float)gRandom.NextDouble();
        }

        /// <summary>
        /// -1 .. 1
        /// </summary>
        public static float RandomFloat2()
        {
            return (float)gRandom.NextDouble() * 2f - 1f;
        }

        public static float RandomRange_Float(float low, float high)
        {
            return low + (float)gRandom.NextDouble() * (high - low);
        }

        /// <summary>
        /// low .. high, both included.
        /// </summary>
        public static uint RandomRange_Long(uint low, uint high)
        {
            // Next(n) yields 0 to n-1, so n = high - low + 1 makes high reachable: low 2 and high
            // 5 give Next(4), which is 0..3, and so 2..5.
            return low + (uint)gRandom.Next((int)(high - low + 1));
        }
    }
}
