/*
 * Shows the player's achievements over a background image, or a centred status line while the LIVE
 * state is not ready. The AchievementsPanel is the root control. It is populated once, the first
 * time Draw sees the READY or READING_ACHIEVEMENTS state, and drawn only when the screen is fully
 * transitioned on. Update tints the panel with TransitionAlpha so it fades together with the
 * background.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using UserInterfaceSample;
using UserInterfaceSample.Controls;
using quarato.Zenrerix;
using quarato.XNA;
using quarato.XNA.ScreenManager;
namespace quarato.CroMagRally.Screens
{
    public class AchievementsScreen : SingleControlScreen
    {
        public AchievementsScreen()
        {
            // The screen appears instantly on and fades off over one second.
            TransitionOnTime = TimeSpan.FromSeconds(0.0f);
            TransitionOffTime = TimeSpan.FromSeconds(1.0f);
        }
        SpriteFont titleFont;
        SpriteFont mainFont;
        bool populated = false;
        AchievementsPanel panel;
        Texture2D backgroundTexture;
        public override void LoadContent()
        {
            // Enables vertical drag, flick and drag-complete gestures for this screen. The panel
            // is assigned as RootControl before base.LoadContent runs.
            EnabledGestures = GestureType.VerticalDrag | GestureType.Flick | GestureType.DragComplete;
            ContentManager content = ScreenManager.Game.Content;
            backgroundTexture = content.Load<Texture2D>(@"Screens\LIVEBackground");
            titleFont = content.Load<SpriteFont>(@"Font\MenuTitle");
            mainFont = content.Load<SpriteFont>(@"Font\MenuDetail");
            panel = new AchievementsPanel(content);
            panel.Position = new Vector2(70, 10);
            RootControl = panel;
            base.LoadContent();
        }
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (panel != null)
            {
                // Scaling white by TransitionAlpha fades the panel in step with the background
                // drawn in Draw.
                panel.BaseColor = Color.White * TransitionAlpha;
            }
        }
        public override void Draw(GameTime gameTime)
        {
            Color transparentColor = Color.White * TransitionAlpha;
            Rectangle screenRect = new Rectangle(0, 0, ScreenManager.GraphicsDevice.Viewport.Width, ScreenManager.GraphicsDevice.Viewport.Height);
            ScreenManager.SpriteBatch.Begin();
            ScreenManager.SpriteBatch.Draw(backgroundTexture, screenRect, transparentColor);
            ScreenManager.SpriteBatch.End();
            C12Game game = C12Game.Game;
            if (game.Gamestate == C12Game.LIVEState.READY || game.Gamestate == C12Game.LIVEState.READING_ACHIEVEMENTS)
            {
                // The populated flag makes Populate run once per screen instance, even though Draw
                // runs every frame.
                if (!populated)
                {
                    panel.Populate();
                    populated = true;
                }
                // base.Draw, which draws the panel, runs only when TransitionPosition is exactly
                // 0, so the panel is hidden during transitions.
                if (TransitionPosition == 0.0f)
                {
                    base.Draw(gameTime);
                }
            }
            else
            {
                // The starting Y is overwritten in each case. States not listed draw nothing
                // beyond the background.
                Vector2 position = new Vector2(0.0f, -10.0f);
                Rectangle viewport = game.GraphicsDevice.Viewport.Bounds;
                ScreenManager.SpriteBatch.Begin();
                switch (game.Gamestate)
                {
                    case C12Game.LIVEState.ERROR_:
                        // This centres the text horizontally. For example, an 800-wide viewport
                        // and a 300-wide string give X = 250.
                        position.X = (viewport.Width - mainFont.MeasureString(Strings.live_error_communicating).X) / 2;
                        position.Y = (viewport.Height / 2);
                        ScreenManager.SpriteBatch.DrawString(mainFont, Strings.live_error_communicating, position, Color.Red * TransitionAlpha);
                        break;
                    case C12Game.LIVEState.WAITING_FOR_LIVE_LOGIN:
                        position.X = (viewport.Width - mainFont.MeasureString(Strings.live_waiting_for_login).X) / 2;
                        position.Y = (viewport.Height / 2);
                        ScreenManager.SpriteBatch.DrawString(mainFont, Strings.live_waiting_for_login, position, Color.White * TransitionAlpha);
                        break;
                    case C12Game.LIVEState.WAITING_FOR_ACHIEVEMENTS:
                        position.X = (viewport.Width - mainFont.MeasureString(Strings.live_waiting_for_achievements).X) / 2;
                        position.Y = (viewport.Height / 2);
                        ScreenManager.SpriteBatch.DrawString(mainFont, Strings.live_waiting_for_achievements, position, Color.White * TransitionAlpha);
                        break;
                }
                ScreenManager.SpriteBatch.End();
            }
        }
    }
}
