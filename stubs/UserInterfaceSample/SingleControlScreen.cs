// Stand-in for the screen of an outside XNA user-interface sample (UserInterfaceSample.Controls):
// a game screen that updates and draws one root control and leaves on the back button.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using quarato.XNA.ScreenManager;

namespace UserInterfaceSample.Controls
{
    public class SingleControlScreen : GameScreen
    {
        public Control RootControl;

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (RootControl != null)
            {
                RootControl.Update(gameTime);
            }
        }

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            PlayerIndex player;
            if (input.IsNewButtonPress(Buttons.Back, null, out player))
            {
                ExitScreen();
            }
            base.HandleInput(input, gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (RootControl != null)
            {
                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
                spriteBatch.Begin();
                RootControl.Draw(spriteBatch);
                spriteBatch.End();
            }
            base.Draw(gameTime);
        }
    }
}
