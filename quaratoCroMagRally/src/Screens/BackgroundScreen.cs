using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using quarato.XNA.ScreenManager;

namespace quarato.CroMagRally.Screens
{
    // The sample background screen. Unlike most screens, this should not
    // transition off even if it is covered by another screen: it is supposed to
    // be covered, after all! This screen just displays the background behind the
    // GUI.
    public class BackgroundScreen : GameScreen
    {
        ContentManager content;
        Texture2D backgroundTexture;

        // Constructor.
        public BackgroundScreen()
        {
        }


        // Load graphics content for the screen.
        public override void LoadContent()
        {
            // The content manager is created once and kept across reloads. UnloadContent releases
            // the texture but keeps the manager.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            backgroundTexture = content.Load<Texture2D>("Screens\\MainMenu_BG");
        }


        // Unload content for the screen.
        public override void UnloadContent()
        {
            content.Unload();
        }


        // Updates the background screen. Unlike most screens, this should not
        // transition off even if it has been covered by another screen: it is
        // supposed to be covered, after all! This overload forces the
        // coveredByOtherScreen parameter to false in order to stop the base
        // Update method wanting to transition off.
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, false);
        }


        // Draws the background screen.
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch batch = ScreenManager.SpriteBatch;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Rectangle bgFullsize = new Rectangle(0, 0, viewport.Width, viewport.Height);

            batch.Begin();
            // TransitionAlpha is used for all three colour channels, so the background fades from
            // black rather than becoming transparent. For example, alpha 0.5 draws it at half
            // brightness.
            batch.Draw(backgroundTexture, bgFullsize,
                new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha));
            batch.End();            
        }
    }
}
