using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace quarato.XNA
{
    public delegate void ButtonClickHandler(object sender);

    /// <summary>
    /// A text button: its label and font, where it sits, whether it shows, and who hears a click.
    /// </summary>
    public class Button
    {
        SpriteFont font;
        string text;

        public Button(GraphicsDevice graphicsDevice, SpriteFont font, string text)
        {
            this.font = font;
            this.text = text;
            IsVisible = true;
        }

        public Vector2 Position { get; set; }
        public Vector2 Size { get; set; }
        public bool IsVisible { get; set; }

        public event ButtonClickHandler OnClick;
    }
}
