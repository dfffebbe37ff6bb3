/*
 * A message box whose text depends on the exception: a GamerPrivilegeException gets the privilege
 * message. Any other exception gets the general network error, followed on a new line by the
 * exception's own message.
 */
using System;
using Microsoft.Xna.Framework.GamerServices;
using quarato.XNA.ScreenManager;

namespace quarato.XNA.Networking
{
    /// <summary>
    /// Tells the player that a network operation failed, and why.
    /// </summary>
    public class NetworkErrorScreen : MessageBoxScreen
    {
        public NetworkErrorScreen(Exception exception)
            : base(GetErrorMessage(exception), false)
        {
        }

        static string GetErrorMessage(Exception exception)
        {
            if (exception is GamerPrivilegeException)
                return Resources.ErrorGamerPrivilege;

            return Resources.ErrorNetwork + "\n" + exception.Message;
        }
    }
}
