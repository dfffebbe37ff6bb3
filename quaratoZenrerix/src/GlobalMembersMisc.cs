using System;
using Microsoft.Xna.Framework;

namespace quarato.Zenrerix
{
    public static partial class GlobalMembersMisc
    {
        public static PlayerIndex player;
        public static bool gRaceStarted;
        public static bool gRaceInProgress;

        // frames per second, and its reciprocal: the seconds this frame took
        public static float gFramesPerSecond = 60f;
        public static float gFramesPerSecondFrac = 1f / 60f;

        public static void CalcFramesPerSecond(GameTime gameTime)
        {
            float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (seconds <= 0f)
            {
                seconds = 1f / 60f;
            }
            if (seconds > 0.1f)
            {
                seconds = 0.1f;             // a long stall is not a huge step
            }
            gFramesPerSecondFrac = seconds;
            gFramesPerSecond = 1f / seconds;
        }
    }
}
