/*
 * Shows a mode menu with two entries, single-player race and gather, over a background image, an
 * animated logo sprite and small bug skeletons that spawn on a timer and crawl across a 3D scene.
 * LoadContent loads textures, loads the bug skeleton and creates the logo by filling the shared
 * global template gNewObjectDefinition. Each active Update spawns bugs when fBugTimer runs out and
 * calls MoveObjects, which runs each node's move callback. Draw paints the background, then the
 * menu, then walks the global object list in DrawObjects with a fixed camera. Picking an entry
 * writes settings and switches the game's heartbeat mode; UnloadContent clears the shared object
 * list.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using quarato.XNA;
using quarato.XNA.ScreenManager;
using quarato.Zenrerix;

namespace quarato.CroMagRally.Screens
{
    public class SelectModeScreen : MenuScreen
    {
        Texture2D backgroundTexture;
        Texture2D padlockTexture;
        Rectangle screenRect;
		Rectangle backArrowRect;
        /// <summary>
        /// Empty means the padlock position has not been worked out yet; Draw fills it in once the
        /// second menu entry has a real position.
        /// </summary>
        Rectangle padlockRect = Rectangle.Empty;

        Random rand = new Random();

		/// <summary>
		/// Camera and lights for the scene; DrawObjects builds its view and projection matrices
		/// from these values and measures autofade distance from camera.from.
		/// </summary>
		OGLSetupInputType viewDef = new OGLSetupInputType();

		/// <summary>
		/// Seconds until the next bug spawns. It drops by a fixed 1/30 on every active Update, not
		/// by elapsed time, so the spawn rate follows the update rate.
		/// </summary>
		float fBugTimer = 0;
		bool mouseDown;
		/// <summary>
		/// Static, so every instance of this screen and every node using MoveBackArrow shares the
		/// same phase.
		/// </summary>
		static float wobble = 0;

        /// <summary>
        /// MinValue makes the first trial check in Update run at once.
        /// </summary>
        DateTime nextCheck = DateTime.MinValue;

        public SelectModeScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            this.menuEntryPadding = 25;

            // Order matters: Draw treats MenuEntries[1] as the gather entry when it places the
            // padlock.
            MenuEntry playerRaceMenuEntry = new MenuEntry(Strings.player_race, MenuEntry.FontType.Medium, Color.White, new Color(165, 138, 132));
            MenuEntry gatherMenuEntry = new MenuEntry(Strings.gather, MenuEntry.FontType.Medium, Color.White, new Color(165, 138, 132));
            playerRaceMenuEntry.Selected += SinglePlayerRaceMenuEntrySelected;
            gatherMenuEntry.Selected += GatherMenuEntrySelected;

            this.MenuEntries.Add(playerRaceMenuEntry);
            this.MenuEntries.Add(gatherMenuEntry);

			// First bug appears after 4 to 8 seconds, because NextDouble returns a value in [0,
			// 1).
			fBugTimer = 4.0f + ((float)rand.NextDouble() * 4f);

			GlobalMembersOGL_Support.OGL_NewViewDef(viewDef);
			// The camera sits 330 units up and looks almost straight down at the origin, so bugs
			// crawling on the Y = 0 plane are seen from above.
			viewDef.camera.from = new Vector3(0, 330, 10);
			viewDef.camera.to = Vector3.Zero;
			viewDef.camera.fov = 1.1f;
			viewDef.camera.hither = 21.0f;
			viewDef.camera.yon = 1000;
			viewDef.lights.ambientColor = new Color(.2f, .2f, .2f);
        }

        public override void LoadContent()
        {
            base.LoadContent();

            ContentManager content = this.ScreenManager.Game.Content;
            Viewport viewport = this.ScreenManager.GraphicsDevice.Viewport;

            backgroundTexture = content.Load<Texture2D>(@"Screens\MainMenu_BG");
            padlockTexture = content.Load<Texture2D>(@"Screens\TrackSelect\Padlock");

            // The background is stretched over the whole viewport.
            screenRect = new Rectangle(0, 0, ScreenManager.GraphicsDevice.Viewport.Width, ScreenManager.GraphicsDevice.Viewport.Height);
            // A 64x64 square centred on x and on a point 75 px above the bottom. With a 1280x720
            // viewport it spans x 608..672 and y 613..677. HandleInput returns to the main menu
            // when a click ends inside it.
            backArrowRect = new Rectangle((viewport.Width / 2) - 32, viewport.Height - 75 - 32, 64, 64); 

            foreach (MenuEntry entry in this.MenuEntries)
                entry.LoadContent(content);

			// The bug skeleton must be loaded before MakeNewBug creates SKELETON_BUG objects.
			GlobalMembersSkeletonObj.LoadASkeleton(content, SkeletonType.SKELETON_BUG);

			// gNewObjectDefinition is a single global template that MakeNewBug also writes, so
			// each field the logo needs is set here before MakeSpriteObject reads it.
			GlobalMembersObjects.gNewObjectDefinition.group = GlobalMembersObjects.GROUP_BASIC;
			GlobalMembersObjects.gNewObjectDefinition.type = (int)MetaObjectType.OBJECT_Logo; 
			// DrawObjects draws sprite nodes with SpriteBatch at Coord.X and Coord.Y, so these are
			// screen pixels: centred horizontally, 90 px from the top.
			GlobalMembersObjects.gNewObjectDefinition.coord.X = viewport.Width / 2f;
			GlobalMembersObjects.gNewObjectDefinition.coord.Y = 90;
			GlobalMembersObjects.gNewObjectDefinition.coord.Z = 0;
			GlobalMembersObjects.gNewObjectDefinition.flags = StatusBits.NONE;
			GlobalMembersObjects.gNewObjectDefinition.slot = GlobalMembersObjects.SPRITE_SLOT;
			GlobalMembersObjects.gNewObjectDefinition.moveCall = MoveMenuLogo;
			GlobalMembersObjects.gNewObjectDefinition.rot = 0;
			GlobalMembersObjects.gNewObjectDefinition.scale = 150;
			GlobalMembersSprites.MakeSpriteObject(ref GlobalMembersObjects.gNewObjectDefinition);
        }

		public override void UnloadContent()
		{
			base.UnloadContent();
			// The object list is global, so the logo and any remaining bugs are removed here.
			GlobalMembersObjects.DeleteAllObjects();
		}

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            base.HandleInput(input, gameTime);

            PlayerIndex playerIndex2;
            // Return early so that a cancel does not also run the Escape and mouse checks in the
            // same frame.
            if (input.IsMenuCancel(ControllingPlayer, out playerIndex2))
            {
                GoToMainMenu();
                return;
            }

			if (input.CurrentKeyboardStates[0].IsKeyDown(Keys.Escape))
				ScreenManager.Game.Exit();

            // A click counts on release. mouseDown is set while the button is held, and the
            // back-arrow test runs on the first frame the button is up, using the position at
            // release.
            if (input.MouseState.LeftButton == ButtonState.Pressed)
                mouseDown = true;
            if (mouseDown && input.MouseState.LeftButton == ButtonState.Released)
            {
                mouseDown = false;
                Point mousePoint = new Point(input.MouseState.X, input.MouseState.Y);
                if (backArrowRect.Contains(mousePoint))
                    GoToMainMenu();
            }
        }

        void GoToMainMenu()
        {
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.CROW_ALERT1, 0.0f, 1.1f, 1.0f, false, true);
            CroMagGame game = (CroMagGame)this.ScreenManager.Game;
            // Leaving is done by switching the game's heartbeat mode, not by closing this screen
            // directly.
            game.SetHeartBeatMode(CroMagGame.HeartBeatMode.MainMenu, false);
        }

		void SinglePlayerRaceMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
			// The third argument is chosen at random from [.66, 1.0] on each selection.
			GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.CROW_ALERT1, -.5f, GlobalMembersRandom.RandomRange_Float(.66f, 1.0f), 1, false, true);
			CroMagGame game = (CroMagGame)this.ScreenManager.Game;
            game.Settings.gameMode = GameMode.GAME_MODE_SINGLE;
			// The settings mode and both globals are all set, so track selection starts from a
			// local single-player state.
			GlobalMembersMain.gNetworkMode = NetworkMode.None;
			GlobalMembersMain.gMultiplayerMode = MultiplayerMode.Single;
			game.SetHeartBeatMode(CroMagGame.HeartBeatMode.SelectTrack, false);
		}

		void GatherMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
            // In trial, gather never starts. The marketplace opens only if CanBuyGame allows it,
            // and the method returns either way. ControllingPlayer.Value needs a controlling
            // player to be set.
            if (C12Game.Game.IsTrial)
            {
                if (C12Game.CanBuyGame(ControllingPlayer.Value))
                {
                    GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.CROW_ALERT1, -.6f, GlobalMembersRandom.RandomRange_Float(.66f, 1.0f), 1, false, true);
                    Guide.ShowMarketplace(ControllingPlayer.Value);
                }
                return;
            }

			GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.CROW_ALERT1, -.5f, GlobalMembersRandom.RandomRange_Float(.66f, 1.0f), 1, false, true);
			CroMagGame game = (CroMagGame)this.ScreenManager.Game;
            game.Settings.gameMode = GameMode.Gather;
			game.SetHeartBeatMode(CroMagGame.HeartBeatMode.SelectTrack, false);
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // During trial, Guide.IsTrialMode is polled at most once a second. Once the game is no
            // longer in trial, the flag is cleared, which removes the padlock and unlocks gather
            // on the next selection.
            if (C12Game.Game.IsTrial && DateTime.Now > nextCheck)
            {
                nextCheck = DateTime.Now + TimeSpan.FromSeconds(1);
                if (!Guide.IsTrialMode)
                    C12Game.Game.IsTrial = false;
            }

			// CalcFramesPerSecond runs before MoveObjects, so the move callbacks read this frame's
			// gFramesPerSecondFrac.
			if (IsActive)
			{
				GlobalMembersMisc.CalcFramesPerSecond(gameTime);
				GlobalMembersAudio.DoSoundMaintenance();

				fBugTimer -= 1.0f / 30.0f;
				if (fBugTimer <= 0)
					MakeNewBug();

				GlobalMembersObjects.MoveObjects();
			}

		}

		public override void Draw(GameTime gameTime)
		{

			Color tintColor = Color.White * TransitionAlpha;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // Entry positions are zero until the menu has been laid out. Example: width 1280 and
            // entry Y 400 give the rect (592, 336, 96, 192).
            if (padlockRect == Rectangle.Empty && (int)MenuEntries[1].Position.Y != 0)
            {
                padlockRect = new Rectangle(ScreenManager.GraphicsDevice.Viewport.Width / 2 - 48, (int)MenuEntries[1].Position.Y - 64, 96, 192);
            }

            // Draw order is background, then menu entries, then the 3D scene and sprites, then the
            // padlock on top.
            spriteBatch.Begin();
            spriteBatch.Draw(backgroundTexture, screenRect, tintColor);
            spriteBatch.End();

			base.Draw(gameTime);

			DrawScene(gameTime);

            if (C12Game.Game.IsTrial && padlockRect != Rectangle.Empty)
            {
                // The padlock is drawn at 90% of the fading tint.
                tintColor *= 0.9f;
                spriteBatch.Begin();
                spriteBatch.Draw(padlockTexture, padlockRect, tintColor);
                spriteBatch.End();
            }
		}

		internal static void MoveMenuLogo(ObjNode theNode)
		{

			// The logo rocks up to ±0.05 radians. The phase in SpecialF[0] grows by ten times the
			// frame fraction and is read before it is advanced.
			theNode.Rot.Z = (float)(Math.Sin(theNode.SpecialF[0]) * .05f);
			theNode.SpecialF[0] += GlobalMembersMisc.gFramesPerSecondFrac * 10.0f;
			GlobalMembersObjects.UpdateObjectTransforms(ref theNode);
		}

		internal static void MoveBackArrow(ObjNode theNode)
		{
			// Same sine rocking at 1.5 full cycles per unit of accumulated frame fraction. Unlike
			// MoveMenuLogo, it does not call UpdateObjectTransforms.
			theNode.Rot.Z = (float)Math.Sin(wobble) * .05f;
			wobble += GlobalMembersMisc.gFramesPerSecondFrac * MathHelper.Pi * 2 * 1.5f;
		}

		void MakeNewBug()
		{
			// A random heading in [0, 2π). The bug starts on a circle of radius 400 at that angle
			// and faces it. For r = π/2 it starts at X = 400, Z ≈ 0.
			float	r = ((float)rand.NextDouble()) * MathHelper.Pi * 2;

			GlobalMembersObjects.gNewObjectDefinition.type = (int)SkeletonType.SKELETON_BUG;
			GlobalMembersObjects.gNewObjectDefinition.animNum = 0;

			GlobalMembersObjects.gNewObjectDefinition.coord.X = (float)Math.Sin(r) * 400;
			GlobalMembersObjects.gNewObjectDefinition.coord.Z = (float)Math.Cos(r) * 400;
			GlobalMembersObjects.gNewObjectDefinition.coord.Y = 0;
			GlobalMembersObjects.gNewObjectDefinition.flags = StatusBits.NONE;
			// The slot is offset by 10 from the logo's SPRITE_SLOT.
			GlobalMembersObjects.gNewObjectDefinition.slot = (short)(GlobalMembersObjects.SPRITE_SLOT + 10);
			GlobalMembersObjects.gNewObjectDefinition.rot = r;
			GlobalMembersObjects.gNewObjectDefinition.scale = .2f;
			GlobalMembersObjects.gNewObjectDefinition.moveCall = MoveBug;

			ObjNode newObj = GlobalMembersSkeletonObj.MakeNewSkeletonObject(ref GlobalMembersObjects.gNewObjectDefinition);

			newObj.Skeleton.AnimSpeed = 1.6f;
			// Health serves as a lifetime: MoveBug subtracts the frame fraction from it each move.
			newObj.Health = 2;
			newObj.SpecialF[0] = GlobalMembersRandom.RandomFloat2() * .5f;

			// Later bugs come every 0.5 to 2.5 seconds.
			fBugTimer = .5f + ((float)rand.NextDouble()) * 2f;
		}


		internal static void MoveBug(ObjNode theNode)
		{
			float fps = GlobalMembersMisc.gFramesPerSecondFrac;

			// A bug is deleted only when its lifetime is spent and it is also culled, so it never
			// disappears while in view.
			theNode.Health -= fps;
			if (theNode.Health < 0)
				if ((theNode.StatusBits & StatusBits.STATUS_BIT_ISCULLED) != 0)
				{
					GlobalMembersObjects.DeleteObject(theNode);
					return;
				}

			// The move works on the shared gCoord, so GetObjectInfo and UpdateObject must bracket
			// it.
			GlobalMembersObjects.GetObjectInfo(ref theNode);

			// The heading turns at the node's own rate, and the bug steps 90 units per
			// frame-fraction unit against its heading. At Rot.Y = 0 only Z decreases.
			theNode.Rot.Y += theNode.SpecialF[0] * fps;

			float r = theNode.Rot.Y;
			GlobalMembersObjects.gCoord.X -= (float)Math.Sin(r) * (90 * fps);
			GlobalMembersObjects.gCoord.Z -= (float)Math.Cos(r) * (90 * fps);

			GlobalMembersObjects.UpdateObject(ref theNode);
		}


		void DrawScene(GameTime gameTime)
		{
			GraphicsDevice gDevice = ScreenManager.GraphicsDevice;

			// SpriteBatch in Draw sets its own blend, depth and sampler states, so the 3D defaults
			// are restored before the models are drawn.
			gDevice.BlendState = BlendState.Opaque;
			gDevice.RasterizerState = RasterizerState.CullCounterClockwise;
			gDevice.DepthStencilState = DepthStencilState.Default;
			gDevice.SamplerStates[0] = SamplerState.LinearWrap;

			DrawObjects(gDevice);
		}

		void DrawObjects(GraphicsDevice graphicsDevice)
		{
            Color tintColor = Color.White * TransitionAlpha;
			Matrix viewMatrix = Matrix.CreateLookAt(viewDef.camera.from, viewDef.camera.to, viewDef.camera.up);
			Matrix projectionMatrix = Matrix.CreatePerspectiveFieldOfView(viewDef.camera.fov, ScreenManager.GraphicsDevice.Viewport.AspectRatio, viewDef.camera.hither, viewDef.camera.yon);

			// The matrices are stored in globals before CullTestAllObjects runs, and the loop
			// below skips the nodes it culls.
			GlobalMembersOGL_Support.gLocalToViewMatrix = viewMatrix;
			GlobalMembersOGL_Support.gViewToFrustumMatrix = projectionMatrix;
			GlobalMembersOGL_Support.gLocalToFrustumMatrix = viewMatrix * projectionMatrix;

			GlobalMembersObjects2.CullTestAllObjects();

			ObjNode theNode = GlobalMembersObjects.gFirstNodePtr;
			if (theNode == null)
				return;

			for (; theNode != null; theNode = theNode.NextNode)
			{
				StatusBits statusBits = theNode.StatusBits;
				if ((statusBits & (StatusBits.STATUS_BIT_ISCULLED | StatusBits.STATUS_BIT_HIDDEN)) == 0)
				{
					// A node whose ColorFilter alpha is zero is skipped.
					GlobalMembersMetaObjects.gGlobalTransparency = theNode.ColorFilter.A / 255.0f;
					if (!(GlobalMembersMetaObjects.gGlobalTransparency <= 0.0f))
					{
						GlobalMembersMetaObjects.gGlobalColorFilter.R = theNode.ColorFilter.R;
						GlobalMembersMetaObjects.gGlobalColorFilter.G = theNode.ColorFilter.G;
						GlobalMembersMetaObjects.gGlobalColorFilter.B = theNode.ColorFilter.B;

						//---------------------------------------
						//autofade
						//---------------------------------------
						if (GlobalMembersObjects.gAutoFadeStartDist != 0)
							if ((int)(statusBits & StatusBits.STATUS_BIT_AUTOFADE) != 0)
							{
								// Autofade: for example, with a start distance of 300, a range
								// fraction of .01 and a distance of 350, transparency drops by
								// 0.5. A node that reaches zero is skipped.
								float dist = GlobalMembers3DMath.CalcQuickDistance(viewDef.camera.from.X, viewDef.camera.from.Z, theNode.Coord.X, theNode.Coord.Z);
								if (dist >= GlobalMembersObjects.gAutoFadeStartDist)
								{
									dist -= GlobalMembersObjects.gAutoFadeStartDist;
									dist *= GlobalMembersObjects.gAutoFadeRange_Frac;
									if (dist < 0)
										continue;

									GlobalMembersMetaObjects.gGlobalTransparency -= dist;
									if (GlobalMembersMetaObjects.gGlobalTransparency <= 0.0f)
										continue;
								}
							}

						Matrix transformMatrix;
						if ((theNode.StatusBits & StatusBits.STATUS_BIT_KEEPBACKFACES) != 0) //2d always face camera
						{
							Vector3 identityNormal = new Vector3(0, 1, 0);
							// The billboard turns only about the world Y axis, toward the camera
							// position.
							transformMatrix = Matrix.CreateConstrainedBillboard(theNode.Coord, viewDef.camera.from, identityNormal, viewDef.camera.to, null);
						}
						else
						{
							// Scale is applied first, then rotations about X, Y and Z, then
							// placement at Coord, with forward along -Z and up along +Y.
							transformMatrix = Matrix.CreateScale(theNode.Scale) * Matrix.CreateRotationX(theNode.Rot.X) * Matrix.CreateRotationY(theNode.Rot.Y) * Matrix.CreateRotationZ(theNode.Rot.Z) * Matrix.CreateWorld(theNode.Coord, -Vector3.UnitZ, Vector3.Up);
						}

						switch (theNode.Genre)
						{
							case Genre.GENRE_SKELETON:
								// skinTransforms is one shared array, so it must be updated for
								// this node just before its meshes read it.
								GlobalMembersBones.UpdateSkinnedGeometry(ref theNode);

								Model model = GlobalMembersSkeletonObj.gSkeletonModels[theNode.Type];

								Matrix[] skinTransforms = GlobalMembersSkeletonJoints.skinTransforms;

								foreach (ModelMesh mesh in model.Meshes)
								{
									foreach (Effect effect in mesh.Effects)
									{
										SkinnedEffect skinnedEffect = (SkinnedEffect)effect;
										// Skinned models fade with the screen's TransitionAlpha;
										// the node's ColorFilter and transparency are not applied
										// to them.
										skinnedEffect.Alpha = TransitionAlpha;
										skinnedEffect.World = transformMatrix;
										skinnedEffect.SetBoneTransforms(skinTransforms);
										skinnedEffect.View = viewMatrix;
										skinnedEffect.Projection = projectionMatrix;
										skinnedEffect.EnableDefaultLighting();
										skinnedEffect.SpecularColor = Vector3.Zero;
									}

									mesh.Draw();
								}
								break;
                            case Genre.GENRE_SPRITE:
                                // A sprite node without SpriteMO is skipped.
                                if (theNode.SpriteMO == null)
                                    continue;
                                else
                                {
                                    // The device state is pushed and popped around SpriteBatch,
                                    // since Begin changes the state the 3D path relies on.
                                    GlobalMembersOGL_Support.OGL_PushState(graphicsDevice);

                                    theNode.SpriteMO.coord = theNode.Coord;
                                    theNode.SpriteMO.scaleX = theNode.Scale.X;
                                    theNode.SpriteMO.scaleY = theNode.Scale.Y;
                                    theNode.SpriteMO.rot = theNode.Rot.Z;

                                    ScreenManager.SpriteBatch.Begin();

                                    Vector2 spritePosition = new Vector2(theNode.Coord.X, theNode.Coord.Y);
                                    // The origin is the texture centre, so Rot.Z turns the sprite
                                    // about its middle. The sprite is drawn at scale 1 and tinted
                                    // with the transition colour.
                                    Vector2 spriteOrigin = new Vector2(theNode.SpriteMO.material.Width / 2, theNode.SpriteMO.material.Height / 2);
                                    Rectangle sourceRect = new Rectangle(0, 0, theNode.SpriteMO.material.Width, theNode.SpriteMO.material.Height);

                                    ScreenManager.SpriteBatch.Draw(theNode.SpriteMO.material, spritePosition, sourceRect, tintColor, theNode.Rot.Z, spriteOrigin, 1, SpriteEffects.None, 0);
                                    
                                    ScreenManager.SpriteBatch.End();
                                    GlobalMembersOGL_Support.OGL_PopState(graphicsDevice);
                                }
                                break;
							// Custom and meta-object nodes both draw through their own
							// CustomDrawFunction with the same matrices.
							case Genre.GENRE_CUSTOM:
								theNode.CustomDrawFunction(theNode, transformMatrix, viewMatrix, projectionMatrix);
								break;
							case Genre.GENRE_METAOBJECT:
								theNode.CustomDrawFunction(theNode, transformMatrix, viewMatrix, projectionMatrix);
								break;
							default:
								// Any other genre is handed to WorldObject.DoDraw, which gets the
								// matrices and camera endpoints.
								WorldObject.DoDraw(theNode, viewMatrix, projectionMatrix, viewDef.camera.from, viewDef.camera.to);
								break;
						}
					}
				}
			}
		}
    }
}
