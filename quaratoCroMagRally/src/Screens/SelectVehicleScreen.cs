/*
 * Presents the ten vehicles as a horizontal carousel and shows the name and four stat meters of
 * the vehicle in focus. LoadContent loads the textures, lays out the name and stat positions and
 * restores activeVehicle from game.Settings. HandleInput moves the selection one step at a time
 * and writes it back to the settings at once. Update eases Centerpoint toward activeVehicle, and
 * Draw places and scales every vehicle from Centerpoint. Confirming moves the game to character
 * selection, and back returns to track selection.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using quarato.XNA;
using quarato.XNA.ScreenManager;
using quarato.Zenrerix;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Media;

namespace quarato.CroMagRally.Screens
{
    /// <summary>
    /// Screen for selecting your vehicle.
    /// </summary>
    public class SelectVehicleScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// Index of the vehicle in focus. Its int value indexes arrVehicleTexture, arrVehicleName,
        /// vehicleImageName, arrVehicleNamePosition and the rows of arrVehicleParams, so it must
        /// stay within 0 to 9.
        /// </summary>
        private VehicleNum activeVehicle;

        /// <summary>
        /// One row per vehicle in the same order as arrVehicleName, and one column per stat in the
        /// order of arrVehicleParamNames. Each value indexes arrVehicleParamTexture, so it must lie
        /// in 0 to 7. For example, row 0, column 0 holds 4 and draws the texture loaded from
        /// Meter5.
        /// </summary>
        private int[,] arrVehicleParams = new int[10, 4] {{4,3,4,6},
        {5,4,4,2},{3,5,6,7},{6,4,2,2},{3,6,7,5},{4,6,5,2},{4,3,6,4},
        {5,2,7,5},{6,3,4,2},{6,4,3,1}};

        private Texture2D backgroundTexture;
        private Texture2D padlockTexture;
        private Texture2D[] arrVehicleTexture = new Texture2D[10];

        private SpriteFont font;

        private string[] arrVehicleName = new string[] {Strings.mammoth_mobile,
        Strings.bone_buggy, Strings.geode, Strings.logmobile,
        Strings.turtle_tank, Strings.hot_rock, Strings.trojan,
        Strings.obelisk, Strings.catapult, Strings.chariot};

        /// <summary>
        /// Content file names, in the same order as arrVehicleName.
        /// </summary>
        private string[] vehicleImageName = new string[] {
            "Mammoth", "BoneBuggy", "Geode", "LogMobile", "Turtle",
            "HotRock", "TrojanHorse", "Obelisk", "Catapult", "Chariot"};

        private Vector2[] arrVehicleNamePosition = new Vector2[10];
        Vector2 vehicleNameOrigin = new Vector2(0f);

        Rectangle screenRect;
        Rectangle backArrowRect;
        Rectangle padlockRect;

        bool mouseDown;

        ObjNode gDino;
        float gDinoTimer;

        DateTime nextCheck = DateTime.MinValue;
        OGLSetupInputType viewDef = new OGLSetupInputType();

        private Vector2 positionZero;
        /// <summary>
        /// Fractional vehicle index at the centre of the carousel. It trails activeVehicle and
        /// reaches it when scaler reaches 1.
        /// </summary>
        private float Centerpoint;
        /// <summary>
        /// Easing progress from 0 to 1, reset to 0 by each navigation step so the carousel glides
        /// again.
        /// </summary>
        private float scaler;

        private string[] arrVehicleParamNames = new string[] { Strings.speed, Strings.acceleration, Strings.traction, Strings.suspension };
        private Texture2D[] arrVehicleParamTexture = new Texture2D[8];
        private Vector2[] arrVehicleParamNamePosition = new Vector2[4];
        private Rectangle[] arrVehicleParamValueRect = new Rectangle[4];

        private static Color alphaColor = Color.White;

        /// <summary>
        /// Lists the stat columns in the same order as arrVehicleParams and arrVehicleParamNames.
        /// </summary>
        enum VehicleParams
        {
            VEHICLE_PARAM_SPEED,
            VEHICLE_PARAM_ACCELERATION,
            VEHICLE_PARAM_TRACTION,
            VEHICLE_PARAM_SUSPENSION
        };

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public SelectVehicleScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            base.LoadContent();

            ContentManager content = ScreenManager.Game.Content;

            // Texture i comes from the file Meter(i+1), so a stat value v draws Meter(v+1).
            for (int i = 0; i < arrVehicleParamTexture.Length; i++)
            {
                //Load the images for the parameter meters based on name
                arrVehicleParamTexture[i] = content.Load<Texture2D>(@"Screens\VehicleSelect\Meter" + (i + 1).ToString());
            }

            for (int i = 0; i < arrVehicleParamNamePosition.Length; i++)
            {
                // Stat rows start 120 px below the pane top and are 48 px apart. Each meter
                // rectangle is 280x48 and starts 500 px to the right of its label.
                arrVehicleParamNamePosition[i] = new Vector2(GlobalMembersMain.gPaneBase.X + 130, GlobalMembersMain.gPaneBase.Y + 120 + (i * 48));
                arrVehicleParamValueRect[i] = new Rectangle((int)arrVehicleParamNamePosition[i].X, (int)arrVehicleParamNamePosition[i].Y, 280, 48);
                arrVehicleParamValueRect[i].X += 500;
            }

            font = content.Load<SpriteFont>("newfont");
            //Get the viewport so we can calculate scene scale based on the current resolution

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            //Place the text for each of the pictures
            for (int i = 0; i < arrVehicleName.Length; i++)
            {
                // The width is scaled by 0.68, the scale used to draw the name, so the name comes
                // out centred horizontally. A name measuring 300 px becomes 204 px and starts at
                // viewport.Width / 2 - 102.
                int nameWidth = (int)font.MeasureString(arrVehicleName[i]).X;
                nameWidth = (int)(nameWidth * 0.68f);
                arrVehicleNamePosition[i] = new Vector2(viewport.Width / 2 - nameWidth / 2, GlobalMembersMain.gPaneBase.Y + 20);
            }

            backgroundTexture = content.Load<Texture2D>("Screens/Select_BG");
            padlockTexture = content.Load<Texture2D>(@"Screens\TrackSelect\Padlock");

            //Load the different vehicle pictures based on file name
            for (int i = 0; i < arrVehicleTexture.Length; i++)
            {
                arrVehicleTexture[i] = content.Load<Texture2D>(@"Screens\VehicleSelect\" + vehicleImageName[i]);
            }

            screenRect = new Rectangle(0, 0, viewport.Width, viewport.Height);

            //Create a back arrow button dummy based at the bottom of the screen for click detection
            backArrowRect = new Rectangle(viewport.Width / 2 - 32, viewport.Height - 40 - 32, 64, 64);

            // Screen point where the vehicle at Centerpoint is drawn: the pane's horizontal
            // centre, 420 px below its top.
            positionZero = new Vector2(GlobalMembersMain.gPaneBase.X + GlobalMembersMain.gPaneSize.X / 2, GlobalMembersMain.gPaneBase.Y + 420);

            CroMagGame game = (CroMagGame)ScreenManager.Game;
            // Restores the last browsed or chosen vehicle. On a new screen Centerpoint starts at
            // 0, so the carousel first glides from vehicle 0 to this one.
            this.activeVehicle = game.Settings.vehicleNum;

        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // scaler ramps by the elapsed seconds over about one second, and SmoothStep clamps any
            // overshoot to 1.
            if (this.scaler < 1f)
                scaler += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Each frame eases from the current Centerpoint rather than from a fixed start, so the
            // motion slows as it closes in. Once scaler is 1 or more, SmoothStep returns
            // activeVehicle exactly.
            this.Centerpoint = MathHelper.SmoothStep(this.Centerpoint, (float)this.activeVehicle, scaler);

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

            // Move between vehicles with the left and right inputs
            if (input.IsNewButtonPress(Buttons.DPadRight, this.ControllingPlayer, out playerIndex) || input.IsNewButtonPress(Buttons.LeftThumbstickRight, this.ControllingPlayer, out playerIndex) || input.IsNewButtonPress(Buttons.RightThumbstickRight, this.ControllingPlayer, out playerIndex) || input.IsMenuDown(this.ControllingPlayer))
            {
                // Moves one step per new press. SelectNextVehicle stops at the last vehicle rather
                // than wrapping round.
                this.SelectNextVehicle();
            }
            else if (input.IsNewButtonPress(Buttons.DPadLeft, this.ControllingPlayer, out playerIndex) || input.IsNewButtonPress(Buttons.LeftThumbstickLeft, this.ControllingPlayer, out playerIndex) || input.IsNewButtonPress(Buttons.RightThumbstickLeft, this.ControllingPlayer, out playerIndex) || input.IsMenuUp(this.ControllingPlayer))
            {
                this.SelectPrevVehicle();
            }

            //Check for keyboard or controller buttons to go back
            if (input.IsNewKeyPress(Keys.Back, this.ControllingPlayer, out playerIndex) ||
                input.IsNewButtonPress(Buttons.Back, this.ControllingPlayer, out playerIndex))
            {
                GoToPrevMenu();
            }
            else if (input.IsNewButtonPress(Buttons.A, this.ControllingPlayer, out playerIndex) ||
                input.IsNewKeyPress(Keys.Enter, this.ControllingPlayer, out playerIndex) ||
                input.IsNewKeyPress(Keys.Space, this.ControllingPlayer, out playerIndex))
            {
                // Unlike the character screen there is no early return, so the Escape and mouse
                // checks below still run on the same frame.
                SelectVehicle();
            }
            else if (input.IsNewKeyPress(Keys.Back, this.ControllingPlayer, out playerIndex) ||
                input.IsNewButtonPress(Buttons.Back, this.ControllingPlayer, out playerIndex) ||
                input.IsNewButtonPress(Buttons.B, this.ControllingPlayer, out playerIndex))
            {
                // In practice only B reaches this branch, because the first branch already takes
                // the Back key and Back button.
                GoToPrevMenu();
            }

            //Allow the exiting of the game from this screen
            if (input.CurrentKeyboardStates[0].IsKeyDown(Keys.Escape))
            {
                // IsKeyDown checks the held state on keyboard 0, not a new press, so holding
                // Escape exits the game from this screen.
                ScreenManager.Game.Exit();
            }

            //Handle mouse input
            if (input.MouseState.LeftButton == ButtonState.Pressed)
                mouseDown = true;

            if (mouseDown && input.MouseState.LeftButton == ButtonState.Released)
            {
                mouseDown = false;

                Point pos = new Point(input.MouseState.X, input.MouseState.Y);

                // Only the release position counts; the press itself can start anywhere.
                if (backArrowRect.Contains(pos))
                {
                    GoToPrevMenu();
                }
            }
        }

        
        /// <summary>
        /// Returns to track selection through the game's heartbeat mode. game.Settings.vehicleNum
        /// keeps the vehicle last browsed.
        /// </summary>
        void GoToPrevMenu()
        {
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUND_UI_REVCHANGE, 0.0f, 1.1f, 1.0f, false, true);

            CroMagGame game = (CroMagGame)ScreenManager.Game;
            game.SetHeartBeatMode(CroMagGame.HeartBeatMode.SelectTrack, false);
        }

        void SelectNextVehicle()
        {
            // Stops at the last index, 9, with no wrap, and the sound plays only when the
            // selection actually moves.
            if ((int)this.activeVehicle < arrVehicleTexture.Length - 1)
            {
                this.activeVehicle++;
                GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUND_UI_REVCHANGE, +0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
            }

            // Restarting the ease makes Centerpoint glide toward the new vehicle. At an edge it
            // only restarts an ease that is already at its target.
            this.scaler = 0f;
            CroMagGame game = (CroMagGame)quarato.XNA.C12Game.Game;
            // Saving on every step keeps the browsed vehicle in the settings even if the player
            // backs out.
            game.Settings.vehicleNum = this.activeVehicle;
        }

        void SelectPrevVehicle()
        {
            // Stops at 0, mirroring the upper bound in SelectNextVehicle.
            if ((int)this.activeVehicle > 0)
            {
                this.activeVehicle--;
                GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUND_UI_REVCHANGE, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
            }

            this.scaler = 0f;
            CroMagGame game = (CroMagGame)quarato.XNA.C12Game.Game;
            game.Settings.vehicleNum = this.activeVehicle;
        }

        void SelectVehicle()
        {
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUND_UI_REVCHANGE, -0.6f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);

            CroMagGame game = (CroMagGame)ScreenManager.Game;

            game.Settings.vehicleNum = this.activeVehicle;
            // Stores the vehicle once more and moves on to character selection.
            game.SetHeartBeatMode(CroMagGame.HeartBeatMode.SelectCharacter, false);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            Color textColor = Color.White * TransitionAlpha;

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            spriteBatch.Draw(this.backgroundTexture, screenRect, textColor);

            Vector2 currentPos = this.positionZero;

            for (int i = 0; i < arrVehicleTexture.Length; i++)
            {
                // Scale falls linearly from 0.68 at the centre to 0.38 one slot away and stays at
                // 0.38 beyond that. Example: Centerpoint 2.5 gives vehicles 2 and 3 a scale of
                // 0.53 each.
                float scale = Math.Abs(i - Centerpoint) > 1f ? .38f : MathHelper.Lerp(.68f, .38f, Math.Abs(i - Centerpoint));
                // Vehicles are 320 px apart, so vehicle i sits at positionZero when Centerpoint
                // equals i. At Centerpoint 2.5, vehicles 2 and 3 sit 160 px left and right of it.
                currentPos.X = this.positionZero.X + ((i - Centerpoint) * 320);
                // Every vehicle uses the centre of the active vehicle's texture as its origin, so
                // all of them are placed around that same offset.
                spriteBatch.Draw(this.arrVehicleTexture[i], currentPos, null, textColor,
                    0f, new Vector2(
                        this.arrVehicleTexture[(int)this.activeVehicle].Bounds.Center.X,
                        this.arrVehicleTexture[(int)this.activeVehicle].Bounds.Center.Y),
                    scale, SpriteEffects.None, 0f);
            }

            //Draw the vehicle's name based on the active vehicle
            spriteBatch.DrawString(font, arrVehicleName[(int)activeVehicle], arrVehicleNamePosition[(int)activeVehicle], textColor, 0f, vehicleNameOrigin, .68f, SpriteEffects.None, 0f);

            for (int i = 0; i < arrVehicleParamNames.Length; i++)
            {
                // Labels are drawn at 0.42 scale. The meter beside each label picks its texture by
                // the active vehicle's stat value; for example, vehicle 3 with suspension 2 draws
                // the Meter3 texture.
                spriteBatch.DrawString(font, arrVehicleParamNames[i], arrVehicleParamNamePosition[i], textColor, 0f, vehicleNameOrigin, .42f, SpriteEffects.None, 0f);

                //Draw the parameter meter for the active vehicle
                spriteBatch.Draw(arrVehicleParamTexture[arrVehicleParams[(int)activeVehicle, i]], arrVehicleParamValueRect[i], textColor);
            }

            spriteBatch.End();
        }

        #endregion
    }
}
