/*
 * Fixed English texts, each exposed as a read-only static property: the loading and busy captions,
 * message box usage, session join and leave notices, confirmations, and network errors.
 */
namespace quarato.XNA
{
    /// <summary>
    /// Texts of the framework's own screens and of the network session notices.
    /// </summary>
    public static class Resources
    {
        public static string Loading { get { return "Loading..."; } }
        public static string NetworkBusy { get { return "Networking..."; } }
        /// <summary>
        /// This starts with a line break, so when appended to other text it begins on a line of its
        /// own.
        /// </summary>
        public static string MessageBoxUsage { get { return "\nA button, Space, Enter = OK\nB button, Esc = Cancel"; } }

        /// <summary>
        /// These are format strings with one placeholder, {0}, which must be filled through
        /// string.Format, as ShowMessage does, before the text is shown.
        /// </summary>
        public static string MessageGamerJoined { get { return "{0} joined."; } }
        public static string MessageGamerLeft { get { return "{0} left."; } }

        public static string ConfirmEndSession { get { return "Are you sure you want to end this session?"; } }
        public static string ConfirmLeaveSession { get { return "Are you sure you want to leave this session?"; } }

        public static string ErrorNetwork { get { return "There was an error while accessing the network."; } }
        public static string ErrorHostEndedSession { get { return "The host has ended the session."; } }
        public static string ErrorRemovedByHost { get { return "The host removed you from the session."; } }
        public static string ErrorDisconnected { get { return "Lost connection to the network session."; } }
        public static string ErrorGamerPrivilege { get { return "You must sign in a suitable gamer profile to do this."; } }
    }
}
