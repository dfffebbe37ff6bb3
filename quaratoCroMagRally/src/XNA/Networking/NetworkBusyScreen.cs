/*
 * Each update checks whether the pending network call has finished; callers start the call,
 * subscribe to OperationCompleted, then add this screen, and the handler is given that same
 * IAsyncResult.
 */
using System;
using Microsoft.Xna.Framework;
using quarato.XNA.ScreenManager;

namespace quarato.XNA.Networking
{
    /// <summary>
    /// A popup shown while an asynchronous network operation runs. When it completes,
    /// OperationCompleted is raised and the popup closes.
    /// </summary>
    public class NetworkBusyScreen : GameScreen
    {
        IAsyncResult pendingResult;

        public event EventHandler<OperationCompletedEventArgs> OperationCompleted;

        public NetworkBusyScreen(IAsyncResult pendingResult)
        {
            this.pendingResult = pendingResult;

            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.1);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (pendingResult != null && pendingResult.IsCompleted)
            {
                if (OperationCompleted != null)
                    OperationCompleted(this, new OperationCompletedEventArgs(pendingResult));

                ExitScreen();

                // Clearing the result makes the event fire only once, since Update keeps running
                // while the screen transitions off.
                pendingResult = null;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // A dot more every third of a second.
            int dots = (int)(gameTime.TotalGameTime.TotalSeconds * 3) % 4;
            // The dot count cycles from 0 to 3. At 2.5 seconds, (int)7.5 % 4 gives 3 dots.
            // PadRight(3) keeps every frame's text the same length.
            string text = Resources.NetworkBusy.TrimEnd('.') + new string('.', dots).PadRight(3);

            MessageBoxScreen.DrawBox(ScreenManager, text, TransitionAlpha);
        }
    }
}
