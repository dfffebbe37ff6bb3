// Racing-engine stand-in: checkpoints are evenly spaced steps of a lap's progress.
using System;

namespace quarato.Zenrerix
{
    public static class GlobalMembersCheckpoints
    {
        public static short gNumCheckpoints;

        /// <summary>
        /// The checkpoint reached within the current lap, from a progress measured in laps.
        /// </summary>
        public static int CheckpointOfProgress(float progress)
        {
            int n = Math.Max(1, (int)gNumCheckpoints);
            float lapFrac = progress - (float)Math.Floor(progress);
            return Math.Min(n - 1, (int)(lapFrac * n));
        }
    }
}
