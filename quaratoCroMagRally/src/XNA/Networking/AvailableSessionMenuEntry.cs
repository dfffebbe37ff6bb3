/*
 * A menu entry showing a found network session as its host's gamertag with a players-over-slots
 * count. The text is rewritten on every Update, so it follows the session's current numbers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using quarato.XNA.ScreenManager;

namespace quarato.XNA.Networking
{
    /// <summary>
    /// A menu entry for a session found on the network: its host and how full it is.
    /// </summary>
    public class AvailableSessionMenuEntry : MenuEntry
    {
        AvailableNetworkSession availableSession;

        public AvailableSessionMenuEntry(AvailableNetworkSession availableSession, FontType fontType)
            : base(availableSession.HostGamertag, fontType, Color.White, new Color(165, 138, 132))
        {
            this.availableSession = availableSession;
        }

        public AvailableNetworkSession AvailableSession
        {
            get { return availableSession; }
        }

        public override void Update(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            base.Update(screen, isSelected, gameTime);

            int gamerCount = availableSession.CurrentGamerCount;
            // The total counts gamers already in plus open public slots: 2 in and 2 open shows
            // "(2/4)". Private slots are not counted.
            int totalSlots = gamerCount + availableSession.OpenPublicGamerSlots;

            Text = string.Format("{0} ({1}/{2})", availableSession.HostGamertag, gamerCount, totalSlots);
        }
    }
}
