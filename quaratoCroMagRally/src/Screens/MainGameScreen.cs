/*
 * Runs one race as a screen. LoadContent picks the track's terrain and models from the game
 * settings, and InitView copies the modes into the static Zenrerix globals aliased below and sets
 * up the area, cameras and split-screen viewports. Each Update exchanges ready and go messages
 * with any network session, reads remote packets, advances the simulation and renders the current
 * player's view and HUD into an off-screen render target; Draw only copies those targets to the
 * screen, stacking two half-height views in split mode. HandleInput turns pad, keyboard and mouse
 * state into control bits, tilt and throttle values on the local players' entries in the global
 * player table. Pausing goes through a short countdown that Update turns into the pause menu, and
 * at game over the screen shows an upsell in trial mode or returns to the lobby or main menu.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Net;
using quarato.Zenrerix;
using quarato.XNA;
using quarato.XNA.Networking;
using quarato.XNA.ScreenManager;
using quarato.CroMagRally;
using quarato.CroMagRally.Screens;

namespace quarato.CroMagRally.Screens
{
	using Main = quarato.Zenrerix.GlobalMembersMain;
	using Player = quarato.Zenrerix.GlobalMembersPlayer;
	using Misc = quarato.Zenrerix.GlobalMembersMisc;
	using Terrain = quarato.Zenrerix.GlobalMembersTerrain;
	using Checkpoint = quarato.Zenrerix.GlobalMembersCheckpoints;
	using Camera = quarato.Zenrerix.GlobalMembersCamera;
	using Audio = quarato.Zenrerix.GlobalMembersAudio;
	using SkeletonObject = quarato.Zenrerix.GlobalMembersSkeletonObj;
	using Fences = quarato.Zenrerix.GlobalMembersFences;
	using Sprites = quarato.Zenrerix.GlobalMembersSprites;
	using Infobar = quarato.Zenrerix.GlobalMembersInfobar;
	using OGL_Support = quarato.Zenrerix.GlobalMembersOGL_Support;
	using SkidMarks = quarato.Zenrerix.GlobalMembersSkidMarks;
	using Objects = quarato.Zenrerix.GlobalMembersObjects;
	using Random = quarato.Zenrerix.GlobalMembersRandom;

	/// <summary>
	/// Holds only per-screen resources (render targets, fonts, packet reader and writer, touch
	/// rectangles); the race itself lives in static globals that LoadContent and InitView fill from
	/// the game settings and that OnRemoved hands to PlayGame_Cleanup.
	/// </summary>
	public class MainGameScreen : GameScreen
	{
		private static int SerializationVersion = 2;
		
		// control bits
		private const uint CONTROL_BIT_ITEM_USE = 1;
		/// <summary>
		/// Each control value is its own bit, so HandleInput can OR several into one controlBits
		/// value in a frame; accelerate plus handbrake, for example, gives 8 | 4 = 12.
		/// </summary>
		private const uint CONTROL_BIT_ITEM_USE_REVERSE = 2;
		private const uint CONTROL_BIT_HANDBRAKE = 4;
		private const uint CONTROL_BIT_ACCELERATE = 8;
		private const uint CONTROL_BIT_BRAKE = 16;
		private const uint CONTROL_BIT_USE_BOOST = 32;
		
		private ContentManager content;
		
		/// <summary>
		/// renderTarget1 takes the single view or the view rendered while gLocalPlayerNum is 0;
		/// renderTarget2 takes the other split-screen view. Both are created at back-buffer size
		/// with a 24-bit depth buffer, even outside split mode.
		/// </summary>
		private RenderTarget2D renderTarget1, renderTarget2;
		
		private InputState input;
		
		private Texture2D DebugTexture;

		/// <summary>
		/// Index of the player whose view the next Update renders; in split mode it alternates 0,
		/// 1, 0, … once per Update, otherwise it keeps the gLocalPlayerNum value InitView gave it.
		/// </summary>
		int currentPlayer = 0;
		/// <summary>
		/// The bool constructor stores its argument here; false resets the per-race counters and
		/// the race-started flag, true leaves them as they were.
		/// </summary>
		public bool Rehydrate = true;
		SpriteFont debugFont;
		SpriteFont gamertagFont;
		
		/// <summary>
		/// MaxValue means no pause is pending; DoPause arms it and Update counts it down by elapsed
		/// game time.
		/// </summary>
		TimeSpan timeUntilPause = TimeSpan.MaxValue;
		
		Vector3 accelReading = Vector3.Zero;
		
		private NetworkSession networkSession;
		PacketWriter packetWriter;
		PacketReader packetReader;
		/// <summary>
		/// Indexed by player id; a PlayerReady message sets its sender's slot, and the host counts
		/// the set slots to decide when to send HostSaidGo.
		/// </summary>
		bool[] readyPlayers = new bool[Player.gMaxPlayers];

		/// <summary>
		/// defaultViewport is read from the device in InitView; topViewport and bottomViewport are
		/// its two halves, computed in HandleSplitScreenSetup.
		/// </summary>
		Viewport defaultViewport;
		Viewport topViewport;
		Viewport bottomViewport;

		/// <summary>
		/// Static, so shared by every instance. It is cleared while the left mouse button is held
		/// and set again on release, which lets the item and pause touch buttons act only on the
		/// first frame of a press.
		/// </summary>
		static bool gIsTouchNew = true;
		/// <summary>
		/// Recomputed at the start of every HandleInput call, so it only reflects the current
		/// frame.
		/// </summary>
		static bool disconnectDetected = false;

		// pause button
		Rectangle pauseRect = new Rectangle((int)Main.gPaneSize.X - 64, 0, 64, 64);

		// brake button
		Rectangle brakeRect = new Rectangle(75, 416, 64, 64);

		// powerup forward and backward buttons
		Rectangle throwForwardRect = new Rectangle(736, 340, 64, 70);
		/// <summary>
		/// The two item buttons are stacked at x 736: forward covers y 340 to 409 and backward y
		/// 410 to 479.
		/// </summary>
		Rectangle throwBackwardRect = new Rectangle(736, 410, 64, 70);

		// accelerator buttons
		Rectangle acceleratorForwardRect = new Rectangle(0, (int)Main.gPaneSize.Y - 160, 40, 80);
		/// <summary>
		/// Field initializers run at construction, so both accelerator buttons use gPaneSize as it
		/// was then. With a pane height of 480, forward covers y 320 to 399 and reverse y 400 to
		/// 479, both 40 pixels wide at the left edge.
		/// </summary>
		Rectangle acceleratorReverseRect = new Rectangle(0, (int)Main.gPaneSize.Y - 80, 40, 80);
		
		/// <summary>
		/// Set by the first Update; DrawSceneForPlayer and Draw do nothing before that, so no
		/// render target is shown before something has been rendered into it.
		/// </summary>
		bool initComplete = false;
		bool screenSaverDisabled = false;
		
		/// <summary>
		/// Counts down by elapsed time while a session exists and wraps back to 10 seconds when it
		/// passes zero.
		/// </summary>
		TimeSpan printNetCounter = TimeSpan.FromSeconds(10);//once per 10 seconds
		
		/// <summary>
		/// Shared by the public constructors: subscribes the removal cleanup and creates the one
		/// packet reader and writer reused for every message this screen sends or reads.
		/// </summary>
		MainGameScreen ()
		{
			this.OnRemoved += MainGameScreen_OnRemoved;
			this.packetReader = new PacketReader();
			this.packetWriter = new PacketWriter();
			this.showedBuyNow = false;
			for (int j = 0; j < Player.gMaxPlayers; j++) {
				this.readyPlayers [j] = false;
			}
		}

		/// <summary>
		/// Entry point for local races. With rehydrate false the lowest-difficulty mark, powerup
		/// count, assault victims, accumulated race time and race-started flag start fresh.
		/// </summary>
		public MainGameScreen (bool rehydrate) : this ()
		{
			Rehydrate = rehydrate;
			if (!Rehydrate) {
				// Update lowers this whenever the difficulty drops during the race, so it ends up
				// holding the easiest level used.
				Main.gLowestDifficultyInRace = Main.Difficulty;
				Main.gNumPowerupsUsed = 0;
				Player.gAssaultVictims = 0;
				Main.gAccumulatedRaceTime = TimeSpan.Zero;
				Misc.gRaceStarted = false;
			}
		}
		
		/// <summary>
		/// Network entry point; Rehydrate keeps its default of true, so the per-race counters are
		/// not reset by this constructor.
		/// </summary>
		public MainGameScreen (NetworkSession networkSession) : this ()
		{

			this.networkSession = networkSession;
		}
		
		/// <summary>
		/// Load graphics content for the game.
		/// </summary>
		public override void LoadContent ()
		{
			// A screen-owned ContentManager, so content.Unload in UnloadContent releases the
			// assets loaded through it.
			if (content == null) {
				content = new ContentManager (ScreenManager.Game.Services, "Content");
			}

			CroMagGame game = (CroMagGame)C12Game.Game;

			// Without a session from the constructor, one registered in the game services is used;
			// if there is none the race runs with networking skipped.
			if (networkSession == null)
			{
				networkSession = (NetworkSession)(game.Services.GetService(typeof(NetworkSession)));
			}

			if (networkSession != null)
			{
				// These three handlers are detached again in MainGameScreen_OnRemoved.
				networkSession.GamerLeft += networkSession_GamerLeft;
				networkSession.SessionEnded += networkSession_SessionEnded;
				networkSession.GameEnded += networkSession_GameEnded;
			}
			
			
			//still need to initialize these even though we are never drawing to the backbuffer....otherwise...crashity
			renderTarget1 = new RenderTarget2D(ScreenManager.GraphicsDevice, ScreenManager.GraphicsDevice.PresentationParameters.BackBufferWidth, ScreenManager.GraphicsDevice.PresentationParameters.BackBufferHeight, false,
					ScreenManager.GraphicsDevice.PresentationParameters.BackBufferFormat, DepthFormat.Depth24);
			renderTarget2 = new RenderTarget2D(ScreenManager.GraphicsDevice, ScreenManager.GraphicsDevice.PresentationParameters.BackBufferWidth, ScreenManager.GraphicsDevice.PresentationParameters.BackBufferHeight, false,
					ScreenManager.GraphicsDevice.PresentationParameters.BackBufferFormat, DepthFormat.Depth24);

			// The game component is a shared object, but each player wants to have his/her own
			// screen so we need to copy some crap


			Misc.player = this.ControllingPlayer.Value;
						
			// Track and game mode come from the settings; gMostRecentTrack also records the chosen
			// track.
			Main.gTrackNum = game.Settings.trackNum;
			Main.gMostRecentTrack = Main.gTrackNum;
			Main.gGameMode = game.Settings.gameMode;
						
			// Each track sets its LevelInfo, terrain asset and a model group. Several arenas
			// borrow assets: Celtic, Maze and Spiral load the crete models, and Maze uses the
			// Aztec LevelInfo. A track value not listed leaves Terrain.terrain and the level model
			// as they were.
			switch (game.Settings.trackNum)
			{
				case TrackNum.TRACK_NUM_DESERT:
					LevelInfo.CurrentLevel = LevelInfo.Desert;
					Terrain.terrain = content.Load<TerrainInfoType>("Terrain/StoneAge_Desert");
					WorldObjectManager.LevelModel = WorldObjectManager.LoadAndPrimeBG3DModelGroup(content, "Models/desert", 3);
					break;
				case TrackNum.TRACK_NUM_JUNGLE:
					LevelInfo.CurrentLevel = LevelInfo.Jungle;
					Terrain.terrain = content.Load<TerrainInfoType>("Terrain/StoneAge_Jungle");
					WorldObjectManager.LevelModel = WorldObjectManager.LoadAndPrimeBG3DModelGroup(content, "Models/jungle", 3);
					break;
				case TrackNum.TRACK_NUM_ICE:
					LevelInfo.CurrentLevel = LevelInfo.Ice;
					Terrain.terrain = content.Load<TerrainInfoType>("Terrain/StoneAge_Ice");
					WorldObjectManager.LevelModel = WorldObjectManager.LoadAndPrimeBG3DModelGroup(content, "Models/ice", 3);
					break;
				case TrackNum.TRACK_NUM_CRETE:
					LevelInfo.CurrentLevel = LevelInfo.Crete;
					Terrain.terrain = content.Load<TerrainInfoType>("Terrain/BronzeAge_Crete");
					WorldObjectManager.LevelModel = WorldObjectManager.LoadAndPrimeBG3DModelGroup(content, "Models/crete", 3);
					break;
				case TrackNum.TRACK_NUM_CHINA:
					LevelInfo.CurrentLevel = LevelInfo.China;
					Terrain.terrain = content.Load<TerrainInfoType>("Terrain/BronzeAge_China");
					WorldObjectManager.LevelModel = WorldObjectManager.LoadAndPrimeBG3DModelGroup(content, "Models/china", 3);
					break;
				case TrackNum.TRACK_NUM_EGYPT:
					LevelInfo.CurrentLevel = LevelInfo.Egypt;
					Terrain.terrain = content.Load<TerrainInfoType>("Terrain/BronzeAge_Egypt");
					WorldObjectManager.LevelModel = WorldObjectManager.LoadAndPrimeBG3DModelGroup(content, "Models/egypt", 3);
					break;
				case TrackNum.TRACK_NUM_EUROPE:
					LevelInfo.CurrentLevel = LevelInfo.Europe;
					Terrain.terrain = content.Load<TerrainInfoType>("Terrain/IronAge_Europe");
					WorldObjectManager.LevelModel = WorldObjectManager.LoadAndPrimeBG3DModelGroup(content, "Models/europe", 3);
					break;
				case TrackNum.TRACK_NUM_SCANDINAVIA:
					LevelInfo.CurrentLevel = LevelInfo.Scandinavia;
					Terrain.terrain = content.Load<TerrainInfoType>("Terrain/IronAge_Scandinavia");
					WorldObjectManager.LevelModel = WorldObjectManager.LoadAndPrimeBG3DModelGroup(content, "Models/scandinavia", 3);
					break;
				case TrackNum.TRACK_NUM_ATLANTIS:
					LevelInfo.CurrentLevel = LevelInfo.Atlantis;
					Terrain.terrain = content.Load<TerrainInfoType>("Terrain/IronAge_Atlantis");
					WorldObjectManager.LevelModel = WorldObjectManager.LoadAndPrimeBG3DModelGroup(content, "Models/atlantis", 3);
					break;
				case TrackNum.TRACK_NUM_AZTEC:
					LevelInfo.CurrentLevel = LevelInfo.Aztec;
					Terrain.terrain = content.Load<TerrainInfoType>("Terrain/Battle_Aztec");
					WorldObjectManager.LevelModel = WorldObjectManager.LoadAndPrimeBG3DModelGroup(content, "Models/aztec", 3);
					break;
				case TrackNum.TRACK_NUM_CELTIC:
					LevelInfo.CurrentLevel = LevelInfo.Celtic;
					Terrain.terrain = content.Load<TerrainInfoType>("Terrain/Battle_Celtic");
					WorldObjectManager.LevelModel = WorldObjectManager.LoadAndPrimeBG3DModelGroup(content, "Models/crete", 3);
					break;
				case TrackNum.TRACK_NUM_COLISEUM:
					LevelInfo.CurrentLevel = LevelInfo.Coliseum;
					Terrain.terrain = content.Load<TerrainInfoType>("Terrain/Battle_Coliseum");
					WorldObjectManager.LevelModel = WorldObjectManager.LoadAndPrimeBG3DModelGroup(content, "Models/coliseum", 3);
					break;
				case TrackNum.TRACK_NUM_MAZE:
					LevelInfo.CurrentLevel = LevelInfo.Aztec;
					Terrain.terrain = content.Load<TerrainInfoType>("Terrain/Battle_Maze");
					WorldObjectManager.LevelModel = WorldObjectManager.LoadAndPrimeBG3DModelGroup(content, "Models/crete", 3);
					break;
				case TrackNum.TRACK_NUM_RAMPS:
					LevelInfo.CurrentLevel = LevelInfo.Ramps;
					Terrain.terrain = content.Load<TerrainInfoType>("Terrain/Battle_Ramps");
					WorldObjectManager.LevelModel = WorldObjectManager.LoadAndPrimeBG3DModelGroup(content, "Models/ramps", 3);
					break;
				case TrackNum.TRACK_NUM_SPIRAL:
					LevelInfo.CurrentLevel = LevelInfo.Spiral;
					Terrain.terrain = content.Load<TerrainInfoType>("Terrain/Battle_Spiral");
					WorldObjectManager.LevelModel = WorldObjectManager.LoadAndPrimeBG3DModelGroup(content, "Models/crete", 3);
					break;
				case TrackNum.TRACK_NUM_STONEHENGE:
					LevelInfo.CurrentLevel = LevelInfo.Stonehenge;
					Terrain.terrain = content.Load<TerrainInfoType>("Terrain/Battle_Stonehenge");
					WorldObjectManager.LevelModel = WorldObjectManager.LoadAndPrimeBG3DModelGroup(content, "Models/stonehenge", 3);
					break;
				case TrackNum.TRACK_NUM_TARPITS:
					LevelInfo.CurrentLevel = LevelInfo.Tarpits;
					Terrain.terrain = content.Load<TerrainInfoType>("Terrain/Battle_TarPits");
					WorldObjectManager.LevelModel = WorldObjectManager.LoadAndPrimeBG3DModelGroup(content, "Models/tarpits", 3);
					break;
			}
			
			
			
			Terrain.TerrainDetailTexture = content.Load<Texture2D>("Terrain/terrain-detail");
			
			debugFont = content.Load<SpriteFont>("SmallFont");

			gamertagFont = content.Load<SpriteFont>("Font\\Lucy");
			
			// Taken from the terrain loaded just above, so this must stay after the switch.
			Checkpoint.gNumCheckpoints = (short)Terrain.terrain.checkpoints.gNumCheckpoints;

			// InitView reads settings, sets up cameras and viewports and initialises the area, so
			// it needs the terrain and fonts loaded first.
			InitView();

			// Local modes have no host to wait for, so the go signal is set at once; network races
			// wait until ReceivePackets sees HostSaidGo or the host counts every gamer as ready.
			if (game.Settings.multiplayerMode == MultiplayerMode.Single ||
				game.Settings.multiplayerMode == MultiplayerMode.Split)
			{
				Player.gHostSaidGo = true;
			}
		}

		/// <summary>
		/// When the network game ends, the game switches to the multiplayer lobby heartbeat.
		/// </summary>
		void networkSession_GameEnded(object sender, GameEndedEventArgs e)
		{
			CroMagGame game = (CroMagGame)C12Game.Game;
			game.SetHeartBeatMode(CroMagGame.HeartBeatMode.MultiplayerLobby, true);
		}

		/// <summary>
		/// Runs when the screen manager removes this screen: after detaching handlers it unpauses,
		/// pauses the song and leaves race teardown to PlayGame_Cleanup.
		/// </summary>
		void MainGameScreen_OnRemoved (object sender, EventArgs e)
		{
			// Handlers are removed only when a network mode is set and the session is still held
			// (a receive failure drops it).
			if (Main.gNetworkMode != NetworkMode.None && networkSession != null) {
				networkSession.GamerLeft -= networkSession_GamerLeft;
				networkSession.SessionEnded -= networkSession_SessionEnded;
				networkSession.GameEnded -= networkSession_GameEnded;
			}
			Main.gPaused = false;
			Audio.PauseSong();
			Main.PlayGame_Cleanup();
		}

		/// <summary>
		/// Only shows an error box with one OK button; nothing in this handler removes the screen
		/// or changes game state.
		/// </summary>
		void networkSession_SessionEnded(object sender, NetworkSessionEndedEventArgs e)
		{
			Guide.BeginShowMessageBox(
				Strings.exit,
				Strings.net_session_droppped,
				new List<string> { Strings.button_ok },
				0,
				MessageBoxIcon.Error,
				null,
				null);
		}

		/// <summary>
		/// Marks the departed gamer's player slot as gone; a gamertag that maps to no player (-1)
		/// is ignored.
		/// </summary>
		void networkSession_GamerLeft(object sender, GamerLeftEventArgs e)
		{
			// a player has left the game

			// flag the player as having left the game
            short playerId = Player.PlayerIdFromGamertag(e.Gamer.Gamertag);
            if (playerId != -1)
            {
                Player.gPlayerInfo[playerId].playerLeftGame = true;
            }

		}

		/// <summary>
		/// Gives the second local player slot index 1 and splits the default viewport horizontally.
		/// For a 720-row viewport the top half has height 360 at y 0 and the bottom starts at y
		/// 360; with an odd height the integer halving drops one row.
		/// </summary>
		protected void HandleSplitScreenSetup() {
			Player.LOCAL_PLAYER2 = 1;
			// This game uses two screens, because two players can play together!
			
			// If you are creating a game that supports different resolutions,
			// you can use the Viewport.AspectRatio property to check whether the
			// current mode is regular widescreen, or the wider 4:3 PC monitor
			// resolution, and set up your layout accordingly.
			defaultViewport = OGL_Support.graphicsDevice.Viewport;
			topViewport = defaultViewport;
			bottomViewport = defaultViewport;
			topViewport.Height = topViewport.Height / 2;
			bottomViewport.Height = bottomViewport.Height / 2;
			bottomViewport.Y = topViewport.Height;
		}
		/// <summary>
		/// Unload graphics content used by the game.
		/// </summary>
		public override void UnloadContent ()
		{
			// Releases the assets loaded through this screen's ContentManager, then disposes the
			// two render targets from LoadContent and the debug texture made in InitView.
			base.UnloadContent();
			content.Unload();
			renderTarget1.Dispose();
			renderTarget2.Dispose();
			DebugTexture.Dispose();
		}
		
		/// <summary>
		/// Static and driven by Main.gTrackNum, so it must run after the track number is set. Three
		/// character skeletons always load; tracks not in the switch get no extra skeletons.
		/// </summary>
		public static void LoadSkeletons(ContentManager content)
		{
			SkeletonObject.LoadASkeleton(content, SkeletonType.SKELETON_STANDARDMALE);
			SkeletonObject.LoadASkeleton(content, SkeletonType.SKELETON_STANDARDFEMALE);
			SkeletonObject.LoadASkeleton(content, SkeletonType.SKELETON_BABY);
			
			switch (Main.gTrackNum)
			{
				case TrackNum.TRACK_NUM_DESERT:
					SkeletonObject.LoadASkeleton(content, SkeletonType.SKELETON_SWAMPBABOON);
					break;
				case TrackNum.TRACK_NUM_JUNGLE:
					SkeletonObject.LoadASkeleton(content, SkeletonType.SKELETON_JUNGLEGIANTDEATHWORM);
					break;
				case TrackNum.TRACK_NUM_ICE:
					SkeletonObject.LoadASkeleton(content, SkeletonType.SKELETON_BISON);
					SkeletonObject.LoadASkeleton(content, SkeletonType.SKELETON_CHILDBISON);
					break;
				case TrackNum.TRACK_NUM_CHINA:
					SkeletonObject.LoadASkeleton(content, SkeletonType.SKELETON_ICESLED);
					break;
				case TrackNum.TRACK_NUM_EGYPT:
					SkeletonObject.LoadASkeleton(content, SkeletonType.SKELETON_CAMEL);
					SkeletonObject.LoadASkeleton(content, SkeletonType.SKELETON_BABYCAMEL);
					SkeletonObject.LoadASkeleton(content, SkeletonType.SKELETON_FALLINPIT);
					break;
				case TrackNum.TRACK_NUM_EUROPE:
					SkeletonObject.LoadASkeleton(content, SkeletonType.SKELETON_BULL);
					SkeletonObject.LoadASkeleton(content, SkeletonType.SKELETON_TORNADO);
					break;
				case TrackNum.TRACK_NUM_SCANDINAVIA:
					SkeletonObject.LoadASkeleton(content, SkeletonType.SKELETON_POLARBEAR);
					break;
				case TrackNum.TRACK_NUM_ATLANTIS:
					SkeletonObject.LoadASkeleton(content, SkeletonType.SKELETON_LADY);
					break;
				case TrackNum.TRACK_NUM_STONEHENGE:
					SkeletonObject.LoadASkeleton(content, SkeletonType.SKELETON_STONEHINGE);
					break;
				
				case TrackNum.TRACK_NUM_CELTIC://celtic
					SkeletonObject.LoadASkeleton(content, SkeletonType.SKELETON_TORNADO);
					break;
			
			}
		}
		
		/// <summary>
		/// Appends in a fixed order, so each texture's list index follows from its position here;
		/// OrangeHide and RockFence are each added twice and take two indices. Inserting or
		/// removing a line shifts every later index, and calling this again appends a second set.
		/// </summary>
		public static void LoadFenceTextures(ContentManager content)
		{
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/OrangeHide") );
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/OrangeHide") );
			
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/ChinaFence1") );
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/ChinaFlags_Red") );
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/ChinaFlags_White") );
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/ChinaFlags_Yellow") );
			
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/hieroglyphs") );
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/xCamel") );
			
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/farmfence") );
			
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/AztecFence") ); 
			
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/RockFence") );
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/RockFence") );
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/RockPile") );
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/Tribal") );
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/Horns") );
			
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/Crete") );
			
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/VikingShields") ); //varies per track..ie crete doesnt use this one for example
			
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/OrangeRock") );
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/Seaweed1") );
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/Seaweed2") );
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/Seaweed3") );
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/Seaweed4") );
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/Seaweed5") );
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/Seaweed6") );
			
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/ChinaConcrete") );
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/ChinaDesign") );
			Fences.gFenceTextures.Add( content.Load<Texture2D>("Sprites/Fences/VikingFence") );
		}
		
		/// <summary>
		/// Copies the start-of-race player count and the local vehicle and character choice from
		/// the settings into the global player table; InitView calls it right after PlayGame_Init.
		/// </summary>
		private void CopySettingsToZenrerixStructs()
		{
			CroMagGame game = (CroMagGame)ScreenManager.Game;

			// set number of players in the race
			Player.gNumPlayersWhenGameStarted = (byte) game.Settings.numPlayersAtStart;

			// neccesary to set the local player vehicle and sex selection since NetworkManager copies 
			//  these in OnGameStart ... we overwrite it later with the proper selection once they
			//  are fetched from the network
			Player.gPlayerInfo[Player.LOCAL_PLAYER].vehicleType = (short)game.Settings.vehicleNum;
			Player.gPlayerInfo[Player.LOCAL_PLAYER].sex = (short)game.Settings.characterNum;
		}
		/// <summary>
		/// Allows the game to run logic such as updating the world,
		/// checking for collisions, gathering input, and playing audio.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		public override void Update (GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			// Update both advances the race and renders the current view into a render target;
			// Draw only composites. The order is: ready handshake, network bookkeeping, base
			// update, packet receive, pause countdown, race state, simulation, render, rumble and
			// game-over handling.
			CroMagGame game = (CroMagGame)C12Game.Game;
			// While the go signal is pending and the camera startup timer is under 0.2, the ready
			// message is sent again every Update; SendPlayerReadyMessage returns at once in local
			// modes or without a session.
			if (Player.gHostSaidGo == false && Camera.gCameraStartupTimer < 0.2f) {
				this.SendPlayerReadyMessage ();
			}

			if (Main.gMultiplayerMode == MultiplayerMode.Split)
			{
				// In split mode the global local-player number follows currentPlayer, so it
				// alternates between 0 and 1 with the view being rendered.
				Player.gLocalPlayerNum = currentPlayer;
			}

			Player.gLastUpdate = gameTime.TotalGameTime;
			
			if (networkSession != null)
			{
				printNetCounter -= gameTime.ElapsedGameTime;
				if (printNetCounter<TimeSpan.Zero)
				{
					printNetCounter = TimeSpan.FromSeconds(10);
				}

				//zero out all the control bits for the non-local players because we don't care about this ones info
				// EXCEPT in multiple controller version where we will need remote player button presses
				for (int i = 0; i < Player.gNumPlayersWhenGameStarted; i++) {
					// Outside split mode every player but the local one has both controlBits
					// fields zeroed each frame; this zeroing comes before ReceivePackets in the
					// frame.
					if (Main.gMultiplayerMode != MultiplayerMode.Split && i != Player.gLocalPlayerNum)
					{
						Player.gPlayerInfo[i].controlBits = Player.gPlayerInfo[i].controlBits_New = 0x00;
					}
				}
			}
			// Passes coveredByOtherScreen as false regardless of whether a screen such as the
			// pause menu covers this one.
			base.Update(gameTime, otherScreenHasFocus, false);
			initComplete = true;

			if (networkSession != null)
			{
				// Any exception while reading packets drops the session reference; later frames
				// then skip sending and receiving, and the game-over path no longer calls EndGame.
				try {
					this.ReceivePackets(gameTime);
				} 
				catch 
				{
					networkSession = null;
				}
			}
			
			if (Main.Difficulty < Main.gLowestDifficultyInRace)
			{
				Main.gLowestDifficultyInRace = Main.Difficulty;
			}

			// While paused the simulation and rendering stop, but the player terrain update still
			// runs and nothing new is rendered into the targets.
			if (Main.gPaused)
			{
				Terrain.DoPlayerTerrainUpdate();
				
				return;
			}

			// When the countdown passes zero it is disarmed, local modes freeze the simulation,
			// and the pause menu is pushed in every mode, so network races keep running beneath
			// it.
			if (timeUntilPause != TimeSpan.MaxValue)
			{
				timeUntilPause -= gameTime.ElapsedGameTime;
				if (timeUntilPause <= TimeSpan.Zero)
				{
					timeUntilPause = TimeSpan.MaxValue;
					if (Main.gMultiplayerMode == MultiplayerMode.Single ||
						Main.gMultiplayerMode == MultiplayerMode.Split)
					{
						Main.gPaused = true;
					}
					ScreenManager.AddScreen(new PausedMenuScreen(), null);
					// Forces a garbage collection at the moment the pause menu opens.
					GC.Collect();
				}
			}

			

			// The race counts as in progress only after it has started and while not paused; the
			// block below can clear it again once the track is completed.
			Misc.gRaceInProgress = (Misc.gRaceStarted && !Main.gPaused);

			// if all human players are done then stop the timer
			if (Misc.gRaceInProgress && Main.gTrackCompleted)
			{
				// assume everyone is done
				Misc.gRaceInProgress = false;

				// iterate on players
				for (int i = 0; i < Player.gNumPlayersWhenGameStarted; i++)
				{
						// network game
					if (Main.gNetGameStarted == true && 
						Main.gNetworkMode == NetworkMode.RACE &&
						Player.gPlayerInfo[i].isComputer == false)
					{
						// if any player is not done just set the race in progress back to true
						if (Player.gPlayerInfo[i].raceComplete == false)
						{
							// Outside a started network race no player resets the flag, so
							// completing the track stops race timing at once.
							Misc.gRaceInProgress = true;
						}
					}
				}
			}

			// The frame-rate figure is computed before MoveEverything and the game-mode update
			// run.
			Misc.CalcFramesPerSecond(gameTime);

			//AI - General manager actions and AI unit calcs
			Main.MoveEverything();
			
			Main.UpdateGameModeSpecifics();

			Terrain.DoPlayerTerrainUpdate();
			
			// allow rendering of multiple players in multiplayer split screen mode
				DrawSceneForPlayer(gameTime, currentPlayer);

			// setup next player for next Draw
			if (Main.gMultiplayerMode == MultiplayerMode.Split)
			{
				// The flip comes after rendering, so the next Update simulates and renders the
				// other player's view; in split mode each view refreshes every second Update.
				currentPlayer = (currentPlayer == 0) ? 1 : 0;
			}
			
			
			// Uses the index after the flip. The timer drops by elapsed seconds, and while it is
			// positive that player's pad rumbles at 0.8 on both motors; otherwise both motors are
			// set to zero. LOCAL_PLAYER maps to the controlling pad and any other index to the
			// second split-screen pad.
			if (Player.VibrationTimer[currentPlayer] > 0)
			{
				Player.VibrationTimer[currentPlayer] -= gameTime.ElapsedGameTime.TotalSeconds;
				
				if (currentPlayer == Player.LOCAL_PLAYER)
				{
					GamePad.SetVibration(game.ControllingPlayer.Value, 0.8f, 0.8f);
				} else
				{
					GamePad.SetVibration(game.SplitScreenPlayer2.Value, 0.8f, 0.8f);
				}
			}
			else
			{
				if (currentPlayer == Player.LOCAL_PLAYER)
				{
					GamePad.SetVibration(game.ControllingPlayer.Value, 0.0f, 0.0f);
				} else
				{
					GamePad.SetVibration(game.SplitScreenPlayer2.Value, 0.0f, 0.0f);
				}
			}

			// The cooldown only runs once the track is completed and no human player is still
			// racing.
			if (Main.gTrackCompleted && !Misc.gRaceInProgress)
			{
				Main.DoTrackCooldown();
			}

			// Game over ends the race; the branches below pick where the game goes next.
			if (Main.gGameOver)
			{
				Misc.gRaceInProgress = false;
				
				// if this is trial all we want to do is show
				// upsell screen
				if (C12Game.Game.IsTrial == true && Main.gTrackCompleted == true)
				{
					ShowBuyNow(null);
					return;
				}
				else if (Main.gNetworkMode != NetworkMode.None)
				{
					// release the session if we are hosting (and still hold it)
					if (this.networkSession != null && this.networkSession.IsHost)
					{
						this.networkSession.EndGame();
					}
					// Host and clients alike return to the multiplayer lobby.
					game.SetHeartBeatMode(CroMagGame.HeartBeatMode.MultiplayerLobby, true);
				}
				else
				{
					// Offline races go back to the main menu.
					game.SetHeartBeatMode(CroMagGame.HeartBeatMode.MainMenu, true);
				}
			}
		}

		/// <summary>
		/// Latched by the first ShowBuyNow call, because Update keeps reaching it every frame after
		/// game over.
		/// </summary>
		private bool showedBuyNow = false;
		/// <summary>
		/// If the controlling profile cannot buy, the game returns to the main menu with no upsell.
		/// Otherwise an UpsellScreen is pushed: OK removes it and opens the marketplace, or the
		/// sign-in guide if buying is still not possible; both OK and cancel then return to the
		/// main menu.
		/// </summary>
		private void ShowBuyNow(string purchaseText)
		{
			if (showedBuyNow) return;
			showedBuyNow = true;

			if (C12Game.CanBuyGame(this.ControllingPlayer.Value) == false)
			{
				CroMagGame game = (CroMagGame)C12Game.Game;
				game.SetHeartBeatMode(CroMagGame.HeartBeatMode.MainMenu, true);

				return;
			}

			var scr = new UpsellScreen(purchaseText);

			scr.OnOKClicked += (object o, EventArgs e) =>
			{
				Audio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUND_UI_ACCEPT, -0.5f, 1.0f, 1.0f);
				
				ScreenManager.RemoveScreen(scr);
				
				if (C12Game.CanBuyGame(this.ControllingPlayer.Value))
				{
					Guide.ShowMarketplace(this.ControllingPlayer.Value);
				}
				else
				{
					// Shows the sign-in guide with one pane and online profiles only.
					Guide.ShowSignIn(1, true);
				}

				CroMagGame game = (CroMagGame)C12Game.Game;
                game.SetHeartBeatMode(CroMagGame.HeartBeatMode.MainMenu, true);
			};

			scr.OnCancelClicked += (object o, EventArgs e) =>
			{
				Audio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUND_UI_CANCEL, -0.5f, 1.0f, 1.0f);

				CroMagGame game = (CroMagGame)C12Game.Game;
                game.SetHeartBeatMode(CroMagGame.HeartBeatMode.MainMenu, true);
			};

			// The opening sound takes a random value between 0.66 and 1.0 as its third argument
			// each time.
			Audio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUND_UI_OPEN, -0.5f, Random.RandomRange_Float(0.66f, 1.0f), 1.0f);

			ScreenManager.AddScreen(scr, this.ControllingPlayer);
		}
		/// <summary>
		/// Renders one view and its HUD into an off-screen target and switches back to the back
		/// buffer at the end. In split mode the target follows gLocalPlayerNum (0 goes to
		/// renderTarget1, anything else to renderTarget2); the player argument only chooses whose
		/// gamertag is drawn.
		/// </summary>
		protected void DrawSceneForPlayer(GameTime gameTime, int player)
		{
			if (!initComplete) return;
			ScreenManager.GraphicsDevice.Viewport = defaultViewport;
			if (Main.gMultiplayerMode == MultiplayerMode.Split)
			{
				ScreenManager.GraphicsDevice.SetRenderTarget( (Player.gLocalPlayerNum == 0)  ? renderTarget1 : renderTarget2);
			}
			else
			{
				ScreenManager.GraphicsDevice.SetRenderTarget(renderTarget1);
			}

			// Depth is enabled before the clear, so the target's depth buffer is cleared along
			// with its color.
			ScreenManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
			
			
			ScreenManager.GraphicsDevice.Clear (Color.CornflowerBlue);
			
			DrawScene(gameTime);
			// Called once per rendered view, right after the 3D scene and before the HUD.
			Terrain.ClearSupertileUsedBits();

			Sprites.gSpriteBatch.Begin();

				Infobar.DrawInfobar(ScreenManager.GraphicsDevice);

				// display gamertags in multiplayer split-screen mode
				if (Main.gMultiplayerMode == MultiplayerMode.Split)
				{
					// Centres the gamertag at the bottom of the pane: with pane base 0, pane width
					// 1280 and text 200 wide, x is 0 + 640 - 100 = 540, and y puts the text's
					// bottom edge on the pane's bottom.
					Vector2 stringSize = gamertagFont.MeasureString(Player.gPlayerInfo[player].gamertag);
					stringSize.X = Main.gPaneBase.X + Main.gPaneSize.X / 2 - stringSize.X / 2;
					stringSize.Y = Main.gPaneBase.Y + Main.gPaneSize.Y - stringSize.Y;

					// The LOCAL_PLAYER gamertag is drawn white and the other player's green.
					Sprites.gSpriteBatch.DrawString(gamertagFont, Player.gPlayerInfo[player].gamertag,
						stringSize, (player == Player.LOCAL_PLAYER) ? Color.White : Color.Green);
				}

			Sprites.gSpriteBatch.End();
			// Later drawing goes to the back buffer again; Draw reads these targets as textures.
			ScreenManager.GraphicsDevice.SetRenderTarget(null);
		}

		/// <summary>
		/// This is called when the game should draw itself.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		public override void Draw (GameTime gameTime)
		{
			// doing the drawing, in the draw portion we copy the generated screen
			// to the screen
			if (!initComplete) return;

			// for XNA, multiple screens are handled as targets

			ScreenManager.GraphicsDevice.SetRenderTarget(null);

				// Everything is drawn to the back buffer; the 3D work already happened in Update.
				ScreenManager.GraphicsDevice.Clear(Color.CornflowerBlue);

			Sprites.gSpriteBatch.Begin();

				// Each full-size target is squeezed to half the screen height. For 720 rows the
				// first covers y 0 to 359, and the second starts one row below the midpoint at y
				// 361 with height 360.
				if (Main.gMultiplayerMode == MultiplayerMode.Split)
				{
					Sprites.gSpriteBatch.Draw(renderTarget1,
						new Rectangle(0,
							0,
							renderTarget1.Width,
							renderTarget1.Height / 2),
						Color.White);
					Sprites.gSpriteBatch.Draw(renderTarget2,
						new Rectangle(0,
							renderTarget1.Height / 2 + 1,
							renderTarget2.Width,
							renderTarget2.Height / 2),
						Color.White);
				}
				else
				{
					// Outside split mode the single target is copied at full size.
					Sprites.gSpriteBatch.Draw(renderTarget1,
						new Rectangle(0,
							0,
							renderTarget1.Width,
							renderTarget1.Height),
						Color.White);
				}

			Sprites.gSpriteBatch.End();
			
		}
		
		/// <summary>
		/// Sets up the screens to be the same size.
		/// </summary>
		private void InitView() 
		{
			// set a global variable for static quick access to the graphicsDevice
			OGL_Support.graphicsDevice = ScreenManager.GraphicsDevice;
			
			// The modes are copied from the settings first, because SetupCameras and the
			// split-screen checks below read them.
			CroMagGame game = (CroMagGame)ScreenManager.Game;
			Main.gGameMode = game.Settings.gameMode;
			Main.gNetworkMode = game.Settings.networkMode;
			Main.gMultiplayerMode = game.Settings.multiplayerMode;
			// The cameras' aspect follows this race's multiplayer mode, so it is set up after it.
			SetupCameras();
			// Render order starts from the local player number as it stands here.
			currentPlayer = Player.gLocalPlayerNum;
			// CopySettingsToZenrerixStructs runs after PlayGame_Init and reads the Settings object
			// of ScreenManager.Game.
			Main.PlayGame_Init ();
			this.CopySettingsToZenrerixStructs();

			// The active supertile range is 9 by default and drops to 5 for a split-screen network
			// race.
			Terrain.gSuperTileActiveRange = 9;
			defaultViewport = OGL_Support.graphicsDevice.Viewport;

			if (Main.gMultiplayerMode == MultiplayerMode.Split)
			{
				if (Main.gNetworkMode == NetworkMode.RACE)
				{
					Terrain.gSuperTileActiveRange = 5;
				}
				HandleSplitScreenSetup ();
			} else
			{
				// Outside split mode the second local player slot is -1, meaning no second local
				// player.
				Player.LOCAL_PLAYER2 = -1;
			}

			// InitArea receives this screen's ContentManager, so assets it loads there are
			// released by UnloadContent.
			Main.InitArea(content);

			Main.gRestoring = false;
			
			
			// A 1x1 white texture, disposed in UnloadContent.
			DebugTexture = new Texture2D(OGL_Support.graphicsDevice, 1, 1);
			DebugTexture.SetData(new Color[] { Color.White });
		}
		
		/// <summary>
		/// Split mode uses half of the full viewport's aspect ratio; for a 1280x720 viewport that
		/// is 1.78 / 2, about 0.89.
		/// </summary>
		private void SetupCameras ()
		{
			if (Main.gMultiplayerMode == MultiplayerMode.Split)
			{
				Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
				OGL_Support.gCurrentAspectRatio = viewport.AspectRatio / 2.0f;
			} else
			{
				OGL_Support.gCurrentAspectRatio = ScreenManager.GraphicsDevice.Viewport.AspectRatio;
			}
		}
		
		
		private void DrawScene(GameTime gameTime)
		{
			// Camera matrices are updated first, so every pass below draws with this frame's view.
			OGL_Support.OGL_Camera_SetPlacementAndUpdateMatrices ();
			
			// set up some rendering states we need for 3D
			ScreenManager.GraphicsDevice.BlendState = BlendState.Opaque;
			// These 3D states are set again on every call, since the sprite batches used for the
			// HUD and objects change device state.
			ScreenManager.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
			ScreenManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
			
			ScreenManager.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

			
			// Terrain draws first with depth testing on.
			Terrain.DrawTerrain ();//note that most transparency is done as part of this step...calls extras after the supertile is drawn..ie sprites, torches, etc.
			
			// Skid marks draw after the terrain they lie on.
			SkidMarks.DrawSkidMarks ();
			
			// DrawObjects and UpdateFade each run inside their own Begin and End pair on the
			// shared sprite batch, and the fade comes last.
			Sprites.gSpriteBatch.Begin();

				Objects.DrawObjects ();

			Sprites.gSpriteBatch.End();
			
			Sprites.gSpriteBatch.Begin();
			
			OGL_Support.UpdateFade ();

			Sprites.gSpriteBatch.End();
		}

		/// <summary>
		/// Handle input, customized for this app
		/// </summary>
		/// <param name="input">The input</param>
		public override void HandleInput(InputState input, GameTime gameTime)
		{
			// Every control value for the local players is rebuilt from scratch each frame, so a
			// released button or key clears its bit.
			this.input = input;
			CroMagGame game = (CroMagGame)C12Game.Game;
			
			disconnectDetected = false;
			// Any pad connected last frame and disconnected now, on any of the MaxInputs slots,
			// requests a pause, whether or not it belongs to a racer.
			for (int i = 0 ; i < InputState.MaxInputs ; i++)
			{
				if (input.GamePadWasConnected[i] && input.CurrentGamePadStates[i].IsConnected == false)
				{
					disconnectDetected = true;
				}
			}
			if (disconnectDetected)
			{
				DoPause();
			}


			// Control bits and tilt are zeroed before the checks below OR or set new values.
			Player.gPlayerInfo[Player.LOCAL_PLAYER].controlBits = 0;
			Main.gAccelerometerValue[Player.LOCAL_PLAYER].X = 0.0f;
			Main.gAccelerometerValue[Player.LOCAL_PLAYER].Y = 0.0f;
			
			if (Main.gMultiplayerMode == MultiplayerMode.Split)
			{
				Player.gPlayerInfo[Player.LOCAL_PLAYER2].controlBits = 0;
				Main.gAccelerometerValue[Player.LOCAL_PLAYER2].X = 0.0f;
				Main.gAccelerometerValue[Player.LOCAL_PLAYER2].Y = 0.0f;
			}

			// once the race is complete and the cooldown has passed,
			//  a face button or back lets the host end the game
			PlayerIndex playerIndexInControl = PlayerIndex.One;
			if (Main.gTrackCompleted &&
				!Misc.gRaceInProgress &&
				Main.gTrackCompletedCoolDownTimer > 7.0f)
			{
				if (input.IsNewButtonPress(Buttons.A, null, ref playerIndexInControl) ||
					input.IsNewButtonPress(Buttons.B, null, ref playerIndexInControl) ||
					input.IsNewButtonPress(Buttons.X, null, ref playerIndexInControl) ||
					input.IsNewButtonPress(Buttons.Y, null, ref playerIndexInControl) ||
					input.IsNewButtonPress(Buttons.Back, null, ref playerIndexInControl))
				{
					// Only the controlling pad or the second split-screen pad counts, and only the
					// host of a live session sets game over; clients and offline races ignore the
					// press here.
					if ((playerIndexInControl == this.ControllingPlayer.Value) ||
						 game.SplitScreenPlayer2.HasValue &&
						 playerIndexInControl == game.SplitScreenPlayer2.Value)
					{
						if (networkSession != null && this.networkSession.IsHost == true)
						{
							Main.gGameOver = true;
							return;
						}
					}
				}
			} 

			// Back or Start on the controlling pad requests a deferred pause through DoPause.
			if(input.IsNewButtonPress(Buttons.Back, ControllingPlayer, ref playerIndexInControl) ||
				input.IsNewButtonPress(Buttons.Start, ControllingPlayer, ref playerIndexInControl))
			{
				DoPause();
			}

			// Once the track is completed and no human is still racing, no driving input is read.
			if (Main.gTrackCompleted &&
				!Misc.gRaceInProgress )
			{
				return;
			}
			
			if (this.ControllingPlayer.HasValue == true)
			{
				// The left stick's X and Y feed the rotation values used for steering input.
				Main.gAccelerometerZRot[Player.LOCAL_PLAYER] = input.CurrentGamePadStates[(int)this.ControllingPlayer.Value].ThumbSticks.Left.X;
				Main.gAccelerometerYRot[Player.LOCAL_PLAYER] = input.CurrentGamePadStates[(int)this.ControllingPlayer.Value].ThumbSticks.Left.Y;
			}

			if (Main.gMultiplayerMode == MultiplayerMode.Split && game.SplitScreenPlayer2.HasValue)
			{
				Main.gAccelerometerZRot[Player.LOCAL_PLAYER2] = input.CurrentGamePadStates[(int)game.SplitScreenPlayer2.Value].ThumbSticks.Left.X;
				Main.gAccelerometerYRot[Player.LOCAL_PLAYER2] = input.CurrentGamePadStates[(int)game.SplitScreenPlayer2.Value].ThumbSticks.Left.Y;
			}


			// The left mouse button stands in for a touch. The accelerate, reverse and handbrake
			// areas act on every frame the button is held; the item and pause areas act only on
			// the first frame of a press.
			if (input.MouseState.LeftButton == ButtonState.Pressed)
			{
				var touchPoint = new Point (input.MouseState.X, input.MouseState.Y);
				
				if (this.acceleratorForwardRect.Contains (touchPoint))
				{
					Infobar.gWobbleAccelerator = false;
					Player.gPlayerInfo[Player.LOCAL_PLAYER].controlBits |= CONTROL_BIT_ACCELERATE;
				}
				if (this.acceleratorReverseRect.Contains (touchPoint))
				{
					Infobar.gWobbleAccelerator = false;
					Player.gPlayerInfo[Player.LOCAL_PLAYER].controlBits |= CONTROL_BIT_BRAKE;
				}
				if (this.brakeRect.Contains (touchPoint))
				{
					Player.gPlayerInfo[Player.LOCAL_PLAYER].controlBits |= CONTROL_BIT_HANDBRAKE;
				}

				if (this.throwForwardRect.Contains (touchPoint))
				{
					if (gIsTouchNew)
					{
						Player.gPlayerInfo[Player.LOCAL_PLAYER].controlBits |= CONTROL_BIT_ITEM_USE;
					}
				}
				if (this.throwBackwardRect.Contains (touchPoint))
				{
					if (gIsTouchNew)
					{
						Player.gPlayerInfo[Player.LOCAL_PLAYER].controlBits |= CONTROL_BIT_ITEM_USE_REVERSE;
					}
				}
				if (this.pauseRect.Contains(touchPoint))
				{
					if (gIsTouchNew)
					{
						// The touch pause freezes the simulation only before a network game has
						// started, and pushes the menu at once instead of going through DoPause.
						if (!Main.gNetGameStarted)
						{
							Main.gPaused = true;
						}
						ScreenManager.AddScreen (new PausedMenuScreen(), ControllingPlayer);
					}
				}

				gIsTouchNew = false;
			}
			else
			{
				gIsTouchNew = true;
			}
			
			
			// Space or pad B holds the handbrake for the local player.
			if ( input.CurrentKeyboardStates[0].IsKeyDown(Keys.Space) || input.CurrentGamePadStates[(int)this.ControllingPlayer.Value].Buttons.B > 0){
				Player.gPlayerInfo[Player.LOCAL_PLAYER].controlBits |= CONTROL_BIT_HANDBRAKE;
			}
			
			// Keys and D-pad steer with a fixed tilt of 0.05 to the left or -0.05 to the right; if
			// both are held, the right check runs last and wins.
			if (input.CurrentKeyboardStates[0].IsKeyDown(Keys.A) || input.CurrentKeyboardStates[0].IsKeyDown(Keys.Left)|| input.CurrentGamePadStates[(int)this.ControllingPlayer.Value].DPad.Left == ButtonState.Pressed){
				Main.gAccelerometerValue[Player.LOCAL_PLAYER].Y = 0.05f;
			}

			if (input.CurrentKeyboardStates[0].IsKeyDown(Keys.D) || input.CurrentKeyboardStates[0].IsKeyDown(Keys.Right)|| input.CurrentGamePadStates[(int)this.ControllingPlayer.Value].DPad.Right == ButtonState.Pressed){
				Main.gAccelerometerValue[Player.LOCAL_PLAYER].Y = -0.05f;
			}

			// W or any right-trigger pull sets the accelerate bit and clears the accelerator
			// wobble flag.
			if (input.CurrentKeyboardStates[0].IsKeyDown(Keys.W) ||
			    input.CurrentGamePadStates[(int)this.ControllingPlayer.Value].Triggers.Right > 0)
			{
				Infobar.gWobbleAccelerator = false;
				Player.gPlayerInfo[Player.LOCAL_PLAYER].controlBits |= CONTROL_BIT_ACCELERATE;
			}

			// Throttle is the absolute difference of the triggers: right 0.8 with left 0.3 gives
			// 0.5, and both fully pressed give 0. Keys do not change it.
			Player.gPlayerInfo[Player.LOCAL_PLAYER].throttleLevel = Math.Abs(
				input.CurrentGamePadStates[(int)this.ControllingPlayer.Value].Triggers.Right -
				input.CurrentGamePadStates[(int)this.ControllingPlayer.Value].Triggers.Left);
				
			// S or any left-trigger pull sets the brake bit.
			if (input.CurrentKeyboardStates[0].IsKeyDown(Keys.S) ||
				input.CurrentGamePadStates[(int)this.ControllingPlayer.Value].Triggers.Left > 0)
			{
				Infobar.gWobbleAccelerator = false;
				Player.gPlayerInfo[Player.LOCAL_PLAYER].controlBits |= CONTROL_BIT_BRAKE;
			}

			// Player two's block mirrors the first player's on the second pad, but reads the same
			// keyboard, so one key press drives both local players.
			if (Main.gMultiplayerMode == MultiplayerMode.Split && game.SplitScreenPlayer2.HasValue)
			{
				
				if (input.CurrentKeyboardStates[0].IsKeyDown(Keys.Space) ||
					input.CurrentGamePadStates[(int)game.SplitScreenPlayer2.Value].Buttons.B > 0){
					Player.gPlayerInfo[Player.LOCAL_PLAYER2].controlBits |= CONTROL_BIT_HANDBRAKE;
				}
				
				if (input.CurrentKeyboardStates[0].IsKeyDown(Keys.A) || input.CurrentKeyboardStates[0].IsKeyDown(Keys.Left) ||
					input.CurrentGamePadStates[(int)game.SplitScreenPlayer2.Value].DPad.Left == ButtonState.Pressed)
				{
					Main.gAccelerometerValue[Player.LOCAL_PLAYER2].Y = 0.05f;
				}
				if (input.CurrentKeyboardStates[0].IsKeyDown(Keys.D) || input.CurrentKeyboardStates[0].IsKeyDown(Keys.Right) ||
					input.CurrentGamePadStates[(int)game.SplitScreenPlayer2.Value].DPad.Right == ButtonState.Pressed)
				{
					Main.gAccelerometerValue[Player.LOCAL_PLAYER2].Y = -0.05f;
				}
				if (input.CurrentKeyboardStates[0].IsKeyDown(Keys.W) ||
					input.CurrentGamePadStates[(int)game.SplitScreenPlayer2.Value].Triggers.Right > 0)
				{
					Infobar.gWobbleAccelerator = false;
					Player.gPlayerInfo[Player.LOCAL_PLAYER2].controlBits |= CONTROL_BIT_ACCELERATE;
				}

				Player.gPlayerInfo[Player.LOCAL_PLAYER2].throttleLevel = Math.Abs(
					input.CurrentGamePadStates[(int)game.SplitScreenPlayer2.Value].Triggers.Right - 
					input.CurrentGamePadStates[(int)game.SplitScreenPlayer2.Value].Triggers.Left);
				
				if (input.CurrentKeyboardStates[0].IsKeyDown(Keys.S) ||
					input.CurrentGamePadStates[(int)game.SplitScreenPlayer2.Value].Triggers.Left > 0)
				{
					Infobar.gWobbleAccelerator = false;
					Player.gPlayerInfo[Player.LOCAL_PLAYER2].controlBits |= CONTROL_BIT_BRAKE;
				}
			}
			
			//---------------- handle demo input

			//turn camera around
			if (input.IsNewButtonPress (Buttons.LeftShoulder, this.ControllingPlayer, ref playerIndexInControl))
			{
				// Left shoulder toggles the first camera between normal and rear view on each new
				// press.
				if (Camera.gCameraMode [0] == CameraMode.CAMERA_TYPE_NORMAL)
				{
					Camera.gCameraMode [0] = CameraMode.CAMERA_TYPE_REARVIEW;
				} else
				{
					Camera.gCameraMode [0] = CameraMode.CAMERA_TYPE_NORMAL;
				}
			}
			
			// Item bits are set only on the frame a key or button goes down, so holding does not
			// repeat the action.
			if (input.IsNewKeyPress(Keys.Up, this.ControllingPlayer, ref playerIndexInControl)
				|| input.IsNewButtonPress(Buttons.Y, this.ControllingPlayer, ref playerIndexInControl))
			{
				Player.gPlayerInfo[Player.LOCAL_PLAYER].controlBits |= CONTROL_BIT_ITEM_USE;
			}
			
			if (input.IsNewKeyPress(Keys.Down, this.ControllingPlayer, ref playerIndexInControl) ||
				input.IsNewButtonPress(Buttons.A, this.ControllingPlayer, ref playerIndexInControl))
			{
				Player.gPlayerInfo[Player.LOCAL_PLAYER].controlBits |= CONTROL_BIT_ITEM_USE_REVERSE;
			}
			
			if (input.IsNewKeyPress(Keys.Space, this.ControllingPlayer, ref playerIndexInControl) ||
				input.IsNewButtonPress(Buttons.X, this.ControllingPlayer, ref playerIndexInControl))
			{
				// Space also sets the handbrake each frame it is held, so a new Space press
				// triggers boost and handbrake together.
				Player.gPlayerInfo[Player.LOCAL_PLAYER].controlBits |= CONTROL_BIT_USE_BOOST;
			}

			if (Main.gMultiplayerMode == MultiplayerMode.Split && game.SplitScreenPlayer2.HasValue)
			{

				// Player two's Back or Start also requests a pause.
				if (input.IsNewButtonPress(Buttons.Back, game.SplitScreenPlayer2, ref playerIndexInControl) ||
					input.IsNewButtonPress(Buttons.Start, game.SplitScreenPlayer2, ref playerIndexInControl))
				{
					DoPause();
				}

				// Player two's shoulder button toggles the second camera slot.
				if (input.IsNewButtonPress (Buttons.LeftShoulder, game.SplitScreenPlayer2, ref playerIndexInControl))
				{
					if (Camera.gCameraMode [1] == CameraMode.CAMERA_TYPE_NORMAL)
					{
						Camera.gCameraMode [1] = CameraMode.CAMERA_TYPE_REARVIEW;
					} else
					{
						Camera.gCameraMode [1] = CameraMode.CAMERA_TYPE_NORMAL;
					}
				}

				if (input.IsNewKeyPress(Keys.Up, game.SplitScreenPlayer2, ref playerIndexInControl) ||
					input.IsNewButtonPress(Buttons.Y, game.SplitScreenPlayer2, ref playerIndexInControl))
				{
					Player.gPlayerInfo[Player.LOCAL_PLAYER2].controlBits |= CONTROL_BIT_ITEM_USE;
				}
				if (input.IsNewKeyPress(Keys.Down, game.SplitScreenPlayer2, ref playerIndexInControl) ||
					input.IsNewButtonPress(Buttons.A, game.SplitScreenPlayer2, ref playerIndexInControl))
				{
					Player.gPlayerInfo[Player.LOCAL_PLAYER2].controlBits |= CONTROL_BIT_ITEM_USE_REVERSE;
				}
				if (input.IsNewKeyPress(Keys.Space, this.ControllingPlayer, ref playerIndexInControl) ||
				    input.IsNewButtonPress(Buttons.X, game.SplitScreenPlayer2, ref playerIndexInControl))
				{
					Player.gPlayerInfo[Player.LOCAL_PLAYER2].controlBits |= CONTROL_BIT_USE_BOOST;
				}
			}
			
			// Number keys 1 to 5 give the local player a powerup through AddPOW.
			if (input.IsNewKeyPress(Keys.D1, this.ControllingPlayer, ref playerIndexInControl)){AddPOW(PowerupType.FAR_TORCH);}
			if (input.IsNewKeyPress(Keys.D2, this.ControllingPlayer, ref playerIndexInControl)){AddPOW(PowerupType.BUG);}
			if (input.IsNewKeyPress(Keys.D3, this.ControllingPlayer, ref playerIndexInControl)){AddPOW(PowerupType.COUGH);}
			if (input.IsNewKeyPress(Keys.D4, this.ControllingPlayer, ref playerIndexInControl)){AddPOW(PowerupType.BEARTRAP);}
			if (input.IsNewKeyPress(Keys.D5, this.ControllingPlayer, ref playerIndexInControl)){AddPOW(PowerupType.TORCH);}

			// Escape exits the whole game at once, with no pause or confirmation.
			if (input.CurrentKeyboardStates[0].IsKeyDown(Keys.Escape))
			{
				ScreenManager.Game.Exit();
			}
		}
		
		/// <summary>
		/// Does nothing while already paused; otherwise it arms the 20 ms countdown, and calls
		/// inside that window restart it.
		/// </summary>
		private void DoPause()
		{
			if (!Main.gPaused)
			{
				timeUntilPause = TimeSpan.FromMilliseconds(20);
			}
		}
		
		/// <summary>
		/// Replaces whatever powerup the local player held with nine of the given type and sets
		/// attackTimer to 1.0.
		/// </summary>
		private void AddPOW(PowerupType powType)
		{
			Player.gPlayerInfo[Player.LOCAL_PLAYER].powType = powType;
			Player.gPlayerInfo[Player.LOCAL_PLAYER].powQuantity = 9;
			Player.gPlayerInfo[Player.LOCAL_PLAYER].attackTimer = 1.0f;
		}

		// once a player has completed all the loading and is ready, they send a message
		// so the host knows when everyone is ready
		private void SendPlayerReadyMessage()
		{
			// no reason to wait for "ready" in any single player mode, nor without a session
			if (Main.gMultiplayerMode == MultiplayerMode.Single ||
				Main.gMultiplayerMode == MultiplayerMode.Split ||
				networkSession == null)
			{
				return;
			}

			// Each local gamer writes the same message and sends it unreliably; send failures are
			// ignored, and Update repeats the call every frame while the go signal is pending.
			MultiplayerMessage msg = new MultiplayerMessage();
			msg.MsgType = MultiplayerMessage.MessageType.PlayerReady;
			
			foreach ( LocalNetworkGamer gamer in networkSession.LocalGamers )
			{
				try {
					msg.Write(packetWriter);
					gamer.SendData(packetWriter, SendDataOptions.None);
				} catch {
				}
			}
		}
		
		// only the server can send this message
		private void SendHostSaidGo()
		{
			// Only a local gamer that is the host sends this, with reliable delivery, so receivers
			// in ReceivePackets set gHostSaidGo.
			MultiplayerMessage msg = new MultiplayerMessage();
			msg.MsgType = MultiplayerMessage.MessageType.HostSaidGo;
			
			foreach ( LocalNetworkGamer gamer in networkSession.LocalGamers )
			{
				if (gamer.IsHost)
				{
					msg.Write(packetWriter);
					gamer.SendData(packetWriter, SendDataOptions.Reliable);
				}
			}
		}
		
		/// <summary>
		/// Helper for reading incoming network packets.
		/// </summary>
		private void ReceivePackets(GameTime gameTime)
		{
			// Drains every local gamer's queue and dispatches on the header type; message types
			// with no case here are skipped. When ReceiveNetPlayerData returns true, reading stops
			// for that gamer this frame and the rest stays queued for the next Update.
			foreach ( LocalNetworkGamer gamer in networkSession.LocalGamers )
			{
				bool abort = false;
				while (gamer.IsDataAvailable && !abort)
				{
					NetworkGamer sender;
					gamer.ReceiveData(packetReader, out sender);
					MultiplayerMessage.MessageType msgType = MultiplayerMessage.ReadHeader(packetReader);
					switch (msgType)
					{
						case MultiplayerMessage.MessageType.ControlUpdate:
						{
							if (Player.ReceiveNetPlayerData(sender.Gamertag, packetReader))
							{
								abort = true;
							}
							break;
						}
						case MultiplayerMessage.MessageType.HostSaidGo:
						{
							// A client that receives the go signal sets the flag, which stops
							// Update from sending further ready messages.
							Player.gHostSaidGo = true;
							break;
						}
						case MultiplayerMessage.MessageType.PlayerReady:
						{
							// PlayerIdFromGamertag returns -1 for a gamer not in the player list
							// (see the GamerLeft handler); such a message marks nobody ready.
							short readyPlayerId = Player.PlayerIdFromGamertag(sender.Gamertag);
							if (readyPlayerId != -1)
							{
								readyPlayers[readyPlayerId] = true;
							}
							// The host counts ready slots across gMaxPlayers and sends go once the
							// count reaches the number of gamers in the session; with three
							// gamers, go follows the third distinct ready. Repeated ready messages
							// only set the same slot again, and the gHostSaidGo check keeps go to
							// a single send.
							if (gamer.IsHost)
							{
								int readyPlayerCount = 0;
								for (int i = 0; i < Player.gMaxPlayers; i++)
								{
									if (readyPlayers[i]) readyPlayerCount++;
								}
								if (readyPlayerCount >= networkSession.AllGamers.Count &&
								    Player.gHostSaidGo == false)
								{
									Player.gHostSaidGo = true;
									
									this.SendHostSaidGo();
								}
							}
						    break;
						}
						case MultiplayerMessage.MessageType.DropTorchAtBase:
						{
							// Torch and tag messages are handed to the player code with the
							// sender's gamertag and the reader positioned after the header.
							Player.ReceiveDropTorchAtBaseMessage(sender.Gamertag, packetReader);
							break;
						}
						case MultiplayerMessage.MessageType.DropTorch:
						{
							Player.ReceiveDropTorchMessage(sender.Gamertag, packetReader);
							break;
						}
						case MultiplayerMessage.MessageType.GotTorch:
						{
							Player.ReceiveGotTorchMessage(sender.Gamertag, packetReader);
							break;
						}
						case MultiplayerMessage.MessageType.WhoIsTagged:
						{
							Player.ReceiveWhoIsTaggedMessage(sender.Gamertag, packetReader);
							break;
						}
					}
				}
			}
		}
	}
}
