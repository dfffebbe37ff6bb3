/*
 * A game component, also registered as the IMessageDisplay service, that queues formatted notices
 * and ages them in Update by elapsed game time. Each notice is removed once it reaches three
 * seconds old. Draw stacks the remaining notices right-aligned down from the top right corner of
 * the title-safe area, oldest at the top. Each notice's opacity ramps up over its first quarter
 * second and down over its last.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace quarato.XNA
{
    /// <summary>
    /// Shows each notice for a few seconds in the top right of the title-safe area, newest at
    /// the bottom, fading in and out.
    /// </summary>
    public class MessageDisplayComponent : DrawableGameComponent, IMessageDisplay
    {
        class NotificationMessage
        {
            public string Text;
            public TimeSpan Age;
        }

        static readonly TimeSpan showTime = TimeSpan.FromSeconds(3);
        static readonly TimeSpan fadeTime = TimeSpan.FromSeconds(0.25);

        SpriteBatch spriteBatch;
        SpriteFont font;
        List<NotificationMessage> messages = new List<NotificationMessage>();

        public MessageDisplayComponent(Game game)
            : base(game)
        {
            // Drawn after the screens.
            DrawOrder = 1000;
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = Game.Content.Load<SpriteFont>("Font/LucySmall");
        }

        public void ShowMessage(string message, params object[] parameters)
        {
            NotificationMessage notification = new NotificationMessage();
            // string.Format runs here, so a message with more placeholders than parameters throws
            // FormatException in the caller.
            notification.Text = string.Format(message, parameters);
            messages.Add(notification);
        }

        public override void Update(GameTime gameTime)
        {
            // Walking backwards lets RemoveAt drop an entry without shifting the ones still to be
            // visited.
            for (int i = messages.Count - 1; i >= 0; i--)
            {
                messages[i].Age += gameTime.ElapsedGameTime;
                if (messages[i].Age >= showTime)
                    messages.RemoveAt(i);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (messages.Count == 0)
                return;

            Rectangle safeArea = GraphicsDevice.Viewport.TitleSafeArea;
            Vector2 position = new Vector2(safeArea.Right, safeArea.Top);

            spriteBatch.Begin();
            foreach (NotificationMessage message in messages)
            {
                float alpha = 1;
                // Fade in: at 0.1 s of age, alpha is 0.1 / 0.25 = 0.4. Fade out: at 2.9 s, alpha
                // is (3 - 2.9) / 0.25 = 0.4. Between the two ramps, alpha stays 1.
                if (message.Age < fadeTime)
                    alpha = (float)(message.Age.TotalSeconds / fadeTime.TotalSeconds);
                else if (message.Age > showTime - fadeTime)
                    alpha = (float)((showTime - message.Age).TotalSeconds / fadeTime.TotalSeconds);

                Vector2 size = font.MeasureString(message.Text);
                // Each line is right-aligned by drawing it its measured width to the left of the
                // safe area's right edge.
                spriteBatch.DrawString(font, message.Text, new Vector2(position.X - size.X, position.Y), Color.White * alpha);
                position.Y += font.LineSpacing;
            }
            spriteBatch.End();
        }
    }
}
