/*
 * Drives the game's menu screens end to end through the shared GameFixture: a test reaches a menu
 * as a player does, presses keys a frame at a time and then reads screen, game and LIVESupport
 * state, partly through reflection on non-public fields. The Menus helpers hold the shared routes:
 * reaching the main menu, choosing an entry by its text, switching the licence, capturing console
 * output, stepping real time, and saving and restoring progress or the data file. All tests run
 * against one game instance, so later tests start from what earlier ones left behind. That is why
 * tests restore the controlling pad, trial flags, audio and difficulty settings, progress counters
 * and leaderboards in finally blocks or through these helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using MediaPlayer = Microsoft.Xna.Framework.Media.MediaPlayer;
using MediaState = Microsoft.Xna.Framework.Media.MediaState;
using quarato.CroMagRally.Screens;
using quarato.XNA;
using quarato.XNA.ScreenManager;
using quarato.Zenrerix;
using Xunit;

namespace quarato.CroMagRally.Tests
{
    /// <summary>
    /// Ways into the menus as a player takes them, shared by the menu and setup tests.
    /// </summary>
    static class Menus
    {
        /// <summary>
        /// The main menu, with pad One in control as the title screen leaves it.
        /// </summary>
        public static MainMenuScreen ToMainMenu(GameFixture fixture)
        {
            // Set before switching modes so that, whatever an earlier test left, the menu listens
            // to PlayerIndex.One, the pad whose keyboard slot 0 GameFixture.Press fills.
            fixture.Game.ControllingPlayer = PlayerIndex.One;
            fixture.Game.SetHeartBeatMode(CroMagGame.HeartBeatMode.MainMenu);
            // Screen transitions take several frames, so WaitFor steps up to 600 of them until the
            // main menu is on top and active.
            return fixture.WaitFor<MainMenuScreen>();
        }

        /// <summary>
        /// On a menu just opened: moves down to the entry with that text and selects it.
        /// </summary>
        public static void Choose(GameFixture fixture, MenuScreen menu, string text)
        {
            // First throws when no entry has that text, so a missing entry fails here. Each Down
            // moves the selection one step from entry 0, so the helper needs a freshly opened
            // menu: an entry at index 2 takes two Downs and then Enter.
            int index = menu.MenuEntries.IndexOf(menu.MenuEntries.First(e => e.Text == text));
            for (int i = 0; i < index; i++)
                fixture.Press(Keys.Down);
            fixture.Press(Keys.Enter);
        }

        /// <summary>
        /// Runs the action with the licence bought, then puts the trial back.
        /// </summary>
        public static void FullGame(GameFixture fixture, Action action)
        {
            Guide.SimulateTrialMode = false;
            fixture.Game.IsTrial = false;
            try
            {
                action();
            }
            finally
            {
                Guide.SimulateTrialMode = true;
                fixture.Game.IsTrial = true;
            }
        }

        /// <summary>
        /// What the action printed (the Guide stand-in prints the marketplace and sign-in).
        /// </summary>
        public static string Printed(Action action)
        {
            // Output is caught in a StringWriter, and the finally restores the old writer even
            // when the action throws, so later console output is not captured by a writer nobody
            // reads.
            TextWriter old = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(old);
            }
            return writer.ToString();
        }

        /// <summary>
        /// Steps frames for that much real time (the screens poll the licence once a second).
        /// </summary>
        public static void Seconds(GameFixture fixture, double seconds)
        {
            // Runs on wall-clock time rather than a frame count because the licence poll is timed.
            // The tests pass 1.2 seconds, which covers at least one once-a-second check.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
                fixture.Frames(1);
        }

        public static T Field<T>(object owner, string name)
        {
            // The owner may be a Type for static fields, and then GetValue is given no instance.
            // For example, typeof(GlobalMembersAudio) with "gActiveSounds" reads a static list. A
            // name that matches no non-public field leaves field null, and the lookup then fails.
            Type type = owner as Type ?? owner.GetType();
            FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            return (T)field.GetValue(owner is Type ? null : owner);
        }

        /// <summary>
        /// Runs the action and then puts every progress value of LIVESupport back.
        /// </summary>
        public static void KeepingProgress(Action action)
        {
            // Only public static int fields are saved, so the string constants holding achievement
            // names are left alone while every numeric progress value is restored afterwards.
            FieldInfo[] fields = typeof(LIVESupport).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)).ToArray();
            object[] saved = fields.Select(f => f.GetValue(null)).ToArray();
            try
            {
                action();
            }
            finally
            {
                for (int i = 0; i < fields.Length; i++)
                    fields[i].SetValue(null, saved[i]);
            }
        }

        /// <summary>
        /// Runs the action and then puts LIVESupport's data file back as it was.
        /// </summary>
        public static void KeepingDataFile(Action action)
        {
            // When no file existed before, the finally deletes whatever the action created, so the
            // next test again finds no data file.
            byte[] file = File.Exists(LIVESupport.gDataFilePath) ? File.ReadAllBytes(LIVESupport.gDataFilePath) : null;
            try
            {
                action();
            }
            finally
            {
                if (file != null)
                    File.WriteAllBytes(LIVESupport.gDataFilePath, file);
                else
                    File.Delete(LIVESupport.gDataFilePath);
            }
        }
    }

    /// <summary>
    /// Joining the "Game" collection makes xUnit pass this class the single shared GameFixture
    /// through the constructor, and it runs the collection's tests one at a time rather than in
    /// parallel.
    /// </summary>
    [Collection("Game")]
    public class MenuTests
    {
        GameFixture fixture;

        public MenuTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void MainMenuLeadsOnAndBackToTitleAndYTakesControl()
        {
            MainMenuScreen menu = Menus.ToMainMenu(fixture);
            Menus.Choose(fixture, menu, Strings.play_game);
            fixture.WaitFor<SelectModeScreen>();
            Assert.Equal(CroMagGame.HeartBeatMode.SelectMode, fixture.Game.CurrentHeartBeatMode);

            fixture.Press(Keys.Escape);
            menu = fixture.WaitFor<MainMenuScreen>();

            // Y on another pad hands that pad the game
            InputState input = new InputState();
            // Y is held on the pad in slot 1 (PlayerIndex.Two). The state is handed straight to
            // the menu's HandleInput without a frame, so the change of controlling pad is visible
            // at once.
            input.CurrentGamePadStates[1] = new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(Buttons.Y), new GamePadDPad());
            menu.HandleInput(input, new GameTime());
            Assert.Equal(PlayerIndex.Two, fixture.Game.ControllingPlayer);
            // Pad One is put back so that the keyboard presses later in this test and in other
            // tests, which fill slot 0, reach the menus.
            fixture.Game.ControllingPlayer = PlayerIndex.One;

            // the bugs crawl through the engine's object list
            for (int i = 0; i < 400 && GlobalMembersObjects.gFirstNodePtr == null; i++)
                fixture.Frames(1);
            // If no object appeared within the 400 frames, gFirstNodePtr is still null and this
            // line throws instead of asserting.
            Assert.Equal(Genre.GENRE_SKELETON, GlobalMembersObjects.gFirstNodePtr.Genre);

            fixture.Press(Keys.Escape);
            fixture.WaitFor<PressStartScreen>();
            Assert.Equal(CroMagGame.HeartBeatMode.StartScreen, fixture.Game.CurrentHeartBeatMode);

            // With the licence bought, Buy Now is gone and Multiplayer leads to the network screen
            // rather than the upsell, unlike in
            // TrialUpsellFromMainMenuAndTitleOffersTheMarketplace.
            Menus.FullGame(fixture, delegate
            {
                menu = Menus.ToMainMenu(fixture);
                Assert.DoesNotContain(menu.MenuEntries, e => e.Text == Strings.buy_now);
                Menus.Choose(fixture, menu, Strings.multiplayer);
                fixture.WaitFor<MultiplayerNetworkScreen>();
            });
        }

        [Fact]
        public void SettingsSwitchMusicEffectsVibrationAndDifficulty()
        {
            // Saved before any change so the finally restores what the run had before this test,
            // not fixed defaults.
            bool music = GlobalMembersAudio.gMusicOn, effects = GlobalMembersAudio.gSoundFxOn;
            Difficulty difficulty = GlobalMembersMain.Difficulty;
            try
            {
                GlobalMembersAudio.gMusicOn = true;
                GlobalMembersMain.Difficulty = Difficulty.Easy;
                Menus.Choose(fixture, Menus.ToMainMenu(fixture), Strings.settings);
                OptionsScreen options = fixture.WaitFor<OptionsScreen>();
                // A song is started directly so that switching music off has something to stop and
                // switching it on has something to resume.
                GlobalMembersAudio.CheckPlaySong(fixture.Game.Content, SongNum.SONG_CAVEMANTHEME1, true);
                Menus.Choose(fixture, options, Strings.settings);
                SettingsScreen settings = fixture.WaitFor<SettingsScreen>();

                // Music is entry 0 and the new screen opens with it selected, so Enter toggles it
                // off. The second Enter below turns it back on and playback resumes.
                fixture.Press(Keys.Enter);
                Assert.False(GlobalMembersAudio.gMusicOn);
                Assert.Equal(MediaState.Stopped, MediaPlayer.State);
                Assert.Equal(Strings.music + ": " + Strings.off, settings.MenuEntries[0].Text);
                fixture.Press(Keys.Enter);
                Assert.Equal(MediaState.Playing, MediaPlayer.State);

                fixture.Press(Keys.Down);
                fixture.Press(Keys.Enter);
                Assert.False(GlobalMembersAudio.gSoundFxOn);
                Assert.Equal(Strings.sound_fx + ": " + Strings.off, settings.MenuEntries[1].Text);
                // effects go silent: nothing new plays
                List<Microsoft.Xna.Framework.Audio.SoundEffectInstance> playing = Menus.Field<List<Microsoft.Xna.Framework.Audio.SoundEffectInstance>>(typeof(GlobalMembersAudio), "gActiveSounds");
                int count = playing.Count;
                // With effects off, playing a sound must not add an instance to gActiveSounds, so
                // the count stays the same.
                GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SEFF_BOOM, 0f, 1f, 1f);
                Assert.Equal(count, playing.Count);

                fixture.Press(Keys.Down);
                // The starting vibration value depends on the saved settings, so the test only
                // checks that one Enter flips it.
                bool vibration = fixture.Game.Settings.isVibration;
                fixture.Press(Keys.Enter);
                Assert.NotEqual(vibration, fixture.Game.Settings.isVibration);

                fixture.Press(Keys.Down);
                // Easy becomes Medium after one press, and two more presses return it to Easy, so
                // the difficulty setting cycles through three values.
                fixture.Press(Keys.Enter);
                Assert.Equal(Difficulty.Medium, GlobalMembersMain.Difficulty);
                Assert.Equal(Strings.difficulty + ": " + Strings.medium, settings.MenuEntries[3].Text);
                fixture.Press(Keys.Enter);
                fixture.Press(Keys.Enter);
                Assert.Equal(Difficulty.Easy, GlobalMembersMain.Difficulty);

                // Backspace steps back to the options screen (Escape quits there)
                fixture.Press(Keys.Back);
                fixture.WaitFor<OptionsScreen>();
                // The settings screen must be removed from the manager, not just covered by the
                // options screen.
                Assert.DoesNotContain(settings, fixture.ScreenManager.GetScreens());
            }
            finally
            {
                GlobalMembersAudio.gMusicOn = music;
                GlobalMembersAudio.gSoundFxOn = effects;
                GlobalMembersMain.Difficulty = difficulty;
            }
        }

        [Fact]
        public void OptionsAboutShowsCreditsAndBackReturnsThroughOptionsToMainMenu()
        {
            Menus.Choose(fixture, Menus.ToMainMenu(fixture), Strings.settings);
            OptionsScreen options = fixture.WaitFor<OptionsScreen>();
            Menus.Choose(fixture, options, Strings.about_upper);
            fixture.WaitFor<CreditsScreen>();

            // Enter closes the credits and returns to the options screen, and Back there leads on
            // to the main menu.
            fixture.Press(Keys.Enter);
            fixture.WaitFor<OptionsScreen>();

            fixture.Press(Keys.Back);
            fixture.WaitFor<MainMenuScreen>();
        }

        [Fact]
        public void HelpShowsOverTheMainMenuAndTheOptionsAndCloses()
        {
            MainMenuScreen menu = Menus.ToMainMenu(fixture);
            Menus.Choose(fixture, menu, Strings.help_upper);
            fixture.WaitFor<HelpScreen>();
            // Help is laid over the main menu, which stays in the screen list underneath it.
            Assert.Contains(menu, fixture.ScreenManager.GetScreens());

            fixture.Press(Keys.Enter);
            // Assert.Same checks that the same menu instance comes back rather than a newly built
            // one.
            Assert.Same(menu, fixture.WaitFor<MainMenuScreen>());

            // the options screen opens the same help, and closing it returns there
            Menus.Choose(fixture, Menus.ToMainMenu(fixture), Strings.settings);
            OptionsScreen options = fixture.WaitFor<OptionsScreen>();
            Menus.Choose(fixture, options, Strings.help_upper);
            fixture.WaitFor<HelpScreen>();
            fixture.Press(Keys.Enter);
            Assert.Same(options, fixture.WaitFor<OptionsScreen>());
        }

        [Fact]
        public void AchievementsScreenListsTheFourteenWithTheirProgress()
        {
            Menus.KeepingProgress(delegate
            {
                // The game must already be signed in and ready. The progress values set next are
                // read only by the achievements screen, not by a new sign-in pass.
                Assert.Equal(C12Game.LIVEState.READY, fixture.Game.Gamestate);
                // A progress of -1 counts as earned, as LiveStateAwardsWhatTheProgressHasEarned
                // shows through its awards, while 3 stands for partial progress.
                LIVESupport.CollectorProgress = -1;
                LIVESupport.HungryManProgress = 3;
                Menus.Choose(fixture, Menus.ToMainMenu(fixture), Strings.achievements_upper);
                AchievementsScreen screen = fixture.WaitFor<AchievementsScreen>();
                // Two extra frames let the panel fill its names and progress lists before they are
                // read.
                fixture.Frames(2);

                AchievementsPanel panel = Menus.Field<AchievementsPanel>(screen, "panel");
                List<string> names = Menus.Field<List<string>>(panel, "names");
                List<int> progress = Menus.Field<List<int>>(panel, "progress");
                // Counting distinct names checks both that there are 14 achievements and that none
                // is listed twice.
                Assert.Equal(14, names.Distinct().Count());
                Assert.Equal(-1, progress[names.IndexOf(LIVESupport.CollectorAchievement)]);
                Assert.Equal(3, progress[names.IndexOf(LIVESupport.HungryManAchievement)]);

                fixture.Press(Keys.Escape);
                fixture.WaitFor<MainMenuScreen>();
            });
        }

        [Fact]
        public void LiveStateAwardsWhatTheProgressHasEarned()
        {
            SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];
            List<string> awarded = Menus.Field<List<string>>(gamer, "awardedAchievements");
            List<string> before = new List<string>(awarded);
            PropertyInfo state = typeof(C12Game).GetProperty("Gamestate");
            try
            {
                Menus.KeepingProgress(delegate
                {
                    // Every progress value is zeroed, so nothing counts as earned, and then only
                    // GotTheCake is marked -1. Exactly one award is therefore expected.
                    foreach (FieldInfo f in typeof(LIVESupport).GetFields().Where(f => f.Name.EndsWith("Progress")))
                        f.SetValue(null, 0);
                    LIVESupport.GotTheCakeProgress = -1;
                    awarded.Clear();

                    // signing in starts over: read the progress, award, ready
                    state.SetValue(fixture.Game, C12Game.LIVEState.WAITING_FOR_LIVE_LOGIN);
                    fixture.Frames(3);
                    Assert.Equal(C12Game.LIVEState.READY, fixture.Game.Gamestate);
                    Assert.Equal(new[] { LIVESupport.GotTheCakeAchievement }, awarded);

                    // each earned progress awards its own achievement
                    foreach (FieldInfo f in typeof(LIVESupport).GetFields().Where(f => f.Name.EndsWith("Progress")))
                        f.SetValue(null, -1);
                    fixture.Game.AwardAchievements();
                    // The literal string fields of LIVESupport are the achievement names.
                    // Comparing both lists once sorted shows that each one was awarded exactly
                    // once, because a duplicate or a missing award changes the sorted list.
                    string[] all = typeof(LIVESupport).GetFields().Where(f => f.IsLiteral).Select(f => (string)f.GetValue(null)).ToArray();
                    Assert.Equal(14, all.Length);
                    Assert.Equal(all.OrderBy(s => s), awarded.OrderBy(s => s));
                });
            }
            finally
            {
                awarded.Clear();
                awarded.AddRange(before);
                state.SetValue(fixture.Game, C12Game.LIVEState.READY);
            }
        }

        [Fact]
        public void LeaderboardsShowEachTracksBestTimesAsRacesWroteThem()
        {
            // Track 4's saved leaderboard is read first so the finally can write it back whatever
            // the test does to it.
            const int track = 4;
            List<LIVESupport.LeaderboardEntry2> old = new List<LIVESupport.LeaderboardEntry2>();
            LIVESupport.LoadLeaderboard(track, old);
            GameMode mode = GlobalMembersMain.gGameMode;
            try
            {
                Menus.KeepingProgress(delegate
                {
                    GlobalMembersMain.gGameMode = GameMode.GAME_MODE_SINGLE;
                    // An empty board is saved first so that only the two results recorded below
                    // are on it.
                    LIVESupport.SaveLeaderboard(track, new List<LIVESupport.LeaderboardEntry2>());
                    // Player1 finishes in 75 s and Rival in 62.5 s, so the faster Rival must be
                    // listed first below.
                    LIVESupport.RecordRaceResult((TrackNum)track, 4, TimeSpan.FromSeconds(75), "Player1", CharacterNum.CHARACTER_BROG);
                    LIVESupport.RecordRaceResult((TrackNum)track, 0, TimeSpan.FromSeconds(62.5), "Rival", CharacterNum.CHARACTER_GRAG);
                });

                Menus.Choose(fixture, Menus.ToMainMenu(fixture), Strings.leaderboards_upper);
                LeaderboardsScreen screen = fixture.WaitFor<LeaderboardsScreen>();
                fixture.Frames(2);
                Assert.Equal("ViewingBestTimeLeaderboard", Menus.Field<object>(screen, "gameState").ToString());

                // left from the first track wraps to the last saveable one
                fixture.Press(Keys.Left);
                Assert.Equal(C12Game.NUM_SAVEABLETRACKS - 1, Menus.Field<int>(screen, "currentTrack"));
                for (int i = 0; i < track + 1; i++)
                    fixture.Press(Keys.Right);
                Assert.Equal(track, Menus.Field<int>(screen, "currentTrack"));

                List<LIVESupport.LeaderboardEntry2> entries = Menus.Field<List<LIVESupport.LeaderboardEntry2>>(screen, "entries");
                Assert.Equal(new[] { "Rival", "Player1" }, entries.Select(e => e.Name));
                // Positions are 1-based and follow the time order.
                Assert.Equal(new[] { 1, 2 }, entries.Select(e => e.position));
                Assert.Equal(TimeSpan.FromSeconds(62.5), entries[0].Time);

                fixture.Press(Keys.Escape);
                fixture.WaitFor<MainMenuScreen>();
            }
            finally
            {
                GlobalMembersMain.gGameMode = mode;
                LIVESupport.SaveLeaderboard(track, old);
            }
        }

        [Fact]
        public void ReconcileKeepsEachEntryOnceAndOnlyTheBest()
        {
            // Each call makes a new Guid, so only shared carries the same Id in both lists.
            Func<double, LIVESupport.LeaderboardEntry2> entry = s => new LIVESupport.LeaderboardEntry2 { Id = Guid.NewGuid(), Time = TimeSpan.FromSeconds(s) };
            LIVESupport.LeaderboardEntry2 shared = entry(61);
            List<LIVESupport.LeaderboardEntry2> mine = new List<LIVESupport.LeaderboardEntry2> { entry(70), shared, entry(90) };
            List<LIVESupport.LeaderboardEntry2> theirs = new List<LIVESupport.LeaderboardEntry2> { shared, entry(65) };

            // Mine holds 70, 61 and 90 seconds; theirs holds 61 and 65. The shared 61 entry is
            // kept once, leaving 61, 65, 70 and 90, and the limit of 3 drops 90.
            List<LIVESupport.LeaderboardEntry2> merged = LIVESupport.ReconcileLeaderboards(mine, theirs, 3);

            Assert.Equal(new[] { 61.0, 65.0, 70.0 }, merged.Select(e => e.Time.TotalSeconds));
            Assert.Equal(new[] { 1, 2, 3 }, merged.Select(e => e.position));
        }

        [Fact]
        public void BuyNowOpensTheMarketplaceAndGoesOnceBought()
        {
            MainMenuScreen menu = Menus.ToMainMenu(fixture);
            // In trial, Buy Now is entry 0, so the Enter below selects it on the freshly opened
            // menu.
            Assert.Equal(Strings.buy_now, menu.MenuEntries[0].Text);

            string printed = Menus.Printed(delegate { fixture.Press(Keys.Enter); });
            Assert.Contains("Marketplace", printed);
            // Opening the marketplace does not buy the game, so after a licence poll the game is
            // still in trial and the entry stays.
            Menus.Seconds(fixture, 1.2);
            Assert.True(fixture.Game.IsTrial);
            Assert.Equal(Strings.buy_now, menu.MenuEntries[0].Text);

            Menus.FullGame(fixture, delegate
            {
                fixture.Game.IsTrial = true;
                Menus.Seconds(fixture, 1.2);
                Assert.False(fixture.Game.IsTrial);
                Assert.DoesNotContain(menu.MenuEntries, e => e.Text == Strings.buy_now);
            });
        }

        [Fact]
        public void TrialUpsellFromMainMenuAndTitleOffersTheMarketplace()
        {
            MainMenuScreen menu = Menus.ToMainMenu(fixture);
            // In trial, Multiplayer leads to the upsell, and Escape removes it and returns to the
            // same menu.
            Menus.Choose(fixture, menu, Strings.multiplayer);
            UpsellScreen upsell = fixture.WaitFor<UpsellScreen>();
            fixture.Press(Keys.Escape);
            Assert.DoesNotContain(upsell, fixture.ScreenManager.GetScreens());
            Assert.Same(menu, fixture.WaitFor<MainMenuScreen>());

            fixture.Press(Keys.Enter);
            upsell = fixture.WaitFor<UpsellScreen>();
            // Enter on the upsell opens the marketplace and closes the upsell. The same main menu
            // comes back, with the game still in main-menu mode.
            string printed = Menus.Printed(delegate { fixture.Press(Keys.Enter); });
            Assert.Contains("Marketplace", printed);
            Assert.Same(menu, fixture.WaitFor<MainMenuScreen>());
            Assert.Equal(CroMagGame.HeartBeatMode.MainMenu, fixture.Game.CurrentHeartBeatMode);

            // back on the title offers the game before leaving
            fixture.Game.SetHeartBeatMode(CroMagGame.HeartBeatMode.StartScreen);
            PressStartScreen title = fixture.WaitFor<PressStartScreen>();
            // In trial, Escape on the title shows the upsell first. Accepting it opens the
            // marketplace and returns to the same title screen.
            fixture.Press(Keys.Escape);
            fixture.WaitFor<UpsellScreen>();
            printed = Menus.Printed(delegate { fixture.Press(Keys.Enter); });
            Assert.Contains("Marketplace", printed);
            Assert.Same(title, fixture.WaitFor<PressStartScreen>());
        }
    }
}
