// Racing-engine stand-in: the HUD as text (lap, place, time, start countdown).
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace quarato.Zenrerix
{
    public static class GlobalMembersInfobar
    {
        // true until the player first accelerates: the accelerate hint wobbles
        public static bool gWobbleAccelerator = true;

        // track names, indexed by TrackNum
        public static string[] gTrackNames = new string[]
        {
            Strings.desert, Strings.jungle, Strings.glaciers, Strings.crete, Strings.great_wall,
            Strings.giza, Strings.medieval, Strings.vikings, Strings.atlantis,
            Strings.aztec, Strings.celtic, Strings.coliseum, Strings.maze, Strings.ramps,
            Strings.spiral, Strings.stonehenge, Strings.tarpits
        };

        /// <summary>
        /// Loaded by InitInfobar, so InitInfobar has to run before the first DrawInfobar call.
        /// </summary>
        static SpriteFont gInfobarFont;
        /// <summary>
        /// Phase of the accelerate hint's sine bob; it advances 6 radians per second of frame time
        /// and is not reset by InitInfobar.
        /// </summary>
        static float gWobble;

        public static void InitInfobar(ContentManager content)
        {
            gInfobarFont = content.Load<SpriteFont>("Font\\Lucy");
            gWobbleAccelerator = true;
        }

        /// <summary>
        /// Places 1 to 5 get their own names; any other value, including 0 or 7, falls through to
        /// the sixth-place name.
        /// </summary>
        static string PlaceName(int place)
        {
            switch (place)
            {
                case 1: return Strings.first;
                case 2: return Strings.second;
                case 3: return Strings.third;
                case 4: return Strings.fourth;
                case 5: return Strings.fifth;
                default: return Strings.sixth;
            }
        }

        static string TimeText(TimeSpan time)
        {
            // Minutes are whole TotalMinutes and hundredths are truncated, so 83.456 s gives 1, 23
            // and 456/10 = 45, shown as 1:23.45.
            return string.Format("{0}:{1:00}.{2:00}", (int)time.TotalMinutes, time.Seconds, time.Milliseconds / 10);
        }

        /// <summary>
        /// Draws the current local player's HUD; the sprite batch is already begun.
        /// </summary>
        public static void DrawInfobar(GraphicsDevice device)
        {
            SpriteBatch batch = GlobalMembersSprites.gSpriteBatch;
            int playerNum = GlobalMembersPlayer.gLocalPlayerNum;
            PlayerInfoType p = GlobalMembersPlayer.gPlayerInfo[playerNum];
            NetworkMode mode = GlobalMembersMain.CurrentRaceType();
            int width = device.Viewport.Width;
            int height = device.Viewport.Height;
            Vector2 center = new Vector2(width / 2f, height / 2f);

            // top left: lap, items, torches or time tagged
            string status;
            // The tagged player sees "IT!" and everyone else "Tagged", each followed by their own
            // tagTime to one decimal.
            if (mode == NetworkMode.TAG)
            {
                status = string.Format("{0} {1:0.0}", (GlobalMembersPlayer.gWhoIsTagged == playerNum) ? "IT!" : "Tagged", p.tagTime);
            }
            else if (mode == NetworkMode.CAPTURE_FLAG)
            {
                // Teams are player number mod 2, so this player's team count comes first; player 3
                // shows team 1's torches, then team 0's.
                status = string.Format("Torches {0} - {1}{2}", GlobalMembersMain.gTeamTorches[playerNum % 2],
                    GlobalMembersMain.gTeamTorches[1 - playerNum % 2], p.hasTorch ? "  (torch)" : "");
            }
            else if (GlobalMembersMain.gGameMode == GameMode.Gather)
            {
                status = string.Format("Items {0}/{1}", p.numItems, GlobalMembersMain.GATHER_GOAL);
            }
            else
            {
                // The lap is capped at NUM_LAPS, so a finished player whose lap has reached 3
                // still sees the final-lap text; lap 0 shows LAP 1/3.
                int lap = Math.Min(p.lap + 1, GlobalMembersMain.NUM_LAPS);
                status = (lap == GlobalMembersMain.NUM_LAPS) ? Strings.final_lap : string.Format("LAP {0}/{1}", lap, GlobalMembersMain.NUM_LAPS);
            }
            batch.DrawString(gInfobarFont, status, new Vector2(40f, 30f), Color.White);

            // top right: place; top centre: race time, or time left of a battle round
            string place = PlaceName(p.place);
            // Right-aligned with a 40-pixel margin by subtracting the measured text width.
            batch.DrawString(gInfobarFont, place, new Vector2(width - 40f - gInfobarFont.MeasureString(place).X, 30f), Color.Yellow);
            // Gather games count as RACE in CurrentRaceType, so they show elapsed race time; tag
            // and flag rounds show the battle timer counting down.
            string time = (mode == NetworkMode.RACE) ? TimeText(GlobalMembersMain.gAccumulatedRaceTime) : TimeText(TimeSpan.FromSeconds(GlobalMembersMain.gBattleTimer));
            batch.DrawString(gInfobarFont, time, new Vector2(center.X - gInfobarFont.MeasureString(time).X / 2f, 30f), Color.White);

            // centre: the start countdown, the accelerate hint, the result
            string banner = null;
            if (!GlobalMembersMisc.gRaceStarted)
            {
                // Ceiling makes 2.3 s left show 3 and 0.4 s show 1; at 0 the race still waits for
                // the host's go, shown as "...".
                banner = (GlobalMembersCamera.gCameraStartupTimer > 0f)
                    ? ((int)Math.Ceiling(GlobalMembersCamera.gCameraStartupTimer)).ToString()
                    : "...";
            }
            else if (p.raceComplete)
            {
                // Only first place counts as a win.
                banner = (p.place == 1) ? Strings.you_win : Strings.you_lost;
                if (mode == NetworkMode.RACE)
                {
                    banner += "\n" + place + "  " + TimeText(p.finishTime);
                }
            }
            else if (GlobalMembersMain.gAccumulatedRaceTime < TimeSpan.FromSeconds(1))
            {
                // Shown for the first second of gAccumulatedRaceTime, which only grows while
                // gRaceInProgress is set.
                banner = "GO!";
            }
            else if (gWobbleAccelerator)
            {
                gWobble += GlobalMembersMisc.gFramesPerSecondFrac * 6f;
                // The hint is drawn here directly instead of through banner, so banner stays null
                // and nothing is centred.
                string hint = "Hold W / RT to accelerate";
                batch.DrawString(gInfobarFont, hint,
                    new Vector2(center.X - gInfobarFont.MeasureString(hint).X / 2f, height - 130f + (float)Math.Sin(gWobble) * 8f), Color.Orange);
            }
            if (banner != null)
            {
                // Centres the possibly two-line banner on the viewport by offsetting half its
                // measured size.
                Vector2 size = gInfobarFont.MeasureString(banner);
                batch.DrawString(gInfobarFont, banner, center - size / 2f, Color.Yellow);
            }
        }
    }
}
