/*
 * Runs the game's main menu, which shows a menu list over a background image while small animated
 * bug models wander across a 3D scene drawn on top. The constructor builds the entries and sets up
 * the camera. LoadContent loads the background, fonts, sprites and the bug skeleton. Update checks
 * trial status once a second, spawns bugs on a countdown and moves every object in the shared
 * global object list. Draw paints the background, then the menu, then walks that object list with
 * the camera's view and projection matrices. Selecting an entry either pushes another screen or
 * switches the game's heartbeat mode.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using quarato.XNA;
using quarato.XNA.ScreenManager;
using quarato.Zenrerix;

namespace quarato.CroMagRally.Screens
{
    /// <summary>
    /// The main menu screen is the first thing displayed when the game starts up.
    /// </summary>
    public class MainMenuScreen : MenuScreen
    {
        /// <summary>
        /// Random source for each bug's spawn angle and for the delay before the next bug.
        /// </summary>
        public Random rand = new Random();
        public Texture2D backgroundTexture;
        public Rectangle screenRect;
        /// <summary>
        /// Camera and light setup; DrawObjects builds its view and projection matrices from its
        /// camera fields on every draw.
        /// </summary>
        public OGLSetupInputType viewDef = new OGLSetupInputType();

        /// <summary>
        /// Countdown to the next bug spawn. Update subtracts a fixed 1/30 per call and calls
        /// MakeNewBug when it reaches zero or below; MakeNewBug then resets it.
        /// </summary>
        public float fBugTimer;
        /// <summary>
        /// Read by LoadContent to decide whether the theme song is started again.
        /// </summary>
        public bool restartThemeSong;

        /// <summary>
        /// Kept as a field so Update can remove it once the game is bought; it is null outside
        /// trial mode and after removal.
        /// </summary>
        MenuEntry buyNowMenuEntry;
        /// <summary>
        /// Kept as fields so Update can set Enabled on them when trial mode ends.
        /// </summary>
        MenuEntry achievementsMenuEntry;
        MenuEntry leaderboardsMenuEntry;

        /// <summary>
        /// Time after which Update may poll trial status again. Starting at MinValue makes the
        /// first Update poll at once.
        /// </summary>
        DateTime nextCheck = DateTime.MinValue;

        #region Initialization

        /// <summary>
        /// Constructor fills in the menu contents.
        /// </summary>
        public MainMenuScreen()
            : this(true)
        {
        }

        /// <summary>
        /// The flag is stored for LoadContent, so it decides whether the theme song restarts when
        /// this screen's content loads.
        /// </summary>
        public MainMenuScreen(bool _restartThemeSong)
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            // Move the menu down a bit to make room for the title image.
            MenuPosition = new Vector2(
                    GlobalMembersMain.gPaneBase.X + GlobalMembersMain.gPaneSize.X / 2f, 
                    GlobalMembersMain.gPaneBase.Y + 140f);

            // Create our menu entries.
            buyNowMenuEntry = null;
            // In trial mode the menu moves up 40 to make room for the extra entry. For example, a
            // pane base Y of 0 puts the menu at 140, or at 100 in trial mode.
            if (C12Game.Game.IsTrial == true)
            {
                MenuPosition = new Vector2(MenuPosition.X, MenuPosition.Y - 40f); // for "buy now" menu entry
                float userScale = 0.6f;
                // The buy-now entry is green and drawn at scale 0.6, larger than the 0.5 used for
                // every other entry.
                buyNowMenuEntry = new MenuEntry(Strings.buy_now, MenuEntry.FontType.ACTIVE_FONT, 
                    Color.Green, new Color(165, 138, 132), userScale);
            }

            MenuEntry playGameMenuEntry = new MenuEntry(Strings.play_game, 
                MenuEntry.FontType.ACTIVE_FONT, Color.White, new Color(165, 138, 132), 0.5f);
            MenuEntry settingsMenuEntry = new MenuEntry(Strings.settings, 
                MenuEntry.FontType.ACTIVE_FONT, Color.White, new Color(165, 138, 132), 0.5f);
            MenuEntry helpMenuEntry = new MenuEntry(Strings.help_upper, 
                MenuEntry.FontType.ACTIVE_FONT, Color.White, new Color(165, 138, 132), 0.5f);
            achievementsMenuEntry = new MenuEntry(Strings.achievements_upper, 
                MenuEntry.FontType.ACTIVE_FONT, Color.White, new Color(165, 138, 132), 0.5f);
            leaderboardsMenuEntry = new MenuEntry(Strings.leaderboards_upper, 
                MenuEntry.FontType.ACTIVE_FONT, Color.White, new Color(165, 138, 132), 0.5f);
            MenuEntry multiplayerGameMenuEntry = new MenuEntry(
                Strings.multiplayer, MenuEntry.FontType.ACTIVE_FONT, Color.White, new Color(165, 138, 132), 0.5f);

            // Hook up menu event handlers.
            playGameMenuEntry.Selected += SinglePlayerGameMenuEntrySelected;
            settingsMenuEntry.Selected += SettingsMenuEntrySelected;
            helpMenuEntry.Selected += HelpMenuEntrySelected;
            leaderboardsMenuEntry.Selected += leaderboardsMenuEntry_Selected;
            achievementsMenuEntry.Selected += AchievementsMenuEntrySelected;
            // Subscribed only in trial mode, because buyNowMenuEntry stays null otherwise.
            if (C12Game.Game.IsTrial == true)
                buyNowMenuEntry.Selected += GameCenterMenuEntrySelected;

            // Add entries to the menu.
            if (C12Game.Game.IsTrial == true)
                MenuEntries.Add(buyNowMenuEntry);
            // The order of the Add calls sets the on-screen order: buy now (trial only), play,
            // multiplayer, leaderboards, achievements, settings, help.
            MenuEntries.Add(playGameMenuEntry);

            multiplayerGameMenuEntry.Selected += MultiplayerGameMenuEntrySelected;
            MenuEntries.Add(multiplayerGameMenuEntry);
            MenuEntries.Add(leaderboardsMenuEntry);
            MenuEntries.Add(achievementsMenuEntry);
            MenuEntries.Add(settingsMenuEntry);
            MenuEntries.Add(helpMenuEntry);

            // Only takes effect in LoadContent, so it must be set before the screen loads its
            // content.
            this.restartThemeSong = _restartThemeSong;

            // The first bug waits longer than later ones. If RandomFloat returns 0.5, the timer
            // starts at 5, which is about 150 Update calls at the fixed 1/30 step.
            fBugTimer = 4f + GlobalMembersRandom.RandomFloat() * 2f;

            // Called before the camera and light fields below are assigned, so those assignments
            // replace whatever it writes to them.
            GlobalMembersOGL_Support.OGL_NewViewDef(viewDef);

            // The camera sits 330 above the origin and 10 along Z, looking at the origin, so the
            // bugs moving on the Y = 0 plane are seen from nearly straight above.
            viewDef.camera.from = new Vector3(0f, 330f, 10f);
            viewDef.camera.to = Vector3.Zero;
            // The field of view is in radians, as CreatePerspectiveFieldOfView expects; hither and
            // yon become the near and far clip planes in DrawObjects.
            viewDef.camera.fov = 1.1f;
            viewDef.camera.hither = 21f;
            viewDef.camera.yon = 1000f;
            viewDef.lights.ambientColor = new Color(0.2f, 0.2f, 0.2f);
        }
        #endregion

        #region Content

        /// <summary>
        /// Loads everything Update and Draw need. The bug skeleton has to be loaded before
        /// MakeNewBug creates SKELETON_BUG objects.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            ContentManager content = ScreenManager.Game.Content;

            GlobalMembersSprites.LoadSpriteFile(content, SpriteGroup.SPRITE_GROUP_MISC);

            // backgroundTexture
            backgroundTexture = content.Load<Texture2D>("Screens\\MainMenu_BG");

            // The viewport is captured here once, and Draw stretches the background over it.
            screenRect = new Rectangle(0, 0,
                ScreenManager.GraphicsDevice.Viewport.Width,
                ScreenManager.GraphicsDevice.Viewport.Height);

            foreach (var e in MenuEntries)
            {
                // Each entry loads its own font resources from the shared content manager.
                e.LoadContent(content);
            }

            GlobalMembersSkeletonObj.LoadASkeleton(content, SkeletonType.SKELETON_BUG);

            // CheckPlaySong is called only when the constructor asked for a restart.
            if (restartThemeSong == true)
                GlobalMembersAudio.CheckPlaySong(ScreenManager.Game.Content, SongNum.SONG_CAVEMANTHEME1, true);
        }

        /// <summary>
        /// Deletes every object in the global object list, including the bugs this screen spawned,
        /// so the list does not keep nodes that refer to content after it is unloaded.
        /// </summary>
        public override void UnloadContent()
        {
            base.UnloadContent();

            // data will be read in again on load
            GlobalMembersObjects.DeleteAllObjects();
        }
        #endregion

        #region Handle Input

        /// <summary>
        /// Menu navigation is handled by the base class. Here a new Y press from any player (the
        /// null filter) records that player as the game's controlling player.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            base.HandleInput(input, gameTime);

            PlayerIndex playerIndex;

            if (input.IsNewButtonPress(Buttons.Y, null, out playerIndex))
            {
                CroMagGame crmGame = (CroMagGame)C12Game.Game;
                crmGame.ControllingPlayer =	new PlayerIndex?(playerIndex);
            }
        }

        /// <summary>
        /// Event handler for when the Single Player Game menu entry is selected.
        /// </summary>
        void SinglePlayerGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Every selection handler plays the press sound first, so each choice gives feedback
            // before the screen or mode changes.
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUNDFX_GUIPRESS, 
                 -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1f), 1f, false, true);

            CroMagGame crmGame = (CroMagGame)C12Game.Game;

            // Sets up local play: player slot 0 is the first local player and slot 1 is the
            // second.
            GlobalMembersPlayer.gLocalPlayerNum = 0;
            GlobalMembersPlayer.LOCAL_PLAYER = 0;
            GlobalMembersPlayer.LOCAL_PLAYER2 = 1;
            crmGame.Settings.gameMode = GameMode.GAME_MODE_SINGLE;

            // Clears the network flags so a session left over from an earlier multiplayer game
            // does not carry into single player.
            GlobalMembersMain.gNetGameStarted = false;
            GlobalMembersPlayer.gNetworkSession = null;

            // Moves the game's heartbeat to mode selection; the screen itself is not removed here.
            crmGame.SetHeartBeatMode(CroMagGame.HeartBeatMode.SelectMode, false);
        }

        /// <summary>
        /// Event handler for when the Multiplayer Game menu entry is selected.
        /// </summary>
        void MultiplayerGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The local player slots are reset on both branches, before the trial check.
            GlobalMembersPlayer.gLocalPlayerNum = 0;
            GlobalMembersPlayer.LOCAL_PLAYER = 0;
            GlobalMembersPlayer.LOCAL_PLAYER2 = 1;

            // In trial mode multiplayer is replaced by an upsell screen, and its two buttons are
            // wired below before it is added.
            if (C12Game.Game.IsTrial == true)
            {
                UpsellScreen scr = new UpsellScreen();

                // OK opens the marketplace only for a player who can buy, and removes the upsell
                // first. Otherwise a one-pane, online-only sign-in prompt opens and the upsell
                // stays on screen.
                scr.OnOKClicked += (o, ea) =>
                {
                    if (C12Game.CanBuyGame(e.PlayerIndex) == true)
                    {
                        GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUNDFX_GUIALERT, -0.5f, 1f, 1f, false, true);
                        this.ScreenManager.RemoveScreen(scr);
                        Guide.ShowMarketplace(e.PlayerIndex);
                    }
                    else
                        Guide.ShowSignIn(1, true);
                };

                // Cancel plays the abort sound and just closes the upsell, which returns to this
                // menu.
                scr.OnCancelClicked += (o, ea) =>
                {
                    GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUNDFX_GUIABORT, -0.5f, 1f, 1f, false, true);
                    this.ScreenManager.RemoveScreen(scr);
                };

                GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUNDFX_GUIPRESS, 
                    -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1f), 1f, false, true);
                // The upsell is owned by the player who selected the entry, so only that player's
                // input drives it.
                this.ScreenManager.AddScreen(scr, e.PlayerIndex);
            }
            else
            {
                GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUNDFX_GUIPRESS, 
                    -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1f), 1f, false, true);

                CroMagGame crmGame = (CroMagGame)C12Game.Game;
                crmGame.Settings.gameMode = GameMode.GAME_MODE_SINGLE;
                // The full game goes straight to the multiplayer heartbeat mode.
                crmGame.SetHeartBeatMode(CroMagGame.HeartBeatMode.DoMultiplayer, false);
            }
        }

        /// <summary>
        /// Event handler for when the Settings menu entry is selected.
        /// </summary>
        void SettingsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUNDFX_GUIPRESS, 
                 -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1f), 1f, false, true);
            ScreenManager.AddScreen(new OptionsScreen(), e.PlayerIndex);
        }

        /// <summary>
        /// Event handler for when the Help menu entry is selected.
        /// </summary>
        void HelpMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUNDFX_GUIPRESS, 
                 -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1f), 1f, false, true);
            ScreenManager.AddScreen(new HelpScreen(), e.PlayerIndex);
        }

        void AchievementsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUNDFX_GUIPRESS, 
                 -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1f), 1f, false, true);
            ScreenManager.AddScreen(new AchievementsScreen(), e.PlayerIndex);
        }

        /// <summary>
        /// Handles the buy-now entry. It acts only in trial mode with a known controlling player,
        /// and it uses this screen's ControllingPlayer rather than the player in the event
        /// arguments.
        /// </summary>
        void GameCenterMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUNDFX_GUIPRESS,
                 -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1f), 1f, false, true);

            if (C12Game.Game.IsTrial == true)
            {
                if (ControllingPlayer != null)
                {
                    // A player who cannot buy gets a one-pane, online-only sign-in prompt instead
                    // of the marketplace.
                    if (C12Game.CanBuyGame((PlayerIndex)ControllingPlayer) == true)
                    {
                        Guide.ShowMarketplace((PlayerIndex)ControllingPlayer);
                    }
                    else
                        Guide.ShowSignIn(1, true);
                    // Returning here skips the abort sound below.
                    return;
                }
            }

            // Reached when the game is no longer in trial mode or the screen has no controlling
            // player, so the press sound is followed by the abort sound.
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUNDFX_GUIABORT,
                 -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1f), 1f, false, true);
        }

        /// <summary>
        /// Completion callback for an asynchronous Guide message box; it finishes the call with
        /// EndShowMessageBox.
        /// </summary>
        protected void GetMBResult(IAsyncResult r)
        {
            Guide.EndShowMessageBox(r);
        }

        /// <summary>
        /// When the user cancels the main menu, go back to the start screen.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // Backing out does not close the game; it switches the heartbeat to the start screen.
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUNDFX_GUIABORT,
                 -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1f), 1f, false, true);

            CroMagGame crmGame = (CroMagGame)C12Game.Game;
            crmGame.SetHeartBeatMode(CroMagGame.HeartBeatMode.StartScreen, false);
        }

        /// <summary>
        /// Event handler that ends the game through the screen manager's Game.
        /// </summary>
        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.Game.Exit();
        }

        #endregion

        #region Update

        /// <summary>
        /// Base Update runs first so transitions and focus state are current before IsActive is
        /// checked below.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // remove buy-now option once the game has been bought
            if (buyNowMenuEntry != null && DateTime.Now > nextCheck)
            {
                // Limits the trial-status poll to once per second.
                nextCheck = DateTime.Now + TimeSpan.FromSeconds(1);

                // Once the purchase is detected, the game leaves trial mode, the buy-now entry is
                // removed and nulled so this block no longer runs, and the two entries are
                // enabled.
                if (Guide.IsTrialMode == false)
                {
                    // we were trial, and no longer
                    C12Game.Game.IsTrial = false;

                    this.MenuEntries.Remove(buyNowMenuEntry);
                    buyNowMenuEntry = null;

                    achievementsMenuEntry.Enabled = true;
                    leaderboardsMenuEntry.Enabled = true;
                }
            }

            // Bugs spawn and move only while this screen is the active one, so the scene pauses
            // under overlays such as the upsell.
            if (this.IsActive == true)
            {
                // The frame rate is computed before MoveObjects, because MoveBug scales its motion
                // and lifetime by gFramesPerSecondFrac.
                GlobalMembersMisc.CalcFramesPerSecond(gameTime);
                GlobalMembersAudio.DoSoundMaintenance();

                // The fixed step of 1/30 means the spawn timing follows the number of Update
                // calls, not the elapsed real time.
                fBugTimer -= 0.033333335f;
                if (fBugTimer <= 0f)
                {
                    MakeNewBug();
                }

                // Calls each object's move callback, which is MoveBug for the bugs.
                GlobalMembersObjects.MoveObjects();
            }
        }
        #endregion

        #region Draw

        /// <summary>
        /// Draws the main menu screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // TransitionAlpha fades the background in and out with the screen transition.
            Color color = Color.White * TransitionAlpha;

            // Background
            SpriteBatch sb = ScreenManager.SpriteBatch;
            sb.Begin();
            // The background is drawn first, the base class then draws the menu text, and the 3D
            // scene goes on top.
            sb.Draw(backgroundTexture, screenRect, color);
            sb.End();

            base.Draw(gameTime);

            DrawScene(gameTime);
        }

        private void MakeNewBug()
        {
            // The angle lies in [0, 2π), and it picks a point on a circle of radius 500 around the
            // origin.
            float angle = (float)(rand.NextDouble() * 2.0 * Math.PI);

            GlobalMembersObjects.gNewObjectDefinition.type = (int)SkeletonType.SKELETON_BUG;
            GlobalMembersObjects.gNewObjectDefinition.animNum = 0;
            // The spawn point is (500 sin a, 0, 500 cos a). With rot = a, MoveBug's first step
            // subtracts (sin a, cos a), so the bug starts out heading toward the origin. For
            // example, a = 0 spawns at Z = 500 and moves toward smaller Z.
            GlobalMembersObjects.gNewObjectDefinition.coord.X = (float)(Math.Sin(angle) * 500.0);
            GlobalMembersObjects.gNewObjectDefinition.coord.Z = (float)(Math.Cos(angle) * 500.0);
            GlobalMembersObjects.gNewObjectDefinition.coord.Y = 0f;
            GlobalMembersObjects.gNewObjectDefinition.flags = 0;
            GlobalMembersObjects.gNewObjectDefinition.slot = (short)(GlobalMembersObjects.SPRITE_SLOT + 10);
            GlobalMembersObjects.gNewObjectDefinition.rot = angle;
            GlobalMembersObjects.gNewObjectDefinition.scale = 0.2f;
            // Installs MoveBug as the object's per-frame move callback.
            GlobalMembersObjects.gNewObjectDefinition.moveCall = new MoveCallDelegate(MainMenuScreen.MoveBug);

            // Builds the object from the shared gNewObjectDefinition, so every field of it is
            // filled in above before this call.
            ObjNode newObj = GlobalMembersSkeletonObj.MakeNewSkeletonObject(ref GlobalMembersObjects.gNewObjectDefinition);
            newObj.Skeleton.AnimSpeed = 1.6f;
            // Health works as a lifetime: MoveBug subtracts gFramesPerSecondFrac from it each move
            // and deletes the bug once it drops below zero.
            newObj.Health = 4f;
            // A per-bug turn rate that MoveBug adds to Rot.Y, so each bug curves by its own
            // amount.
            newObj.SpecialF[0] = GlobalMembersRandom.RandomFloat() * 1.2f;
            // Later bugs follow 0.5 up to just under 2.5 timer units apart, because NextDouble
            // returns values in [0, 1).
            fBugTimer = 0.5f + (float)rand.NextDouble() * 2f;
        }

        internal static void MoveBug(ObjNode theNode)
        {
            // Every change below is scaled by this per-frame fraction, so speed and lifetime do
            // not depend on the frame rate.
            float fps = GlobalMembersMisc.gFramesPerSecondFrac;

            theNode.Health -= fps;
            // A node with STATUS_BIT_DONTDIE survives reaching zero health; any other node is
            // deleted, and it returns at once so a deleted node is not updated.
            if (theNode.Health < 0f && (theNode.StatusBits & StatusBits.STATUS_BIT_DONTDIE) <= 0)
            {
                GlobalMembersObjects.DeleteObject(theNode);
                return;
            }
            // The movement is applied to the shared gCoord between GetObjectInfo and UpdateObject,
            // so those calls must stay around it in this order.
            GlobalMembersObjects.GetObjectInfo(ref theNode);
            theNode.Rot.Y += theNode.SpecialF[0] * fps;
            float f = theNode.Rot.Y;
            // The bug moves 90 units per unit of fps against its heading. For example, with
            // heading 0 and fps 0.033 it moves about 3 units toward smaller Z.
            GlobalMembersObjects.gCoord.X -= (float)(Math.Sin(f) * (90f * fps));
            GlobalMembersObjects.gCoord.Z -= (float)(Math.Cos(f) * (90f * fps));
            GlobalMembersObjects.UpdateObject(ref theNode);
        }

        private void DrawScene(GameTime gameTime)
        {
            // SpriteBatch drawing leaves its own blend, depth and sampler states on the device, so
            // opaque blending, back-face culling and a depth buffer are restored here before the
            // 3D objects are drawn.
            ScreenManager.GraphicsDevice.BlendState = BlendState.Opaque;
            ScreenManager.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            ScreenManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            ScreenManager.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
            DrawObjects(ScreenManager.GraphicsDevice);
        }

        void DrawObjects(GraphicsDevice graphicsDevice)
        {
            Color color = Color.White * TransitionAlpha;

            // The matrices are also stored in the global fields so that CullTestAllObjects and
            // other drawing code use the same camera.
            Matrix viewMatrix = Matrix.CreateLookAt(viewDef.camera.from, viewDef.camera.to, viewDef.camera.up);
            Matrix projectionMatrix = Matrix.CreatePerspectiveFieldOfView(viewDef.camera.fov, ScreenManager.GraphicsDevice.Viewport.AspectRatio, viewDef.camera.hither, viewDef.camera.yon);
            GlobalMembersOGL_Support.gLocalToViewMatrix = viewMatrix;
            GlobalMembersOGL_Support.gViewToFrustumMatrix = projectionMatrix;
            GlobalMembersOGL_Support.gLocalToFrustumMatrix = viewMatrix * projectionMatrix;
            // Sets STATUS_BIT_ISCULLED on objects outside the view, and the loop below skips those
            // objects.
            GlobalMembersObjects2.CullTestAllObjects();

            // The object list is singly linked from gFirstNodePtr; an empty list draws nothing.
            ObjNode theNode = GlobalMembersObjects.gFirstNodePtr;
            if (theNode == null)
            {
                return;
            }

            do
            {
                StatusBits statusBits = theNode.StatusBits;
                if ((statusBits & (StatusBits.STATUS_BIT_HIDDEN | StatusBits.STATUS_BIT_ISCULLED)) == 0)
                {
                    // Transparency starts from the node's color-filter alpha; an alpha of 0 makes
                    // the node invisible.
                    GlobalMembersMetaObjects.gGlobalTransparency = theNode.ColorFilter.A / 255f;
                    bool isVisible = !(GlobalMembersMetaObjects.gGlobalTransparency <= 0f);
                    if (isVisible)
                    {
                        GlobalMembersMetaObjects.gGlobalColorFilter.R = theNode.ColorFilter.R;
                        GlobalMembersMetaObjects.gGlobalColorFilter.G = theNode.ColorFilter.G;
                        GlobalMembersMetaObjects.gGlobalColorFilter.B = theNode.ColorFilter.B;
                        // Auto-fade applies only when a fade start distance is set and the node
                        // carries STATUS_BIT_AUTOFADE.
                        if (GlobalMembersObjects.gAutoFadeStartDist != 0f && ((int)(statusBits & StatusBits.STATUS_BIT_AUTOFADE)) != 0)
                        {
                            float quickDistance = GlobalMembers3DMath.CalcQuickDistance(viewDef.camera.from.X, viewDef.camera.from.Z, theNode.Coord.X, theNode.Coord.Z);
                            if (quickDistance >= GlobalMembersObjects.gAutoFadeStartDist)
                            {
                                // The part of the distance beyond the start is scaled by the range
                                // fraction and taken off the transparency. For example, start 100,
                                // fraction 0.01 and distance 150 remove 0.5; at distance 200 or
                                // more an opaque node disappears.
                                quickDistance -= GlobalMembersObjects.gAutoFadeStartDist;
                                quickDistance *= GlobalMembersObjects.gAutoFadeRange_Frac;
                                if (quickDistance >= 0f)
                                {
                                    GlobalMembersMetaObjects.gGlobalTransparency -= quickDistance;
                                    if (GlobalMembersMetaObjects.gGlobalTransparency <= 0f)
                                    {
                                        isVisible = false;
                                    }
                                }
                            }
                        }
                    }
                    if (isVisible)
                    {
                        // Nodes with STATUS_BIT_KEEPBACKFACES are billboarded about the Y axis to
                        // face the camera. Every other node is scaled, rotated about X, then Y,
                        // then Z, and placed at Coord.
                        Matrix world = ((int)(theNode.StatusBits & StatusBits.STATUS_BIT_KEEPBACKFACES) != 0) ? Matrix.CreateConstrainedBillboard(theNode.Coord, viewDef.camera.from, Vector3.UnitY, viewDef.camera.to, null) : Matrix.CreateScale(theNode.Scale) * Matrix.CreateRotationX(theNode.Rot.X) * Matrix.CreateRotationY(theNode.Rot.Y) * Matrix.CreateRotationZ(theNode.Rot.Z) * Matrix.CreateWorld(theNode.Coord, -Vector3.UnitZ, Vector3.Up);
                        switch (theNode.Genre)
                        {
                            case Genre.GENRE_SKELETON:
                                // Fills the shared skinTransforms array for this node, so it must
                                // run before SetBoneTransforms reads that array.
                                GlobalMembersBones.UpdateSkinnedGeometry(ref theNode);
                                {
                                    // The model is chosen by the node's Type, which MakeNewBug
                                    // sets to SKELETON_BUG for the bugs.
                                    Model skinnedModel = GlobalMembersSkeletonObj.gSkeletonModels[theNode.Type];
                                    Matrix[] skinTransforms = GlobalMembersSkeletonJoints.skinTransforms;
                                    foreach (ModelMesh modelMesh in skinnedModel.Meshes)
                                    {
                                        foreach (Effect effect in modelMesh.Effects)
                                        {
                                            // The cast needs every effect in a skeleton model to
                                            // be a SkinnedEffect.
                                            SkinnedEffect skinnedEffect = (SkinnedEffect)effect;
                                            // The skinned models fade with the screen transition,
                                            // and their lighting is reset on every draw.
                                            skinnedEffect.Alpha = this.TransitionAlpha;
                                            skinnedEffect.World = world;
                                            skinnedEffect.SetBoneTransforms(skinTransforms);
                                            skinnedEffect.View = viewMatrix;
                                            skinnedEffect.Projection = projectionMatrix;
                                            skinnedEffect.EnableDefaultLighting();
                                            skinnedEffect.AmbientLightColor = new Vector3(0.1f, 0.1f, 0.1f);
                                            skinnedEffect.SpecularColor = Vector3.Zero;
                                        }
                                        modelMesh.Draw();
                                    }
                                }
                                break;
                            case Genre.GENRE_SPRITE:
                                if (theNode.SpriteMO == null)
                                {
                                    break;
                                }
                                // A sprite is drawn through SpriteBatch in 2D, so the device state
                                // is saved before and restored after, keeping the 3D state for the
                                // nodes that follow.
                                GlobalMembersOGL_Support.OGL_PushState(graphicsDevice);
                                theNode.SpriteMO.coord = theNode.Coord;
                                theNode.SpriteMO.scaleX = theNode.Scale.X;
                                theNode.SpriteMO.scaleY = theNode.Scale.Y;
                                theNode.SpriteMO.rot = theNode.Rot.Z;
                                this.ScreenManager.SpriteBatch.Begin();
                                // Coord X and Y are used directly as screen position, with the
                                // texture centered on it and Scale.X as a uniform scale.
                                Vector2 position = new Vector2(theNode.Coord.X, theNode.Coord.Y);
                                Vector2 origin = new Vector2((float)(theNode.SpriteMO.material.Width / 2), (float)(theNode.SpriteMO.material.Height / 2));
                                Rectangle source = new Rectangle(0, 0, theNode.SpriteMO.material.Width, theNode.SpriteMO.material.Height);
                                this.ScreenManager.SpriteBatch.Draw(theNode.SpriteMO.material, position, source, color, theNode.Rot.Z, origin, theNode.Scale.X, SpriteEffects.None, 0f);
                                this.ScreenManager.SpriteBatch.End();
                                GlobalMembersOGL_Support.OGL_PopState(graphicsDevice);
                                break;
                            case Genre.GENRE_CUSTOM:
                                // Custom and meta-object nodes draw themselves through their
                                // delegate, which gets the same world, view and projection
                                // matrices.
                                theNode.CustomDrawFunction(theNode, world, viewMatrix, projectionMatrix);
                                break;
                            case Genre.GENRE_METAOBJECT:
                                theNode.CustomDrawFunction(theNode, world, viewMatrix, projectionMatrix);
                                break;
                            case Genre.GENRE_NORMAL:
                            default:
                                // Nodes with no specific genre are drawn by WorldObject.DoDraw
                                // with the camera position and target.
                                WorldObject.DoDraw(theNode, viewMatrix, projectionMatrix, viewDef.camera.from, viewDef.camera.to);
                                break;
                        }
                    }
                }
                // Hidden, culled and fully faded nodes still reach this line, so the walk covers
                // the whole list.
                theNode = theNode.NextNode;
            }
            while (theNode != null);
        }

        #endregion

        private void leaderboardsMenuEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            // Leaderboards open only while the entry is enabled; otherwise just the abort sound
            // plays.
            if (leaderboardsMenuEntry.Enabled == true)
            {
                GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUNDFX_GUIPRESS,
                     -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1f), 1f, false, true);
                ScreenManager.AddScreen(new LeaderboardsScreen(), e.PlayerIndex);
            }
            else
                GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUNDFX_GUIABORT,
                     -0.5f, 1f, 1f, false, true);
        }
    }
}
