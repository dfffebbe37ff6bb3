/*
 * Drives the game's multiplayer screens end to end. A shared GameFixture game is steered by
 * simulated key presses and frames, while extra NetworkSession objects in the same process act as
 * the other console and send and read MultiplayerMessage packets. Begin swaps in a recording
 * message display and leaves the game on the multiplayer menu. The lobby tests call End from
 * finally; it disposes the other consoles, restores the saved display and trial state, clears the
 * static multiplayer globals and returns to the main menu. Send and Header share one PacketWriter,
 * and Receive drains a gamer's queue and keeps only the last message of one type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using quarato.CroMagRally.Screens;
using quarato.XNA;
using quarato.XNA.Networking;
using quarato.XNA.ScreenManager;
using quarato.Zenrerix;
using Xunit;

namespace quarato.CroMagRally.Tests
{
    /// <summary>
    /// Multiplayer. The game is one console; a second console is a NetworkSession of Player2
    /// (pad Two) in the same process, driven here as a remote game would drive it.
    /// </summary>
    [Collection("Game")]
    public class NetworkTests
    {
        /// <summary>
        /// The game under test, shared through the "Game" xUnit collection, so these tests run one
        /// at a time and each must leave the game on the main menu for the next.
        /// </summary>
        GameFixture fixture;
        /// <summary>
        /// Every message the game shows while Begin's swap is in place, already formatted, so tests
        /// can assert on texts such as "Player1 joined.".
        /// </summary>
        Notices notices = new Notices();
        /// <summary>
        /// The IMessageDisplay service that was registered before Begin; End puts it back.
        /// </summary>
        object display;
        /// <summary>
        /// Guide.SimulateTrialMode as it was before Begin; End restores both that flag and the
        /// game's IsTrial from this one value.
        /// </summary>
        bool wasTrial;

        public NetworkTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Registered as the game's IMessageDisplay, it records each message instead of showing it.
        /// </summary>
        class Notices : List<string>, IMessageDisplay
        {
            public void ShowMessage(string message, params object[] parameters)
            {
                // The parameters are merged in at once, so the list holds the final text a player
                // would read.
                Add(string.Format(message, parameters));
            }
        }

        /// <summary>
        /// The full game (a test's own licence), the notices recorded, then main menu -> MULTIPLAYER.
        /// </summary>
        MultiplayerNetworkScreen Begin()
        {
            // The trial flag is saved before it is forced off, because End relies on wasTrial to
            // undo both the simulated Guide flag and the game's own flag.
            wasTrial = Guide.SimulateTrialMode;
            Guide.SimulateTrialMode = false;
            fixture.Game.IsTrial = false;
            // The old display is removed before the recorder is added, and End reverses the same
            // two steps with the saved object.
            display = fixture.Game.Services.GetService(typeof(IMessageDisplay));
            fixture.Game.Services.RemoveService(typeof(IMessageDisplay));
            fixture.Game.Services.AddService(typeof(IMessageDisplay), notices);
            // Pad One becomes the controlling player only when none is set, so a value left by an
            // earlier test is kept.
            if (fixture.Game.ControllingPlayer == null)
                fixture.Game.ControllingPlayer = PlayerIndex.One;
            // Switching the heartbeat to the main menu and waiting for MainMenuScreen gives each
            // test the same starting point, whatever screen the last one ended on.
            fixture.Game.SetHeartBeatMode(CroMagGame.HeartBeatMode.MainMenu);
            fixture.WaitFor<MainMenuScreen>();
            // Down then Enter moves from the first main menu entry to MULTIPLAYER and opens it.
            fixture.Press(Keys.Down);
            fixture.Press(Keys.Enter);
            return fixture.WaitFor<MultiplayerNetworkScreen>();
        }

        void End(params NetworkSession[] consoles)
        {
            // Disposes the sessions a test made to act as other consoles.
            foreach (NetworkSession console in consoles)
                console.Dispose();
            // Any Guide message box still showing is answered with no button, so the next test
            // does not start behind it.
            if (Guide.IsVisible)
                Guide.AnswerMessageBox(null);
            // The game's own session component, if a test left one running, is disposed here
            // rather than left to the screens.
            NetworkSessionComponent component = NetworkSessionComponent.FindSessionComponent(fixture.Game);
            if (component != null)
                component.Dispose();
            // End assumes Begin ran, since it re-registers the display that Begin saved.
            fixture.Game.Services.RemoveService(typeof(IMessageDisplay));
            fixture.Game.Services.AddService(typeof(IMessageDisplay), display);
            Guide.SimulateTrialMode = wasTrial;
            fixture.Game.IsTrial = wasTrial;
            // Multiplayer state lives in static globals that outlive a test, so the split-screen
            // pad, the started flag and the session reference are cleared by hand.
            fixture.Game.SplitScreenPlayer2 = null;
            GlobalMembersMain.gNetGameStarted = false;
            GlobalMembersPlayer.gNetworkSession = null;
            fixture.Game.SetHeartBeatMode(CroMagGame.HeartBeatMode.MainMenu);
            fixture.WaitFor<MainMenuScreen>();
        }

        /// <summary>
        /// The find screen once its first search (on its first update) is done.
        /// </summary>
        CreateOrFindSessionScreen Searched()
        {
            // The first wait finds the screen; one more frame lets its first update run the
            // search; the second wait returns the screen as it stands after that.
            fixture.WaitFor<CreateOrFindSessionScreen>();
            fixture.Frames(1);
            return fixture.WaitFor<CreateOrFindSessionScreen>();
        }

        NetworkSession GameSession()
        {
            // The game's current session is looked up as a service; the tests assert null here
            // once a session has ended or a join has failed.
            return (NetworkSession)fixture.Game.Services.GetService(typeof(NetworkSession));
        }

        static SignedInGamer Player2()
        {
            // Pad Two is signed in only when it is empty, so every call and every test gets the
            // same gamer, whose gamertag the tests expect to be "Player2".
            if (Gamer.SignedInGamers[PlayerIndex.Two] == null)
                Guide.ShowSignIn(1, false);
            return Gamer.SignedInGamers[PlayerIndex.Two];
        }

        /// <summary>
        /// A new press of a button on another player's pad.
        /// </summary>
        void PressAs(PlayerIndex player, Buttons button)
        {
            // Only the chosen pad's current state is set: sticks centred, triggers at zero and the
            // one button down. The previous states stay as a new InputState has them.
            InputState input = new InputState();
            input.CurrentGamePadStates[(int)player] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, button);
            // The input goes straight to the top screen rather than through the game's own
            // polling; one frame then runs so the screen's response takes effect before the caller
            // asserts.
            fixture.Top.HandleInput(input, new GameTime());
            fixture.Game.RunOneFrame();
        }

        /// <summary>
        /// One writer serves both Send and Header; each message is written into it and sent before
        /// the next one is started.
        /// </summary>
        PacketWriter writer = new PacketWriter();

        void Send(LocalNetworkGamer gamer, MultiplayerMessage message, NetworkGamer to = null)
        {
            // The message writes its own type header and fields.
            message.Write(writer);
            // With no recipient the packet goes to the whole session; with one, only to that
            // gamer, as the client's car settings go only to the host. ReliableInOrder keeps
            // messages in the order they were sent.
            if (to == null)
                gamer.SendData(writer, SendDataOptions.ReliableInOrder);
            else
                gamer.SendData(writer, SendDataOptions.ReliableInOrder, to);
        }

        PacketWriter Header(MultiplayerMessage.MessageType type)
        {
            // Writes only the type header of an empty message and returns the writer. The caller
            // appends the raw fields of a message built by hand, such as a control update, and
            // sends it with options of its own choosing.
            new MultiplayerMessage { MsgType = type }.Write(writer);
            return writer;
        }

        /// <summary>
        /// Reads all the gamer's packets; the last message of that type, or null if none came.
        /// </summary>
        static T Receive<T>(LocalNetworkGamer gamer, MultiplayerMessage.MessageType type) where T : MultiplayerMessage, new()
        {
            // One reader is reused for every packet in the queue.
            PacketReader reader = new PacketReader();
            NetworkGamer sender;
            T message = null;
            // The whole queue is drained on each call, so packets of other types are read and
            // dropped. When several of the wanted type came, each replaces the last; if three
            // arrived, the third is returned.
            while (gamer.IsDataAvailable)
            {
                gamer.ReceiveData(reader, out sender);
                // ReadHeader consumes the type header, so Read starts at the message's own fields.
                if (MultiplayerMessage.ReadHeader(reader) == type)
                {
                    message = new T();
                    message.Read(reader);
                }
            }
            return message;
        }

        [Fact]
        public void SplitScreenLobbyTakesASecondPlayerAndStartsTheRace()
        {
            // Player2 is signed in before Begin so that pad Two has a gamer to join the lobby
            // with.
            SignedInGamer player2 = Player2();
            Begin();
            try
            {
                // Down then Enter picks the second entry of the multiplayer menu; the lobby it
                // opens runs a Local session hosted by the game.
                fixture.Press(Keys.Down);
                fixture.Press(Keys.Enter);
                fixture.WaitFor<LobbyScreen>();
                NetworkSession session = GameSession();
                Assert.Equal(NetworkSessionType.Local, session.SessionType);
                Assert.True(session.IsHost);
                Assert.Contains("Player1 joined.", notices);

                // alone, split screen cannot start: the box only tells so
                fixture.Press(Keys.Enter);
                fixture.WaitFor<MessageBoxScreen>();
                fixture.Press(Keys.Enter);
                fixture.WaitFor<LobbyScreen>();
                Assert.False(session.LocalGamers[0].IsReady);

                // pad Two joins with Start
                PressAs(PlayerIndex.Two, Buttons.Start);
                // Start on a pad that is not yet in the session adds it as the second local gamer
                // and records it as SplitScreenPlayer2.
                Assert.Equal(PlayerIndex.Two, fixture.Game.SplitScreenPlayer2);
                Assert.Equal(2, session.AllGamers.Count);

                // A readies, B unreadies
                fixture.Press(Keys.Enter);
                Assert.True(session.LocalGamers[0].IsReady);
                fixture.Press(Keys.Escape);
                Assert.False(session.LocalGamers[0].IsReady);

                // both ready: the race starts at once, split, without the handshake
                fixture.Press(Keys.Enter);
                PressAs(PlayerIndex.Two, Buttons.A);
                fixture.WaitFor<MainGameScreen>();
                // gHostSaidGo is already true when the race screen appears, since no remote
                // console has to report ready.
                Assert.Equal(MultiplayerMode.Split, GlobalMembersMain.gMultiplayerMode);
                Assert.True(GlobalMembersPlayer.gHostSaidGo);

                // the second player signing out in the race ends it
                FieldInfo signedOut = typeof(SignedInGamer).GetField("SignedOut", BindingFlags.Static | BindingFlags.NonPublic);
                ((EventHandler<SignedOutEventArgs>)signedOut.GetValue(null))(null, new SignedOutEventArgs(player2));
                // Losing the second player drops the game to PressStartScreen and clears
                // SplitScreenPlayer2.
                fixture.WaitFor<PressStartScreen>();
                Assert.Null(fixture.Game.SplitScreenPlayer2);
            }
            finally
            {
                // No other consoles were made here, so End gets none.
                End();
            }
        }

        [Fact]
        public void FindListsSessionsSearchesAgainAndShowsJoinErrors()
        {
            // Declared outside the try so finally can dispose whatever hosts were made, even if an
            // assertion fails part-way.
            List<NetworkSession> hosts = new List<NetworkSession>();
            Begin();
            try
            {
                // Enter picks the first entry of the multiplayer menu, and Enter on
                // SelectMultiplayerGameScreen picks race, as the networkMode check confirms.
                fixture.Press(Keys.Enter);
                fixture.WaitFor<SelectMultiplayerGameScreen>();
                fixture.Press(Keys.Enter);
                CreateOrFindSessionScreen find = Searched();
                Assert.Equal(NetworkMode.RACE, fixture.Game.Settings.networkMode);
                // No session exists yet, so the first search lists nothing.
                Assert.Empty(find.MenuEntries);

                // X searches again; at most six are listed
                for (int i = 0; i < 7; i++)
                    hosts.Add(NetworkSession.Create(NetworkSessionType.PlayerMatch, new[] { Player2() }, 4, 0, null));
                fixture.Press(Keys.X);
                find = fixture.WaitFor<CreateOrFindSessionScreen>();
                Assert.Equal(6, find.MenuEntries.Count);
                // An entry shows the host's gamertag, then the gamers in the session over its
                // maximum, here 1 of 4.
                Assert.Equal("Player2 (1/4)", find.MenuEntries[0].Text);

                // a session that has gone by the time it is chosen: the error, then the list again
                foreach (NetworkSession host in hosts)
                    host.Dispose();
                // The list still holds the disposed sessions, so Enter tries the first of them and
                // the join fails.
                fixture.Press(Keys.Enter);
                fixture.WaitFor<NetworkErrorScreen>();
                fixture.Press(Keys.Enter);
                fixture.WaitFor<CreateOrFindSessionScreen>();
                // After the error the game holds no session.
                Assert.Null(GameSession());
            }
            finally
            {
                // Disposes the hosts again, which also covers a test that failed before the loop
                // above.
                End(hosts.ToArray());
            }
        }

        [Fact]
        public void GameHostsAClientJoinsSettingsTravelAndTheRaceHandshakeCompletes()
        {
            NetworkSession client = null;
            // Board 8 is read before the test and written back in finally, because the race start
            // saves the client's entry into it.
            List<LIVESupport.LeaderboardEntry2> atlantis = new List<LIVESupport.LeaderboardEntry2>();
            LIVESupport.LoadLeaderboard(8, atlantis);
            Begin();
            try
            {
                // Xbox LIVE -> race -> find -> Y creates
                fixture.Press(Keys.Enter);
                fixture.WaitFor<SelectMultiplayerGameScreen>();
                fixture.Press(Keys.Enter);
                Searched();
                // Y on the find screen creates a session instead of joining one.
                fixture.Press(Keys.Y);
                fixture.WaitFor<LobbyScreen>();
                NetworkSession session = GameSession();
                Assert.Equal(NetworkSessionType.PlayerMatch, session.SessionType);

                // the other console finds the session and joins it
                AvailableNetworkSession available = Assert.Single(NetworkSession.Find(NetworkSessionType.PlayerMatch, new[] { Player2() }, null));
                Assert.Equal("Player1", available.HostGamertag);
                client = NetworkSession.Join(available);
                LocalNetworkGamer gamer = client.LocalGamers[0];
                // Two frames let the game process the join and record its notice.
                fixture.Frames(2);
                Assert.Contains("Player2 joined.", notices);

                // the client's car, driver and leaderboard go to the host
                LobbyScreen.PlayerSettingsMessage car = new LobbyScreen.PlayerSettingsMessage();
                car.carNum = (VehicleNum)3;
                car.charNum = CharacterNum.CHARACTER_GRAG;
                Send(gamer, car, client.Host);
                LeaderboardMessage boards = new LeaderboardMessage();
                // Nine boards, indexes 0 to 8, all empty but board 8, which holds one entry with a
                // fresh Id that is looked for later in the saved board.
                boards.leaderboards = new List<LIVESupport.LeaderboardEntry2>[9];
                for (int i = 0; i < 9; i++)
                    boards.leaderboards[i] = new List<LIVESupport.LeaderboardEntry2>();
                LIVESupport.LeaderboardEntry2 best = new LIVESupport.LeaderboardEntry2();
                best.Id = Guid.NewGuid();
                best.Name = "Player2";
                best.Date = DateTime.UtcNow;
                best.Time = TimeSpan.FromSeconds(1);
                boards.leaderboards[8].Add(best);
                Send(gamer, boards);

                // the host picks capture the flag and the next track; the settings reach the client
                fixture.Press(Keys.Right);
                fixture.Press(Keys.Down);
                fixture.Press(Keys.Left);
                fixture.Press(Keys.Right);
                Assert.Equal(NetworkMode.CAPTURE_FLAG, fixture.Game.Settings.networkMode);
                Assert.Contains(fixture.Game.Settings.trackNum, LobbyScreen.gCaptureFlagTrackList);
                // After 130 frames, Receive keeps the last settings message in the client's queue;
                // it must carry the host's track, the new mode and the two players present.
                fixture.Frames(130);
                LobbyScreen.GameSettingsMessage settings = Receive<LobbyScreen.GameSettingsMessage>(gamer, MultiplayerMessage.MessageType.GameSettings);
                Assert.Equal(fixture.Game.Settings.trackNum, settings.info.trackNum);
                Assert.Equal(NetworkMode.CAPTURE_FLAG, settings.info.networkMode);
                Assert.Equal(2, settings.info.numPlayersAtStart);
                // The host has stored the client's car under its gamertag.
                Assert.Equal((VehicleNum)3, LobbyScreen.playerCars["Player2"]);

                // everyone ready: the player list goes out and the race starts
                gamer.IsReady = true;
                fixture.Press(Keys.Enter);
                fixture.WaitFor<MainGameScreen>();
                Assert.Equal(NetworkSessionState.Playing, client.SessionState);
                // The list names two players, the client second, with vehicle type 3 taken from
                // the car it sent earlier.
                PlayerListMessage list = Receive<PlayerListMessage>(gamer, MultiplayerMessage.MessageType.PlayerList);
                Assert.Equal(2, list.NumPlayers);
                Assert.Equal("Player2", GlobalMembersPlayer.gPlayerIDList[1]);
                Assert.Equal(3, GlobalMembersPlayer.gLobbyInfo[1].vehicleType);

                // the handshake: the host says go once the client is ready too; a ready from a
                // gamer not in the player list marks nobody and keeps the session
                fixture.Frames(200);
                // The id in the client's slot is swapped so its first ready matches no one in the
                // list, then restored before the real ready is sent.
                GlobalMembersPlayer.gPlayerIDList[1] = "Player3";
                Send(gamer, new MultiplayerMessage { MsgType = MultiplayerMessage.MessageType.PlayerReady });
                fixture.Frames(2);
                GlobalMembersPlayer.gPlayerIDList[1] = "Player2";
                Assert.False(GlobalMembersPlayer.gHostSaidGo);
                Send(gamer, new MultiplayerMessage { MsgType = MultiplayerMessage.MessageType.PlayerReady });
                fixture.Frames(2);
                Assert.True(GlobalMembersPlayer.gHostSaidGo);
                // The go reaches the client as a HostSaidGo message.
                Assert.NotNull(Receive<MultiplayerMessage>(gamer, MultiplayerMessage.MessageType.HostSaidGo));

                // controls: the host's go out, the client's move its kart on the host
                fixture.Frames(5);
                // After five frames the host has already sent its own controls to the client.
                Assert.NotNull(Receive<MultiplayerMessage>(gamer, MultiplayerMessage.MessageType.ControlUpdate));
                // A control update built by hand from the header, a uint and three floats, sent
                // without reliability. The host stores the third float, 1.25, as player 1's race
                // progress.
                PacketWriter control = Header(MultiplayerMessage.MessageType.ControlUpdate);
                control.Write(8u);
                control.Write(1f);
                control.Write(1.25f);
                control.Write(1f);
                gamer.SendData(control, SendDataOptions.None);
                fixture.Frames(1);
                Assert.Equal(1.25f, GlobalMembersPlayer.gPlayerInfo[1].raceProgress);

                // the reconciled boards were written when the race started
                List<LIVESupport.LeaderboardEntry2> saved = new List<LIVESupport.LeaderboardEntry2>();
                LIVESupport.LoadLeaderboard(8, saved);
                // The client's best time, found by its unique Id, is now in the saved board 8.
                Assert.Contains(saved, e => e.Id == best.Id);

                // the client leaves: its kart is marked
                client.Dispose();
                fixture.Frames(2);
                Assert.True(GlobalMembersPlayer.gPlayerInfo[1].playerLeftGame);
                Assert.Contains("Player2 left.", notices);

                // the host exits from the pause menu: the game ends, back to the lobby
                fixture.Press(Keys.Escape);
                fixture.WaitFor<PausedMenuScreen>();
                fixture.Press(Keys.Up);
                fixture.Press(Keys.Enter);
                fixture.WaitFor<LobbyScreen>();
                Assert.Equal(NetworkSessionState.Lobby, session.SessionState);

                // B ends the session after the confirmation
                fixture.Press(Keys.Escape);
                fixture.WaitFor<MessageBoxScreen>();
                fixture.Press(Keys.Enter);
                fixture.WaitFor<MultiplayerNetworkScreen>();
                Assert.Null(GameSession());
            }
            finally
            {
                // The client is passed only if it was joined.
                End(client == null ? new NetworkSession[0] : new[] { client });
                fixture.Frames(30);
                // Puts board 8 back as it was before the test.
                LIVESupport.SaveLeaderboard(8, atlantis);
            }
        }

        [Fact]
        public void GameJoinsAHostFollowsItsSettingsAndHearsTheSessionEnd()
        {
            // The other console hosts a SystemLink session before Begin, so the game's first
            // search finds it.
            NetworkSession host = NetworkSession.Create(NetworkSessionType.SystemLink, new[] { Player2() }, 4, 0, null);
            LocalNetworkGamer gamer = host.LocalGamers[0];
            Begin();
            try
            {
                // System Link -> race -> find lists the session -> join
                fixture.Press(Keys.Down);
                fixture.Press(Keys.Down);
                fixture.Press(Keys.Enter);
                fixture.WaitFor<SelectMultiplayerGameScreen>();
                fixture.Press(Keys.Enter);
                CreateOrFindSessionScreen find = Searched();
                Assert.Equal("Player2 (1/4)", Assert.Single(find.MenuEntries).Text);
                // The join happens inside the delegate given to KeepingDataFile, after the data
                // file has been overwritten with three bytes.
                Menus.KeepingDataFile(delegate
                {
                    // the data file was cut short: the lobby cannot read its boards
                    Directory.CreateDirectory(Path.GetDirectoryName(LIVESupport.gDataFilePath));
                    File.WriteAllBytes(LIVESupport.gDataFilePath, new byte[] { 1, 2, 3 });
                    fixture.Press(Keys.Enter);
                    fixture.WaitFor<LobbyScreen>();
                });
                // The game joined as a client, and the host now counts two gamers.
                Assert.False(GameSession().IsHost);
                Assert.Equal(2, host.AllGamers.Count);

                // the host's settings apply
                CroMagGame.GameInfo info = new CroMagGame.GameInfo();
                info.gameMode = GameMode.MULTIPLAYER;
                info.networkMode = NetworkMode.TAG;
                info.multiplayerMode = MultiplayerMode.SYSTEM_LINK;
                info.trackNum = TrackNum.TRACK_NUM_MAZE;
                info.numPlayersAtStart = 2;
                Send(gamer, new LobbyScreen.GameSettingsMessage(info));
                fixture.Frames(2);
                // Two frames later the game has taken the host's track and mode.
                Assert.Equal(TrackNum.TRACK_NUM_MAZE, fixture.Game.Settings.trackNum);
                Assert.Equal(NetworkMode.TAG, fixture.Game.Settings.networkMode);

                // the player picks the next car and the other driver; they come to the host
                fixture.Press(Keys.Right);
                fixture.Press(Keys.Down);
                fixture.Press(Keys.Right);
                // After 130 frames the host's queue is read for the last player settings, which
                // the assertions show to be car 1 and CHARACTER_GRAG.
                fixture.Frames(130);
                LobbyScreen.PlayerSettingsMessage car = Receive<LobbyScreen.PlayerSettingsMessage>(gamer, MultiplayerMessage.MessageType.PlayerSettings);
                Assert.Equal((VehicleNum)1, car.carNum);
                Assert.Equal(CharacterNum.CHARACTER_GRAG, car.charNum);
                // the unreadable boards still go out, empty
                fixture.Frames(130);
                LeaderboardMessage boards = Receive<LeaderboardMessage>(gamer, MultiplayerMessage.MessageType.Leaderboards);
                Assert.NotNull(boards);
                Assert.Equal(9, boards.leaderboards.Length);
                Assert.All(boards.leaderboards, Assert.Empty);

                // ready; the host's player list and start
                fixture.Press(Keys.Enter);
                Assert.True(GameSession().LocalGamers[0].IsReady);
                // Both consoles share the process and so share the static id list. The list
                // message is built from it, with the host "Player2" first and the game's "Player1"
                // second.
                GlobalMembersPlayer.gPlayerIDList[0] = "Player2";
                GlobalMembersPlayer.gPlayerIDList[1] = "Player1";
                Send(gamer, new PlayerListMessage(2));
                host.StartGame();
                fixture.WaitFor<MainGameScreen>();
                // LOCAL_PLAYER is the game's index in the list just received, so 1.
                Assert.Equal(1, GlobalMembersPlayer.LOCAL_PLAYER);

                // the handshake: ready goes to the host, the race waits for its go
                fixture.Frames(200);
                // The client's ready has reached the host, but without the host's go the race has
                // not begun.
                Assert.NotNull(Receive<MultiplayerMessage>(gamer, MultiplayerMessage.MessageType.PlayerReady));
                Assert.False(GlobalMembersPlayer.gHostSaidGo);
                Send(gamer, new MultiplayerMessage { MsgType = MultiplayerMessage.MessageType.HostSaidGo });
                fixture.Frames(2);
                Assert.True(GlobalMembersPlayer.gHostSaidGo);
                Assert.True(GlobalMembersMisc.gRaceStarted);

                // tag and torch messages are read by the engine
                PacketWriter tagged = Header(MultiplayerMessage.MessageType.WhoIsTagged);
                tagged.Write((short)1);
                gamer.SendData(tagged, SendDataOptions.Reliable);
                // A raw torch message: the header, a float, then a short, here 0, which the
                // assertion shows gives player 0 the torch.
                PacketWriter torch = Header(MultiplayerMessage.MessageType.GotTorch);
                torch.Write(0.5f);
                torch.Write((short)0);
                gamer.SendData(torch, SendDataOptions.Reliable);
                fixture.Frames(1);
                Assert.Equal(1, GlobalMembersPlayer.gWhoIsTagged);
                Assert.True(GlobalMembersPlayer.gPlayerInfo[0].hasTorch);

                // the host leaves: the Guide tells, then the end reason, then the main menu
                host.Dispose();
                fixture.Frames(2);
                Assert.True(GlobalMembersPlayer.gPlayerInfo[0].playerLeftGame);
                Assert.True(Guide.IsVisible);
                Guide.AnswerMessageBox(0);
                fixture.WaitFor<MessageBoxScreen>();
                Assert.Null(GameSession());
                fixture.Press(Keys.Enter);
                fixture.WaitFor<MainMenuScreen>();
            }
            finally
            {
                // The host is disposed again here, which covers a test that stopped before it
                // left.
                End(host);
            }
        }

        [Fact]
        public void AnInviteThatCannotBeJoinedReturnsToTheTitle()
        {
            // An invite accepted for pad One with no session behind it; the game shows
            // NetworkErrorScreen and its heartbeat drops to the start screen.
            NetworkSessionComponent.InviteAccepted(fixture.ScreenManager, new InviteAcceptedEventArgs(Gamer.SignedInGamers[PlayerIndex.One]));
            fixture.WaitFor<NetworkErrorScreen>();
            Assert.Equal(CroMagGame.HeartBeatMode.StartScreen, fixture.Game.CurrentHeartBeatMode);
            fixture.Press(Keys.Enter);
            fixture.WaitFor<PressStartScreen>();
            // Returns to the main menu by hand, as End would, for the next test in the collection.
            fixture.Game.SetHeartBeatMode(CroMagGame.HeartBeatMode.MainMenu);
            fixture.WaitFor<MainMenuScreen>();
        }

        [Fact]
        public void MessagesReadBackWhatWasWritten()
        {
            // A lone SystemLink session whose gamer sends each message to the session and reads it
            // back from its own queue.
            NetworkSession console = NetworkSession.Create(NetworkSessionType.SystemLink, new[] { Player2() }, 4, 0, null);
            LocalNetworkGamer gamer = console.LocalGamers[0];
            // The id array is copied because the test writes into it; the two dictionaries are
            // kept by reference because the test replaces them rather than changing them.
            string[] ids = (string[])GlobalMembersPlayer.gPlayerIDList.Clone();
            Dictionary<string, VehicleNum> cars = LobbyScreen.playerCars;
            Dictionary<string, CharacterNum> drivers = LobbyScreen.playerDrivers;
            try
            {
                CroMagGame.GameInfo info = new CroMagGame.GameInfo();
                info.gameMode = GameMode.MULTIPLAYER;
                info.networkMode = NetworkMode.CAPTURE_FLAG;
                info.multiplayerMode = MultiplayerMode.ONLINE;
                info.age = (Age)2;
                info.trackNum = TrackNum.TRACK_NUM_TARPITS;
                info.numPlayersAtStart = 3;
                Send(gamer, new LobbyScreen.GameSettingsMessage(info));
                CroMagGame.GameInfo read = Receive<LobbyScreen.GameSettingsMessage>(gamer, MultiplayerMessage.MessageType.GameSettings).info;
                // The fields are compared in order, so a field dropped or swapped between writing
                // and reading fails the assertion.
                Assert.Equal(new object[] { GameMode.MULTIPLAYER, NetworkMode.CAPTURE_FLAG, MultiplayerMode.ONLINE, (Age)2, TrackNum.TRACK_NUM_TARPITS, 3 },
                             new object[] { read.gameMode, read.networkMode, read.multiplayerMode, read.age, read.trackNum, read.numPlayersAtStart });

                LobbyScreen.PlayerSettingsMessage car = new LobbyScreen.PlayerSettingsMessage();
                car.carNum = (VehicleNum)9;
                car.charNum = CharacterNum.CHARACTER_GRAG;
                Send(gamer, car);
                car = Receive<LobbyScreen.PlayerSettingsMessage>(gamer, MultiplayerMessage.MessageType.PlayerSettings);
                Assert.Equal((VehicleNum)9, car.carNum);
                Assert.Equal(CharacterNum.CHARACTER_GRAG, car.charNum);

                // the list carries each player's id with the car and driver the host knows (else 0)
                LobbyScreen.playerCars = new Dictionary<string, VehicleNum> { { "B", (VehicleNum)5 } };
                LobbyScreen.playerDrivers = new Dictionary<string, CharacterNum> { { "B", CharacterNum.CHARACTER_GRAG } };
                GlobalMembersPlayer.gPlayerIDList[0] = "A";
                GlobalMembersPlayer.gPlayerIDList[1] = "B";
                Send(gamer, new PlayerListMessage(2));
                // The ids are cleared after sending, so the ids read back can only come from the
                // packet.
                GlobalMembersPlayer.gPlayerIDList[0] = GlobalMembersPlayer.gPlayerIDList[1] = null;
                Assert.Equal(2, Receive<PlayerListMessage>(gamer, MultiplayerMessage.MessageType.PlayerList).NumPlayers);
                Assert.Equal(new[] { "A", "B" }, new[] { GlobalMembersPlayer.gPlayerIDList[0], GlobalMembersPlayer.gPlayerIDList[1] });
                // "A" has no known entries and gets 0 for both values; "B" gets car 5 and, for
                // CHARACTER_GRAG, sex 1.
                Assert.Equal(new[] { 0, 0, 5, 1 }, new int[] { GlobalMembersPlayer.gLobbyInfo[0].vehicleType, GlobalMembersPlayer.gLobbyInfo[0].sex,
                                                            GlobalMembersPlayer.gLobbyInfo[1].vehicleType, GlobalMembersPlayer.gLobbyInfo[1].sex });

                LeaderboardMessage boards = new LeaderboardMessage();
                // Two boards, the first left empty, so that an empty list must survive as well.
                boards.leaderboards = new[] { new List<LIVESupport.LeaderboardEntry2>(), new List<LIVESupport.LeaderboardEntry2>() };
                LIVESupport.LeaderboardEntry2 entry = new LIVESupport.LeaderboardEntry2();
                entry.Id = Guid.NewGuid();
                // A UTC date and a time with half a millisecond, both expected back unchanged.
                entry.Date = new DateTime(2010, 5, 1, 12, 0, 0, DateTimeKind.Utc);
                entry.Name = "Grag";
                entry.position = 2;
                entry.Time = TimeSpan.FromMilliseconds(61234.5);
                boards.leaderboards[1].Add(entry);
                Send(gamer, boards);
                boards = Receive<LeaderboardMessage>(gamer, MultiplayerMessage.MessageType.Leaderboards);
                Assert.Empty(boards.leaderboards[0]);
                LIVESupport.LeaderboardEntry2 back = Assert.Single(boards.leaderboards[1]);
                Assert.Equal(new object[] { entry.Id, entry.Date, "Grag", 2, entry.Time }, new object[] { back.Id, back.Date, back.Name, back.position, back.Time });
            }
            finally
            {
                console.Dispose();
                // The globals are put back in finally so that later tests see the ids and
                // dictionaries as they were.
                Array.Copy(ids, GlobalMembersPlayer.gPlayerIDList, ids.Length);
                LobbyScreen.playerCars = cars;
                LobbyScreen.playerDrivers = drivers;
            }
        }
    }
}
