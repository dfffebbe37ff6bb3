/*
 * Shows the credits screen: a full-screen background image and a version string drawn with a
 * sprite batch, with a 3D scene of walking skeleton bugs drawn over it. The constructor sets up
 * the camera and LoadContent loads the texture and the bug skeleton. Update counts down a timer
 * that spawns bugs on a circle around the origin, then calls the shared object mover. Draw renders
 * the 2D layer first, then walks the global object list and draws each object by its genre. Any
 * back press, any new A/B/X/Y press, or a touch moving over the arrow area plays a sound and loads
 * the options screen.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using quarato.Zenrerix;
using quarato.XNA;
using quarato.XNA.ScreenManager;

namespace quarato.CroMagRally.Screens
{

    public class CreditsScreen: GameScreen
    {
      /// <summary>
      /// Used for both the delay before each bug spawns and the angle it spawns at.
      /// </summary>
      private Random rand = new Random();
	    private Texture2D backgroundTexture;
	    private Rectangle screenRect;
	
		private Rectangle backArrowRect;

		/// <summary>
		/// Drawn at (10, 450) at 0.65 scale; it is assigned a fixed string in the constructor.
		/// </summary>
		private string version= "";

	    private OGLSetupInputType viewDef = new OGLSetupInputType();

	    /// <summary>
	    /// Counts down by a fixed step in each active Update. It starts between 4 and 8 and is
	    /// reset to between 0.5 and 2.5 after each spawn.
	    /// </summary>
	    float fBugTimer;

		bool mouseDown;


	    public CreditsScreen()
	    {
		    TransitionOnTime = TimeSpan.FromSeconds(0.5);
		    TransitionOffTime = TimeSpan.FromSeconds(0.5);


		    // First delay: 4 plus up to 4. At 0.0333 per update that is 120 to 240 updates before
		    // the first bug.
		    fBugTimer = 4.0f + ((float)rand.NextDouble() * 4.0f);


    		  
		    // init 3D

		    GlobalMembersOGL_Support.OGL_NewViewDef(viewDef);

		    // The camera sits 330 units above the origin and 10 units along Z, so it looks almost
		    // straight down on the ground plane (Y = 0) where the bugs walk.
		    viewDef.camera.from		= new Vector3(0.0f, 330.0f, 10.0f);		// view from
		    viewDef.camera.to		= new Vector3(0.0f, 0.0f, 0.0f);			// view to
		    viewDef.camera.fov			= 1.1f;		// FOV (# of radians, not degrees)
		    // A bug spawned 400 units out is about 518 units from the camera (sqrt(330² + 400²)),
		    // well inside the 21 to 1000 clip range.
		    viewDef.camera.hither		= 21.0f;		// hither clipping plane dist
		    viewDef.camera.yon			= 1000.0f;	// yon clipping plane dist

		    // set global ambient light color
		    viewDef.lights.ambientColor		= new Color(0.2f, 0.2f, 0.2f);   // this is the color background stuff will get tinted

		    version = "1.1.0";
	    }


	    /// <summary>
	    /// Returns the executing assembly's version as its dotted string, or an empty string if no
	    /// assembly is returned.
	    /// </summary>
	    string GetAssemblyVersion()
	    {
		    Assembly thisAssembly = Assembly.GetExecutingAssembly();
		    if (thisAssembly != null)
			    return thisAssembly.GetName().Version.ToString();
		    else
			    return String.Empty;
	    }


	    public override void LoadContent()
	    {
		    base.LoadContent();

		    ContentManager content = ScreenManager.Game.Content;
		    Viewport vp = ScreenManager.GraphicsDevice.Viewport;

		    backgroundTexture = content.Load<Texture2D>("Screens\\Credits");
		    screenRect = new Rectangle( 0, 0,  ScreenManager.GraphicsDevice.Viewport.Width,  ScreenManager.GraphicsDevice.Viewport.Height );		
		
		    // A 64x64 touch area centred horizontally, with its centre 75 pixels above the bottom
		    // edge. On an 800x480 viewport this gives (368, 373, 64, 64).
		    backArrowRect = new Rectangle(vp.Width/2-32, vp.Height-75-32, 64, 64);


		    // load special background geometry
		    GlobalMembersSkeletonObj.LoadASkeleton(content, SkeletonType.SKELETON_BUG);
	    }


	    public override void UnloadContent()
	    {
		    base.UnloadContent();
		    // The bugs live in the shared object system, so they are deleted here when this screen
		    // unloads.
		    GlobalMembersObjects.DeleteAllObjects();
	    }


	    public override void HandleInput(InputState input, GameTime gameTime)
	    {
		    PlayerIndex ip;

    		
		    // if back or any face button is pressed, quit credits
		    if (input.IsBackButtonPressed(ControllingPlayer.Value)
			    || input.IsNewButtonPress(Buttons.A, ControllingPlayer, out ip)
			    || input.IsNewButtonPress(Buttons.B, ControllingPlayer, out ip)
			    || input.IsNewButtonPress(Buttons.X, ControllingPlayer, out ip)
			    || input.IsNewButtonPress(Buttons.Y, ControllingPlayer, out ip))
		    {
			    // i can quit!
			    GoToOptionsMenu();
			    // Returning here stops the touch loop from calling GoToOptionsMenu a second time
			    // in the same frame.
			    return;
		    }

    	
		    foreach (TouchLocation touch in input.TouchState)
		    {
			    // Only touches in the Moved state are tested. A Pressed or Released location over
			    // the arrow does not leave the screen.
			    if (touch.State == TouchLocationState.Moved)
			    {
				    Point point = new Point((int)touch.Position.X, (int)touch.Position.Y);

				    if (backArrowRect.Contains(point))
				    {
					    GoToOptionsMenu();
					    return;
				    }
			    }
		    }
    	
	    }


	    void GoToOptionsMenu()
	    {
		    GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.CONFIRM_SELECTION, 0.0f, 1.1f, 1.0f, false, true);

		    // Replaces this screen with a fresh OptionsScreen by way of the loading screen.
		    LoadingScreen.Load(ScreenManager, false, ControllingPlayer,
						   new OptionsScreen());
	    }

	    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
	    {
		    base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

		    // if this isn't the active screen, bail
		    if (!IsActive)
			    return;

            // Runs only while the screen is active, so the bug timer and all objects freeze while
            // the screen is covered or has lost focus.
            GlobalMembersMisc.CalcFramesPerSecond(gameTime);
            GlobalMembersAudio.DoSoundMaintenance();

		    // The step is fixed and does not use gameTime. Spawn timing therefore follows the
		    // update rate: one timer unit equals 30 updates.
		    fBugTimer -= 0.033333335f;
		    if (fBugTimer <= 0.0f)
			    MakeNewBug();

    	    GlobalMembersObjects.MoveObjects();
	    }


	    public override void Draw(GameTime gameTime)
	    {			
		    // draw bg
		    Color tintColor = Color.White;
		    // Fades the background in and out along with the screen transition.
		    tintColor *= TransitionAlpha;
		
		    SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
		    SpriteFont font = ScreenManager.Font;

		    spriteBatch.Begin();
		    spriteBatch.Draw(backgroundTexture, screenRect, tintColor);


		    // draw version #
		    spriteBatch.DrawString(font, version,  new Vector2(10.0f, 450.0f), Color.Black, 
			     0.0f, Vector2.Zero, 0.65f, SpriteEffects.None, 0.0f);

		    spriteBatch.End();
		
		    // The sprite batch is ended before the 3D pass, because DrawScene sets its own device
		    // states for model drawing.
		    base.Draw(gameTime);
		
		    // draw 3D
		    DrawScene(gameTime);
	
	    }



	    /// <summary>
	    /// Shared by every node that uses MoveBackArrow; each call advances it, so several such
	    /// nodes make the wobble faster.
	    /// </summary>
	    static float wobble = 0.0f;

	    internal static void MoveBackArrow(ObjNode theNode)
	    {
		    // Swings the Z rotation between -0.05 and +0.05 radians. The phase advances 3π per
		    // unit of gFramesPerSecondFrac, which is 1.5 sine cycles.
		    theNode.Rot.Z = (float)Math.Sin(wobble) * 0.05f;
		    wobble += GlobalMembersMisc.gFramesPerSecondFrac * MathHelper.Pi * 2.0f * 1.5f;
	    }





	    /// <summary>
	    /// Places a bug 400 units from the origin at a random angle, facing that angle. Because
	    /// MoveBug steps along -(sin, cos) of the heading, it first walks toward the centre. For
	    /// example, rot = 0 starts at (0, 0, 400) and moves toward -Z.
	    /// </summary>
	    void MakeNewBug()
	    {
		    // alloc new node
		    float rot = ((float)rand.NextDouble() * MathHelper.TwoPi);

		    // Must match the skeleton loaded in LoadContent.
		    GlobalMembersObjects.gNewObjectDefinition.type		= (int)SkeletonType.SKELETON_BUG;
		    GlobalMembersObjects.gNewObjectDefinition.animNum	= 0;
		    GlobalMembersObjects.gNewObjectDefinition.coord.X	= (float)Math.Sin(rot) * 400.0f;
		    GlobalMembersObjects.gNewObjectDefinition.coord.Z	= (float)Math.Cos(rot) * 400.0f;
		    GlobalMembersObjects.gNewObjectDefinition.coord.Y	=  0.0f;	// on ground
		    GlobalMembersObjects.gNewObjectDefinition.flags		= 0;
		    GlobalMembersObjects.gNewObjectDefinition.slot		= (short)(GlobalMembersObjects.SPRITE_SLOT + 10);
		    GlobalMembersObjects.gNewObjectDefinition.rot		= rot;
		    GlobalMembersObjects.gNewObjectDefinition.scale		= 0.2f;
		    GlobalMembersObjects.gNewObjectDefinition.moveCall	= MoveBug;
		    ObjNode newObj = GlobalMembersSkeletonObj.MakeNewSkeletonObject(ref GlobalMembersObjects.gNewObjectDefinition);
		    newObj.Skeleton.AnimSpeed 		= 1.6f;
		    // Lifetime in gFramesPerSecondFrac units. MoveBug counts it down and deletes the bug
		    // only once it is below zero.
		    newObj.Health					= 2.0f;
		    // Per-bug turn rate, which MoveBug adds to the heading each frame so the path curves.
		    newObj.SpecialF[0]				= GlobalMembersRandom.RandomFloat2() * 0.5f;

		    // set timer
		    fBugTimer = 0.5f + (float)rand.NextDouble() * 2.0f;

	    }


	    /// <summary>
	    /// Move callback for each bug. It ages the bug, turns it by its stored rate, and steps it
	    /// forward at 90 units per fps unit.
	    /// </summary>
	    internal static void MoveBug(ObjNode theNode)
	    {
		    float	fps = GlobalMembersMisc.gFramesPerSecondFrac;
		    float	moveSpeed = 90.0f;
		    float	turnSpeed = theNode.SpecialF[0];



		    // track health
		    theNode.Health -= fps;
		    if (theNode.Health < 0.0f)
		    {
			    // An expired bug is deleted only once it is culled from view, so it does not
			    // vanish on screen; until then it keeps walking.
			    if ((theNode.StatusBits & StatusBits.STATUS_BIT_ISCULLED) != 0)
			    {
				    GlobalMembersObjects.DeleteObject(theNode);
				    return;
			    }
		    }

		    // adjust momentum stuff
		    GlobalMembersObjects.GetObjectInfo(ref theNode);
		
		    // turn
		    theNode.Rot.Y += (turnSpeed * fps);

		    // move forward
		    GlobalMembersObjects.gCoord.X			-= ((float)Math.Sin(theNode.Rot.Y) * (moveSpeed * fps));
		    GlobalMembersObjects.gCoord.Z			-= ((float)Math.Cos(theNode.Rot.Y) * (moveSpeed * fps));

		    // update coords and gravity & stuff
		    GlobalMembersObjects.UpdateObject(ref theNode);

	    }





	    // Sets the render states and draws the 3D objects
	    void DrawScene(GameTime gameTime)
	    {
		    GraphicsDevice graphicsDevice = ScreenManager.GraphicsDevice;
		    // SpriteBatch changes the blend, depth, rasterizer and sampler states, so they are set
		    // back here for opaque, depth-tested 3D drawing.
		    graphicsDevice.BlendState = BlendState.Opaque;
		    graphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
		    graphicsDevice.DepthStencilState = DepthStencilState.Default;
		    graphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

		    DrawObjects(graphicsDevice);

	    }


	    // Objects
	    void DrawObjects(GraphicsDevice graphicsDevice)
	    {
		    ObjNode theNode;
		    StatusBits theStatus;
		    float dist;
		    Matrix localMatrix, projMatrix;
		    Matrix[] skinTransforms;
		    Matrix bbMatrix;
		    Model model;

		    Color tintColor = Color.White;
		    tintColor *= TransitionAlpha;


		    // process view
		    localMatrix = Matrix.CreateLookAt(viewDef.camera.from, viewDef.camera.to, viewDef.camera.up);
		    projMatrix = Matrix.CreatePerspectiveFieldOfView(viewDef.camera.fov,
			    ScreenManager.GraphicsDevice.Viewport.AspectRatio,
			    viewDef.camera.hither, viewDef.camera.yon);

		    GlobalMembersOGL_Support.gLocalToViewMatrix		= localMatrix;
		    GlobalMembersOGL_Support.gViewToFrustumMatrix	= projMatrix;
		    // The combined matrix is stored globally before CullTestAllObjects, which runs next,
		    // so culling uses this frame's camera.
		    GlobalMembersOGL_Support.gLocalToFrustumMatrix	= localMatrix * projMatrix;


		    // cull all objects
		    GlobalMembersObjects2.CullTestAllObjects();



		    theNode = GlobalMembersObjects.gFirstNodePtr;			// first node in list
		    if (theNode == null)				// is list empty?
			    return;


		    for (; theNode != null; theNode = theNode.NextNode)
		    {
			    theStatus		= theNode.StatusBits;						// get object status

			    // see if do even draw this object
			    if ((theStatus & (StatusBits.STATUS_BIT_HIDDEN | StatusBits.STATUS_BIT_ISCULLED)) != 0)
				    continue;

			    // An object whose filter alpha is 0 is skipped without drawing.
			    GlobalMembersMetaObjects.gGlobalTransparency = theNode.ColorFilter.A / 255.0f;
			    if (GlobalMembersMetaObjects.gGlobalTransparency <= 0.0f)
				    continue;

			    GlobalMembersMetaObjects.gGlobalColorFilter.R = theNode.ColorFilter.R;
			    GlobalMembersMetaObjects.gGlobalColorFilter.G = theNode.ColorFilter.G;
			    GlobalMembersMetaObjects.gGlobalColorFilter.B = theNode.ColorFilter.B;


			    // SPECIAL CASE: if this is an automatically fade-able object, do it now
			    if (GlobalMembersObjects.gAutoFadeStartDist != 0.0f)														// see if auto-fade is being used at all
				    if ((theStatus & StatusBits.STATUS_BIT_AUTOFADE) != 0)												// see if this particular object is auto-fadeable
				    {
					    dist = GlobalMembers3DMath.CalcQuickDistance(viewDef.camera.from.X, viewDef.camera.from.Z, theNode.Coord.X, theNode.Coord.Z);
					    if (dist >= GlobalMembersObjects.gAutoFadeStartDist)													// see if started to fade out
					    {
						    // Worked example: start 500, range fraction 0.01 and distance 550 give
						    // (550 - 500) × 0.01 = 0.5, which is subtracted from the transparency.
						    dist -= GlobalMembersObjects.gAutoFadeStartDist;													// calc % of fade that has occurred
						    dist *= GlobalMembersObjects.gAutoFadeRange_Frac;
						    if (dist < 0.0f)
							    continue;
						    GlobalMembersMetaObjects.gGlobalTransparency -= dist;												// set new fade factor

						    if (GlobalMembersMetaObjects.gGlobalTransparency <= 0.0f)											// see if completely faded out
							    continue;
					    }
				    }


			    // billboard objects
			    if ((theNode.StatusBits & StatusBits.STATUS_BIT_KEEPBACKFACES) != 0)
				    bbMatrix = Matrix.CreateConstrainedBillboard(theNode.Coord, viewDef.camera.from, Vector3.UnitY, viewDef.camera.to, null);
    		    else
				    bbMatrix = Matrix.CreateScale(theNode.Scale) *										// calc world matrix
							    Matrix.CreateRotationX(theNode.Rot.X) *
							    Matrix.CreateRotationY(theNode.Rot.Y) *
							    Matrix.CreateRotationZ(theNode.Rot.Z) *
							    Matrix.CreateWorld(theNode.Coord, -Vector3.UnitZ, Vector3.Up);


			    // draw object
			    switch(theNode.Genre)
			    {
				    //-------------------------------------------------------
				    case Genre.GENRE_SKELETON:
    				
                        GlobalMembersBones.UpdateSkinnedGeometry(ref theNode);		// update bone coords and matrices

						model = GlobalMembersSkeletonObj.gSkeletonModels[theNode.Type];	// get model footprint
						skinTransforms = GlobalMembersSkeletonJoints.skinTransforms;		// get array of skinning matrices
						foreach (ModelMesh amesh in model.Meshes)
						{
							// This is where the mesh orientation is set, as well
							// as our camera and projection.
							foreach (Effect effect in amesh.Effects)
							{
								// The direct cast throws InvalidCastException if a skeleton
								// model's mesh uses any other effect type.
								SkinnedEffect skinnedEffect = (SkinnedEffect)effect;
								// Skinned models fade with the screen transition; the per-object
								// transparency computed above is not applied here.
								skinnedEffect.Alpha = TransitionAlpha;
								skinnedEffect.World = bbMatrix;
								skinnedEffect.SetBoneTransforms(skinTransforms);
								skinnedEffect.View = localMatrix;
								skinnedEffect.Projection = projMatrix;
								skinnedEffect.EnableDefaultLighting();
								skinnedEffect.SpecularColor = Vector3.Zero;
							}

							// Draw the mesh with the skinned effect.
							amesh.Draw();
						}

						break;

				    //-----------------------------------------
				    case Genre.GENRE_SPRITE:
					    if (theNode.SpriteMO == null)
						    break;

                        // The device state is pushed and popped around each sprite, because its
                        // own SpriteBatch Begin/End changes render states inside the 3D pass.
                        GlobalMembersOGL_Support.OGL_PushState(graphicsDevice);                // must call this each time


					    // copy some info to the MetaSprite
					    theNode.SpriteMO.coord = theNode.Coord;
					    theNode.SpriteMO.scaleX = theNode.Scale.X;
					    theNode.SpriteMO.scaleY = theNode.Scale.Y;
					    theNode.SpriteMO.rot = theNode.Rot.Z;

                        ScreenManager.SpriteBatch.Begin();
					    // draw it
					    Vector2 position = new Vector2(theNode.Coord.X, theNode.Coord.Y);
					    // Rotation origin is the texture centre, so Rot.Z spins the sprite in
					    // place at (Coord.X, Coord.Y).
					    Vector2 rotOrigin = new Vector2((float)(theNode.SpriteMO.material.Width / 2), (float)(theNode.SpriteMO.material.Height / 2));

					    Rectangle rect = new Rectangle(0, 0, theNode.SpriteMO.material.Width, theNode.SpriteMO.material.Height);

					    ScreenManager.SpriteBatch.Draw(theNode.SpriteMO.material, position, rect, tintColor, theNode.Rot.Z, rotOrigin, 1.0f, SpriteEffects.None, 0.0f);

                        ScreenManager.SpriteBatch.End();
					    GlobalMembersOGL_Support.OGL_PopState(graphicsDevice);

					    break;

				    //--------------------------
				    case Genre.GENRE_METAOBJECT:
					    // Metaobjects and custom objects both hand drawing to the node's own
					    // function, passing the world, view and projection matrices.
					    theNode.CustomDrawFunction(theNode, bbMatrix, localMatrix, projMatrix);
					    break;

				    //--------------------------
				    case Genre.GENRE_CUSTOM:
					    theNode.CustomDrawFunction(theNode, bbMatrix, localMatrix, projMatrix);
					    break;

				    //--------------------------
				    default:
					    // Any other genre is drawn by WorldObject.DoDraw using the camera's from
					    // and to points.
					    WorldObject.DoDraw(theNode, localMatrix, projMatrix, viewDef.camera.from, viewDef.camera.to);
					    break;
			    }
		    }
	    }

    }
}
