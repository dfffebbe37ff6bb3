// Stand-in for the controls of an outside XNA user-interface sample (UserInterfaceSample.Controls):
// a plain control, drawn with the screen's SpriteBatch.
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace UserInterfaceSample.Controls
{
    public class Control
    {
        /// <summary>
        /// Where the control sits on screen.
        /// </summary>
        public Vector2 Position;

        public virtual void Update(GameTime gameTime)
        {
        }

        /// <summary>
        /// Draws the control at Position; the batch is already begun.
        /// </summary>
        public virtual void Draw(SpriteBatch spriteBatch)
        {
        }

        /// <summary>
        /// Breaks text into lines no wider than width in the given font, at spaces; keeps existing line breaks.
        /// </summary>
        public static string WordWrap(string text, float width, SpriteFont font)
        {
            StringBuilder result = new StringBuilder();
            string[] lines = text.Split('\n');
            for (int l = 0; l < lines.Length; l++)
            {
                if (l > 0)
                {
                    result.Append('\n');
                }
                string line = string.Empty;
                foreach (string word in lines[l].Split(' '))
                {
                    string tried = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && font.MeasureString(tried).X > width)
                    {
                        result.Append(line).Append('\n');
                        line = word;
                    }
                    else
                    {
                        line = tried;
                    }
                }
                result.Append(line);
            }
            return result.ToString();
        }
    }
}
