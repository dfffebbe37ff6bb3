/*
 * Shows a horizontally scrolling row of nine track screenshots for the single-player game, lets
 * the player move between them with sticks, D-pad or arrow keys, and starts the chosen track if it
 * is unlocked. LoadContent loads textures and fonts, reads the stored track into activeTrack and
 * builds trackUnlocks. HandleInput moves activeTrack and writes it back to game.Settings.trackNum.
 * Update eases Centerpoint toward activeTrack, and Draw uses Centerpoint to place and scale every
 * screenshot. Unlock state comes from the trial flag, the LIVESupport.TrackProgress bits and a
 * static button-sequence flag, and it is rebuilt when the trial ends.
 */
namespace quarato.CroMagRally.Screens
{
    using quarato.Zenrerix;
    using quarato.XNA;
    using quarato.XNA.ScreenManager;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;
    using System;
    using System.Text;

    /// <summary>
    /// This screen prompts for which track in the single-player game
    /// </summary>
    public class SelectTrackScreen : GameScreen
    {
        /// <summary>
        /// Button sequence matched one new press at a time in HandleInput; completing all five
        /// entries in order sets godMode.
        /// </summary>
        private static Buttons[] god = new Buttons[] {
             Buttons.DPadDown,
             Buttons.DPadDown,
             Buttons.Y,
             Buttons.Y,
             Buttons.RightShoulder
        };

        /// <summary>
        /// Static, so every instance shares it, but the constructor clears it, so each new screen
        /// starts without it.
        /// </summary>
        private static bool godMode = false;

        /// <summary>
        /// Highlighted track, kept between TRACK_NUM_DESERT and TRACK_NUM_ATLANTIS by the select
        /// methods and used as an index into every nine-element array here.
        /// </summary>
        private TrackNum activeTrack;
        /// <summary>
        /// Index into god of the next expected button; reset to 0 by any navigation, back or select
        /// input and after the sequence completes.
        /// </summary>
        private int cheatCode = 0;
        private OGLSetupInputType viewDef = new OGLSetupInputType();


        Texture2D backgroundTexture;
        Texture2D padlockTexture;

        SpriteFont font, smallFont;

        /// <summary>
        /// Asset names under Screens\TrackSelect, in the same order as the TrackNum values and
        /// arrTrackName, so one index serves all these arrays.
        /// </summary>
        private string[] arrTrackScreenshotName =
        {
            "StoneAge_Desert",
            "StoneAge_Jungle",
            "StoneAge_Ice",
            "BronzeAge_Crete",
            "BronzeAge_China",
            "BronzeAge_Egypt",
            "IronAge_Europe",
            "IronAge_Scandinavia",
            "IronAge_Atlantis"
        };

        private Texture2D[] arrTrackScreenshotTexture = new Texture2D[9];

        Rectangle screenRect;
        Rectangle screenshotRect;
        Rectangle backArrowRect;
        Rectangle padlockRect;

        bool[] trackUnlocks;
        bool mouseDown;
        float emphasis;

        string[] arrTrackName =
        {
            Strings.desert,
            Strings.jungle,
            Strings.glaciers,
            Strings.crete,
            Strings.great_wall,
            Strings.giza,
            Strings.medieval,
            Strings.vikings,
            Strings.atlantis
        };

        /// <summary>
        /// Top-left draw position for each name, computed in LoadContent so that the name appears
        /// horizontally centred at the 0.68 scale used in Draw.
        /// </summary>
        Vector2[] arrTrackNamePosition = new Vector2[9];
        Vector2 trackNameOrigin = new Vector2(0, 0);
        Vector2 positionZero;
        float Centerpoint;
        float scaler;
        /// <summary>
        /// Time of the next trial-mode poll in Update; MinValue makes the first poll happen on the
        /// first update.
        /// </summary>
        DateTime nextCheck = DateTime.MinValue;

        public SelectTrackScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            
            // Clearing the statics here means neither the partial sequence nor its unlocks carry
            // over from an earlier instance of this screen.
            cheatCode = 0;
            godMode = false;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            ContentManager content = ScreenManager.Game.Content;

            backgroundTexture = content.Load<Texture2D>("Screens/Select_BG");

            for (int i = 0; i < arrTrackScreenshotName.Length; i++)
            {
                arrTrackScreenshotTexture[i] = content.Load<Texture2D>("Screens\\TrackSelect\\" + arrTrackScreenshotName[i]);
            }

            padlockTexture = content.Load<Texture2D>("Screens\\TrackSelect\\Padlock");

            font = content.Load<SpriteFont>("newfont");
            smallFont = content.Load<SpriteFont>("Font/LucySmall");
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            int intSize;
            for (int k = 0; k < arrTrackName.Length; k++)
            {
                // The width is scaled by 0.68 to match the DrawString scale; e.g. a 200-pixel name
                // becomes 136, so on a 1280-wide viewport its x is 640 - 68 = 572.
                intSize = (int)font.MeasureString(arrTrackName[k]).X;
                intSize = (int)(intSize * 0.68f);
                arrTrackNamePosition[k] = new Vector2(viewport.Width / 2 - intSize / 2, GlobalMembersMain.gPaneBase.Y + 20);
            }

            // Centre of the pane; the active screenshot is drawn centred here and the others are
            // offset horizontally from it.
            positionZero = new Vector2(GlobalMembersMain.gPaneBase.X + GlobalMembersMain.gPaneSize.X / 2, GlobalMembersMain.gPaneBase.Y + GlobalMembersMain.gPaneSize.Y / 2);

            screenRect = new Rectangle(0, 0, viewport.Width, viewport.Height);
            // Mouse target for going back: 64 by 64 pixels at x 443, with its top 72 pixels above
            // the bottom of the viewport.
            backArrowRect = new Rectangle(443, viewport.Height - 40 - 32, 64, 64);

            CroMagGame game = (CroMagGame)ScreenManager.Game;
            // Starts on the track last stored in settings, so the row reopens where the player
            // left it.
            activeTrack = game.Settings.trackNum;

            // Must run before the first HandleInput or Draw, because both index trackUnlocks.
            UnlockTracks();
        }

        protected void UnlockTracks()
        {
            // Only the first track is open by default, so the sales text in Draw, which reads
            // activeTrack - 1, is never shown for track 0.
            this.trackUnlocks = new bool[9]
            {
                true,
                false,
                false,
                false,
                false,
                false,
                false,
                false,
                false
            };
            // In trial play nothing beyond the first track is unlocked; in the full game the
            // second track is always open.
            if (!C12Game.Game.IsTrial)
            {
                trackUnlocks[1] = true;

                for (int i = 1; i < 9; i++)
                {
                    // Bit i of TrackProgress marks track i as finished and unlocks track i + 1;
                    // e.g. progress 0b0110 sets bits 1 and 2 and unlocks tracks 2 and 3. Bit 0 is
                    // not read, and godMode opens every track from index 2 on. Shift binds tighter
                    // than &, so this tests 1 << i.
                    if (godMode || (LIVESupport.TrackProgress & 1 << i) != 0)
                    {
                        // Track 8 is the last, so its bit has nothing further to unlock.
                        if (i < 8)
                        {
                            trackUnlocks[i + 1] = true;
                        }
                    }
                }
            }
        }

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            PlayerIndex playerIndex;

            // Only a new press of the expected button advances the sequence; other buttons leave
            // cheatCode unchanged unless a navigation, back or select branch below resets it.
            if (!godMode && !C12Game.Game.IsTrial && input.IsNewButtonPress(god[cheatCode], ControllingPlayer, out playerIndex))
            {
                if (++cheatCode >= god.Length)
                {
                    godMode = true;
                    if (!C12Game.Game.IsTrial)
                    {
                        // Opens every track at once, because trackUnlocks has already been built
                        // and UnlockTracks is not called again here.
                        for (int i = 1; i < 9; i++)
                        {
                            trackUnlocks[i] = true;
                        }
                    }
                    cheatCode = 0;
                }
            }

            base.HandleInput(input, gameTime);

            // IsNewButtonPress counts the stick directions as new presses, so holding a stick
            // moves one track per push rather than scrolling continuously.
            if (input.IsNewButtonPress(Buttons.LeftThumbstickRight, ControllingPlayer, out playerIndex) || input.IsNewButtonPress(Buttons.RightThumbstickRight, ControllingPlayer, out playerIndex) || input.IsNewButtonPress(Buttons.DPadRight, ControllingPlayer, out playerIndex) || input.IsNewKeyPress(Keys.Right, ControllingPlayer, out playerIndex))     //Next Track
            {
                cheatCode = 0;
                SelectNextTrack();
            }

            if (input.IsNewButtonPress(Buttons.LeftThumbstickLeft, ControllingPlayer, out playerIndex) || input.IsNewButtonPress(Buttons.RightThumbstickLeft, ControllingPlayer, out playerIndex) || input.IsNewButtonPress(Buttons.DPadLeft, ControllingPlayer, out playerIndex) || input.IsNewKeyPress(Keys.Left, ControllingPlayer, out playerIndex))    //Prev Track
            {
                cheatCode = 0;
                SelectPrevTrack();
            }

            if (input.IsNewKeyPress(Keys.Back, ControllingPlayer, out playerIndex) || input.IsNewButtonPress(Buttons.Back, ControllingPlayer, out playerIndex) || input.IsNewButtonPress(Buttons.B, ControllingPlayer, out playerIndex) || input.IsNewKeyPress(Keys.Escape, ControllingPlayer, out playerIndex))
            {
                cheatCode = 0;
                GoToPrevMenu();
            }

            if (input.IsNewButtonPress(Buttons.A, ControllingPlayer, out playerIndex) || input.IsNewKeyPress(Keys.Enter, ControllingPlayer, out playerIndex) || input.IsNewKeyPress(Keys.Space, ControllingPlayer, out playerIndex))
            {
                cheatCode = 0;
                SelectTrack();
            }
            else
            {
                // A click is a press followed by a release: mouseDown remembers the press across
                // frames, and the action fires on the release frame at the cursor position at that
                // moment.
                if (input.MouseState.LeftButton == ButtonState.Pressed)
                    mouseDown = true;

                if (mouseDown && input.MouseState.LeftButton == ButtonState.Released)
                {
                    mouseDown = false;
                    Point point = new Point(input.MouseState.X, input.MouseState.Y);

                    if (screenshotRect.Contains(point))
                    {
                        SelectTrack();
                    }
                    else if (backArrowRect.Contains(point))
                    {
                        GoToPrevMenu();
                    }

                }
            }
        }

        /// <summary>
        /// Plays a click and asks the game to switch back to mode selection; SetHeartBeatMode
        /// handles the change of screen.
        /// </summary>
        private void GoToPrevMenu()
        {
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SND_BRIKXCLICK, 0.0f, 1.1f, 1.0f, false, true);
            CroMagGame game = (CroMagGame)ScreenManager.Game;
            game.SetHeartBeatMode(CroMagGame.HeartBeatMode.SelectMode, false);
        }

        private void SelectNextTrack()
        {
            // Stops at the last track without wrapping; the click plays only when the track
            // actually changes, with +0.5 as its second argument here and -0.5 in SelectPrevTrack.
            if (activeTrack < TrackNum.TRACK_NUM_ATLANTIS)
            {
                activeTrack += 1;

                GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SND_BRIKXCLICK, 0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
            }

            // Restarts the easing in Update, so Centerpoint slides from where it is now toward the
            // new track.
            scaler = 0;

            CroMagGame game = (CroMagGame)C12Game.Game;
            // Stored immediately, so backing out still remembers the highlighted track even when
            // it is locked.
            game.Settings.trackNum = activeTrack;
        }

        private void SelectPrevTrack()
        {
            if (activeTrack > TrackNum.TRACK_NUM_DESERT)
            {
                activeTrack -= 1;
                
                GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SND_BRIKXCLICK, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);                
            }
            
            scaler = 0;

            CroMagGame game = (CroMagGame)C12Game.Game;
            game.Settings.trackNum = activeTrack;
        }

        /// <summary>
        /// A locked track either opens the marketplace (during a trial, when the player can buy) or
        /// flashes the sales text through emphasis and plays an invalid sound; an unlocked track
        /// stores the choice and moves on. The locked path requires ControllingPlayer to have a
        /// value.
        /// </summary>
        private void SelectTrack()
        {
            if (!trackUnlocks[(int)activeTrack])
            {
                if (C12Game.Game.IsTrial && C12Game.CanBuyGame(this.ControllingPlayer.Value))
                {
                    GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SND_BRIKXCLICK, -0.6f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                    Guide.ShowMarketplace(this.ControllingPlayer.Value);
                }
                else
                {
                    emphasis = 1.2f;
                    GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SND_INVALID, -0.6f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                }
            }
            else
            {
                GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SND_BRIKXCLICK, -0.6f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
   
                CroMagGame game = (CroMagGame)ScreenManager.Game;
                game.Settings.trackNum = activeTrack;

                // Atlantis skips vehicle selection and goes straight to play; every other track
                // goes to vehicle selection.
                if (activeTrack == TrackNum.TRACK_NUM_ATLANTIS)
                {
                    game.SetHeartBeatMode(CroMagGame.HeartBeatMode.PlayGame, false);
                }
                else
                {
                    game.SetHeartBeatMode(CroMagGame.HeartBeatMode.SelectVehicle, false);
                }
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (emphasis > 0f)
            {
                // Clamping to at most 1 means the 1.2 set in SelectTrack drops to 1 on the next
                // update, then fades to 0 over about one second.
                emphasis = MathHelper.Clamp(emphasis - (float)gameTime.ElapsedGameTime.TotalSeconds, 0f, 1f);
            }

            // After each move scaler climbs from 0 to at least 1 over about a second, then stops
            // growing.
            if (scaler < 1f)
            {
                scaler += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            // Applied to the current Centerpoint every frame, so the movement compounds and eases;
            // once scaler reaches 1, SmoothStep returns the target and Centerpoint lands exactly
            // on activeTrack. E.g. from 2 toward 3 with scaler 0.1, Centerpoint becomes about
            // 2.03.
            Centerpoint = MathHelper.SmoothStep(Centerpoint, (float)activeTrack, scaler);

            // Polls at most once a second for whether the trial has been bought; once it has,
            // IsTrial is cleared and trackUnlocks is rebuilt, so the full-game tracks open without
            // leaving the screen.
            if (C12Game.Game.IsTrial && DateTime.Now > nextCheck)
            {
                nextCheck = DateTime.Now + TimeSpan.FromSeconds(1);

                if (!Guide.IsTrialMode)
                {
                    C12Game.Game.IsTrial = false;
                    UnlockTracks();
                }
            }

            // Frame counting and sound upkeep run only while this screen is active.
            if (IsActive == true)
            {
                GlobalMembersMisc.CalcFramesPerSecond(gameTime);

                GlobalMembersAudio.DoSoundMaintenance();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            Color TintColor = Color.White * TransitionAlpha;

            SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            spriteBatch.Draw(backgroundTexture, screenRect, TintColor);

            Vector2 drawPos = positionZero;
            for (int i = 0; i < arrTrackScreenshotTexture.Length; i++)
            {
                // Scale is 1 at the centre, falls linearly to 0.68 one slot away and stays there
                // beyond that; e.g. a screenshot 0.5 slots off is drawn at 0.84.
                float scale = Math.Abs(i - this.Centerpoint) > 1f ? 0.68f : MathHelper.Lerp(1f, 0.68f, Math.Abs(i - this.Centerpoint));
                // Slots are spaced by the active screenshot's width, so a fractional Centerpoint
                // slides the whole row smoothly.
                drawPos.X = positionZero.X + (i - this.Centerpoint) * this.arrTrackScreenshotTexture[(int)this.activeTrack].Width;

                // The origin is the centre of the active screenshot, so each image is centred on
                // drawPos when the screenshots share its size.
                spriteBatch.Draw(arrTrackScreenshotTexture[i], drawPos, null, TintColor, 0f, new Vector2(this.arrTrackScreenshotTexture[(int)this.activeTrack].Bounds.Center.X, this.arrTrackScreenshotTexture[(int)this.activeTrack].Bounds.Center.Y), scale, SpriteEffects.None, 0f);

                // The padlock is drawn at the same position and scale, centred on its own texture.
                if (!trackUnlocks[i])
                {
                    spriteBatch.Draw(padlockTexture, drawPos, null, TintColor, 0f, new Vector2(this.padlockTexture.Bounds.Center.X, this.padlockTexture.Bounds.Center.Y), scale, SpriteEffects.None, 0.5f);
                }
            }

            spriteBatch.DrawString(font, arrTrackName[(int)activeTrack], arrTrackNamePosition[(int)activeTrack], TintColor, 0f, trackNameOrigin, 0.68f, SpriteEffects.None, 0f);


            //new sales pitch
            if (!trackUnlocks[(int)activeTrack])
            {
                // The sales text grows up to 2.2 scale right after a rejected selection and
                // shrinks back to 1.2 as emphasis decays.
                float size = 1.2f + emphasis;
                // The static builder is cleared and refilled each frame instead of creating a new
                // string.
                tempSb.Length = 0;

                // The purchase hint appears only for the second track during a trial, since buying
                // alone opens it; otherwise the text names the previous track, whose progress bit
                // unlocks this one.
                if (C12Game.Game.IsTrial && ((int)activeTrack == (int)TrackNum.TRACK_NUM_JUNGLE))
                    tempSb.AppendFormat("Purchase Full Game to unlock");
                else
                    tempSb.AppendFormat("Finish {0} in first, second, or third place to unlock", arrTrackName[((int)activeTrack) - 1]);

                // The measured width times the draw scale centres the text horizontally, 100
                // pixels above the bottom of the pane.
                int PosX = (int)(smallFont.MeasureString(tempSb) .X * size);
                Vector2 NamePos = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width / 2 - PosX / 2, GlobalMembersMain.gPaneBase.Y + GlobalMembersMain.gPaneSize.Y - 100);
                spriteBatch.DrawString(smallFont, tempSb, NamePos, TintColor, 0f, new Vector2(0, 0), size, SpriteEffects.None, 0f);
            }

            spriteBatch.End();            
        }

        /// <summary>
        /// Shared by every instance and used only inside Draw.
        /// </summary>
        private static StringBuilder tempSb = new StringBuilder();
    }
}
