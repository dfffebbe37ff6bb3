/*
 * Shows a question over the screens beneath it, reports the answer through Accepted or Cancelled,
 * then closes itself with ExitScreen. The drawing lives in the static DrawBox, so other code in
 * this assembly can draw the same darkened backdrop and panel with its own text and alpha. As a
 * popup it does not mark the screens below as covered, so they keep drawing under it, while input
 * goes only to the topmost active screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace quarato.XNA.ScreenManager
{
    /// <summary>
    /// A popup asking a question: select accepts, cancel declines; either way it closes.
    /// </summary>
    public class MessageBoxScreen : GameScreen
    {
        string message;

        public event EventHandler<PlayerIndexEventArgs> Accepted;
        public event EventHandler<PlayerIndexEventArgs> Cancelled;

        public MessageBoxScreen(string message)
            : this(message, true)
        {
        }

        public MessageBoxScreen(string message, bool includeUsageText)
        {
            // The usage text is joined with plain concatenation, so any gap or line break before
            // it must come from the resource string itself.
            if (includeUsageText)
                this.message = message + Resources.MessageBoxUsage;
            else
                this.message = message;

            // Being a popup keeps ScreenManager from flagging the screens below as covered, so
            // they stay visible beneath the fade.
            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            PlayerIndex playerIndex;

            // Select is tested before cancel, so if both register in the same frame only Accepted
            // is raised.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // The event fires before ExitScreen, so a handler still finds this box in the
                // screen list.
                if (Accepted != null)
                    Accepted(this, new PlayerIndexEventArgs(playerIndex));

                ExitScreen();
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                if (Cancelled != null)
                    Cancelled(this, new PlayerIndexEventArgs(playerIndex));

                ExitScreen();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            DrawBox(ScreenManager, message, TransitionAlpha);
        }

        /// <summary>
        /// Darkens the screens below and draws the text centred on a plain panel.
        /// </summary>
        internal static void DrawBox(ScreenManager screenManager, string text, float alpha)
        {
            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            SpriteFont font = screenManager.Font;

            // At full alpha this darkens the background by two thirds, and the fade follows the
            // transition alpha.
            screenManager.FadeBackBufferToBlack(alpha * 2 / 3);

            Viewport viewport = screenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
            Vector2 textSize = font.MeasureString(text);
            // Centres the text: a 400x60 text on a 1280x720 viewport starts at (440, 330).
            Vector2 textPosition = (viewportSize - textSize) / 2;

            const int hPad = 32;
            const int vPad = 16;

            // The panel extends 32 pixels left and right and 16 up and down, so that example gives
            // (408, 314, 464, 92).
            Rectangle backgroundRectangle = new Rectangle((int)textPosition.X - hPad,
                                                          (int)textPosition.Y - vPad,
                                                          (int)textSize.X + hPad * 2,
                                                          (int)textSize.Y + vPad * 2);

            spriteBatch.Begin();
            // The panel is drawn before the text so that the text lands on top.
            spriteBatch.Draw(screenManager.BlankTexture, backgroundRectangle, new Color(60, 45, 35) * alpha);
            spriteBatch.DrawString(font, text, textPosition, Color.White * alpha);
            spriteBatch.End();
        }
    }
}
