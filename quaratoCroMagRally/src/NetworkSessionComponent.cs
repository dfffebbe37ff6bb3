/*
 * Keeps one network session attached to the game as both a component and a NetworkSession service,
 * pumps it every frame, and tears it down when it ends, throws, or the player chooses to leave.
 * Create and InviteAccepted first dispose whichever component FindSessionComponent returns, then
 * register the new session. Session events record the message to show on exit and raise join/leave
 * notices. Update turns an Ended state or an exception into a call to the private LeaveSession.
 * That call disposes the component, switches the heartbeat mode and shows the stored message.
 * Accepted invitations are joined asynchronously behind a NetworkBusyScreen, whose completion
 * handler calls Create and moves to the lobby.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using quarato.XNA;
using quarato.XNA.ScreenManager;
namespace quarato.CroMagRally
{
    public class NetworkSessionComponent : GameComponent
    {
        /// <summary>
        /// These limits are static and shared across the game, so menu screens set them before
        /// creating or joining a session. ChooseGamers stops adding local gamers once the list
        /// reaches MaxLocalGamers.
        /// </summary>
        public static int MaxGamers = 4;
        public static int MaxLocalGamers = 1;
        ScreenManager screenManager;
        NetworkSession networkSession;
        quarato.XNA.IMessageDisplay messageDisplay;
        /// <summary>
        /// This is true only when Initialize found a message display, so the join/leave handlers
        /// never call through a null messageDisplay. NetworkSessionEnded clears it again.
        /// </summary>
        bool notifyWhenPlayersJoinOrLeave;
        /// <summary>
        /// A null or empty value means LeaveSession shows no message box, as after a client
        /// sign-out.
        /// </summary>
        string sessionEndMessage;
        /// <summary>
        /// The constructor is private, so instances come only from Create, which registers the
        /// session service alongside the component.
        /// </summary>
        NetworkSessionComponent(ScreenManager screenManager, NetworkSession networkSession):
        base(screenManager.Game)
        {
            this.screenManager = screenManager;
            this.networkSession = networkSession;
            networkSession.GamerJoined += GamerJoined;
            networkSession.GamerLeft += GamerLeft;
            networkSession.SessionEnded += NetworkSessionEnded;
        }
        public static void Create(ScreenManager screenManager, NetworkSession networkSession)
        {
            Game game = screenManager.Game;
            // Disposing the old component removes its NetworkSession service first. Without this,
            // AddService below would find that type already registered and throw.
            NetworkSessionComponent oldComponent = FindSessionComponent(screenManager.Game);
            if (oldComponent != null)
            {
                oldComponent.Dispose();
            }
            game.Services.AddService(typeof(NetworkSession), networkSession);
            game.Components.Add(new NetworkSessionComponent(screenManager, networkSession));
        }
        public override void Initialize()
        {
            base.Initialize();
            // The message display is optional. If no service is registered, join/leave notices
            // simply stay off.
            messageDisplay = Game.Services.GetService(typeof(quarato.XNA.IMessageDisplay)) as quarato.XNA.IMessageDisplay;
            if (messageDisplay != null)
            {
                notifyWhenPlayersJoinOrLeave = true;
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The session is nulled after disposal, so Update turns into a no-op and a second
                // Dispose call skips the session.
                Game.Components.Remove(this);
                Game.Services.RemoveService(typeof(NetworkSession));
                if (networkSession != null)
                {
                    networkSession.Dispose();
                    networkSession = null;
                }
            }
            base.Dispose(disposing);
        }
        public override void Update(GameTime gameTime)
        {
            if (networkSession == null)
            {
                return;
            }
            try
            {
                // NetworkSession.Update raises the events handled below, so NetworkSessionEnded
                // has already set sessionEndMessage before the Ended check uses it.
                networkSession.Update();
                if (networkSession.SessionState == NetworkSessionState.Ended)
                {
                    LeaveSession(CroMagGame.HeartBeatMode.MainMenu);
                }
            }
            catch (Exception)
            {
                // Any exception from pumping the session replaces the end message with the generic
                // network error and returns to the main menu.
                sessionEndMessage = quarato.XNA.Resources.ErrorNetwork;
                LeaveSession(CroMagGame.HeartBeatMode.MainMenu);
            }
        }
        void GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            if (notifyWhenPlayersJoinOrLeave)
            {
                messageDisplay.ShowMessage(quarato.XNA.Resources.MessageGamerJoined, e.Gamer.Gamertag);
            }
        }
        void GamerLeft(object sender, GamerLeftEventArgs e)
        {
            if (notifyWhenPlayersJoinOrLeave)
            {
                messageDisplay.ShowMessage(quarato.XNA.Resources.MessageGamerLeft, e.Gamer.Gamertag);
            }
        }
        void NetworkSessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            // Disconnected shares its message with any reason not listed here. A client sign-out
            // sets null, so no box appears.
            switch (e.EndReason)
            {
                case NetworkSessionEndReason.ClientSignedOut:
                    sessionEndMessage = null;
                    break;
                case NetworkSessionEndReason.HostEndedSession:
                    sessionEndMessage = quarato.XNA.Resources.ErrorHostEndedSession;
                    break;
                case NetworkSessionEndReason.RemovedByHost:
                    sessionEndMessage = quarato.XNA.Resources.ErrorRemovedByHost;
                    break;
                case NetworkSessionEndReason.Disconnected:
                default:
                    sessionEndMessage = quarato.XNA.Resources.ErrorDisconnected;
                    break;
            }
            // Notices stop once the session has ended, so gamers dropping out during teardown
            // produce no join/leave messages.
            notifyWhenPlayersJoinOrLeave = false;
        }
        /// <summary>
        /// Any current session is disposed before the join starts. Failures show an error screen
        /// and return to the start screen; ChooseGamers throws if nobody is signed in at the
        /// accepting index.
        /// </summary>
        public static void InviteAccepted(ScreenManager screenManager, InviteAcceptedEventArgs e)
        {
            NetworkSessionComponent oldComponent = FindSessionComponent(screenManager.Game);
            if (oldComponent != null)
            {
                oldComponent.Dispose();
            }
            try
            {
                IEnumerable<SignedInGamer> localGamers = ChooseGamers(NetworkSessionType.PlayerMatch, e.Gamer.PlayerIndex);
                CroMagGame game = C12Game.Game as CroMagGame;
                game.ControllingPlayer = e.Gamer.PlayerIndex;
                System.IAsyncResult result = NetworkSession.BeginJoinInvited(localGamers, null, null);
                quarato.XNA.Networking.NetworkBusyScreen busyScreen = new quarato.XNA.Networking.NetworkBusyScreen(result);
                screenManager.AddScreen(busyScreen, null);
                // The handler is static, so it recovers the ScreenManager from the screen that
                // raises the event.
                busyScreen.OperationCompleted += JoinInvitedOperationCompleted;
            }
            catch (Exception exception)
            {
                quarato.XNA.Networking.NetworkErrorScreen errorScreen = new quarato.XNA.Networking.NetworkErrorScreen(exception);
                CroMagGame game = C12Game.Game as CroMagGame;
                game.SetHeartBeatMode(CroMagGame.HeartBeatMode.StartScreen, false);
                screenManager.AddScreen(errorScreen, null);
            }
        }
        static void JoinInvitedOperationCompleted(object sender, OperationCompletedEventArgs e)
        {
            ScreenManager screenManager = ((GameScreen)sender).ScreenManager;
            try
            {
                // Join failures surface from EndJoinInvited and go to the catch below.
                NetworkSession networkSession = NetworkSession.EndJoinInvited(e.AsyncResult);
                Create(screenManager, networkSession);
                CroMagGame game = C12Game.Game as CroMagGame;
                game.SetHeartBeatMode(CroMagGame.HeartBeatMode.MultiplayerLobby, false);
            }
            catch (Exception exception)
            {
                quarato.XNA.Networking.NetworkErrorScreen errorScreen = new quarato.XNA.Networking.NetworkErrorScreen(exception);
                CroMagGame game = C12Game.Game as CroMagGame;
                game.SetHeartBeatMode(CroMagGame.HeartBeatMode.StartScreen, false);
                screenManager.AddScreen(errorScreen, null);
            }
        }
        /// <summary>
        /// Local and SystemLink count as offline, PlayerMatch and Ranked as online. Any other type
        /// throws NotSupportedException.
        /// </summary>
        public static bool IsOnlineSessionType(NetworkSessionType sessionType)
        {
            switch (sessionType)
            {
                case NetworkSessionType.Local:
                case NetworkSessionType.SystemLink:
                    return false;
                case NetworkSessionType.PlayerMatch:
                case NetworkSessionType.Ranked:
                    return true;
                default:
                    throw new NotSupportedException();
            }
        }
        /// <summary>
        /// The requesting gamer always comes first. With MaxLocalGamers = 1 the loop breaks at once
        /// and returns just that gamer. With a limit of 2 and a guest requester, the first eligible
        /// non-guest is inserted at index 0. The gamers[0] check allows that insert only once.
        /// </summary>
        public static IEnumerable<SignedInGamer> ChooseGamers(NetworkSessionType sessionType, PlayerIndex playerIndex)
        {
            List<SignedInGamer> gamers = new List<SignedInGamer>();
            SignedInGamer playerIndexGamer = Gamer.SignedInGamers[playerIndex];
            if (playerIndexGamer == null)
            {
                throw new GamerPrivilegeException();
            }
            gamers.Add(playerIndexGamer);
            foreach (SignedInGamer localGamer in Gamer.SignedInGamers)
            {
                if (gamers.Count >= MaxLocalGamers)
                {
                    break;
                }
                if (localGamer == playerIndexGamer)
                {
                    continue;
                }
                // For online session types, skip local gamers who are not signed in to Live or
                // lack the online-session privilege.
                if (IsOnlineSessionType(sessionType) && !(localGamer.IsSignedInToLive && localGamer.Privileges.AllowOnlineSessions))
                {
                    continue;
                }
                if (playerIndexGamer.IsGuest && !localGamer.IsGuest && gamers[0] == playerIndexGamer)
                {
                    gamers.Insert(0, localGamer);
                }
                else
                {
                    gamers.Add(localGamer);
                }
            }
            return gamers;
        }
        /// <summary>
        /// The player is asked to confirm first, with different wording for host and client. Only
        /// the Accepted event actually leaves. If no session component exists, nothing happens.
        /// </summary>
        public static void LeaveSession(ScreenManager screenManager, PlayerIndex playerIndex, CroMagGame.HeartBeatMode destination)
        {
            NetworkSessionComponent self = FindSessionComponent(screenManager.Game);
            if (self != null)
            {
                string message;
                if (self.networkSession.IsHost)
                {
                    message = quarato.XNA.Resources.ConfirmEndSession;
                }
                else
                {
                    message = quarato.XNA.Resources.ConfirmLeaveSession;
                }
                MessageBoxScreen confirmLeaveNetworkSession = new MessageBoxScreen(message);
                confirmLeaveNetworkSession.Accepted += delegate(object sender, PlayerIndexEventArgs e)
                {
                    self.LeaveSession(destination);
                };
                screenManager.AddScreen(confirmLeaveNetworkSession, playerIndex);
            }
        }
        void LeaveSession(CroMagGame.HeartBeatMode destination)
        {
            // Dispose runs first, so the component and the session service are gone before the
            // heartbeat mode changes. The end message box is added after the mode switch.
            Dispose();
            CroMagGame game = screenManager.Game as CroMagGame;
            game.SetHeartBeatMode(destination, true);
            if (!string.IsNullOrEmpty(sessionEndMessage))
            {
                screenManager.AddScreen(new MessageBoxScreen(sessionEndMessage, false), null);
            }
        }
        public static NetworkSessionComponent FindSessionComponent(Game game)
        {
            // Returns the first NetworkSessionComponent in the game's components, or null if there
            // is none.
            return game.Components.OfType<NetworkSessionComponent>().FirstOrDefault();
        }
    }
}
