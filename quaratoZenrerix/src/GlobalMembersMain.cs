using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace quarato.Zenrerix
{
    public static partial class GlobalMembersMain
    {
        // the screen area the menus and the HUD lay out in
        public static Vector2 gPaneBase = new Vector2(0f, 0f);
        public static Vector2 gPaneSize = new Vector2(1280f, 720f);

        public static bool gPaused;
        public static bool gGameOver;
        public static bool gTrackCompleted;
        public static float gTrackCompletedCoolDownTimer;
        public static bool gRestoring;

        public static TrackNum gTrackNum;
        public static TrackNum gMostRecentTrack = (TrackNum)(-1);
        public static GameMode gGameMode;
        public static NetworkMode gNetworkMode;
        public static MultiplayerMode gMultiplayerMode;
        public static int gMultiplayerCount;
        public static bool gNetGameStarted;

        // the settings' difficulty (computer players) and the lowest one used during this race
        public static Difficulty Difficulty;
        public static Difficulty gLowestDifficultyInRace;
        public static int gNumPowerupsUsed;
        public static TimeSpan gAccumulatedRaceTime;

        // steering per local player: Value.Y is the digital steer, Z/Y rot the thumbstick
        public static Vector2[] gAccelerometerValue = new Vector2[GlobalMembersPlayer.gMaxPlayers];
        public static float[] gAccelerometerYRot = new float[GlobalMembersPlayer.gMaxPlayers];
        public static float[] gAccelerometerZRot = new float[GlobalMembersPlayer.gMaxPlayers];

        /// <summary>
        /// One-time engine start-up: graphics device and the race HUD's sprite batch.
        /// </summary>
        public static void CroMag_Initialize(ContentManager content)
        {
            IGraphicsDeviceService service = (IGraphicsDeviceService)content.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            if (service != null && service.GraphicsDevice != null)
            {
                GlobalMembersOGL_Support.graphicsDevice = service.GraphicsDevice;
                GlobalMembersSprites.gSpriteBatch = new SpriteBatch(service.GraphicsDevice);
            }
        }
    }
}
