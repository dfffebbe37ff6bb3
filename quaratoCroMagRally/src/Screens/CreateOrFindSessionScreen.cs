using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using quarato.Zenrerix;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Net;
using quarato.XNA;
using quarato.XNA.ScreenManager;
using quarato.XNA.Networking;

namespace quarato.CroMagRally.Screens
{
    /// <summary>
    /// Searches for network sessions of one type, lists up to six, and creates or joins one,
    /// showing a busy screen during each async step and an error screen on failure.
    /// </summary>
    class CreateOrFindSessionScreen : MenuScreen
    {
        const int MaxSearchResults = 6;
        NetworkSessionType sessionType;
        bool findingSessions;
        AvailableNetworkSessionCollection availableSessions;

        public Texture2D backgroundTexture;

        SpriteFont headerFont;
        SpriteFont noGamesFont;
        String headerText;
        Vector2 textSize;
        Vector2 textPosition;

        bool lookedForSessions = false;

        public CreateOrFindSessionScreen(MultiplayerMode multiplayerMode)
        {

            CroMagGame game = (CroMagGame)(C12Game.Game);
            
            // Any session component left over from an earlier game is disposed before a new
            // search.
            NetworkSessionComponent nsc = NetworkSessionComponent.FindSessionComponent(game);
            if (nsc != null)
            {
                nsc.Dispose();
            }

            MenuPosition = new Vector2(0, GlobalMembersMain.gPaneBase.Y + 140.0f);
            // The found-session list is disposed when the screen goes away.
            OnRemoved += CreateOrFindSessionScreen_OnRemoved;

            switch (multiplayerMode)
            {
                case MultiplayerMode.Split:
                    sessionType = NetworkSessionType.Local;
                    break;
                case MultiplayerMode.ONLINE:
                    sessionType = NetworkSessionType.PlayerMatch;
                    break;
                case MultiplayerMode.SYSTEM_LINK:
                    sessionType = NetworkSessionType.SystemLink;
                    break;
            }

        }

        void CreateOrFindSessionScreen_OnRemoved(object sender, EventArgs e)
        {
            if (availableSessions != null)
                availableSessions.Dispose();
        }

        public override void LoadContent()
        {
            base.LoadContent();

            ContentManager content = ScreenManager.Game.Content;

            backgroundTexture = content.Load<Texture2D>("Screens\\FindSessionBG");

            headerFont = content.Load<SpriteFont>("Font/Lucy");
            noGamesFont = content.Load<SpriteFont>("Font/MenuHeader");
            // Every session type other than SystemLink is labelled as Xbox Live here.
            headerText = string.Format("FIND SESSIONS ({0})", sessionType == NetworkSessionType.SystemLink ? "SYSTEM LINK" : "XBOX LIVE");
            textSize = headerFont.MeasureString(headerText);
            textPosition = GlobalMembersMain.gPaneBase + (GlobalMembersMain.gPaneSize - textSize) / 2;
            textPosition.Y = GlobalMembersMain.gPaneBase.Y + 20;
        }


        static string GetMenuTitle(NetworkSessionType sessionType)
        {
            switch (sessionType)
            {
                case NetworkSessionType.PlayerMatch: return Strings.net_player_match;
                case NetworkSessionType.SystemLink: return Strings.net_system_link;

                // Local sessions have no title here and throw.
                default: throw new NotSupportedException();
            }
        }


        public override void HandleInput(InputState input, GameTime gameTime)
        {
            PlayerIndex playerIndex;

            // X searches again and Y hosts; other input goes to the menu for moving and choosing.
            if (input.IsNewButtonPress(Buttons.X, ControllingPlayer, out playerIndex))
            {
                FindSessions();
            }
            else if (input.IsNewButtonPress(Buttons.Y, ControllingPlayer, out playerIndex))
            {
                CreateSession();
            }
            else
                base.HandleInput(input, gameTime);
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            CroMagGame game = (CroMagGame)C12Game.Game;
            game.SetHeartBeatMode(CroMagGame.HeartBeatMode.DoMultiplayer);
        }
        public override void Draw(GameTime gameTime)
        {
            Color renderColor = Color.Tan * TransitionAlpha;

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin();

            spriteBatch.Draw(backgroundTexture, Vector2.Zero, renderColor);

            spriteBatch.DrawString(headerFont, headerText, textPosition, Color.Tan * TransitionAlpha);

            if (MenuEntries.Count == 0)
            {
                Vector2 noSize = noGamesFont.MeasureString("(No Games Found)");
                Vector2 noPosition = GlobalMembersMain.gPaneBase + (GlobalMembersMain.gPaneSize - noSize) / 2;
                spriteBatch.DrawString(noGamesFont, "(No Games Found)", noPosition, Color.Yellow * TransitionAlpha);
            }

            spriteBatch.End();

            base.Draw(gameTime);
        }
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // The first search starts on the first update, after the screen has been added and
            // ControllingPlayer is set, which ChooseGamers needs.
            if (!lookedForSessions)
            {
                lookedForSessions = true;
                FindSessions();

            }

        }

        protected override void UpdateMenuEntryLocations()
        {
            // Make the menu slide into place during transitions, using a
            // power curve to make things look more interesting (this makes
            // the movement slow down as it nears the end).
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            Vector2 position = MenuPosition;

            // update each menu entry's location in turn
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                position.X = GlobalMembersMain.gPaneBase.X + 210;

                if (ScreenState == ScreenState.TransitionOn)
                    position.X -= transitionOffset * 256;
                else
                    position.X += transitionOffset * 512;

                // set the entry's position
                menuEntry.Position = position;

                // move down for the next entry the size of this entry
                position.Y += menuEntry.GetHeight(this) + (menuEntryPadding * 2);
            }
        }
        void CreateSession()
        {
            try
            {
                // Dispose the old list of sessions (if there is one)
                if (availableSessions != null)
                    availableSessions.Dispose();

                // The list is cleared so no entry points at the disposed collection.
                MenuEntries.Clear();

                IEnumerable<SignedInGamer> localGamers = NetworkSessionComponent.ChooseGamers(sessionType, ControllingPlayer.Value);

                // Start asynchronously creating a new network session
                IAsyncResult asyncResult = NetworkSession.BeginCreate(sessionType, localGamers, NetworkSessionComponent.MaxGamers, 0, null, null, null);

                // Make the audiance wait while the session is created
                NetworkBusyScreen busyScreen = new NetworkBusyScreen(asyncResult);

                // When the busy screen is finished, proceed to the next screen
                busyScreen.OperationCompleted += CreateSessionOperationCompleted;

                ScreenManager.AddScreen(busyScreen, ControllingPlayer);
            }
            catch (Exception e)
            {
                // Show any excpetions as error messages
                NetworkErrorScreen errorScreen = new NetworkErrorScreen(e);
                ScreenManager.AddScreen(errorScreen, ControllingPlayer);
            }
        }


        // If a session was created without error, move along to the lobby
        void CreateSessionOperationCompleted(object sender, OperationCompletedEventArgs e)
        {
            try
            {
                NetworkSession networkSession = NetworkSession.EndCreate(e.AsyncResult);
                NetworkSessionComponent.Create(ScreenManager, networkSession);

                CroMagGame game = (CroMagGame)C12Game.Game;
                game.SetHeartBeatMode(CroMagGame.HeartBeatMode.MultiplayerLobby);

            }
            catch (Exception exception)
            {
                // Show any excpetions as error messages
                NetworkErrorScreen errorScreen = new NetworkErrorScreen(exception);
                ScreenManager.AddScreen(errorScreen, ControllingPlayer);
            }
        }

        void FindSessions()
        {
            // Abort if we are already in the process of looking for sessions
            if (findingSessions)
                return;

            try
            {
                findingSessions = true;

                IEnumerable<SignedInGamer> localGamers = NetworkSessionComponent.ChooseGamers(sessionType, ControllingPlayer.Value);

                IAsyncResult asyncResult = NetworkSession.BeginFind(sessionType, localGamers, null, null, null);

                // Make the audiance wait while the search runs
                NetworkBusyScreen busyScreen = new NetworkBusyScreen(asyncResult);

                // When the busy screen is finished, proceed to the next screen
                busyScreen.OperationCompleted += FindSessionsOperationCompleted;

                ScreenManager.AddScreen(busyScreen, ControllingPlayer);

            }
            catch (Exception exception)
            {
                // Show any excpetions as error messages
                findingSessions = false;
                NetworkErrorScreen errorScreen = new NetworkErrorScreen(exception);
                ScreenManager.AddScreen(errorScreen, ControllingPlayer);
            }
        }



        void FindSessionsOperationCompleted(object sender, OperationCompletedEventArgs e)
        {
            try
            {
                // Dispose the old list of sessions (if there is one)
                if (availableSessions != null)
                    availableSessions.Dispose();

                // Get the search results
                availableSessions = NetworkSession.EndFind(e.AsyncResult);

                // An empty result clears the old entries, so "No Games Found" shows.
                ListSessions(availableSessions);
            }
            catch (Exception exception)
            {
                // Show any excpetions as error messages
                ScreenManager.AddScreen(new NetworkErrorScreen(exception), ControllingPlayer);
            }

            // The flag is cleared after success or error so a new search can run.
            findingSessions = false;
        }

        protected void ListSessions(AvailableNetworkSessionCollection sessions)
        {
            availableSessions = sessions;
            MenuEntries.Clear();

            foreach (AvailableNetworkSession availableSession in availableSessions)
            {
                MenuEntry menuEntry = new AvailableSessionMenuEntry(availableSession, MenuEntry.FontType.Menu);
                menuEntry.Selected += AvailableSessionMenuEntrySelected;
                MenuEntries.Add(menuEntry);

                // At most MaxSearchResults, six, sessions are listed.
                if (MenuEntries.Count >= MaxSearchResults)
                    break;
            }

        }

        //if he trys to join a session, do so
        // Handles the event where the user has selected one of the
        // available network sessions from the list.
        void AvailableSessionMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The sender is always an AvailableSessionMenuEntry, since only those entries get this
            // handler.
            AvailableSessionMenuEntry menuEntry = (AvailableSessionMenuEntry)sender;
            AvailableNetworkSession availableSession = menuEntry.AvailableSession;

            try
            {
                // Join the session he selected.
                IAsyncResult asyncResult = NetworkSession.BeginJoin(availableSession, null, null);

                // Make the audiance wait while the session is joined
                NetworkBusyScreen busyScreen = new NetworkBusyScreen(asyncResult);

                // When the busy screen is finished, proceed to the next screen
                busyScreen.OperationCompleted += JoinSessionOperationCompleted;

                ScreenManager.AddScreen(busyScreen, ControllingPlayer);
            }
            catch (Exception exception)
            {
                // Show any excpetions as error messages
                NetworkErrorScreen errorScreen = new NetworkErrorScreen(exception);
                ScreenManager.AddScreen(errorScreen, ControllingPlayer);
            }
        }

        void JoinSessionOperationCompleted(object sender, OperationCompletedEventArgs e)
        {
            try
            {
                NetworkSession networkSession = NetworkSession.EndJoin(e.AsyncResult);
                // The session component is made before the lobby is shown, since the lobby works
                // through it.
                NetworkSessionComponent.Create(ScreenManager, networkSession);

                //jump to multiplayer lobby
                CroMagGame game = (CroMagGame)C12Game.Game;
                game.SetHeartBeatMode(CroMagGame.HeartBeatMode.MultiplayerLobby);


            }
            catch (Exception exception)
            {
                // Show any excpetions as error messages
                NetworkErrorScreen errorScreen = new NetworkErrorScreen(exception);
                ScreenManager.AddScreen(errorScreen, ControllingPlayer);
            }
        }

    }

}
