/*
 * Offers three multiplayer game types: race, capture the flag and tag. Each choice stores its
 * network mode, picks a random track and moves the game to the next screen. Tracks are drawn from
 * weighted lists, where repeating a track in a list raises its odds, and the draw is repeated
 * while it matches the most recently played track. In Single multiplayer mode the local player
 * becomes host, the player count is set to 2 and the game goes straight to vehicle selection; any
 * other mode goes to session creation or search. Cancelling returns to the multiplayer screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using quarato.XNA.ScreenManager;
using quarato.XNA;
using quarato.Zenrerix;
using Microsoft.Xna.Framework.Content;

namespace quarato.CroMagRally.Screens
{
    public class SelectMultiplayerGameScreen : MenuScreen
    {
        #region Fields

        /// <summary>
        /// Race tracks used when there are two players or fewer. The weights come from repeats:
        /// Desert appears 4 times in 15, Jungle 3, Ice, China and Egypt 2 each, and Europe and
        /// Scandinavia once each.
        /// </summary>
        static public TrackNum[] gRaceTrack2PlayerList = new TrackNum[15] { TrackNum.TRACK_NUM_DESERT, TrackNum.TRACK_NUM_DESERT, TrackNum.TRACK_NUM_DESERT, TrackNum.TRACK_NUM_DESERT, TrackNum.TRACK_NUM_JUNGLE, TrackNum.TRACK_NUM_JUNGLE, TrackNum.TRACK_NUM_JUNGLE, TrackNum.TRACK_NUM_ICE, TrackNum.TRACK_NUM_ICE, TrackNum.TRACK_NUM_CHINA, TrackNum.TRACK_NUM_CHINA, TrackNum.TRACK_NUM_EGYPT, TrackNum.TRACK_NUM_EGYPT, TrackNum.TRACK_NUM_EUROPE, TrackNum.TRACK_NUM_SCANDINAVIA };
        /// <summary>
        /// Used when more than two multiplayer players are counted. RollerCoaster is listed twice, so
        /// it is drawn 2 times in 9.
        /// </summary>
        static public TrackNum[] gRaceTrack34PlayerList = new TrackNum[9] { TrackNum.TRACK_NUM_DESERT, TrackNum.TRACK_NUM_JUNGLE, TrackNum.TRACK_NUM_ICE, TrackNum.TRACK_NUM_CRETE, TrackNum.TRACK_NUM_CHINA, TrackNum.TRACK_NUM_EGYPT, TrackNum.TRACK_NUM_EUROPE, TrackNum.TRACK_NUM_EUROPE, TrackNum.TRACK_NUM_SCANDINAVIA};

        /// <summary>
        /// Aztec, Celtic, Coliseum, Maze, Ramps and Tarpits each appear twice and Spiral and
        /// Stonehenge once, giving 14 entries. The tag list below holds the same entries.
        /// </summary>
        static public TrackNum[] gCaptureFlagTrackList = new TrackNum[14] { TrackNum.TRACK_NUM_AZTEC, TrackNum.TRACK_NUM_AZTEC, TrackNum.TRACK_NUM_CELTIC, TrackNum.TRACK_NUM_CELTIC, TrackNum.TRACK_NUM_COLISEUM, TrackNum.TRACK_NUM_COLISEUM, TrackNum.TRACK_NUM_MAZE, TrackNum.TRACK_NUM_MAZE, TrackNum.TRACK_NUM_RAMPS, TrackNum.TRACK_NUM_RAMPS, TrackNum.TRACK_NUM_SPIRAL, TrackNum.TRACK_NUM_STONEHENGE, TrackNum.TRACK_NUM_TARPITS, TrackNum.TRACK_NUM_TARPITS };
        static public TrackNum[] gTagTrackList = new TrackNum[14] { TrackNum.TRACK_NUM_AZTEC, TrackNum.TRACK_NUM_AZTEC, TrackNum.TRACK_NUM_CELTIC, TrackNum.TRACK_NUM_CELTIC, TrackNum.TRACK_NUM_COLISEUM, TrackNum.TRACK_NUM_COLISEUM, TrackNum.TRACK_NUM_MAZE, TrackNum.TRACK_NUM_MAZE, TrackNum.TRACK_NUM_RAMPS, TrackNum.TRACK_NUM_RAMPS, TrackNum.TRACK_NUM_SPIRAL, TrackNum.TRACK_NUM_STONEHENGE, TrackNum.TRACK_NUM_TARPITS, TrackNum.TRACK_NUM_TARPITS };
        public Texture2D backgroundTexture;
        public Rectangle screenRect;
        #endregion
        #region Initialization

        DateTime nextCheck = DateTime.MinValue;
        /// <summary>
        /// The menu entries appear in the order they are added: race, capture the flag, tag. Each
        /// entry's Selected event is wired to its handler.
        /// </summary>
        public SelectMultiplayerGameScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            MenuEntry raceMenuEntry = new MenuEntry(Strings.player_race, MenuEntry.FontType.Heading, Color.White, new Color(165, 138, 132), 0.9f);
            MenuEntry captureFlagMenuEntry = new MenuEntry(Strings.capture_flag, MenuEntry.FontType.Heading, Color.White, new Color(165, 138, 132), 0.9f);
            MenuEntry tagMenuEntry = new MenuEntry(Strings.tag, MenuEntry.FontType.Heading, Color.White, new Color(165, 138, 132), 0.9f);
            raceMenuEntry.Selected += RaceMenuEntrySelected;
            captureFlagMenuEntry.Selected += CaptureFlagMenuEntrySelected;
            tagMenuEntry.Selected += TagMenuEntrySelected;
            MenuEntries.Add(raceMenuEntry);
            MenuEntries.Add(captureFlagMenuEntry);
            MenuEntries.Add(tagMenuEntry);
        }

        public override void LoadContent()
        {
            base.LoadContent();
            // Uses the game's shared content manager, not a per-screen one. The screen rectangle
            // is fixed from the viewport size at load time.
            ContentManager content = ScreenManager.Game.Content;
            GlobalMembersSprites.LoadSpriteFile(content, SpriteGroup.Xbox);
            backgroundTexture = content.Load<Texture2D>("Screens\\MainMenu_BG");
            screenRect = new Rectangle(0, 0, ScreenManager.GraphicsDevice.Viewport.Width, ScreenManager.GraphicsDevice.Viewport.Height);
            foreach (MenuEntry entry in MenuEntries)
            {
                entry.LoadContent(content);
            }
        }

        /// <summary>
        /// Responds to user input, changing menu selection.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            base.HandleInput(input, gameTime);
        }

        /// <summary>
        /// Event handler for when the Race menu entry is selected.
        /// </summary>
        public static void RaceMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Plays the OK sound with a random value between 0.66 and 1 in one of its parameters,
            // so repeated presses do not sound identical.
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.BUTTONOK, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1f), 1f, false, true);
            CroMagGame g = (CroMagGame)C12Game.Game;

            g.Settings.networkMode = NetworkMode.RACE;
            uint i;
            TrackNum trackID;
            do
            {
                // The list is chosen by gMultiplayerCount. Each upper bound passed to
                // RandomRange_Long is that list's last index: 8 for the nine-entry list, 14 for
                // the fifteen-entry one.
                if (GlobalMembersMain.gMultiplayerCount > 2)
                {
                    i = GlobalMembersRandom.RandomRange_Long(0, 8);
                    trackID = gRaceTrack34PlayerList[i];
                }
                else
                {
                    i = GlobalMembersRandom.RandomRange_Long(0, 14);
                    trackID = gRaceTrack2PlayerList[i];
                }
            }
            while (trackID == GlobalMembersMain.gMostRecentTrack); // try again to avoid trackID == gMostRecentTrack

            g.Settings.trackNum = trackID;
            // In Single mode, the two-player count and the host flag are set before vehicle
            // selection, which has no session step. In other modes, CreateOrFindSessionScreen
            // receives the multiplayer mode from Settings.
            if (g.Settings.multiplayerMode == MultiplayerMode.Single)
            {
                g.Settings.numPlayersAtStart = 2;
                GlobalMembersPlayer.gLocalPlayerIsHost = true;
                g.SetHeartBeatMode(CroMagGame.HeartBeatMode.SelectVehicle, false);
            }
            else
            {
                g.SetHeartBeatMode(CroMagGame.HeartBeatMode.CreateOrFindSession, false);
            }
        }

        public static void CaptureFlagMenuEntrySelected(object sender, PlayerIndexEventArgs ea)
        {
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.BUTTONOK, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1f), 1f, false, true);
            CroMagGame g = (CroMagGame)C12Game.Game;

            g.Settings.networkMode = NetworkMode.CAPTURE_FLAG;
            uint i;
            TrackNum trackNum;
            do
            {
                // Upper bound 13 is the last index of the 14-entry capture-the-flag list. The loop
                // rejects the most recent track in the same way as the race handler.
                i = GlobalMembersRandom.RandomRange_Long(0, 13);
                trackNum = gCaptureFlagTrackList[i];
            }
            while (trackNum == GlobalMembersMain.gMostRecentTrack); // try again to avoid trackID == gMostRecentTrack

            g.Settings.trackNum = trackNum;
            if (g.Settings.multiplayerMode == MultiplayerMode.Single)
            {
                g.Settings.numPlayersAtStart = 2;
                GlobalMembersPlayer.gLocalPlayerIsHost = true;
                g.SetHeartBeatMode(CroMagGame.HeartBeatMode.SelectVehicle, false);
            }
            else
            {
                g.SetHeartBeatMode(CroMagGame.HeartBeatMode.CreateOrFindSession, false);
            }
        }

        protected void TagMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.BUTTONOK, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1f), 1f, false, true);
            CroMagGame g = (CroMagGame)C12Game.Game;

            g.Settings.networkMode = NetworkMode.TAG;
            uint i;
            TrackNum trackNum;
            do
            {
                // Draws from the tag list with the same bound and the same repeat rule as capture
                // the flag.
                i = GlobalMembersRandom.RandomRange_Long(0, 13);
                trackNum = gTagTrackList[i];
            }
            while (trackNum == GlobalMembersMain.gMostRecentTrack); // try again to avoid trackID == gMostRecentTrack

            g.Settings.trackNum = trackNum;
            if (g.Settings.multiplayerMode == MultiplayerMode.Single)
            {
                g.Settings.numPlayersAtStart = 2;
                GlobalMembersPlayer.gLocalPlayerIsHost = true;
                g.SetHeartBeatMode(CroMagGame.HeartBeatMode.SelectVehicle, false);
            }
            else
            {
                g.SetHeartBeatMode(CroMagGame.HeartBeatMode.CreateOrFindSession, false);
            }
        }

        /// <summary>
        /// When the user cancels the menu, go back to the multiplayer screen.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.BUTTONCANCEL, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1f), 1f, false, true);
            CroMagGame g = (CroMagGame)C12Game.Game;
            g.SetHeartBeatMode(CroMagGame.HeartBeatMode.DoMultiplayer, false);
        }

        #endregion
        #region Update and Draw

        /// <summary>
        /// Updates the screen.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }


        /// <summary>
        /// Draws the background screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Scaling white by TransitionAlpha fades the background in step with the screen's
            // transition.
            Color color = Color.White *  TransitionAlpha;

            SpriteBatch batch = ScreenManager.SpriteBatch;
            batch.Begin();
            batch.Draw(backgroundTexture, screenRect, color);
            batch.End();
            // The background is drawn first, so the menu entries drawn by the base class appear on
            // top of it.
            base.Draw(gameTime);
        }

        #endregion
    }
}
