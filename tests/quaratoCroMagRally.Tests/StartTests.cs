/*
 * Checks the opening flow: the splash hands over to the title, whose single prompt appears after a
 * delay, and Enter there brings up the main menu in MainMenu heartbeat mode with a Play Game
 * entry.
 */
using Microsoft.Xna.Framework.Input;
using quarato.CroMagRally.Screens;
using Xunit;

namespace quarato.CroMagRally.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        GameFixture fixture;

        public StartTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void SplashLeadsToTitleAndStartToMainMenu()
        {
            Assert.True(fixture.TitleAfterSplash);
            fixture.Game.SetHeartBeatMode(CroMagGame.HeartBeatMode.StartScreen);
            PressStartScreen title = fixture.WaitFor<PressStartScreen>();

            // the prompt comes with the music, a second after the logo lands
            fixture.Frames(150);
            // 150 frames are enough for the prompt to become the title's only menu entry.
            Assert.Single(title.MenuEntries);

            fixture.Press(Keys.Enter);
            MainMenuScreen menu = fixture.WaitFor<MainMenuScreen>();
            Assert.Equal(CroMagGame.HeartBeatMode.MainMenu, fixture.Game.CurrentHeartBeatMode);
            Assert.Contains(menu.MenuEntries, e => e.Text == quarato.Zenrerix.Strings.play_game);
        }
    }
}
