using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace quarato.XNA.ScreenManager
{
    /// <summary>
    /// One line of text in a MenuScreen. The selected entry takes its selected colour and
    /// gently pulses.
    /// </summary>
    public class MenuEntry
    {
        /// <summary>
        /// Which font the entry is drawn with.
        /// </summary>
        public enum FontType
        {
            Game,
            ACTIVE_FONT,
            NovaMono,
            Medium,
            FONT_GROOVY_BIG,
            MENU_DETAIL,
            Menu,
            Heading
        }

        FontType fontType;
        SpriteFont font;
        Color color;
        Color selectedColor;
        float scale;

        /// <summary>
        /// 0 when not selected, fading up to 1 when selected.
        /// </summary>
        float selectionFade;

        public MenuEntry(string text, FontType fontType, Color color, Color selectedColor)
            : this(text, fontType, color, selectedColor, 1f)
        {
        }

        public MenuEntry(string text, FontType fontType, Color color, Color selectedColor, float scale)
        {
            Text = text;
            this.fontType = fontType;
            this.color = color;
            this.selectedColor = selectedColor;
            this.scale = scale;
            Enabled = true;
        }

        public string Text { get; set; }

        /// <summary>
        /// A disabled entry is drawn greyed; choosing it still raises Selected.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Left end of the text's middle line; the menu screen sets it each frame.
        /// </summary>
        public Vector2 Position { get; set; }

        public event EventHandler<PlayerIndexEventArgs> Selected;

        public void LoadContent(ContentManager content)
        {
            font = content.Load<SpriteFont>(FontAssetName(fontType));
        }

        static string FontAssetName(FontType fontType)
        {
            switch (fontType)
            {
                case FontType.Medium:
                case FontType.Menu:
                    return "Font/Lucy";
                case FontType.Heading:
                    return "Font/MenuHeader";
                case FontType.NovaMono:
                case FontType.FONT_GROOVY_BIG:
                    return "newfont";
                case FontType.Game:
                case FontType.ACTIVE_FONT:
                case FontType.MENU_DETAIL:
                default:
                    return "Font/MenuTitle";
            }
        }

        SpriteFont GetFont(MenuScreen screen)
        {
            // Entries made after the screen loaded (e.g. found sessions) load their font here.
            if (font == null)
                LoadContent(screen.ScreenManager.Game.Content);
            return font;
        }

        protected internal virtual void OnSelectEntry(PlayerIndex playerIndex)
        {
            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }

        public virtual void Update(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            float fadeSpeed = (float)gameTime.ElapsedGameTime.TotalSeconds * 4;

            if (isSelected)
                selectionFade = Math.Min(selectionFade + fadeSpeed, 1);
            else
                selectionFade = Math.Max(selectionFade - fadeSpeed, 0);
        }

        public virtual void Draw(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            SpriteFont spriteFont = GetFont(screen);

            Color drawColor = isSelected ? selectedColor : color;
            if (!Enabled)
                drawColor = Color.Gray;

            // Pulse the size of the selected entry.
            double time = gameTime.TotalGameTime.TotalSeconds;
            float pulsate = (float)Math.Sin(time * 6) + 1;
            float drawScale = scale * (1 + pulsate * 0.05f * selectionFade);

            drawColor *= screen.TransitionAlpha;

            Vector2 origin = new Vector2(0, spriteFont.LineSpacing / 2);

            screen.ScreenManager.SpriteBatch.DrawString(spriteFont, Text, Position, drawColor, 0,
                origin, drawScale, SpriteEffects.None, 0);
        }

        public virtual float GetHeight(MenuScreen screen)
        {
            return GetFont(screen).LineSpacing * scale;
        }

        public virtual float GetWidth(MenuScreen screen)
        {
            return GetFont(screen).MeasureString(Text).X * scale;
        }
    }
}
