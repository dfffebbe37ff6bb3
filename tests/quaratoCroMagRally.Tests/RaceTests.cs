/*
 * Drives the whole game through its screen manager to check races end to end: loading every track,
 * finishing a race and recording it, gather mode, pausing, exiting through the guide, split
 * screen, crash handling, input mapping and placing. StartRace goes to the main menu, writes the
 * race settings and asks for PlayGame. Drive and DriveUntil then advance game time in fixed 0.1 s
 * frames, giving held keys to the top screen before each update. Tests that change global state,
 * such as difficulty, the split-screen session or the player IDs, put it back in finally blocks.
 * InFullGame wraps a body so the trial, the progress and the data file are restored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using quarato.CroMagRally.Screens;
using quarato.XNA.ScreenManager;
using quarato.Zenrerix;
using Xunit;

namespace quarato.CroMagRally.Tests
{
    using Main = quarato.Zenrerix.GlobalMembersMain;
    using Player = quarato.Zenrerix.GlobalMembersPlayer;

    /// <summary>
    /// Sharing the "Game" collection keeps these tests from running in parallel with each other,
    /// which matters because they all change the same game and its static state.
    /// </summary>
    [Collection("Game")]
    public class RaceTests
    {
        /// <summary>
        /// One driven frame of game time, so Drive(2.5) runs 25 frames and Drive(0.1) runs one.
        /// </summary>
        static readonly TimeSpan Step = TimeSpan.FromSeconds(0.1);

        GameFixture fixture;
        /// <summary>
        /// Running total of game time given to every GameTime built here; it advances by Step each
        /// frame and starts at zero in each test instance.
        /// </summary>
        TimeSpan clock;

        public RaceTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Starts a race as the character screen does: the settings, then the PlayGame mode.
        /// </summary>
        MainGameScreen StartRace(TrackNum track, GameMode mode)
        {
            // The controlling player is set before the menu is reached, and the settings are
            // written only once the main menu is up and before PlayGame is requested.
            fixture.Game.ControllingPlayer = PlayerIndex.One;
            fixture.Game.SetHeartBeatMode(CroMagGame.HeartBeatMode.MainMenu);
            fixture.WaitFor<MainMenuScreen>();
            fixture.Game.Settings.trackNum = track;
            fixture.Game.Settings.gameMode = mode;
            fixture.Game.Settings.characterNum = CharacterNum.CHARACTER_GRAG;
            fixture.Game.SetHeartBeatMode(CroMagGame.HeartBeatMode.PlayGame);
            return fixture.WaitFor<MainGameScreen>();
        }

        /// <summary>
        /// Runs the screens at 10 frames a second of game time (the race's own step is capped
        /// there), with the keys held, as the screen manager runs them each frame.
        /// </summary>
        void Drive(double seconds, params Keys[] held)
        {
            // The frame count comes from seconds * 10 compared as a double, so 2.5 s gives frames
            // 0 to 24 and 9 s gives 90 frames.
            for (int i = 0; i < seconds * 10; i++)
            {
                // With no keys held, no input is handed over at all, so the top screen gets no
                // HandleInput call that frame.
                if (held.Length > 0)
                {
                    // A fresh InputState each frame means keys from one call never carry over into
                    // the next; only keyboard slot 0 is filled.
                    InputState input = new InputState();
                    input.CurrentKeyboardStates[0] = new KeyboardState(held);
                    // Input goes straight to the top screen, not through the screen manager, and
                    // carries the clock from before this frame's step.
                    fixture.Top.HandleInput(input, new GameTime(clock, Step));
                }
                clock += Step;
                // The update sees the clock already moved on by one Step, with Step as the elapsed
                // time.
                fixture.ScreenManager.Update(new GameTime(clock, Step));
            }
        }

        void DriveUntil(Func<bool> done, double maxSeconds, params Keys[] held)
        {
            // The condition is checked before every 0.1 s frame, so the loop stops as soon as it
            // holds; maxSeconds 80 allows at most 800 frames.
            for (int i = 0; i < maxSeconds * 10 && !done(); i++)
                Drive(0.1, held);
            // Checked once more after the loop, so running out of frames fails with the time limit
            // in the message.
            Assert.True(done(), "not reached within " + maxSeconds + " s");
        }

        /// <summary>
        /// Runs the body in the full game and puts the trial, the saved progress and its file back.
        /// </summary>
        void InFullGame(Action body)
        {
            // The data file is kept outermost, the full game inside it, and the saved progress
            // innermost around the body, so each is restored in reverse order.
            Menus.KeepingDataFile(delegate { Menus.FullGame(fixture, delegate { Menus.KeepingProgress(body); }); });
        }

        [Fact]
        public void EveryTrackLoads()
        {
            // A race is started first so that even the first track in the loop has a previous race
            // whose detail texture can be checked.
            StartRace(TrackNum.TRACK_NUM_DESERT, GameMode.GAME_MODE_SINGLE);
            Array tracks = Enum.GetValues(typeof(TrackNum));
            // The track count is pinned, so adding or removing a TrackNum member fails here before
            // any track is loaded.
            Assert.Equal(17, tracks.Length);
            foreach (TrackNum track in tracks)
            {
                // the race before frees what it loaded
                Texture2D detail = GlobalMembersTerrain.TerrainDetailTexture;
                // Cleared before each load so the asserts below prove this race set them, rather
                // than the one before.
                GlobalMembersCheckpoints.gNumCheckpoints = 0;
                LevelInfo.CurrentLevel = null;
                fixture.Game.Settings.trackNum = track;
                // PlayGame is requested again straight from the running race, without going back
                // through the menu.
                fixture.Game.SetHeartBeatMode(CroMagGame.HeartBeatMode.PlayGame);
                fixture.WaitFor<MainGameScreen>();
                Assert.True(GlobalMembersCheckpoints.gNumCheckpoints > 0, track.ToString());
                Assert.NotNull(LevelInfo.CurrentLevel);
                Assert.NotNull(WorldObjectManager.LevelModel);
                Assert.Equal(track, Main.gTrackNum);
                // The texture captured before this load has to be disposed once the new track is
                // up.
                Assert.True(detail.IsDisposed, track.ToString());
            }
        }

        [Fact]
        public void RaceDrivenByAcceleratorFinishesCoolsDownAndRecordsTheResult()
        {
            InFullGame(delegate
            {
                StartRace(TrackNum.TRACK_NUM_DESERT, GameMode.GAME_MODE_SINGLE);
                // Slot 0 is the human and slot 1 a computer in a single-player race.
                Assert.False(Player.gPlayerInfo[0].isComputer);
                Assert.True(Player.gPlayerInfo[1].isComputer);

                // the start-up countdown holds everyone; single player needs no handshake
                Drive(2.5, Keys.W);
                // At 2.5 s the countdown is still running and holding W has moved nothing; by 3.5
                // s the race has started.
                Assert.False(GlobalMembersMisc.gRaceStarted);
                Assert.Equal(0f, Player.gPlayerInfo[0].raceProgress);
                Drive(1, Keys.W);
                Assert.True(GlobalMembersMisc.gRaceStarted);

                PlayerInfoType me = Player.gPlayerInfo[0];
                // Up to 80 s of holding W; the finish time must be over 55 s, which bounds how
                // short a real lap run can be.
                DriveUntil(() => Main.gTrackCompleted, 80, Keys.W);
                Assert.True(me.raceComplete);
                Assert.Equal(1, me.place);
                Assert.True(me.finishTime > TimeSpan.FromSeconds(55));

                // the cool-down, then game over takes the full game to the main menu
                Drive(9);
                // After 9 s of cool-down the game is not yet over and the race screen is still on
                // top; 1.5 s more reaches the main menu.
                Assert.False(Main.gGameOver);
                Assert.IsType<MainGameScreen>(fixture.Top);
                Drive(1.5);
                fixture.WaitFor<MainMenuScreen>();

                List<LIVESupport.LeaderboardEntry2> board = new List<LIVESupport.LeaderboardEntry2>();
                LIVESupport.LoadLeaderboard((int)TrackNum.TRACK_NUM_DESERT, board);
                // The leaderboard entry must carry exactly the finish time of slot 0 and the name
                // "Player1".
                Assert.Contains(board, e => e.Time == me.finishTime && e.Name == "Player1");
                // Only the lowest bit of TrackProgress is checked; the other progress values are
                // pinned exactly.
                Assert.Equal(1, LIVESupport.TrackProgress & 1);
                Assert.Equal(-1, LIVESupport.KeepItCleanProgress);
                Assert.Equal(1, LIVESupport.GragTheDistanceProgress);
            });
        }

        [Fact]
        public void GatherEndsAtItsGoalWithoutLeaderboardTime()
        {
            InFullGame(delegate
            {
                StartRace(TrackNum.TRACK_NUM_JUNGLE, GameMode.Gather);
                PlayerInfoType me = Player.gPlayerInfo[0];
                DriveUntil(() => Main.gTrackCompleted, 80, Keys.W);
                Assert.Equal(1, me.place);
                // The race ends with enough items gathered while progress is still short of the
                // lap count, so it finished on the gather goal, not on laps.
                Assert.True(me.numItems >= Main.GATHER_GOAL);
                Assert.True(me.raceProgress < Main.NUM_LAPS);
                Assert.Equal(-1, LIVESupport.CollectorProgress);

                List<LIVESupport.LeaderboardEntry2> board = new List<LIVESupport.LeaderboardEntry2>();
                LIVESupport.LoadLeaderboard((int)TrackNum.TRACK_NUM_JUNGLE, board);
                // Gather records no time for the track and leaves bit 2 of TrackProgress clear.
                Assert.Empty(board);
                Assert.Equal(0, LIVESupport.TrackProgress & 2);
            });
        }

        [Fact]
        public void PauseFreezesTheRaceAndResumeContinuesIt()
        {
            StartRace(TrackNum.TRACK_NUM_ICE, GameMode.GAME_MODE_SINGLE);
            // Six seconds puts the race past the countdown, so progress and race time are moving
            // before the pause.
            Drive(6, Keys.W);

            fixture.Press(Keys.Enter);      // Start
            PausedMenuScreen pause = fixture.WaitFor<PausedMenuScreen>();
            Assert.True(Main.gPaused);
            // Snapshot of race time, the human's progress and another kart's progress, to show all
            // of them stop while paused.
            TimeSpan time = Main.gAccumulatedRaceTime;
            float mine = Player.gPlayerInfo[0].raceProgress;
            float theirs = Player.gPlayerInfo[3].raceProgress;
            // Frames still run for three seconds with no input; only the pause keeps the values
            // fixed.
            Drive(3);
            Assert.Equal(time, Main.gAccumulatedRaceTime);
            Assert.Equal(mine, Player.gPlayerInfo[0].raceProgress);
            Assert.Equal(theirs, Player.gPlayerInfo[3].raceProgress);

            // help and settings open over the pause menu and come back to it, still paused
            fixture.Press(Keys.Enter);
            // Enter on the first pause entry opens help, and Escape brings the pause menu back.
            fixture.WaitFor<HelpScreen>();
            fixture.Press(Keys.Escape);
            fixture.WaitFor<PausedMenuScreen>();
            fixture.Press(Keys.Down);
            fixture.Press(Keys.Enter);
            fixture.WaitFor<SettingsScreen>();
            fixture.Press(Keys.Escape);
            // The pause menu that comes back is the same instance, not a new one, and the game
            // stays paused throughout.
            Assert.Same(pause, fixture.WaitFor<PausedMenuScreen>());
            Assert.True(Main.gPaused);

            // The menu keeps its selection on the settings entry, so one more Down reaches RESUME.
            fixture.Press(Keys.Down);
            fixture.Press(Keys.Enter);      // RESUME
            fixture.WaitFor<MainGameScreen>();
            Assert.False(Main.gPaused);
            Drive(2);
            Assert.True(Main.gAccumulatedRaceTime > time);
            // Progress is checked on the other kart because Drive(2) holds no keys, so the human
            // does not move.
            Assert.True(Player.gPlayerInfo[3].raceProgress > theirs);
        }

        [Fact]
        public void ExitAsksThroughTheGuideAndYesEndsTheRace()
        {
            StartRace(TrackNum.TRACK_NUM_CRETE, GameMode.GAME_MODE_SINGLE);
            Drive(4, Keys.W);

            // Answer 0 is tried first and must leave the race running, so the second pass can open
            // the pause menu again for answer 1.
            for (int answer = 0; answer < 2; answer++)
            {
                fixture.Press(Keys.Enter);
                fixture.WaitFor<PausedMenuScreen>();
                fixture.Press(Keys.Up);         // wraps round to EXIT
                fixture.Press(Keys.Enter);
                // The guide is up straight after Enter, before any frame runs.
                Assert.True(Guide.IsVisible);
                Guide.AnswerMessageBox(answer);
                // no: the race goes on; yes: it is over
                Assert.Equal(answer == 1, Main.gGameOver);
                // Two frames let the pause menu close, and the game is unpaused whichever answer
                // was given.
                fixture.Frames(2);
                Assert.False(Main.gPaused);
                // Only after "no" must the race screen come back; after "yes" the loop ends and
                // the main menu is expected.
                if (answer == 0)
                    fixture.WaitFor<MainGameScreen>();
            }
            // the race not finished: no upsell, even in trial
            fixture.WaitFor<MainMenuScreen>();
        }

        [Fact]
        public void SplitScreenRaceDrivesBothHalvesAndEndsOnTheUpsellInTrial()
        {
            CroMagGame game = fixture.Game;
            game.ControllingPlayer = PlayerIndex.One;
            game.SetHeartBeatMode(CroMagGame.HeartBeatMode.MainMenu);
            fixture.WaitFor<MainMenuScreen>();
            // A second gamer is signed in only if the slot is empty.
            if (Gamer.SignedInGamers[PlayerIndex.Two] == null)
                Guide.ShowSignIn(1, false);
            // the session as the split-screen menu and the lobby leave it when the race starts
            NetworkSession session = NetworkSession.Create(NetworkSessionType.Local,
                new SignedInGamer[] { Gamer.SignedInGamers[PlayerIndex.One] }, 2, 0, null);
            NetworkSessionComponent.Create(fixture.ScreenManager, session);
            session.AddLocalGamer(Gamer.SignedInGamers[PlayerIndex.Two]);
            game.SplitScreenPlayer2 = PlayerIndex.Two;
            // The player IDs are cloned so the finally block can copy the originals back.
            string[] ids = (string[])Player.gPlayerIDList.Clone();
            Player.gPlayerIDList[0] = "Player1";
            Player.gPlayerIDList[1] = "Player2";
            try
            {
                game.Settings.gameMode = GameMode.MULTIPLAYER;
                game.Settings.multiplayerMode = MultiplayerMode.Split;
                game.Settings.networkMode = NetworkMode.RACE;
                game.Settings.trackNum = TrackNum.TRACK_NUM_EGYPT;
                game.Settings.numPlayersAtStart = 2;
                session.StartGame();
                // These flags are set as the lobby leaves them, so the race starts as a networked
                // split-screen race.
                Main.gNetGameStarted = true;
                Player.gNetworkSession = session;
                Main.gMultiplayerMode = MultiplayerMode.Single;     // as a single-player race leaves it
                game.SetHeartBeatMode(CroMagGame.HeartBeatMode.PlayGame);
                fixture.WaitFor<MainGameScreen>();
                // The host's go is already given, so no handshake is waited for.
                Assert.True(Player.gHostSaidGo);
                // each half's camera has half the screen's aspect
                Assert.Equal(game.GraphicsDevice.Viewport.AspectRatio / 2f, GlobalMembersOGL_Support.gCurrentAspectRatio);
                // Player two's local index is 1 and slot 1 is human; the finally block restores it
                // along with the local player number.
                Assert.Equal(1, Player.LOCAL_PLAYER2);
                Assert.False(Player.gPlayerInfo[1].isComputer);

                // the shared keyboard drives both karts; pausing freezes both
                Drive(10, Keys.W);
                // After 10 s of W both karts are past 0.2 progress.
                Assert.True(Player.gPlayerInfo[0].raceProgress > 0.2f);
                Assert.True(Player.gPlayerInfo[1].raceProgress > 0.2f);
                fixture.Press(Keys.Enter);
                fixture.WaitFor<PausedMenuScreen>();
                float second = Player.gPlayerInfo[1].raceProgress;
                Drive(2);
                Assert.Equal(second, Player.gPlayerInfo[1].raceProgress);
                fixture.Press(Keys.Escape);
                fixture.WaitFor<MainGameScreen>();

                DriveUntil(() => Main.gTrackCompleted, 80, Keys.W);
                Assert.True(Player.gPlayerInfo[0].raceComplete && Player.gPlayerInfo[1].raceComplete);
                // With no keys, up to 12 s are allowed for the cool-down to end on the upsell
                // screen.
                DriveUntil(() => fixture.Top is UpsellScreen, 12);
                Assert.True(Main.gGameOver);
            }
            finally
            {
                // The session component is looked up from the game and disposed even if the race
                // failed part way.
                NetworkSessionComponent component = NetworkSessionComponent.FindSessionComponent(game);
                if (component != null)
                    component.Dispose();
                game.SplitScreenPlayer2 = null;
                Main.gNetGameStarted = false;
                Player.gNetworkSession = null;
                ids.CopyTo(Player.gPlayerIDList, 0);
                Player.LOCAL_PLAYER2 = 1;
                Player.gLocalPlayerNum = 0;
                // Going back to the main menu leaves the next test starting from the state
                // StartRace expects.
                game.SetHeartBeatMode(CroMagGame.HeartBeatMode.MainMenu);
                fixture.WaitFor<MainMenuScreen>();
            }
        }

        /// <summary>
        /// A screen whose every update counts itself and then throws.
        /// </summary>
        class ThrowingScreen : GameScreen
        {
            /// <summary>
            /// Shows how many updates the screen manager ran before the crash stopped it.
            /// </summary>
            public int Updates;

            public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
            {
                base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                Updates++;
                throw new InvalidOperationException("test crash");
            }
        }

        [Fact]
        public void CrashInUpdateShowsTheGuideAndTheAnswerReturnsToTheTitle()
        {
            fixture.Game.SetHeartBeatMode(CroMagGame.HeartBeatMode.MainMenu);
            fixture.WaitFor<MainMenuScreen>();
            ThrowingScreen screen = new ThrowingScreen();
            fixture.ScreenManager.AddScreen(screen, PlayerIndex.One);
            // One frame is enough for the crash to bring up the guide.
            fixture.Frames(1);
            Assert.True(Guide.IsVisible);

            // nothing runs while the box is up
            fixture.Frames(5);
            // Five more frames leave the count at one, so no screen updates while the message box
            // is shown.
            Assert.Equal(1, screen.Updates);

            // Answering the box closes it, goes back to the press-start screen and removes the
            // throwing screen.
            Guide.AnswerMessageBox(0);
            Assert.False(Guide.IsVisible);
            fixture.WaitFor<PressStartScreen>();
            Assert.DoesNotContain(screen, fixture.ScreenManager.GetScreens());
        }

        [Fact]
        public void KeyboardPadAndMouseSetTheControlsAndAnUnpluggedPadPauses()
        {
            MainGameScreen race = StartRace(TrackNum.TRACK_NUM_CHINA, GameMode.GAME_MODE_SINGLE);
            PlayerInfoType me = Player.gPlayerInfo[0];

            InputState input = new InputState();
            input.CurrentKeyboardStates[0] = new KeyboardState(Keys.W, Keys.A);
            race.HandleInput(input, new GameTime());
            // W with A gives only the accelerate bit, and A sets the accelerometer Y to 0.05.
            Assert.Equal(8u, me.controlBits);                               // accelerate
            Assert.Equal(0.05f, Main.gAccelerometerValue[0].Y);

            input.CurrentKeyboardStates[0] = new KeyboardState(Keys.S, Keys.D, Keys.Space);
            race.HandleInput(input, new GameTime());
            Assert.Equal(16u | 4u | 32u, me.controlBits & (16u | 4u | 32u)); // brake, handbrake, boost
            Assert.Equal(0u, me.controlBits & 8u);
            // D sets Y to -0.05, the mirror of A, and accelerate is cleared once W is released.
            Assert.Equal(-0.05f, Main.gAccelerometerValue[0].Y);

            input = new InputState();
            // Left stick half right, left trigger 0.25 and right trigger 0.75: both accelerate and
            // brake bits are set, throttle is 0.5, and the Z rotation takes the stick's 0.5.
            input.CurrentGamePadStates[0] = new GamePadState(new GamePadThumbSticks(new Vector2(0.5f, 0f), Vector2.Zero),
                new GamePadTriggers(0.25f, 0.75f), new GamePadButtons(), new GamePadDPad());
            race.HandleInput(input, new GameTime());
            Assert.Equal(8u | 16u, me.controlBits);
            Assert.Equal(0.5f, me.throttleLevel);
            Assert.Equal(0.5f, Main.gAccelerometerZRot[0]);

            input = new InputState();
            // The mouse at (20, 600) with only the left button pressed gives accelerate alone.
            input.MouseState = new MouseState(20, 600, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
            race.HandleInput(input, new GameTime());
            Assert.Equal(8u, me.controlBits);

            // debug keys: a powerup stock
            input = new InputState();
            // The 2 key stocks nine of the BUG powerup.
            input.CurrentKeyboardStates[0] = new KeyboardState(Keys.D2);
            race.HandleInput(input, new GameTime());
            Assert.Equal(PowerupType.BUG, me.powType);
            Assert.Equal(9, me.powQuantity);

            // a pad that was connected and is no longer
            input = new InputState();
            // Pad 1 was connected and its current state is the default, which counts as unplugged
            // and pauses the race.
            input.GamePadWasConnected[1] = true;
            race.HandleInput(input, new GameTime());
            fixture.WaitFor<PausedMenuScreen>();
            Assert.True(Main.gPaused);
            fixture.Press(Keys.Escape);
            fixture.WaitFor<MainGameScreen>();
            Assert.False(Main.gPaused);
        }

        [Fact]
        public void PlacesFollowProgressLapsCountAndComputersGoByDifficulty()
        {
            // The difficulty is saved so the finally block puts it back for later tests.
            Difficulty difficulty = Main.Difficulty;
            Main.Difficulty = Difficulty.Easy;
            try
            {
                StartRace(TrackNum.TRACK_NUM_EUROPE, GameMode.GAME_MODE_SINGLE);
                // Eight seconds with no keys leave the human at zero progress.
                Drive(8);
                PlayerInfoType[] p = Player.gPlayerInfo;

                // the human stands still: last; the computers in order of their progress
                Assert.Equal(0f, p[0].raceProgress);
                // Last of six karts.
                Assert.Equal(6, p[0].place);
                // Each computer is compared with all six karts; only strictly greater progress is
                // checked, so ties are left alone.
                for (int i = 1; i < 6; i++)
                    for (int j = 0; j < 6; j++)
                        if (p[i].raceProgress > p[j].raceProgress)
                            Assert.True(p[i].place < p[j].place, i + " ahead of " + j);

                // harder computers drive faster, and the race keeps its lowest difficulty
                float before = p[1].raceProgress;
                Drive(5);
                float easy = p[1].raceProgress - before;
                // Three seconds pass after switching to Hard before measuring, so the change has
                // taken effect; the Hard run must cover at least 20 % more than the Easy one.
                Main.Difficulty = Difficulty.Hard;
                Drive(3);
                before = p[1].raceProgress;
                Drive(5);
                Assert.True(p[1].raceProgress - before > easy * 1.2f);
                // Raising the difficulty mid-race leaves the lowest difficulty at Easy.
                Assert.Equal(Difficulty.Easy, Main.gLowestDifficultyInRace);

                // laps and checkpoints from the distance driven and the terrain's checkpoints
                DriveUntil(() => p[0].raceProgress > 1.5f, 60, Keys.W);
                Assert.Equal(1, p[0].lap);
                // Past 1.5 progress the kart is on lap 1, halfway round; with 10 checkpoints it is
                // at checkpoint 5, and integer division makes 11 give 5 too.
                Assert.Equal(GlobalMembersCheckpoints.gNumCheckpoints / 2, p[0].checkpoint);
                Assert.False(p[0].raceComplete);
            }
            finally
            {
                Main.Difficulty = difficulty;
            }
        }
    }
}
