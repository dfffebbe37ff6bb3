/*
 * Runs the options menu: a background image, three menu entries (Settings, Help, About), a rocking
 * logo sprite, and bugs that spawn on a timer and crawl across a 3D ground plane seen from above.
 * The constructor builds the entries and the camera in viewDef. LoadContent loads assets and
 * creates the logo through the shared gNewObjectDefinition. Update spawns bugs and moves the
 * objects in the global object list, and Draw walks that same list to render them. Back, gamepad
 * Back or a click released on the back-arrow area returns to the main menu, and Escape exits the
 * game.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using quarato.Zenrerix;
using quarato.XNA.ScreenManager;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace quarato.CroMagRally.Screens
{
    /// <summary>
    /// The options screen is brought up over the top of the main menu
    /// screen, and gives the user a chance to configure the game
    /// in various hopefully useful ways.
    /// </summary>
    public class OptionsScreen : MenuScreen
    {
        /// <summary>
        /// Stretched over screenRect each frame behind everything else.
        /// </summary>
        private Texture2D backgroundTexture;

        /// <summary>
        /// Covers the whole viewport. It is set in LoadContent because the viewport is not
        /// reachable from the constructor.
        /// </summary>
        private Rectangle screenRect;

        /// <summary>
        /// Camera and light settings for the 3D scene. The constructor fills them in, and
        /// DrawObjects builds the view and projection matrices from them every frame.
        /// </summary>
        private OGLSetupInputType viewDef = new OGLSetupInputType();
        /// <summary>
        /// Source of the bug spawn delays and the spawn angles.
        /// </summary>
        Random rand = new Random();
        /// <summary>
        /// A 64x64 hit box centred horizontally, with its centre 75 px above the bottom edge. For
        /// an 800x480 viewport it is (368, 373, 64, 64).
        /// </summary>
        private Rectangle backArrowRect;

        // Timer that controls bug spawning
        float fBugTimer;

        // Mouse button tracker. We track mouse button going up
        // and down this way
        private bool mouseDown;

        /// <summary>
        /// Constructor.
        /// </summary>
        public OptionsScreen()
        {
            // Both transitions take half a second, and TransitionAlpha fades the background, menu
            // and bugs over that time.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            menuEntryPadding = 12;

            // All three entries share the same font, colours and 0.75 value, so only the text and
            // the Selected handler differ between them.
            MenuEntry settingsMenuEntry = new MenuEntry(Strings.settings,
                                                        MenuEntry.FontType.FONT_GROOVY_BIG,
                                                        Color.White,
                                                        new Color(165, 138, 132), 0.75f);
            MenuEntry helpMenuEntry = new MenuEntry(Strings.help_upper,
                                                        MenuEntry.FontType.FONT_GROOVY_BIG,
                                                        Color.White,
                                                        new Color(165, 138, 132), 0.75f);
            MenuEntry aboutMenuEntry = new MenuEntry(Strings.about_upper,
                                                        MenuEntry.FontType.FONT_GROOVY_BIG,
                                                        Color.White,
                                                        new Color(165, 138, 132), 0.75f);
            
            // Hook up menu event handlers.
            settingsMenuEntry.Selected += SettingsMenuEntrySelected;
            helpMenuEntry.Selected += HelpMenuEntrySelected;
            aboutMenuEntry.Selected += AboutMenuEntrySelected;
            // Add entries to the menu.
            MenuEntries.Add(settingsMenuEntry);
            // Entries are added in the order Settings, Help, About, and that is their index order
            // in MenuEntries.
            MenuEntries.Add(helpMenuEntry);
            MenuEntries.Add(aboutMenuEntry);
            // How often do bugs spawn
            fBugTimer = 4.0f + (float)rand.NextDouble() * 4.0f;

            // OGL_NewViewDef resets viewDef to its defaults before the lines below override parts
            // of it. camera.up is not set here, so its default value is what CreateLookAt uses.
            GlobalMembersOGL_Support.OGL_NewViewDef(viewDef);
            // The camera sits 330 units above the origin and 10 units along Z, looking at the
            // origin. The view is almost straight down onto the Y = 0 plane where bugs walk.
            viewDef.camera.from = new Vector3(0, 330, 10);
            viewDef.camera.to = Vector3.Zero;
            // A field of view of 1.1 radians (about 63°), a near plane at 21 and a far plane at
            // 1000 feed CreatePerspectiveFieldOfView.
            viewDef.camera.fov = 1.1f;
            viewDef.camera.hither = 21.0f;
            viewDef.camera.yon = 1000;
            viewDef.lights.ambientColor = new Color(0.2f, 0.2f, 0.2f);

        }

        public override void LoadContent()
        {
            base.LoadContent();

            // Both the content manager and the viewport come from ScreenManager, so they exist
            // only once the screen has been added.
            ContentManager content = ScreenManager.Game.Content;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            // The same background asset as the main menu.
            backgroundTexture = content.Load<Texture2D>("Screens\\MainMenu_BG");
            
            screenRect = new Rectangle(0, 0, ScreenManager.GraphicsDevice.Viewport.Width, ScreenManager.GraphicsDevice.Viewport.Height);
            // Back arrow button rectangle
            backArrowRect = new Rectangle(viewport.Width / 2 - 32, viewport.Height - 75 - 32, 64, 64);

            // Each menu entry loads its own font resources from the shared content manager.
            foreach (MenuEntry m in MenuEntries)
            {
                m.LoadContent(content);
            }

            // DrawObjects looks up gSkeletonModels[theNodePtr.Type] for every bug, so the bug
            // skeleton is loaded here before Update can spawn one.
            GlobalMembersSkeletonObj.LoadASkeleton(content, SkeletonType.SKELETON_BUG);

            // gNewObjectDefinition is a shared global whose fields persist between uses, so every
            // field the logo needs is set here. MakeNewBug writes over most of them and leaves
            // group at GROUP_BASIC.
            GlobalMembersObjects.gNewObjectDefinition.group = GlobalMembersObjects.GROUP_BASIC;
            GlobalMembersObjects.gNewObjectDefinition.type = (int)MetaObjectType.OBJECT_Logo;
            // The logo coordinates are screen pixels, not world units: sprite nodes are drawn with
            // SpriteBatch at Coord.X, Coord.Y. This puts the logo centred horizontally, 90 px from
            // the top.
            GlobalMembersObjects.gNewObjectDefinition.coord = new Vector3(viewport.Width / 2f, 90, 0);
            GlobalMembersObjects.gNewObjectDefinition.flags = 0;
            GlobalMembersObjects.gNewObjectDefinition.slot = GlobalMembersObjects.SPRITE_SLOT;
            // MoveMenuLogo runs as this object's move callback and rocks the logo about Z.
            GlobalMembersObjects.gNewObjectDefinition.moveCall = MoveMenuLogo;
            GlobalMembersObjects.gNewObjectDefinition.rot = 0;
            GlobalMembersObjects.gNewObjectDefinition.scale = 150;

            // The shared definition is passed by reference, so the values written above are what
            // the sprite is built from.
            GlobalMembersSprites.MakeSpriteObject(ref GlobalMembersObjects.gNewObjectDefinition);
        }

        public override void UnloadContent()
        {
            base.UnloadContent();

            // Removes every object in the global list, including the logo and all bugs, so none of
            // them carry over into the next screen.
            GlobalMembersObjects.DeleteAllObjects();
        }

        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            // The base class handles entry navigation and raises the Selected events hooked up in
            // the constructor.
            base.HandleInput(input, gameTime);

            PlayerIndex player;
            // The keyboard Back key counts only on a new press. The gamepad check reads the
            // current state of pad 0 only.
            if (input.IsNewKeyPress(Keys.Back, null, out player) == true
                || (input.CurrentGamePadStates[0].Buttons.Back == ButtonState.Pressed))
            {
                GoToMainMenu();
            }

            // Use this to quit the app on the PC
            if (input.CurrentKeyboardStates[0].IsKeyDown(Keys.Escape) == true)
            {
                // Escape is checked while held, not as a new press.
                ScreenManager.Game.Exit();
            }

            // A click is tracked in two stages: pressing sets mouseDown, and the first update that
            // sees the button released acts on it.
            if (input.MouseState.LeftButton == ButtonState.Pressed)
            {
                mouseDown = true;
            }

            if (mouseDown && input.MouseState.LeftButton == ButtonState.Released)
            {
                mouseDown = false;
                // Only the release position is tested. A press outside the arrow area that is
                // released inside it still returns to the main menu.
                Point mousePosition = new Point(input.MouseState.X, input.MouseState.Y);
                if (backArrowRect.Contains(mousePosition))
                {
                    GoToMainMenu();
                }
            }
        }

        private void GoToMainMenu()
        {
            // The same confirm sound as the menu handlers, but with fixed arguments instead of a
            // random third one.
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SFX_UIForward, 0, 1.1f, 1.0f, false, true);
            // Hands control to a new MainMenuScreen through LoadingScreen.Load.
            LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new MainMenuScreen(false));
        }

        #region OGL Junk


        /// <summary>
        /// The rocking phase for MoveBackArrow. Being static, it is shared by every OptionsScreen
        /// instance and keeps its value between visits.
        /// </summary>
        static float wobble = 0.0f;

        #endregion

        #region Handle Input

        /// <summary>
        /// Event handler for when the Settings menu entry is selected.
        /// </summary>
        void SettingsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Each handler plays the same sound with a third argument drawn at random from 0.66 to
            // 1.0, so repeated selections do not sound identical.
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SFX_UIForward, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
            // Settings is added on top of this screen, which stays on the screen stack underneath
            // it.
            ScreenManager.AddScreen(new SettingsScreen(), e.PlayerIndex);
        }

        /// <summary>
        /// Event handler for when the Help menu entry is selected.
        /// </summary>
        void HelpMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SFX_UIForward, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
            ScreenManager.AddScreen(new HelpScreen(), e.PlayerIndex);
        }

        /// <summary>
        /// Event handler for when the About menu entry is selected.
        /// </summary>
        void AboutMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SFX_UIForward, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
            // Unlike Settings and Help, About clears every object (logo and bugs) before the
            // credits screen is added.
            GlobalMembersObjects.DeleteAllObjects();
            ScreenManager.AddScreen(new CreditsScreen(), e.PlayerIndex);
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Updates the options screen: while it is active, spawns bugs
        /// and moves all objects.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The base update runs first so that transitions keep advancing even when the rest is
            // skipped.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // While IsActive is false, for example while Settings or Help covers this screen,
            // there is no spawning and no movement, so bugs stay where they are.
            if(IsActive == false)
            {
                return;
            }

            // Called before MoveObjects on every active update, ahead of the move callbacks that
            // read gFramesPerSecondFrac.
            GlobalMembersMisc.CalcFramesPerSecond(gameTime);
            GlobalMembersAudio.DoSoundMaintenance();

            // The timer drops by a fixed 1/30 per update, not by elapsed time. At 30 updates per
            // second, the first 4–8 unit delay lasts 4–8 seconds; at 60 updates per second it
            // lasts half as long.
            fBugTimer -= 1.0f / 30.0f;

            if(fBugTimer <= 0)
            {
                // MakeNewBug resets fBugTimer to 0.5–2.5, so at most one bug spawns per update.
                MakeNewBug();
            }

            // Advances the objects in the global list, including the logo and bugs whose moveCall
            // functions were set when they were created.
            GlobalMembersObjects.MoveObjects();
        }

        /// <summary>
        /// Draws the options screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // White scaled by TransitionAlpha, so the background fades in step with the screen
            // transition.
            Color color = Color.White * TransitionAlpha;

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin();

            spriteBatch.Draw(backgroundTexture, screenRect, color);

            // The order is background, then menu entries from base.Draw, then the 3D scene and
            // logo, so bugs and the logo appear over the menu text.
            spriteBatch.End();

            base.Draw(gameTime);

            DrawScene(gameTime);

        }

        #endregion

        /// <summary>
        /// The Z rotation is sin(SpecialF[0]) × 0.05, a rocking of about ±2.9°. The phase grows by
        /// 10 × gFramesPerSecondFrac per call.
        /// </summary>
        internal static void MoveMenuLogo(ObjNode theNode)
        {
            theNode.Rot.Z = (float)Math.Sin(theNode.SpecialF[0]) * 0.05f;
            theNode.SpecialF[0] += GlobalMembersMisc.gFramesPerSecondFrac * 10;

            // Rebuilds the node's transform after its rotation has changed.
            GlobalMembersObjects.UpdateObjectTransforms(ref theNode);
        }

        /// <summary>
        /// The same ±0.05 radian rocking as the logo, but the phase advances by 3π ×
        /// gFramesPerSecondFrac, using the static wobble.
        /// </summary>
        internal static void MoveBackArrow(ObjNode theNode)
        {
            theNode.Rot.Z = (float)Math.Sin(wobble) * 0.05f;
            wobble += GlobalMembersMisc.gFramesPerSecondFrac * MathHelper.Pi * 2 * 1.5f;
        }

        #region Bugs

        /// <summary>
        /// Each bug starts on a circle of radius 400 around the origin at a random angle. For
        /// example, ang = 0 gives (0, 0, 400).
        /// </summary>
        void MakeNewBug()
        {
            float ang = (float)rand.NextDouble() * MathHelper.Pi * 2.0f;
            GlobalMembersObjects.gNewObjectDefinition.type = (int)SkeletonType.SKELETON_BUG;
            GlobalMembersObjects.gNewObjectDefinition.animNum = 0;

            GlobalMembersObjects.gNewObjectDefinition.coord.X = (float)Math.Sin(ang) * 400;
            GlobalMembersObjects.gNewObjectDefinition.coord.Z = (float)Math.Cos(ang) * 400;
            GlobalMembersObjects.gNewObjectDefinition.coord.Y = 0;
            GlobalMembersObjects.gNewObjectDefinition.flags = 0;
            GlobalMembersObjects.gNewObjectDefinition.slot = (short)(GlobalMembersObjects.SPRITE_SLOT + 10);
            // rot is set to the spawn angle. MoveBug steps along (−sin, −cos) of Rot.Y, so a bug
            // whose Rot.Y starts at ang heads back toward the origin: from (0, 0, 400) it moves
            // along −Z.
            GlobalMembersObjects.gNewObjectDefinition.rot = ang;
            GlobalMembersObjects.gNewObjectDefinition.scale = 0.2f;
            GlobalMembersObjects.gNewObjectDefinition.moveCall = MoveBug;

            // The definition is passed by reference, and the node returned is adjusted directly
            // below.
            ObjNode newObj = GlobalMembersSkeletonObj.MakeNewSkeletonObject(ref GlobalMembersObjects.gNewObjectDefinition);
            // Health acts as a lifetime, and SpecialF[0] is the bug's turn rate added to Rot.Y
            // each frame in MoveBug.
            newObj.Skeleton.AnimSpeed = 1.6f;
            newObj.Health = 2.0f;
            newObj.SpecialF[0] = GlobalMembersRandom.RandomFloat2() * 0.5f;
            // The next bug arrives 0.5–2.5 timer units later, much sooner than the 4–8 units
            // before the first bug.
            fBugTimer = 0.5f + (float)rand.NextDouble() * 2f;
        }

        internal static void MoveBug(ObjNode theNode)
        {
            float speed, r;

            float fps = GlobalMembersMisc.gFramesPerSecondFrac;

            // Health falls by gFramesPerSecondFrac each call, so a bug with 2.0 health runs out
            // after frame fractions totalling 2.
            theNode.Health -= fps;
            // A bug is deleted here only when its Health is below zero and it is out of view
            // (culled when last drawn). Until both hold, it keeps moving.
            if((theNode.Health < 0) && (theNode.StatusBits & StatusBits.STATUS_BIT_ISCULLED) != 0)
            {
                GlobalMembersObjects.DeleteObject(theNode);
                return;
            }

            // The move is done in the shared gCoord between GetObjectInfo and UpdateObject, so
            // those two calls must bracket the position changes.
            GlobalMembersObjects.GetObjectInfo(ref theNode);

            // A constant turn rate makes each bug walk along an arc rather than a straight line.
            theNode.Rot.Y += theNode.SpecialF[0] * fps;

            r = theNode.Rot.Y;
            speed = 90;

            // Speed is 90 units per unit of frame fraction. With a fraction of 1/30, a bug moves 3
            // units per frame.
            GlobalMembersObjects.gCoord.X -= (float)Math.Sin(r) * (speed * fps);
            GlobalMembersObjects.gCoord.Z -= (float)Math.Cos(r) * (speed * fps);

            GlobalMembersObjects.UpdateObject(ref theNode);
        }
        #endregion
        #region OGL

        #region Draw Scene

        /// <summary>
        /// SpriteBatch.End in Draw leaves SpriteBatch's own blend, depth, rasterizer and sampler
        /// states on the device. These are reset to opaque, depth-tested, counter-clockwise culling
        /// and linear wrap before the 3D objects are drawn.
        /// </summary>
        private void DrawScene(GameTime gameTime)
        {
            ScreenManager.GraphicsDevice.BlendState = BlendState.Opaque;
            ScreenManager.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

            ScreenManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            ScreenManager.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

            DrawObjects(ScreenManager.GraphicsDevice);
        }

        private void DrawObjects(GraphicsDevice graphicsDevice)
        {
            // Matrices
            Color color = Color.White * TransitionAlpha;

            // The view matrix uses camera.up from the defaults set by OGL_NewViewDef.
            Matrix localToView = Matrix.CreateLookAt(viewDef.camera.from, viewDef.camera.to, viewDef.camera.up);

            // The aspect ratio is read from the viewport each frame, so a resized viewport changes
            // the projection.
            Matrix viewToFrustum = Matrix.CreatePerspectiveFieldOfView(viewDef.camera.fov, ScreenManager.GraphicsDevice.Viewport.AspectRatio, viewDef.camera.hither, viewDef.camera.yon);

            // Set to Globals so that CullTestAllObjects() can access them
            GlobalMembersOGL_Support.gLocalToViewMatrix = localToView;
            GlobalMembersOGL_Support.gViewToFrustumMatrix = viewToFrustum;

            // XNA uses row vectors, so local-to-view comes first and view-to-frustum second in the
            // combined matrix.
            GlobalMembersOGL_Support.gLocalToFrustumMatrix = localToView * viewToFrustum;

            // Culling has to run before the loop, because it sets the STATUS_BIT_ISCULLED bits
            // that the loop skips on and that MoveBug checks before deleting a bug.
            GlobalMembersObjects2.CullTestAllObjects();

            // Loop through all objects and draw them

            for(ObjNode theNodePtr = GlobalMembersObjects.gFirstNodePtr; theNodePtr != null; theNodePtr = theNodePtr.NextNode)
            {
                StatusBits statusBits = theNodePtr.StatusBits;
                // Hidden and culled nodes stay in the list but are not drawn.
                const StatusBits UNNEEDED = StatusBits.STATUS_BIT_HIDDEN | StatusBits.STATUS_BIT_ISCULLED;

                if((statusBits & UNNEEDED) == 0)
                {
                    // The filter's alpha byte becomes 0–1. A node with alpha 0 is skipped
                    // entirely.
                    GlobalMembersMetaObjects.gGlobalTransparency = theNodePtr.ColorFilter.A / 255f;

                    if(GlobalMembersMetaObjects.gGlobalTransparency > 0.0f)
                    {
                        GlobalMembersMetaObjects.gGlobalColorFilter.R = theNodePtr.ColorFilter.R;
                        GlobalMembersMetaObjects.gGlobalColorFilter.G = theNodePtr.ColorFilter.G;
                        GlobalMembersMetaObjects.gGlobalColorFilter.B = theNodePtr.ColorFilter.B;

                        // Auto-fade applies only when a start distance is set and the node has
                        // STATUS_BIT_AUTOFADE. For example, with a start of 500, a range fraction
                        // of 0.01 and an XZ distance of 600, (600 − 500) × 0.01 = 1 is subtracted,
                        // which leaves no transparency, so the node is skipped.
                        if(GlobalMembersObjects.gAutoFadeStartDist != 0 && ((statusBits & StatusBits.STATUS_BIT_AUTOFADE) != 0))
                        {
                            float dist = GlobalMembers3DMath.CalcQuickDistance(viewDef.camera.from.X, viewDef.camera.from.Z, theNodePtr.Coord.X, theNodePtr.Coord.Z);

                            if(dist >= GlobalMembersObjects.gAutoFadeStartDist)
                            {
                                dist -= GlobalMembersObjects.gAutoFadeStartDist;
                                dist *= GlobalMembersObjects.gAutoFadeRange_Frac;

                                if(dist < 0)
                                {
                                    continue;
                                }

                                GlobalMembersMetaObjects.gGlobalTransparency -= dist;

                                if(GlobalMembersMetaObjects.gGlobalTransparency <= 0.0f)
                                {
                                    continue;
                                }
                            }
                        }

                        // Without STATUS_BIT_KEEPBACKFACES the world matrix applies scale, then X, Y
                        // and Z rotation, then translation. CreateWorld with forward -UnitZ and up
                        // Vector3.Up adds no rotation, so it only moves the object to Coord. With
                        // the bit set, the object is a billboard turning about Y toward the
                        // camera, and Scale and Rot are not applied.
                        Matrix world = ((statusBits & StatusBits.STATUS_BIT_KEEPBACKFACES) == 0)
                            ? (Matrix.CreateScale(theNodePtr.Scale) * Matrix.CreateRotationX(theNodePtr.Rot.X)
                                    * Matrix.CreateRotationY(theNodePtr.Rot.Y) * Matrix.CreateRotationZ(theNodePtr.Rot.Z) * Matrix.CreateWorld(theNodePtr.Coord, -Vector3.UnitZ, Vector3.Up))
                            : Matrix.CreateConstrainedBillboard(theNodePtr.Coord, viewDef.camera.from, Vector3.UnitY, viewDef.camera.to, null);

                        // The node's Genre decides which draw path it takes.
                        switch(theNodePtr.Genre)
                        {
                        case Genre.GENRE_SKELETON:
                            // This call fills the shared skinTransforms array read just below, so
                            // it must run for each skeleton node before its meshes are drawn.
                            GlobalMembersBones.UpdateSkinnedGeometry(ref theNodePtr);

                            Model model = GlobalMembersSkeletonObj.gSkeletonModels[theNodePtr.Type];

                            Matrix[] skinTransforms = GlobalMembersSkeletonJoints.skinTransforms;

                            // Render the skinned mesh.
                            foreach(ModelMesh mesh in model.Meshes)
                            {
                                foreach(Effect effect in mesh.Effects)
                                {
                                    // The cast throws if any effect on the bug model is not a
                                    // SkinnedEffect.
                                    SkinnedEffect skinnedEffect = (SkinnedEffect)effect;

                                    // Alpha follows the screen transition, so bugs fade in and out
                                    // with the menu.
                                    skinnedEffect.Alpha = TransitionAlpha;
                                    skinnedEffect.World = world;
                                    skinnedEffect.SetBoneTransforms(skinTransforms);
                                    skinnedEffect.View = localToView;
                                    skinnedEffect.Projection = viewToFrustum;
                                    skinnedEffect.EnableDefaultLighting();
                                    skinnedEffect.SpecularColor = Vector3.Zero;
                                }

                                mesh.Draw();
                            }

                            break;
                        case Genre.GENRE_SPRITE:
                            // Do stuff if sprite
                            if(theNodePtr.SpriteMO != null)
                            {
                                // The push and pop around this SpriteBatch pass keep its state
                                // changes from reaching the 3D nodes drawn after it.
                                GlobalMembersOGL_Support.OGL_PushState(graphicsDevice);

                                theNodePtr.SpriteMO.coord = theNodePtr.Coord;

                                // Apply it's new values to the model
                                theNodePtr.SpriteMO.scaleX = theNodePtr.Scale.X;

                                // Apply it's new values to the model
                                theNodePtr.SpriteMO.scaleY = theNodePtr.Scale.Y;

                                // alter rotation
                                theNodePtr.SpriteMO.rot = theNodePtr.Rot.Z;

                                ScreenManager.SpriteBatch.Begin();
                                // The sprite is drawn at the node's Coord.X and Coord.Y in screen
                                // pixels, rotated by Rot.Z about the texture centre, at scale 1.0.
                                Vector2 position = new Vector2(theNodePtr.Coord.X, theNodePtr.Coord.Y);
                                Vector2 origin = new Vector2(theNodePtr.SpriteMO.material.Width / 2, theNodePtr.SpriteMO.material.Height / 2);
                                Rectangle source = new Rectangle(0, 0, theNodePtr.SpriteMO.material.Width, theNodePtr.SpriteMO.material.Height);
                                ScreenManager.SpriteBatch.Draw(theNodePtr.SpriteMO.material, position, source, color, theNodePtr.Rot.Z, origin, 1.0f, SpriteEffects.None, 0.0f);

                                ScreenManager.SpriteBatch.End();

                                GlobalMembersOGL_Support.OGL_PopState(graphicsDevice);
                            }

                            break;
                        case Genre.GENRE_METAOBJECT:
                            // Meta-objects and custom nodes draw themselves through their
                            // CustomDrawFunction, which receives the world, view and projection
                            // matrices.
                            theNodePtr.CustomDrawFunction(theNodePtr, world, localToView, viewToFrustum);
                            break;
                        case Genre.GENRE_CUSTOM:
                            theNodePtr.CustomDrawFunction(theNodePtr, world, localToView, viewToFrustum);
                            break;
                        default:
                            // Any other genre goes to WorldObject.DoDraw with the view, projection
                            // and camera positions, but not the world matrix built above.
                            WorldObject.DoDraw(theNodePtr, localToView, viewToFrustum, viewDef.camera.from, viewDef.camera.to);
                            break;
                        }

                    }
                }
            }
        }

        #endregion
        #endregion
    }
}
