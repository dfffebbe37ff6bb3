/*
 * Drives the setup menus through the shared GameFixture by pressing keys, waiting for each screen
 * and checking the settings each step writes. The first test walks the trial from mode through
 * track, vehicle and character into a race, with Back and Escape stepping backwards. The other two
 * run inside Menus.FullGame and set LIVESupport.TrackProgress to check which tracks open and what
 * the cheat sequence unlocks.
 */
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using quarato.CroMagRally.Screens;
using quarato.Zenrerix;
using Xunit;

namespace quarato.CroMagRally.Tests
{
    /// <summary>
    /// Tests in the "Game" collection share one fixture and xUnit runs them one after another,
    /// which matters because they all drive the same fixture.Game and static state such as
    /// LIVESupport.TrackProgress.
    /// </summary>
    [Collection("Game")]
    public class SetupTests
    {
        GameFixture fixture;

        public SetupTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Goes main menu, then Play Game, then the given mode entry, and returns the track screen
        /// once it is up; mode is menu text such as Strings.player_race.
        /// </summary>
        SelectTrackScreen ToSelectTrack(string mode)
        {
            Menus.Choose(fixture, Menus.ToMainMenu(fixture), Strings.play_game);
            Menus.Choose(fixture, fixture.WaitFor<SelectModeScreen>(), mode);
            return fixture.WaitFor<SelectTrackScreen>();
        }

        /// <summary>
        /// Down, Down, Y, Y, PageDown pressed in order on the track screen; the last test shows
        /// that any other key in between starts the sequence over.
        /// </summary>
        static readonly Keys[] cheat = { Keys.Down, Keys.Down, Keys.Y, Keys.Y, Keys.PageDown };

        [Fact]
        public void TrialSetupStepsForwardAndBackToTheRace()
        {
            Menus.Choose(fixture, Menus.ToMainMenu(fixture), Strings.play_game);
            SelectModeScreen mode = fixture.WaitFor<SelectModeScreen>();
            // the menu logo is a sprite in the engine's object list
            Assert.Equal(Genre.GENRE_SPRITE, GlobalMembersObjects.gFirstNodePtr.Genre);

            // gather is padlocked in the trial: the marketplace opens instead
            fixture.Press(Keys.Down);
            // Printed captures text written while Enter is handled; the Marketplace text shows the
            // padlock refused the entry, and the next assert checks that the same mode screen
            // instance is still up rather than a new one.
            Assert.Contains("Marketplace", Menus.Printed(delegate { fixture.Press(Keys.Enter); }));
            Assert.Same(mode, fixture.WaitFor<SelectModeScreen>());
            fixture.Press(Keys.Up);
            fixture.Press(Keys.Enter);
            fixture.WaitFor<SelectTrackScreen>();
            Assert.Equal(GameMode.GAME_MODE_SINGLE, fixture.Game.Settings.gameMode);

            // only the first track in the trial, whatever the progress or the cheat
            Menus.KeepingProgress(delegate
            {
                // 0x1ff sets the low nine bits of the progress value, yet the second track is
                // still refused, even after the cheat.
                LIVESupport.TrackProgress = 0x1ff;
                fixture.Press(Keys.Right);
                foreach (Keys key in cheat)
                    fixture.Press(key);
                Assert.Contains("Marketplace", Menus.Printed(delegate { fixture.Press(Keys.Enter); }));
                fixture.WaitFor<SelectTrackScreen>();
            });
            fixture.Press(Keys.Left);
            fixture.Press(Keys.Enter);
            fixture.WaitFor<SelectVehicleScreen>();
            Assert.Equal(TrackNum.TRACK_NUM_DESERT, fixture.Game.Settings.trackNum);

            // back steps back at each step
            fixture.Press(Keys.Back);
            fixture.WaitFor<SelectTrackScreen>();
            fixture.Press(Keys.Enter);
            fixture.WaitFor<SelectVehicleScreen>();
            fixture.Press(Keys.Right);
            fixture.Press(Keys.Enter);
            fixture.WaitFor<SelectCharacterScreen>();
            Assert.Equal(VehicleNum.CAR_TYPE_BONEBUGGY, fixture.Game.Settings.vehicleNum);
            fixture.Press(Keys.Back);
            fixture.WaitFor<SelectVehicleScreen>();
            fixture.Press(Keys.Enter);
            fixture.WaitFor<SelectCharacterScreen>();
            fixture.Press(Keys.Right);
            fixture.Press(Keys.Enter);
            // Picking the character switches the heartbeat mode during the press itself, so it is
            // checked before waiting for the race screen.
            Assert.Equal(CroMagGame.HeartBeatMode.PlayGame, fixture.Game.CurrentHeartBeatMode);
            Assert.Equal(CharacterNum.CHARACTER_GRAG, fixture.Game.Settings.characterNum);
            fixture.WaitFor<MainGameScreen>(1200);

            // back on the track screen steps back to the mode
            ToSelectTrack(Strings.player_race);
            // Escape on the track screen returns to the mode list, as Back does from the vehicle
            // and character screens.
            fixture.Press(Keys.Escape);
            fixture.WaitFor<SelectModeScreen>();
        }

        [Fact]
        public void FullGameTracksUnlockFromTrackProgress()
        {
            Menus.FullGame(fixture, delegate
            {
                Menus.KeepingProgress(delegate
                {
                    // a top-three place on a track opens the next; the last track opens nothing
                    LIVESupport.TrackProgress = (1 << 2) | (1 << 8);
                    // Progress here is 260, bits 2 and 8 only; two steps right the track stays
                    // shut, and one more step right opens Crete.
                    ToSelectTrack(Strings.gather);
                    Assert.Equal(GameMode.Gather, fixture.Game.Settings.gameMode);

                    fixture.Press(Keys.Right);
                    fixture.Press(Keys.Right);
                    // Unlike the trial, a locked track in the full game prints no Marketplace
                    // offer and just leaves the track screen up.
                    string printed = Menus.Printed(delegate { fixture.Press(Keys.Enter); });
                    Assert.DoesNotContain("Marketplace", printed);
                    fixture.WaitFor<SelectTrackScreen>();

                    fixture.Press(Keys.Right);
                    fixture.Press(Keys.Enter);
                    fixture.WaitFor<SelectVehicleScreen>();
                    Assert.Equal(TrackNum.TRACK_NUM_CRETE, fixture.Game.Settings.trackNum);

                    fixture.Press(Keys.Back);
                    fixture.WaitFor<SelectTrackScreen>();
                    // Two steps left from Crete lands on Jungle, which also opens.
                    fixture.Press(Keys.Left);
                    fixture.Press(Keys.Left);
                    fixture.Press(Keys.Enter);
                    fixture.WaitFor<SelectVehicleScreen>();
                    Assert.Equal(TrackNum.TRACK_NUM_JUNGLE, fixture.Game.Settings.trackNum);
                });
            });
        }

        [Fact]
        public void ButtonCheatUnlocksEveryTrackAndAtlantisSkipsVehicleSelect()
        {
            Menus.FullGame(fixture, delegate
            {
                Menus.KeepingProgress(delegate
                {
                    LIVESupport.TrackProgress = 0;
                    ToSelectTrack(Strings.player_race);
                    // With no progress, the entry eight steps right is locked, so Enter leaves the
                    // track screen in place.
                    for (int i = 0; i < 8; i++)
                        fixture.Press(Keys.Right);
                    fixture.Press(Keys.Enter);
                    fixture.WaitFor<SelectTrackScreen>();

                    // a move in the middle starts the sequence over
                    fixture.Press(Keys.Down);
                    fixture.Press(Keys.Right);
                    fixture.Press(Keys.Down);
                    fixture.Press(Keys.Y);
                    fixture.Press(Keys.Y);
                    fixture.Press(Keys.PageDown);
                    // Because Right broke the sequence, Enter is still refused here.
                    fixture.Press(Keys.Enter);
                    fixture.WaitFor<SelectTrackScreen>();

                    foreach (Keys key in cheat)
                        fixture.Press(key);
                    // After the full sequence the same entry opens as Atlantis and goes straight
                    // into PlayGame, with no vehicle or character screen in between.
                    fixture.Press(Keys.Enter);
                    Assert.Equal(CroMagGame.HeartBeatMode.PlayGame, fixture.Game.CurrentHeartBeatMode);
                    Assert.Equal(TrackNum.TRACK_NUM_ATLANTIS, fixture.Game.Settings.trackNum);
                    fixture.WaitFor<MainGameScreen>(1200);
                });
            });
        }
    }
}
