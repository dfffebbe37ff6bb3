using System;
using Microsoft.Xna.Framework;

namespace quarato.XNA.ScreenManager
{
    /// <summary>
    /// Tells which player's input raised the event.
    /// </summary>
    public class PlayerIndexEventArgs : EventArgs
    {
        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex { get; private set; }
    }
}
