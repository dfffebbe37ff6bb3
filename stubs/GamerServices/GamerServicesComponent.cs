// Stand-in for the Xbox LIVE gamer services pump (Microsoft.Xna.Framework.GamerServices, not in MonoGame):
// answers the Guide's message box from the number keys (Escape: no answer) in the game window.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        /// <summary>
        /// Listens to the window's keys rather than polling in Update: like the real Guide, the box
        /// must be answerable while the game skips its own Update (its crash handler does). A key
        /// answers when released, so the screens (which yield input while the Guide is visible)
        /// never see that key as a new press.
        /// </summary>
        public GamerServicesComponent(Game game)
            : base(game)
        {
            game.Window.KeyUp += Window_KeyUp;
        }

        void Window_KeyUp(object sender, InputKeyEventArgs e)
        {
            if (!Guide.IsVisible)
            {
                return;
            }
            if (e.Key == Keys.Escape)
            {
                Guide.AnswerMessageBox(null);
            }
            else if (e.Key >= Keys.D1 && e.Key <= Keys.D9)
            {
                Guide.AnswerMessageBox(e.Key - Keys.D1);
            }
            else if (e.Key >= Keys.NumPad1 && e.Key <= Keys.NumPad9)
            {
                Guide.AnswerMessageBox(e.Key - Keys.NumPad1);
            }
        }
    }
}
