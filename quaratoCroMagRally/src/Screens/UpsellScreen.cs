/*
 * Shows a centred purchase-offer popup background and turns controller input into two events: A
 * raises OnOKClicked, and Back or B raises OnCancelClicked, leaving the reaction to subscribers.
 * Both constructors mark the screen as a popup with 0.1-second transitions, and the text variant
 * word-wraps its text in LoadContent.
 */
namespace quarato.CroMagRally.Screens
{
    using System;
    using System.Text;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;
    using quarato.XNA.ScreenManager;
    using UserInterfaceSample.Controls;
    using quarato.XNA;
    
    /// <summary>
    /// This popup screen offers the full game to the player
    /// </summary>
    public class UpsellScreen : GameScreen
    {
        SpriteFont titleFont, mainFont, detailFont, rockFont;
        Texture2D backgroundTexture;
        string upsellText;

        public event EventHandler OnOKClicked;
        public event EventHandler OnCancelClicked;

        static StringBuilder headerString = new StringBuilder();
        public bool ExitOnCancel = true;

        public UpsellScreen()
        {
            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(.1);
            TransitionOffTime = TimeSpan.FromSeconds(.1);
        }

        /// <summary>
        /// Same setup as the parameterless constructor, plus the text that LoadContent wraps.
        /// </summary>
        public UpsellScreen(string text)
        {
            this.upsellText = text;

            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(.1);
            TransitionOffTime = TimeSpan.FromSeconds(.1);
        }

        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;

            backgroundTexture = content.Load<Texture2D>("Screens/BuyNow");

            titleFont = content.Load<SpriteFont>("Font\\MenuTitle");
            mainFont = content.Load<SpriteFont>("Font\\MenuHeader");
            detailFont = content.Load<SpriteFont>("Font\\MenuDetail");
            rockFont = content.Load<SpriteFont>("newfont");
            
            if (upsellText != null)
            {
                // Wrapped to a 400-pixel width measured with detailFont, so the fonts have to be
                // loaded before this step.
                this.upsellText = Control.WordWrap(upsellText, 400, detailFont);
            }

            base.LoadContent();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            // Determine position on screen
            Color TintColor = Color.White * TransitionAlpha;

            // Centres the background in the viewport; e.g. an 800-wide texture on a 1280-wide
            // viewport gets x = (1280 - 800) / 2 = 240.
            Rectangle rect = backgroundTexture.Bounds;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            rect.X = (viewport.Bounds.Width - rect.Width) / 2;
            rect.Y = (ScreenManager.GraphicsDevice.Viewport.Bounds.Height - rect.Height) / 2;

            ScreenManager.SpriteBatch.Begin();

            ScreenManager.SpriteBatch.Draw(backgroundTexture, rect, TintColor);
            ScreenManager.SpriteBatch.End();

            base.Draw(gameTime);
        }

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            base.HandleInput(input, gameTime);

            PlayerIndex playerIndex;
            // Both checks run every frame, so one frame can raise both events; handlers have to be
            // attached before input arrives, since the events are invoked directly.
            if (input.IsNewButtonPress(Buttons.A, ControllingPlayer, out playerIndex))
                OnOKClicked(this, EventArgs.Empty);
            
            // IsBackButtonPressed is queried for the controlling player, which requires
            // ControllingPlayer to have a value.
            if (input.IsBackButtonPressed(this.ControllingPlayer.Value) || input.IsNewButtonPress(Buttons.B, ControllingPlayer, out playerIndex))
                OnCancelClicked(this, EventArgs.Empty);
        }
    }
}
