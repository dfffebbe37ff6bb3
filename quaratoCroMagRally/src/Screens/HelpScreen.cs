/*
 * Shows a single help image as a popup, centred in the viewport and faded in and out with the
 * screen's transition. LoadContent loads the texture and works out its centred rectangle once, and
 * Draw paints it every frame. HandleInput closes the popup when the controlling player presses
 * back or a face button, playing a UI sound first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using quarato.XNA;
using quarato.XNA.ScreenManager;
using quarato.Zenrerix;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Media;

namespace quarato.CroMagRally.Screens
{
    /// <summary>
    /// Popup screen that shows the help image.
    /// </summary>
    public class HelpScreen : GameScreen
    {
        #region Fields

        private Rectangle screenRect;
        private Texture2D backgroundTexture;

        #endregion

        #region Initialization
        /// <summary>
        /// Constructor.
        /// </summary>
        public HelpScreen()
        {
            // Flagged as a popup; the screen has no full-screen background of its own and draws
            // only the centred image.
            this.IsPopup = true;
        }

        public override void LoadContent()
        {
            base.LoadContent();

            ContentManager content = ScreenManager.Game.Content;

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            backgroundTexture = content.Load<Texture2D>("help");

            // Centres the image with integer division: for a 1280x720 viewport and an 800x600
            // image the rectangle is (240, 60, 800, 600). An image larger than the viewport gets
            // negative offsets and is clipped evenly on both sides.
            this.screenRect = new Rectangle((viewport.Width - backgroundTexture.Width) / 2, 
                (viewport.Height - backgroundTexture.Height) / 2, backgroundTexture.Width, backgroundTexture.Height);
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        #endregion

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            PlayerIndex playerIndex;

            // ControllingPlayer.Value throws if the screen has no controlling player, so this
            // popup must be opened for a specific player. Any one of the listed presses is enough
            // to close it, and playerIndex is not read afterwards.
            if (input.IsBackButtonPressed(this.ControllingPlayer.Value)
               || input.IsNewButtonPress(Buttons.A, this.ControllingPlayer, out playerIndex)
               || input.IsNewButtonPress(Buttons.B, this.ControllingPlayer, out playerIndex)
               || input.IsNewButtonPress(Buttons.X, this.ControllingPlayer, out playerIndex)
               || input.IsNewButtonPress(Buttons.Y, this.ControllingPlayer, out playerIndex))
            {
                GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SOUND_UI_REVCHANGE, -.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                ScreenManager.RemoveScreen(this);
            }
        }


        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            // Multiplying by TransitionAlpha fades the image in and out with the screen's
            // transition.
            Color textColor = Color.White * TransitionAlpha;

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin();

            spriteBatch.Draw(backgroundTexture, screenRect, textColor);

            spriteBatch.End();

            base.Draw(gameTime);
        }

        #endregion

    }
}
