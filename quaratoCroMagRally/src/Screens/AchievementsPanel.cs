/*
 * Draws a titled list of achievement names, each beside an acquired or not-yet state, taken from
 * the LIVESupport name and progress pairs. Populate copies the current pairs into two parallel
 * lists through Add, and Draw walks those lists row by row. Until Populate is called, only the
 * title is drawn. Later progress changes appear only after Populate is called again.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using UserInterfaceSample.Controls;
using quarato.Zenrerix;

namespace quarato.CroMagRally.Screens
{
    /// <summary>
    /// The list of the 14 achievements with each one's state, as LIVESupport keeps their progress
    /// (-1 = earned).
    /// </summary>
    public class AchievementsPanel : Control
    {
        SpriteFont titleFont;
        SpriteFont font;
        /// <summary>
        /// Parallel to progress: index i of each list belongs to the same achievement, and Add
        /// keeps them aligned by appending to both.
        /// </summary>
        List<string> names = new List<string>();
        List<int> progress = new List<int>();

        public Color BaseColor = Color.White;

        public AchievementsPanel(ContentManager content)
        {
            titleFont = content.Load<SpriteFont>(@"Font\MenuTitle");
            font = content.Load<SpriteFont>(@"Font\MenuDetail");
        }

        /// <summary>
        /// Takes the progress as it stands now.
        /// </summary>
        public void Populate()
        {
            // Clearing first lets Populate be called again without listing each achievement twice.
            names.Clear();
            progress.Clear();
            Add(LIVESupport.CroMagManAchievement, LIVESupport.CroMagManProgress);
            Add(LIVESupport.OldWorldManAchievement, LIVESupport.OldWorldManProgress);
            Add(LIVESupport.NewWorldManAchievement, LIVESupport.NewWorldManProgress);
            Add(LIVESupport.GotTheCakeAchievement, LIVESupport.GotTheCakeProgress);
            Add(LIVESupport.HungryManAchievement, LIVESupport.HungryManProgress);
            Add(LIVESupport.ClearCoatAchievement, LIVESupport.ClearCoatProgress);
            Add(LIVESupport.NiceViewAchievement, LIVESupport.NiceViewProgress);
            Add(LIVESupport.PiltdownManAchievement, LIVESupport.PiltdownManProgress);
            Add(LIVESupport.KeepItCleanAchievement, LIVESupport.KeepItCleanProgress);
            Add(LIVESupport.BrogTheDistanceAchievement, LIVESupport.BrogTheDistanceProgress);
            Add(LIVESupport.GragTheDistanceAchievement, LIVESupport.GragTheDistanceProgress);
            Add(LIVESupport.CollectorAchievement, LIVESupport.CollectorProgress);
            Add(LIVESupport.GoingForSpeedAchievement, LIVESupport.GoingForSpeedProgress);
            Add(LIVESupport.OmegaManAchievement, LIVESupport.OmegaProgress);
        }

        void Add(string name, int value)
        {
            names.Add(name);
            progress.Add(value);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            Vector2 position = Position;
            spriteBatch.DrawString(titleFont, Strings.achievements_upper, position, BaseColor);
            // Rows start one title line below Position and then step down by the detail font's
            // line spacing.
            position.Y += titleFont.LineSpacing;

            for (int i = 0; i < names.Count; i++)
            {
                // Only a progress of exactly -1 counts as acquired; any other value, partial
                // progress included, shows the not-yet text.
                string state = (progress[i] == -1) ? Strings.acquired : Strings.not_yet;
                spriteBatch.DrawString(font, names[i], position, BaseColor);
                // The state column sits a fixed 500 pixels right of the name. Gold is scaled by
                // BaseColor's alpha so it fades with the rest of the panel: an alpha of 51 gives
                // Gold times 0.2.
                spriteBatch.DrawString(font, state, position + new Vector2(500, 0), (progress[i] == -1) ? Color.Gold * (BaseColor.A / 255f) : BaseColor);
                position.Y += font.LineSpacing;
            }
        }
    }
}
