/*
 * Lets the player choose between two characters before the race. Update slides the combined
 * character artwork from near the top to the vertical centre over about one second, using the
 * scaler ramp. The names appear only once that slide is done, with the selected one drawn yellow
 * and pulsing. HandleInput toggles selectedChar and, on confirm, writes the choice to
 * game.Settings.characterNum and switches the game to the PlayGame heartbeat mode. On back it
 * returns to vehicle selection.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using quarato.XNA;
using quarato.XNA.ScreenManager;
using quarato.Zenrerix;
using Microsoft.Xna.Framework.Media;


namespace quarato.CroMagRally.Screens
{
    public class SelectCharacterScreen : GameScreen
    {
        #region Fields

        private SpriteFont font;
        Rectangle screenRect;
        Rectangle backArrowRect;
        Rectangle padlockRect;

        /// <summary>
        /// Indexes 0 and 1 match CharacterNamePos and selectedChar; on confirm, index 1 maps to
        /// CHARACTER_GRAG and any other value to CHARACTER_BROG.
        /// </summary>
        private string[] CharacterName = new string[] { "BROG", "GRAG" };
        private Vector2[] CharacterNamePos = new Vector2[2];

        Texture2D backgroundTexture;
        Texture2D padlockTexture;
        Texture2D characterTexture;

        /// <summary>
        /// Holds 0 or 1 and starts at 0, so BROG is preselected each time the screen is created.
        /// </summary>
        int selectedChar;

        Vector2 positionZero;
        private float scaler;

        OGLSetupInputType viewDef = new OGLSetupInputType();

        /// <summary>
        /// Set while the left mouse button is held, so a click is acted on only when the button is
        /// released.
        /// </summary>
        bool mouseDown;


        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public SelectCharacterScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            base.LoadContent();

            ContentManager content = ScreenManager.Game.Content;

            //Get the viewport so we can calculate scene scale based on the current resolution
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            font = content.Load<SpriteFont>("newfont");

            backgroundTexture = content.Load<Texture2D>("Screens/Select_BG");
            characterTexture = content.Load<Texture2D>("Screens/CharSelect/CharacterSelect_BrogGrag");

            screenRect = new Rectangle(0, 0, viewport.Width, viewport.Height);

            //Create a back arrow button dummy based at the bottom of the screen for click detection
            backArrowRect = new Rectangle(viewport.Width / 2 - 32, viewport.Height - 40 - 32, 64, 64);

            // Name anchors sit 100 px above the bottom of the shared pane. BROG's is 190 px in
            // from the pane's left edge and GRAG's is 390 px in from its right edge.
            CharacterNamePos[0] = new Vector2(GlobalMembersMain.gPaneBase.X + 190, GlobalMembersMain.gPaneBase.Y + GlobalMembersMain.gPaneSize.Y - 100);
            CharacterNamePos[1] = new Vector2(GlobalMembersMain.gPaneBase.X + GlobalMembersMain.gPaneSize.X - 390, GlobalMembersMain.gPaneBase.Y + GlobalMembersMain.gPaneSize.Y - 100);

            // X centres the artwork horizontally, and Y starts at the texture's own height, where
            // the slide animated in Update begins. scaler is reset here so the slide replays on
            // every load.
            positionZero = new Vector2((viewport.Width - (characterTexture.Bounds.Width)) / 2, (characterTexture.Bounds.Height));
            scaler = 0f;
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            // scaler grows by the elapsed seconds, so the slide lasts about one second. It may end
            // slightly above 1, which SmoothStep clamps.
            if (this.scaler < 1f)
                scaler += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Eases Y from the texture height to the vertically centred position. Example: with
            // viewport height 720 and texture height 400, Y moves from 400 to 160 and passes 280
            // at scaler 0.5.
            positionZero.Y = MathHelper.SmoothStep(characterTexture.Bounds.Height, (viewport.Height - characterTexture.Bounds.Height) / 2, this.scaler);

            // Frame-rate counting and sound upkeep run only while this screen is the active one.
            if (IsActive)
            {
                GlobalMembersMisc.CalcFramesPerSecond(gameTime);
                GlobalMembersAudio.DoSoundMaintenance();
            }
        }

        /// <summary>
        /// Input logic.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            base.HandleInput(input, gameTime);

            PlayerIndex playerIndex;

            // Back key, Back button or B returns to vehicle selection. The return skips all other
            // input for this frame.
            if (input.IsNewKeyPress(Keys.Back, this.ControllingPlayer, out playerIndex) ||
                input.IsNewButtonPress(Buttons.Back, this.ControllingPlayer, out playerIndex) ||
                input.IsNewButtonPress(Buttons.B, this.ControllingPlayer, out playerIndex))
            {
                GoToPrevMenu();
                return;
            }

            else if (input.IsNewButtonPress(Buttons.A, this.ControllingPlayer, out playerIndex) ||
                input.IsNewKeyPress(Keys.Enter, this.ControllingPlayer, out playerIndex) ||
                input.IsNewKeyPress(Keys.Space, this.ControllingPlayer, out playerIndex))
            {
                // Confirm stores the character and hands off to the PlayGame mode. Returning
                // afterwards keeps the navigation and mouse checks below from also acting on this
                // frame.
                CroMagGame game = (CroMagGame)ScreenManager.Game;
                game.Settings.characterNum = (selectedChar == 1 ? CharacterNum.CHARACTER_GRAG : CharacterNum.CHARACTER_BROG);
                GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUND_UI_REVCHANGE, -0.6f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                game.SetHeartBeatMode(CroMagGame.HeartBeatMode.PlayGame, false);
                return;
            }


            // Move between character types with the left and right inputs
            if (input.IsNewButtonPress(Buttons.DPadRight, this.ControllingPlayer, out playerIndex) || input.IsNewButtonPress(Buttons.LeftThumbstickRight, this.ControllingPlayer, out playerIndex) || input.IsNewButtonPress(Buttons.RightThumbstickRight, this.ControllingPlayer, out playerIndex) || input.IsMenuDown(this.ControllingPlayer))
            {
                GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUND_UI_REVCHANGE, -0.6f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                // With only two characters, both right and left simply flip between 0 and 1, so
                // there is no edge to stop at.
                this.selectedChar = (this.selectedChar == 0 ? 1 : 0);
            }
            else if (input.IsNewButtonPress(Buttons.DPadLeft, this.ControllingPlayer, out playerIndex) || input.IsNewButtonPress(Buttons.LeftThumbstickLeft, this.ControllingPlayer, out playerIndex) || input.IsNewButtonPress(Buttons.RightThumbstickLeft, this.ControllingPlayer, out playerIndex) || input.IsMenuUp(this.ControllingPlayer))
            {
                GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUND_UI_REVCHANGE, -0.6f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                this.selectedChar = (this.selectedChar == 0 ? 1 : 0);
            }

            //Handle mouse input
            if (input.MouseState.LeftButton == ButtonState.Pressed)
                mouseDown = true;

            // Only the release position is checked, so a press started anywhere and released over
            // the back arrow still goes back.
            if (mouseDown && input.MouseState.LeftButton == ButtonState.Released)
            {
                mouseDown = false;

                Point pos = new Point(input.MouseState.X, input.MouseState.Y);

                if (backArrowRect.Contains(pos))
                {
                    GoToPrevMenu();
                }
            }
        }

        /// <summary>
        /// Goes back by switching the game's heartbeat mode to SelectVehicle rather than removing
        /// this screen directly; the stored character is left unchanged.
        /// </summary>
        void GoToPrevMenu()
        {
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUND_UI_REVCHANGE, 0.0f, 1.1f, 1.0f, false, true);

            CroMagGame game = (CroMagGame)ScreenManager.Game;
            game.SetHeartBeatMode(CroMagGame.HeartBeatMode.SelectVehicle, false);
        }

        /// <summary>
        /// Gives the same outcome as confirming with selectedChar 0, but sets BROG directly
        /// whatever selectedChar holds.
        /// </summary>
        void SelectBrog()
        {
            //Select Brog character

            CroMagGame game = (CroMagGame)ScreenManager.Game;
            game.Settings.characterNum = CharacterNum.CHARACTER_BROG;
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUND_UI_REVCHANGE, -0.6f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
            game.SetHeartBeatMode(CroMagGame.HeartBeatMode.PlayGame, false);
        }

        void SelectGrag()
        {
            //Select Grag character

            CroMagGame game = (CroMagGame)ScreenManager.Game;
            game.Settings.characterNum = CharacterNum.CHARACTER_GRAG;
            // Identical to SelectBrog apart from the character and the second sound argument.
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUND_UI_REVCHANGE, 0.6f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
            game.SetHeartBeatMode(CroMagGame.HeartBeatMode.PlayGame, false);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            Color textColor = Color.White * TransitionAlpha;
            Color altColor = Color.Yellow * TransitionAlpha;

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            spriteBatch.Draw(this.backgroundTexture, screenRect, textColor);

            spriteBatch.Draw(this.characterTexture, positionZero, textColor);

            // alt is the index of the name that is not selected.
            int alt = (this.selectedChar == 0 ? 1 : 0);
            // rise swings between 0 and 2 with a period of about 1.05 s (2π/6). The selected
            // name's scale therefore pulses between 0.68 and 0.78, while the other name stays at
            // 0.68.
            float rise = (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 6) + 1f;
            float textScale = 0.68f + (rise * 0.05f);

            // Names are held back until the slide-in has finished.
            if (this.scaler >= 1f)
            {
                //Draw the names of Brog and Grag, the selected one highlighted
                spriteBatch.DrawString(this.font, this.CharacterName[this.selectedChar], CharacterNamePos[this.selectedChar], altColor, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);

                spriteBatch.DrawString(this.font, this.CharacterName[alt], CharacterNamePos[alt], textColor, 0f, Vector2.Zero, .68f, SpriteEffects.None, 0f);
            }

            spriteBatch.End();
        }

        #endregion
    }
}
