/*
 * Runs the top-level game loop and moves the player between menu, lobby and race screens. The
 * constructor adds a screen manager as a component, and base Update and Draw then drive it;
 * Initialize and LoadContent set up the shared game globals, sounds and sprites, and start a
 * two-second splash countdown. Update counts the splash down, then calls SetHeartBeatMode, which
 * records the new mode and hands one freshly built screen to LoadingScreen.Load. Any exception
 * thrown during Update raises a crash flag and shows a message box. While that flag is set, Update
 * and Draw do nothing, until the box's callback loads the start screen again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input.Touch;
using quarato.CroMagRally.Screens;
using quarato.XNA;
using quarato.XNA.ScreenManager;
using quarato.XNA.Debug;
using quarato.Zenrerix;
using Microsoft.Xna.Framework.Net;

namespace quarato.CroMagRally
{
    public class CroMagGame : C12Game
    {
        private static Color bgColor = new Color(197, 166, 135);

        /// <summary>
        /// Holds the player's current choices for one run through the menus. Screens read and write
        /// it through Settings. MainMenuScreen_Init replaces it with a new instance, so every field
        /// goes back to its default each time the main menu is entered.
        /// </summary>
        public class GameInfo
        {
            /// <summary>
            /// Starts at the maximum player count. The select-game handlers set it to 2 when the
            /// multiplayer mode is Single.
            /// </summary>
            public int numPlayersAtStart = GlobalMembersPlayer.gMaxPlayers;

            public bool isMusicOn;
            public bool isSoundFxOn;
            public bool isVibration;
            public Difficulty difficulty;
            public int steeringSensitivity;
            public bool isDriverPOV;
            public bool isInvertSteeringInReverse;

            public GameMode gameMode;
            public NetworkMode networkMode;
            public MultiplayerMode multiplayerMode;
            public Age age;
            public TrackNum trackNum;
            public VehicleNum vehicleNum;
            public CharacterNum characterNum;
        }

        /// <summary>
        /// Each value has its own case in SetHeartBeatMode, and each case loads exactly one screen.
        /// </summary>
        public enum HeartBeatMode
        {
            MainMenu,
            SelectMode,
            DoMultiplayer,
            SelectMultiplayerGameType,
            CreateOrFindSession,
            MultiplayerLobby,
            SelectTrack,
            SelectVehicle,
            SelectCharacter,
            PlayGame,
            StartScreen
        }

        /// <summary>
        /// Starts at MaxValue, so subtracting frame times cannot reach zero before HandleLaunch
        /// sets the real two-second delay.
        /// </summary>
        TimeSpan timeUntilDismissSplash = TimeSpan.MaxValue;
        int gTrackNum = -1;
        public int CurrentTrackNum { get { return gTrackNum; } }

	    /// <summary>
	    /// Set by the catch block in Update and cleared in GetMBResult. While it is true, Update
	    /// skips the splash logic and base.Update, and Draw returns before drawing anything.
	    /// </summary>
	    bool inCrashHandler;
        /// <summary>
        /// Passed to every LoadingScreen.Load call. The sign-out handler also compares it with the
        /// gamer who signed out; when it is null that comparison is false.
        /// </summary>
        public PlayerIndex? ControllingPlayer = null;
        public PlayerIndex? SplitScreenPlayer2 = null;
        /// <summary>
        /// Read only by PlayGame_Init. SetHeartBeatMode resets it to false after every transition,
        /// so it affects only the next mode change that is made while it is set.
        /// </summary>
        public bool Rehydrate;
        GameInfo gameInfo = new GameInfo();
        StringBuilder sb = new StringBuilder();

        HeartBeatMode currentHeartBeatMode;
        public HeartBeatMode CurrentHeartBeatMode { get { return currentHeartBeatMode; } }

        PlayerInfoType player;

        public CroMagGame()
            : base(1280, 720)
        {
            // Trial status is read once, at construction.
            Game.IsTrial = Guide.IsTrialMode;

            screenManager = new ScreenManager(this);
            Components.Add(screenManager);
            
            safeAreaOverlay = null;

            // Session invites accepted at any time are forwarded to NetworkSessionComponent
            // together with the screen manager, whatever screen is current.
            NetworkSession.InviteAccepted += delegate(object sender, InviteAcceptedEventArgs e)
            {
                NetworkSessionComponent.InviteAccepted(screenManager, e);
            };

            // Strings is fixed to the en-US culture for every lookup.
            Strings.Culture = new System.Globalization.CultureInfo("en-US");
        }

        /// <summary>
        /// Any exception from loading achievement progress is swallowed, so startup goes on without
        /// it. CroMag_Initialize runs before base.Initialize because XNA's base.Initialize calls
        /// LoadContent, which loads sounds and sprites into the globals.
        /// </summary>
        protected override void Initialize()
        {
            try
            {
                LIVESupport.LoadAchievementProgress();
            }
            catch (Exception)
            {
            }
            GlobalMembersMain.CroMag_Initialize(screenManager.Game.Content);

            player = new PlayerInfoType();
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);
            base.Initialize();
        }

        /// <summary>
        /// The two checks are independent. If the controlling player signs out, the game returns to
        /// the start screen. If the second split-screen player signs out, the game leaves only when
        /// a split-screen race is in progress, and that player is cleared in every case.
        /// </summary>
        void SignedInGamer_SignedOut(Object sender, SignedOutEventArgs e)
        {
            if (e.Gamer.PlayerIndex == ControllingPlayer)
            {
                SetHeartBeatMode(HeartBeatMode.StartScreen, false);
            }

            if (e.Gamer.PlayerIndex == SplitScreenPlayer2)
            {
                if (currentHeartBeatMode == HeartBeatMode.PlayGame && GlobalMembersMain.gMultiplayerMode == MultiplayerMode.Split)
                {
                    SetHeartBeatMode(HeartBeatMode.StartScreen, false);
                }
                SplitScreenPlayer2 = null;
            }
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            // Each file name in gSoundFiles is loaded from the Sounds content folder into the same
            // index of gSoundEffects, so both arrays must line up by index.
            for (int i = 0; i < GlobalMembersAudio.gSoundFiles.Length; i++)
            {
                GlobalMembersAudio.gSoundEffects[i] = screenManager.Game.Content.Load<SoundEffect>("Sounds\\" + GlobalMembersAudio.gSoundFiles[i]);
            }

            GlobalMembersSprites.LoadSpriteFile(screenManager.Game.Content, SpriteGroup.Xbox);

            HandleLaunch();
        }

        void HandleLaunch()
        {
            // The countdown starts only after content has loaded, so load time does not eat into
            // the splash.
            timeUntilDismissSplash = TimeSpan.FromSeconds(2);
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            try
            {
                if (!inCrashHandler)
                {
                    // The countdown runs only while the splash is shown. Clearing ShowSplash
                    // afterwards makes the switch happen once; for example, fixed 1/60 s frames
                    // reach zero after 120 frames.
                    if (ShowSplash)
                    {
                        timeUntilDismissSplash -= gameTime.ElapsedGameTime;
                        if (timeUntilDismissSplash <= TimeSpan.Zero)
                        {
                            SetHeartBeatMode(HeartBeatMode.StartScreen, true);
                            ShowSplash = false;
                        }
                    }

                    base.Update(gameTime);
                }
            }
            catch (Exception e)
            {
                // The flag is set before the message box opens, so the following frames stop
                // updating and drawing the screens that threw.
                inCrashHandler = true;

                List<string> options = new List<string>();

                options.Add(Strings.quit);

                // Put together a message to the user.
                string messageBoxText = string.Format("{0}: '{1}'", Strings.cromag_crashed, e.Message);

                // The box is asynchronous and offers a single Quit option, which is index 0 and
                // the default. Its result arrives later in GetMBResult.
                Guide.BeginShowMessageBox(Strings.crash, messageBoxText, options, 0, MessageBoxIcon.Alert, GetMBResult, null);
            }
        }

        /// <summary>
        /// Runs when the crash box closes, maybe on another thread. It clears the flag only after
        /// switching screens, so Update and Draw resume on the new start screen, not the broken ones.
        /// </summary>
        protected void GetMBResult(IAsyncResult r)
        {
            Guide.EndShowMessageBox(r);
            SetHeartBeatMode(HeartBeatMode.StartScreen, true);
            inCrashHandler = false;
        }

        protected override void Draw(GameTime gameTime)
        {
            // The crash flag suppresses drawing as well as updating.
            if (inCrashHandler)
                return;

            GraphicsDevice.Clear(Color.Black);

            base.Draw(gameTime);
        }

        #region State Machine Functions

        /// <summary>
        /// Each _Init method below builds a new screen and hands it to LoadingScreen.Load for
        /// ControllingPlayer. Only PlayGame_Init passes true as the second argument.
        /// </summary>
        void StartScreen_Init()
        {
            LoadingScreen.Load(screenManager, false, ControllingPlayer, new PressStartScreen());
        }

        void MainMenuScreen_Init(bool restartMusic)
        {
            // Resets every menu choice and clears the network mode each time the main menu is
            // entered.
            gameInfo = new GameInfo();
            LoadingScreen.Load(screenManager, false, ControllingPlayer, new MainMenuScreen(restartMusic));
            GlobalMembersMain.gNetworkMode = NetworkMode.None;
        }

        void SetupMultiplayer_Init()
        {
            LoadingScreen.Load(screenManager, false, ControllingPlayer, new MultiplayerNetworkScreen());
        }

        void SelectMultiplayerGameType_Init()
        {
            LoadingScreen.Load(screenManager, false, ControllingPlayer, new SelectMultiplayerGameScreen());
        }

        void CreateOrFindSession_Init()
        {
            // Reads the multiplayer mode from Settings at the moment of the call, as the
            // select-game handlers left it.
            LoadingScreen.Load(screenManager, false, ControllingPlayer, new CreateOrFindSessionScreen(Settings.multiplayerMode));
        }

        void MultiplayerLobby_Init()
        {
            LoadingScreen.Load(screenManager, false, ControllingPlayer, new LobbyScreen());
        }

        void SelectMode_Init()
        {
            LoadingScreen.Load(screenManager, false, ControllingPlayer, new SelectModeScreen());
        }

        void SelectSingleTrack_Init()
        {
            LoadingScreen.Load(screenManager, false, ControllingPlayer, new SelectTrackScreen());
        }

        void SelectVehicle_Init()
        {
            LoadingScreen.Load(screenManager, false, ControllingPlayer, new SelectVehicleScreen());
        }

        void SelectCharacter_Init()
        {
            LoadingScreen.Load(screenManager, false, ControllingPlayer, new SelectCharacterScreen());
        }

        void PlayGame_Init()
        {
            // Rehydrate is read here before SetHeartBeatMode resets it to false.
            LoadingScreen.Load(screenManager, true, ControllingPlayer, new MainGameScreen(this.Rehydrate));
        }

        #endregion

        /// <summary>
        /// The mode is stored before the screen loads, so CurrentHeartBeatMode already reports the
        /// new mode. Only the MainMenu case uses restartMusic.
        /// </summary>
        public void SetHeartBeatMode(HeartBeatMode mode, bool restartMusic = false)
        {
            currentHeartBeatMode = mode;
            switch (mode)
            {
                case HeartBeatMode.StartScreen:
                    StartScreen_Init();
                    break;
                case HeartBeatMode.MainMenu:
                    MainMenuScreen_Init(restartMusic);
                    break;
                case HeartBeatMode.SelectMode:
                    SelectMode_Init();
                    break;
                case HeartBeatMode.DoMultiplayer:
                    SetupMultiplayer_Init();
                    break;
                case HeartBeatMode.SelectMultiplayerGameType:
                    SelectMultiplayerGameType_Init();
                    break;
                case HeartBeatMode.CreateOrFindSession:
                    CreateOrFindSession_Init();
                    break;
                case HeartBeatMode.MultiplayerLobby:
                    MultiplayerLobby_Init();
                    break;
                case HeartBeatMode.SelectTrack:
                    SelectSingleTrack_Init();
                    break;
                case HeartBeatMode.SelectVehicle:
                    SelectVehicle_Init();
                    break;
                case HeartBeatMode.SelectCharacter:
                    SelectCharacter_Init();
                    break;
                case HeartBeatMode.PlayGame:
                    PlayGame_Init();
                    break;
            }
            Rehydrate = false;
        }

        public GameInfo Settings
        {
            get { return gameInfo; }
            private set { gameInfo = value; }
        }

        public PlayerInfoType Player { get { return player; } }

        protected SafeAreaOverlay safeAreaOverlay;
        ScreenManager screenManager;
        #region Achievements

        /// <summary>
        /// Each progress counter is checked on its own, so one call can award several achievements:
        /// any achievement whose counter equals -1 is awarded.
        /// </summary>
        public override void AwardAchievements()
        {
            if (LIVESupport.CroMagManProgress == -1)
                LIVESupport.AwardAchievement(LIVESupport.CroMagManAchievement);
            if (LIVESupport.OldWorldManProgress == -1)
                LIVESupport.AwardAchievement(LIVESupport.OldWorldManAchievement);
            if (LIVESupport.NewWorldManProgress == -1)
                LIVESupport.AwardAchievement(LIVESupport.NewWorldManAchievement);
            if (LIVESupport.GotTheCakeProgress == -1)
                LIVESupport.AwardAchievement(LIVESupport.GotTheCakeAchievement);
            if (LIVESupport.HungryManProgress == -1)
                LIVESupport.AwardAchievement(LIVESupport.HungryManAchievement);
            if (LIVESupport.ClearCoatProgress == -1)
                LIVESupport.AwardAchievement(LIVESupport.ClearCoatAchievement);
            if (LIVESupport.NiceViewProgress == -1)
                LIVESupport.AwardAchievement(LIVESupport.NiceViewAchievement);
            if (LIVESupport.PiltdownManProgress == -1)
                LIVESupport.AwardAchievement(LIVESupport.PiltdownManAchievement);
            if (LIVESupport.KeepItCleanProgress == -1)
                LIVESupport.AwardAchievement(LIVESupport.KeepItCleanAchievement);
            if (LIVESupport.BrogTheDistanceProgress == -1)
                LIVESupport.AwardAchievement(LIVESupport.BrogTheDistanceAchievement);
            if (LIVESupport.GragTheDistanceProgress == -1)
                LIVESupport.AwardAchievement(LIVESupport.GragTheDistanceAchievement);
            if (LIVESupport.CollectorProgress == -1)
                LIVESupport.AwardAchievement(LIVESupport.CollectorAchievement);
            if (LIVESupport.GoingForSpeedProgress == -1)
                LIVESupport.AwardAchievement(LIVESupport.GoingForSpeedAchievement);
            if (LIVESupport.OmegaProgress == -1)
                LIVESupport.AwardAchievement(LIVESupport.OmegaManAchievement);
        }

        #endregion
    }
}
