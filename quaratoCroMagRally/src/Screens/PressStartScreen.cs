/*
 * Runs the title screen: the logo zooms in, a skid and then a boom sound play, the extreme banner
 * appears, and one second later the "PRESS START" entry is added and the menu song may start.
 * Update calls MoveCMRLogo each frame, which advances the animation and sets the flags and
 * countdown that Update and Draw then read. Start, A, Space or Enter from any device records that
 * device as the controlling player and switches the game to the main menu. Back or B exits, or in
 * trial mode shows an upsell screen when the player can buy. LoadContent also preloads fence
 * textures and skeletons for the race screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using quarato.Zenrerix;
using quarato.XNA;
using quarato.XNA.ScreenManager;

namespace quarato.CroMagRally.Screens
{
    public class PressStartScreen : MenuScreen
    {
        public Texture2D backgroundTexture;
        public Texture2D logoTexture;
        public Rectangle screenRect;

        /// <summary>
        /// Countdown to showing the prompt. It starts at TimeSpan.MaxValue so subtracting frame
        /// time cannot reach zero before MoveCMRLogo resets it to one second at the boom.
        /// </summary>
        TimeSpan startMusicNow;

        public Texture2D extremeTexture;

        static float gScreenTimer;

        public float logoScale;
        /// <summary>
        /// Animation progress in seconds. It grows each frame until it reaches 1.0 and can
        /// overshoot slightly on the last step.
        /// </summary>
        public float scaler;

        bool playedSkid;
        bool playedBoom;
        bool musicStarted;
        bool showExtreme;

        /// <summary>
        /// Decides whether CheckPlaySong is called when the prompt appears.
        /// </summary>
        public bool restartThemeSong;

        /// <summary>
        /// The default title screen restarts the theme song.
        /// </summary>
        public PressStartScreen()
            : this(true)
        {
        }

        public Random rand = new Random();
        public OGLSetupInputType viewDef = new OGLSetupInputType();

        MenuEntry singlePlayerGameMenuEntry;
        DateTime nextCheck = DateTime.MinValue;

        public PressStartScreen(bool _restartThemeSong)
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            gScreenTimer = 3.0f;

            MenuPosition = new Vector2(0, GlobalMembersMain.gPaneBase.Y + GlobalMembersMain.gPaneSize.Y - 120.0f);

            // Built here but only added to MenuEntries once the music countdown expires. Input
            // handling does not depend on it, so Start works before it is visible.
            singlePlayerGameMenuEntry = new MenuEntry("PRESS START", MenuEntry.FontType.Game, Color.White, new Color(165, 138, 132), 0.4f);

            this.restartThemeSong = _restartThemeSong;
            this.scaler = 0.0f;

            playedSkid = false;
            playedBoom = false;
            musicStarted = false;
            startMusicNow = TimeSpan.MaxValue;
            showExtreme = false;
        }

        public override void LoadContent()
        {
            base.LoadContent();

            ContentManager content = ScreenManager.Game.Content;

            backgroundTexture = content.Load<Texture2D>("Screens\\LogoBack");
            logoTexture = content.Load<Texture2D>("Sprites/Screen/CMR_Logo");
            extremeTexture = content.Load<Texture2D>("Sprites/Screen/Extreme");
            screenRect = new Rectangle(0, 0, ScreenManager.GraphicsDevice.Viewport.Width, ScreenManager.GraphicsDevice.Viewport.Height);

            logoScale = 0.0f;

            singlePlayerGameMenuEntry.LoadContent(content);

            MainGameScreen.LoadFenceTextures(content);
            MainGameScreen.LoadSkeletons(content);
        }

        /// <summary>
        /// Maps progress onto a scale from 0.3 to 1.0 with an eased curve. For example, scaler 0.5
        /// gives SmoothStep 0.65, and any overshoot past 1.0 still yields 1.0 because SmoothStep
        /// clamps its amount.
        /// </summary>
        void MoveCMRLogo(GameTime gameTime)
        {
            if (scaler < 1.0f)
            {
                scaler += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            logoScale = MathHelper.SmoothStep(0.3f, 1.0f, scaler);

            // The flags make each sound play once, even though this check runs every frame.
            if (scaler >= 0.5f && !playedSkid)
            {
                playedSkid = true;
                GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SEFF_SKID, 0.0f, 1.0f, 0.2f, false, false);
            }
            // At full size the boom plays, the banner is shown, and the one-second countdown to
            // the prompt begins.
            if (scaler >= 1.0f && !playedBoom)
            {
                playedBoom = true;
                GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SEFF_BOOM, 0.0f, 1.0f, 0.6f, false, false);
                showExtreme = true;
                startMusicNow = TimeSpan.FromSeconds(1.0f);
            }
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
            GlobalMembersObjects.DeleteAllObjects();
        }

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            PlayerIndex index;

            // A null player accepts any pad or keyboard. The || chain short-circuits, so index
            // comes from the first input that was pressed.
            if (input.IsNewButtonPress(Buttons.Start, null, out index) || input.IsNewButtonPress(Buttons.A, null, out index) || input.IsNewKeyPress(Keys.Space, null, out index) || input.IsNewKeyPress(Keys.Enter, null, out index))
            {
                ((CroMagGame)C12Game.Game).ControllingPlayer = index;
                GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SEFF_MENUNEXT, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);

                CroMagGame game = (CroMagGame)C12Game.Game;
                game.SetHeartBeatMode(CroMagGame.HeartBeatMode.MainMenu);
            }

            if (input.IsNewButtonPress(Buttons.Back, null, out index) || input.IsNewButtonPress(Buttons.B, null, out index))
            {

                // A trial player who can buy gets an upsell screen. Otherwise Back or B leaves the
                // game.
                if (C12Game.Game.IsTrial && C12Game.CanBuyGame(index))
                {
                    UpsellScreen scr = new UpsellScreen();
                    scr.OnOKClicked += (o, e) =>
                    {
                        // Purchase eligibility is checked again when OK is clicked. If it no
                        // longer holds, a one-pane, online-only sign-in prompt is shown instead of
                        // the marketplace.
                        if (C12Game.CanBuyGame(index))
                        {
                            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SEFF_MENUBACK, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                            ScreenManager.RemoveScreen(scr);
                            Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace(index);
                        }
                        else
                        {
                            Microsoft.Xna.Framework.GamerServices.Guide.ShowSignIn(1, true);
                        }
                    };

                    // Declining the upsell closes the game.
                    scr.OnCancelClicked += (o, e) =>
                    {
                        GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SEFF_FALL, -0.5f, 1.0f, 1.0f, false, true);
                        ScreenManager.Game.Exit();
                    };


                    GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SEFF_MENUNEXT, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);

                    ScreenManager.AddScreen(scr, index);
                }
                else
                {
                    ScreenManager.Game.Exit();
                }
            }
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            ScreenManager.Game.Exit();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            MoveCMRLogo(gameTime);

            // Stays near MaxValue until the boom resets it.
            startMusicNow -= gameTime.ElapsedGameTime;

            // The musicStarted flag ensures the prompt entry is added only once.
            if (!musicStarted && startMusicNow <= TimeSpan.Zero)
            {
                musicStarted = true;
                MenuEntries.Add(singlePlayerGameMenuEntry);
                if (restartThemeSong)
                {
                    GlobalMembersAudio.CheckPlaySong(ScreenManager.Game.Content, SongNum.SONG_MENU3, true);
                }
            }

            // Frame-rate counting and sound upkeep run only while this screen is active.
            if (IsActive)
            {
                GlobalMembersMisc.CalcFramesPerSecond(gameTime);
                GlobalMembersAudio.DoSoundMaintenance();
            }

        }
        public override void Draw(GameTime gameTime)
        {
            Color renderColor = Color.White;

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // The logo origin is its own center, so scaling grows it outward from the middle of
            // the viewport.
            Vector2 center = new Vector2(screenRect.Center.X, screenRect.Center.Y);

            Vector2 origin;

            origin = new Vector2(logoTexture.Bounds.Center.X, logoTexture.Bounds.Center.Y);

            spriteBatch.Begin();
            spriteBatch.Draw(backgroundTexture, screenRect, renderColor);
            spriteBatch.Draw(logoTexture, center, null, renderColor, 0.0f, origin, logoScale, SpriteEffects.None, 0.1f);

            if (showExtreme)
            {
                Vector2 extremePosition = center;
                // The banner sits 85 pixels below the screen center, centered on its own midpoint.
                extremePosition.Y += 85.0f;
                origin = new Vector2(extremeTexture.Bounds.Center.X, extremeTexture.Bounds.Center.Y);
                spriteBatch.Draw(extremeTexture, extremePosition, null, renderColor, 0.0f, origin, 1.0f, SpriteEffects.None, 0.05f);
            }
            spriteBatch.End();

            base.Draw(gameTime);

        }

    }

}
