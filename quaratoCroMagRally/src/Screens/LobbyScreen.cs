/*
 * Runs the multiplayer lobby that players wait in before a networked game starts. The host picks
 * the game mode and track, each local player picks a car and a driver, and each gamer sets a ready
 * flag. Each frame, Update sends this machine's settings every two seconds through SendPackets,
 * drains incoming packets through ReceivePackets, and on clients copies the host's last valid
 * settings into croMagGame.Settings. When everyone is ready, or the host confirms a start,
 * SendPlayerList fixes the player order and the session starts. Once a player list has arrived,
 * the game switches to play and the merged leaderboards are saved on a background thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using quarato.XNA;
using quarato.XNA.ScreenManager;
using quarato.XNA.Networking;
using System.Text;
using quarato.Zenrerix;

namespace quarato.CroMagRally.Screens {
    /// <summary>
    /// The lobby screen is the brewing ground for players who are waiting
    /// for a networked game to begin.
    /// </summary>
    public class LobbyScreen : GameScreen {
        #region Fields

        /// <summary>
        /// Drawn stretched over screenRect, which LoadContent sizes to the whole viewport.
        /// </summary>
        public Texture2D backgroundTexture;
        public Rectangle screenRect;

        // Textures used for the voice icons.
        Texture2D isReadyTexture;
        /// <summary>
        /// DrawGamer shows at most one voice icon per gamer, in this priority: muted, then talking,
        /// then merely having voice.
        /// </summary>
        Texture2D hasVoiceTexture;
        Texture2D isTalkingTexture;
        Texture2D voiceMutedTexture;

        /// <summary>
        /// Used for the header and for every label and value in the lobby panel, but not for the
        /// gamer list, which uses the screen manager's font.
        /// </summary>
        SpriteFont headerFont;

        /// <summary>
        /// Time of the next broadcast. Starting at MinValue makes the first SendPackets call send
        /// at once; after that, each send moves it two seconds ahead.
        /// </summary>
        TimeSpan nextUpdate = TimeSpan.MinValue;
        /// <summary>
        /// One writer and one reader are reused for every message. Each message is written and then
        /// sent before the next one is written, so each packet carries a single message.
        /// </summary>
        PacketWriter packetWriter;
        PacketReader packetReader;
        int frameNumber = 0;
        /// <summary>
        /// Holds the mode and track that Draw shows. SendPackets reloads it from
        /// croMagGame.Settings on every send. On clients, ReceivePackets then replaces it with the
        /// host's values, and Update copies those back into the settings.
        /// </summary>
        GameSettingsMessage gameSettingsMsg;
        PlayerSettingsMessage playerSettingsMsg;
        /// <summary>
        /// Stays null if building the boards in LoadContent throws, and SendPackets then sends no
        /// leaderboards. Its array is the same object as the leaderboards field, so lists merged in
        /// ReceiveLeaderboard go out with the next broadcast.
        /// </summary>
        LeaderboardMessage leaderboardMsg;
        /// <summary>
        /// Set only by ReceivePlayerList. After the session reaches the Playing state, Update waits
        /// for this before switching the game to play.
        /// </summary>
        bool receivedPlayerList = false;
        /// <summary>
        /// Cleared by WriteLeaderboards before its thread starts, so incoming boards stop replacing
        /// the lists that the writer thread reads.
        /// </summary>
        bool allowLeaderboardUpdates = true;

        /// <summary>
        /// Draw indexes this directly by (int)networkMode, so slot 0 is an empty entry.
        /// HasKnownModeAndTrack uses its length as the upper bound for modes received from the
        /// host.
        /// </summary>
        public static string[] networkModeNames = new string[] { "", Strings.race, Strings.capture_flag, Strings.tag };
        /// <summary>
        /// Tracks offered in race mode, in the order that right and left step through them.
        /// currentTrackIndex indexes whichever of the three lists matches the current mode.
        /// </summary>
        public static TrackNum[] gRaceTrackPlayerList = new TrackNum[] {TrackNum.TRACK_NUM_DESERT, TrackNum.TRACK_NUM_JUNGLE, TrackNum.TRACK_NUM_ICE,
            TrackNum.TRACK_NUM_CRETE, TrackNum.TRACK_NUM_CHINA,
            TrackNum.TRACK_NUM_EGYPT, TrackNum.TRACK_NUM_EGYPT + 1, TrackNum.TRACK_NUM_EGYPT + 2 };
        /// <summary>
        /// Tracks offered in capture-the-flag mode. Right and left step through them, and
        /// CaptureFlagMenuEntrySelected picks from them at random.
        /// </summary>
        public static TrackNum[] gCaptureFlagTrackList = new TrackNum[] { TrackNum.TRACK_NUM_CELTIC, TrackNum.TRACK_NUM_COLISEUM, TrackNum.TRACK_NUM_MAZE,
            TrackNum.TRACK_NUM_RAMPS, TrackNum.TRACK_NUM_SPIRAL, TrackNum.TRACK_NUM_STONEHENGE, TrackNum.TRACK_NUM_TARPITS};
        /// <summary>
        /// Tracks offered in tag mode. Right and left step through them, and TagMenuEntrySelected
        /// picks from them at random.
        /// </summary>
        public static TrackNum[] gTagTrackList = new TrackNum[] { TrackNum.TRACK_NUM_AZTEC, TrackNum.TRACK_NUM_CELTIC, TrackNum.TRACK_NUM_COLISEUM,
            TrackNum.TRACK_NUM_MAZE, TrackNum.TRACK_NUM_RAMPS, TrackNum.TRACK_NUM_SPIRAL, TrackNum.TRACK_NUM_STONEHENGE, TrackNum.TRACK_NUM_TARPITS};

        /// <summary>
        /// Each gamer's car, keyed by gamertag. ReceivePlayerSettings fills it on the host, and
        /// each new lobby recreates it empty. Because it is static, the table outlives this screen
        /// instance.
        /// </summary>
        public static Dictionary<string, VehicleNum> playerCars;
        /// <summary>
        /// Each gamer's driver, keyed by gamertag. It is filled and reset together with playerCars,
        /// and a sender's newer message overwrites the older entry.
        /// </summary>
        public static Dictionary<string, CharacterNum> playerDrivers;

        /// <summary>
        /// Player one's highlighted row: 0 mode, 1 track, 2 car, 3 driver. Clients start at row 2,
        /// and HandleInput never lets them move above it.
        /// </summary>
        int selectedItem = 0;
        /// <summary>
        /// Position in the current mode's track list. The random menu handlers set it, and right
        /// and left on row 1 step it. Both keep it inside that list's bounds.
        /// </summary>
        int currentTrackIndex;

        /// <summary>
        /// One thumbnail per vehicle, loaded in the order of vehicleImageName. Draw indexes it by
        /// vehicle number for both players, so a vehicle number must stay below its length of 10.
        /// </summary>
        Texture2D[] arrVehicleTexture = new Texture2D[10];
        // Thumb name for each Vehicle.
        string[] vehicleImageName = { "Mammoth", "BoneBuggy", "Geode", "LogMobile", "Turtle", "HotRock",
                                      "TrojanHorse", "Obelisk", "Catapult", "Chariot"};

        /// <summary>
        /// Indexed by characterNum for player one and by gLobbyInfo[1].sex for player two.
        /// ReceivePlayerSettings uses its length of 2 as the bound for received drivers.
        /// </summary>
        string[] CharacterName = { "BROG", "GRAG" };
        /// <summary>
        /// Player two's highlighted row, numbered after player one's rows: 4 car, 5 driver. Up and
        /// down keep it within 4 to 5.
        /// </summary>
        int player2SelectedItem = 4;

        // Various strings of text that get covered in the GameInfo...
        string headerText;
        /// <summary>
        /// Measured once in LoadContent, where it centers the header across the pane.
        /// </summary>
        Vector2 textSize;
        Vector2 textPosition;

        // Used to handle the leaderboards.
        List<LIVESupport.LeaderboardEntry2>[] leaderboards;

        #endregion

        #region Initialization


        /// <summary>
        /// Constructs the lobby screen.
        /// </summary>
        public LobbyScreen() {
            // Recreated on every construction, so car and driver entries from an earlier lobby do
            // not carry into this one.
            playerCars = new Dictionary<string, VehicleNum>();
            playerDrivers = new Dictionary<string, CharacterNum>();
            CroMagGame croMagGame = (CroMagGame)C12Game.Game;

            // The constructor throws when no NetworkSession service is registered, so a lobby is
            // never built without a session. Other methods still look the service up again each
            // time they need it.
            NetworkSession networkSession = (NetworkSession)croMagGame.Services.GetService(typeof(NetworkSession));
            if (networkSession == null) {
                throw new Exception("Missing Network session!");
            }

            // A half-second fade in and out, which TransitionAlpha applies to every color in Draw.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            // Created once here and reused by every send and receive for the life of the screen.
            packetReader = new PacketReader();
            packetWriter = new PacketWriter();

            // The player settings message is a reusable object that SendPackets fills before each
            // send.
            gameSettingsMsg = new GameSettingsMessage();
            playerSettingsMsg = new PlayerSettingsMessage();
        }

        /// <summary>
        /// Loads the images used for the lobby menu.
        /// </summary>
        public override void LoadContent() {
            // Loads textures and fonts, places the header, chooses the starting row from the host
            // role and starts the leaderboard lists.
            base.LoadContent();
            ContentManager content = ScreenManager.Game.Content;

            // Loaded into a public field together with screenRect, which is built next.
            backgroundTexture = content.Load<Texture2D>("Screens\\LobbyBG");

            // Covers the full viewport, so the background texture is stretched to the screen at
            // any resolution.
            screenRect = new Rectangle(0, 0, this.ScreenManager.GraphicsDevice.Viewport.Width, this.ScreenManager.GraphicsDevice.Viewport.Height);

            // Load the icons and text font used to display the gamertags.
            isReadyTexture = content.Load<Texture2D>("chat_ready");

            hasVoiceTexture = content.Load<Texture2D>("chat_able");
            isTalkingTexture = content.Load<Texture2D>("chat_talking");
            voiceMutedTexture = content.Load<Texture2D>("chat_mute");

            headerFont = content.Load<SpriteFont>("Font/Lucy");

            headerText = "MULTIPLAYER LOBBY";
            textSize = headerFont.MeasureString(headerText);
            // Centers the header horizontally in the pane; the next line then fixes its vertical
            // position 20 pixels below the pane's top. Example: a pane 600 wide and text 200 wide
            // give X = gPaneBase.X + 200.
            textPosition = GlobalMembersMain.gPaneBase + (GlobalMembersMain.gPaneSize - textSize) / 2;
            textPosition.Y = GlobalMembersMain.gPaneBase.Y + 20;

            // Texture i is loaded from vehicleImageName[i], so the two arrays must have the same
            // length and order.
            for (int i = 0; i < arrVehicleTexture.Length; i++) {
                arrVehicleTexture[i] = content.Load<Texture2D>("Screens\\VehicleSelect\\" + vehicleImageName[i]);
            }

            // Depending on whether this is the host or not, set the default selected item accordingly.
            CroMagGame croMagGame = (CroMagGame)C12Game.Game;
            NetworkSession networkSession = (NetworkSession)croMagGame.Services.GetService(typeof(NetworkSession));
            if (networkSession != null) {
                // Host starts on the mode row and a client on the car row, matching
                // firstSelectableItem in HandleInput.
                selectedItem = (networkSession.IsHost ? 0 : 2);

                // If this is the host, then to get things started we need to call this so that things get initialized.
                if (networkSession.IsHost) {
                    // Sets race mode and a random track in croMagGame.Settings, so the host's
                    // first broadcast already carries a mode and track.
                    RaceMenuEntrySelected(this, null);
                }
            }

            // Start off leaderboards.
            try {
                // Builds one list per saveable track. If the outer block throws, leaderboards may
                // be left null or partly built, and leaderboardMsg stays null.
                leaderboards = new List<LIVESupport.LeaderboardEntry2>[C12Game.NUM_SAVEABLETRACKS];
                for (int i = 0; i < C12Game.NUM_SAVEABLETRACKS; i++) {
                    leaderboards[i] = new List<LIVESupport.LeaderboardEntry2>();
                    // A board that cannot be read stays empty, so every slot holds a list for the
                    // message and the writer.
                    try { LIVESupport.LoadLeaderboard(i, leaderboards[i]); } catch (Exception) { }
                }

                // build a message.
                leaderboardMsg = new LeaderboardMessage();
                // Shares the array rather than copying it, so later replacements in
                // ReceiveLeaderboard show up in this message.
                leaderboardMsg.leaderboards = leaderboards;
            } catch (Exception) { }

        }
        #endregion


        /// <summary>
        /// Handles input for the lobby screen, things like when players
        /// are cycling through tracks and vehicles.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime) {
            // Handles each kind of input separately in one pass: a split-screen join with Start,
            // readying with A, backing out with B, then up, down, right and left. A direction
            // press goes to player one if it came from ControllingPlayer, otherwise to player two
            // if it came from their pad.
            PlayerIndex playerIndex;

            base.HandleInput(input, gameTime);
            CroMagGame croMagGame = (CroMagGame)C12Game.Game;
            NetworkSession networkSession = (NetworkSession)croMagGame.Services.GetService(typeof(NetworkSession));

            // If this is a local session without a second player, then we want to allow another player to
            // join a split screen game.
            if ((networkSession.SessionType == NetworkSessionType.Local) && (croMagGame.SplitScreenPlayer2 == null)) {
                // Only switch player if the user is definitely not already playing.
                if (input.IsNewButtonPress(Buttons.Start, null, out playerIndex) && playerIndex != ControllingPlayer.Value) {
                    // A pad without a signed-in profile only opens the sign-in guide for one
                    // profile. That pad joins on its next Start press, once the profile is signed
                    // in.
                    if (Gamer.SignedInGamers[playerIndex] == null) {
                        if (!Guide.IsVisible) {
                            Guide.ShowSignIn(1, false);
                        }
                    } else {
                        // A second player who backed out is still in the session: only a newcomer is added.
                        if (!networkSession.LocalGamers.Any(localGamer => localGamer.SignedInGamer.PlayerIndex == playerIndex)) {
                            // A gamer whose pad is already among the local gamers is not added a
                            // second time.
                            networkSession.AddLocalGamer(Gamer.SignedInGamers[playerIndex]);
                        }
                        // Marking this pad as player two sends its direction input to rows 4 and 5
                        // and makes Draw show a second car and driver column.
                        croMagGame.SplitScreenPlayer2 = playerIndex;

                        // Confirms the join with a sound. The sound is played before player two's
                        // lobby choices are reset on the next line.
                        GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.MENU_MOVE_UP, 0, 1, 1, false, true);

                        // Resets player two's lobby choices every time a player joins.
                        GlobalMembersPlayer.gLobbyInfo[1] = new PlayerInfoType();
                    }
                }
            }
            // Only the host may change the game mode and the track.
            int firstSelectableItem = (networkSession != null && networkSession.IsHost) ? 0 : 2;

            // A from any pad goes to the local gamer signed in on that pad, so in split screen
            // each player readies only themselves.
            if (input.IsNewButtonPress(Buttons.A, null, out playerIndex)) {
                if (networkSession != null) {
                    // Determine which local gamer in the session corresponds to the player
                    // that has pressed the A button. If, for example, this is a split-screen
                    // session and player two is pressing A, gamer two will be the same as
                    // the local player two, whereas gamer one will be a different local
                    // gamer in the same session.
                    foreach (LocalNetworkGamer localGamer in networkSession.LocalGamers) {
                        if (playerIndex == localGamer.SignedInGamer.PlayerIndex) {
                            HandleMenuSelect(localGamer);
                        }
                    }
                }
            }


            // B is read only from ControllingPlayer's pad. HandleMenuCancel receives that pad's
            // index.
            if (input.IsNewButtonPress(Buttons.B, base.ControllingPlayer, out playerIndex)) {
                HandleMenuCancel(playerIndex);
            }



            // Up moves player one toward firstSelectableItem (0 for host, 2 for client) and player
            // two toward row 4. HasValue is tested because GetValueOrDefault alone would match
            // PlayerOne when there is no controlling player.
            if (input.IsNewButtonPress(Buttons.DPadUp, null, out playerIndex) ||
                input.IsNewButtonPress(Buttons.LeftThumbstickUp, null, out playerIndex) ||
                input.IsNewKeyPress(Keys.Up, null, out playerIndex)) {
                if (playerIndex == ControllingPlayer.GetValueOrDefault() && ControllingPlayer.HasValue) {
                    if (selectedItem > firstSelectableItem) {
                        GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.MENU_SELECTOR_UP, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                        selectedItem--;
                    }
                } else if (croMagGame.SplitScreenPlayer2 != null && playerIndex == croMagGame.SplitScreenPlayer2.Value) {
                    if (player2SelectedItem > 4) {
                        GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.MENU_SELECTOR_UP, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                        player2SelectedItem--;
                    }
                }
            }

            // Down stops player one at row 3 and player two at row 5. A sound plays only when the
            // row actually changes.
            if (input.IsNewButtonPress(Buttons.DPadDown, null, out playerIndex) ||
                input.IsNewButtonPress(Buttons.LeftThumbstickDown, null, out playerIndex) ||
                input.IsNewKeyPress(Keys.Down, null, out playerIndex)) {
                if (playerIndex == ControllingPlayer.GetValueOrDefault() && ControllingPlayer.HasValue) {
                    if (selectedItem < 3) {
                        GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.MENU_SELECTOR_DOWN, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                        selectedItem++;
                    }
                } else if (croMagGame.SplitScreenPlayer2 != null && playerIndex == croMagGame.SplitScreenPlayer2.Value) {
                    if (player2SelectedItem < 5) {
                        GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.MENU_SELECTOR_DOWN, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                        player2SelectedItem++;
                    }
                }
            }

            // Right press: changes the value on the highlighted row for whichever player pressed
            // it.
            if (input.IsNewButtonPress(Buttons.DPadRight, null, out playerIndex) ||
                input.IsNewButtonPress(Buttons.LeftThumbstickRight, null, out playerIndex) ||
                input.IsNewKeyPress(Keys.Right, null, out playerIndex)) {

                if (playerIndex == ControllingPlayer.GetValueOrDefault() && ControllingPlayer.HasValue) {
                    // Mode row: the mode cannot go past TAG. Each step calls the matching handler,
                    // which also picks a random track from the new mode's list and resets
                    // currentTrackIndex. Example: moving from RACE at index 7 to CAPTURE_FLAG
                    // replaces 7 with an index into the 7-entry list.
                    if (selectedItem == 0) {
                        if (this.gameSettingsMsg.info.networkMode < NetworkMode.TAG) {
                            gameSettingsMsg.info.networkMode++;
                            switch (this.gameSettingsMsg.info.networkMode) {
                                case NetworkMode.RACE:
                                    RaceMenuEntrySelected(null, null);
                                    break;
                                case NetworkMode.CAPTURE_FLAG:
                                    CaptureFlagMenuEntrySelected(null, null);
                                    break;
                                case NetworkMode.TAG:
                                    TagMenuEntrySelected(null, null);
                                    break;
                            }
                        }
                    } else if (selectedItem == 1) {
                        // Track row: the index stops at the end of the current list, and trackNum
                        // is reassigned even when the index did not move. Example: in race mode at
                        // index 7, a right press keeps 7 and plays no sound.
                        switch (this.gameSettingsMsg.info.networkMode) {
                            case NetworkMode.RACE:
                                if (currentTrackIndex < gRaceTrackPlayerList.Length - 1) {
                                    GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.MENU_SELECTOR_UP, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                                    currentTrackIndex++;
                                }
                                gameSettingsMsg.info.trackNum = gRaceTrackPlayerList[currentTrackIndex];
                                break;
                            case NetworkMode.CAPTURE_FLAG:
                                if (currentTrackIndex < gCaptureFlagTrackList.Length - 1) {
                                    GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.MENU_SELECTOR_UP, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                                    currentTrackIndex++;
                                }
                                gameSettingsMsg.info.trackNum = gCaptureFlagTrackList[currentTrackIndex];
                                break;
                            case NetworkMode.TAG:
                                if (currentTrackIndex < gTagTrackList.Length - 1) {
                                    GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.MENU_SELECTOR_UP, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                                    currentTrackIndex++;
                                }
                                gameSettingsMsg.info.trackNum = gTagTrackList[currentTrackIndex];
                                break;
                        }


                    } else if (selectedItem == 2) {
                        // Keeps player one's car between 0 and NUM_VEHICLES - 1; that upper value
                        // also has to be a valid index into arrVehicleTexture.
                        if (croMagGame.Settings.vehicleNum < VehicleNum.NUM_VEHICLES - 1) {
                            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.MENU_SELECTOR_UP, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);

                            croMagGame.Settings.vehicleNum++;

                        }
                    } else if (selectedItem == 3) {
                        GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.MENU_SELECTOR_UP, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                        // There are only two drivers, so right and left both just switch between
                        // BROG and GRAG.
                        croMagGame.Settings.characterNum = croMagGame.Settings.characterNum == CharacterNum.CHARACTER_BROG ? CharacterNum.CHARACTER_GRAG : CharacterNum.CHARACTER_BROG;
                    }
                } else if (croMagGame.SplitScreenPlayer2 != null && playerIndex == croMagGame.SplitScreenPlayer2.Value) {
                    // Player two's car is stored in gLobbyInfo[1].vehicleType, kept within the
                    // same bounds as player one's.
                    if (player2SelectedItem == 4) {//player 2 vehicle
                        if (GlobalMembersPlayer.gLobbyInfo[1].vehicleType < (int)VehicleNum.NUM_VEHICLES - 1) {
                            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.MENU_SELECTOR_UP, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                            ++GlobalMembersPlayer.gLobbyInfo[1].vehicleType;
                        }
                    } else if (player2SelectedItem == 5) {
                        GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.MENU_SELECTOR_UP, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                        // Flips between 0 and 1. The value indexes CharacterName in Draw, and
                        // SendPackets sends it as player two's driver.
                        GlobalMembersPlayer.gLobbyInfo[1].sex = (short)(GlobalMembersPlayer.gLobbyInfo[1].sex == 0 ? 1 : 0);
                    }
                }
            }



            // Left press: mirrors the right-press branch for both players, stepping values down
            // instead of up.
            if (input.IsNewButtonPress(Buttons.DPadLeft, null, out playerIndex) ||
                input.IsNewButtonPress(Buttons.LeftThumbstickLeft, null, out playerIndex) ||
                input.IsNewKeyPress(Keys.Left, null, out playerIndex)) {
                if (playerIndex == ControllingPlayer.GetValueOrDefault() && ControllingPlayer.HasValue) {
                    if (selectedItem == 0) {
                        // The mode cannot go below RACE, so networkModeNames slot 0 is never
                        // selected from here.
                        if (this.gameSettingsMsg.info.networkMode > NetworkMode.RACE) {
                            gameSettingsMsg.info.networkMode--;
                            switch (this.gameSettingsMsg.info.networkMode) {
                                case NetworkMode.RACE:
                                    RaceMenuEntrySelected(null, null);
                                    break;
                                case NetworkMode.CAPTURE_FLAG:
                                    CaptureFlagMenuEntrySelected(null, null);
                                    break;
                                case NetworkMode.TAG:
                                    TagMenuEntrySelected(null, null);
                                    break;
                            }
                        }
                    } else if (selectedItem == 1) {
                        // Track row: the index stops at 0, and trackNum is reassigned from the
                        // current list on every press.
                        switch (gameSettingsMsg.info.networkMode) {
                            case NetworkMode.RACE:
                                if (currentTrackIndex > 0) {
                                    GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.MENU_SELECTOR_DOWN, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                                    currentTrackIndex--;
                                }
                                gameSettingsMsg.info.trackNum = gRaceTrackPlayerList[currentTrackIndex];
                                break;
                            case NetworkMode.CAPTURE_FLAG:
                                if (currentTrackIndex > 0) {
                                    GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.MENU_SELECTOR_DOWN, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                                    currentTrackIndex--;
                                }
                                gameSettingsMsg.info.trackNum = gCaptureFlagTrackList[currentTrackIndex];
                                break;
                            case NetworkMode.TAG:
                                if (currentTrackIndex > 0) {
                                    GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.MENU_SELECTOR_DOWN, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                                    currentTrackIndex--;
                                }
                                gameSettingsMsg.info.trackNum = gTagTrackList[currentTrackIndex];
                                break;
                        }
                    } else if (selectedItem == 2) {
                        // Player one's car stops at 0; the opposite branch stops it at
                        // NUM_VEHICLES - 1.
                        if (croMagGame.Settings.vehicleNum > 0) {
                            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.MENU_SELECTOR_DOWN, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                            croMagGame.Settings.vehicleNum--;
                        }
                    } else if (selectedItem == 3) {
                        GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.MENU_SELECTOR_DOWN, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                        croMagGame.Settings.characterNum = (croMagGame.Settings.characterNum == CharacterNum.CHARACTER_BROG ? CharacterNum.CHARACTER_GRAG : CharacterNum.CHARACTER_BROG);
                    }
                } else if (croMagGame.SplitScreenPlayer2 != null && playerIndex == croMagGame.SplitScreenPlayer2.Value) {
                    if (player2SelectedItem == 4) {//player 2 vehicle
                        // Player two's car stops at 0, mirroring player one's lower bound.
                        if (GlobalMembersPlayer.gLobbyInfo[1].vehicleType > 0) {
                            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.MENU_SELECTOR_DOWN, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                            --GlobalMembersPlayer.gLobbyInfo[1].vehicleType;
                        }
                    } else if (player2SelectedItem == 5) {
                        GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.MENU_SELECTOR_DOWN, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
                        GlobalMembersPlayer.gLobbyInfo[1].sex = (short)(GlobalMembersPlayer.gLobbyInfo[1].sex == 0 ? 1 : 0);
                    }
                }
            }
        }


        /// <summary>
        /// Updates the state of the network session.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {
            // Each frame: the host records the player count, packets are exchanged, clients apply
            // the host's settings, the session is pumped, and then either the game starts playing
            // or the host checks whether to start it.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            CroMagGame croMagGame = (CroMagGame)C12Game.Game;
            NetworkSession networkSession = (NetworkSession)croMagGame.Services.GetService(typeof(NetworkSession));

            if (networkSession != null) { 
                if (networkSession != null && networkSession.IsHost) {
                    // Reread every frame, so the starting count follows joins and departures until
                    // the game begins.
                    croMagGame.Settings.numPlayersAtStart = networkSession.AllGamers.Count;
                    ++frameNumber;
                }
                if (!IsExiting) {
                    if (networkSession != null) {
                        // Sends, then receives, then (on clients) copies settings. The copy after
                        // receiving makes Settings match the newest valid host message, which the
                        // next SendPackets loads back into gameSettingsMsg.
                        SendPackets(gameTime);
                        ReceivePackets(gameTime);

                        if (!networkSession.IsHost) {
                            // Upon receiving the host's info, apply it to the local settings structure.
                            croMagGame.Settings.trackNum = this.gameSettingsMsg.info.trackNum;
                            croMagGame.Settings.gameMode = this.gameSettingsMsg.info.gameMode;
                            croMagGame.Settings.networkMode = this.gameSettingsMsg.info.networkMode;
                            croMagGame.Settings.multiplayerMode = this.gameSettingsMsg.info.multiplayerMode;
                            croMagGame.Settings.age = this.gameSettingsMsg.info.age;
                            croMagGame.Settings.numPlayersAtStart = this.gameSettingsMsg.info.numPlayersAtStart;
                        }

                        // Update the network session.
                        networkSession.Update();
                    }

                    // Has the session started?
                    if (networkSession.SessionState == NetworkSessionState.Playing) {
                        // If so, switch tot he gameplay state.
                        GlobalMembersMain.gNetGameStarted = true;
                        // Gives gameplay code the session through shared static state. These
                        // assignments repeat every frame until the player list arrives.
                        GlobalMembersPlayer.gNetworkSession = networkSession;
                        if (receivedPlayerList) {
                            // Waiting for receivedPlayerList means ReceivePlayerList has run, and
                            // with it the local player number, before play begins.
                            croMagGame.SetHeartBeatMode(CroMagGame.HeartBeatMode.PlayGame, false);

                            // Write the leaderboards.
                            WriteLeaderboards();
                        }
                    } else if (networkSession.IsHost) {
                        // If this is the host and everyone is ready, start the game!
                        if (networkSession.IsEveryoneReady) {
                            // Sends the player order while the session is still in the lobby, then
                            // starts the game. This is the same order of steps that
                            // ConfirmStartGameMessageBoxAccepted uses.
                            SendPlayerList();
                            networkSession.StartGame();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Must happen on a separate thread.
        /// </summary>
        private void WriteLeaderboards() {
            // Clearing the flag before the thread starts stops ReceiveLeaderboard from replacing
            // lists the thread may be reading.
            allowLeaderboardUpdates = false;
            Thread t = new Thread(new ThreadStart(() => {
                // We don't want to be in the main thread because XBL data transactions could lag.
                // Force this thread to operate on thread 4.
                System.Threading.Thread.CurrentThread.SetProcessorAffinity(new int[] { 4 });
                // Only boards with entries are saved. Empty ones, including boards that failed to
                // load and never got a merge, are skipped.
                for (int i = 0; i < leaderboards.Length; i++) {
                    // Doublecheck
                    if (leaderboards[i].Count > 0) {
                        LIVESupport.SaveLeaderboard(i, leaderboards[i]);
                    }
                }
            }));
            // Names the writer thread, which is started on the next line without waiting for it to
            // finish.
            t.Name = "LeaderboardWriter";
            t.Start();
        }


        /// <summary>
        /// Draws the lobby screen.
        /// </summary>
        public override void Draw(GameTime gameTime) {
            // Draws the background, header, labels and each player's choices, pulsing the
            // highlighted row, then the list of gamers with their status icons.
            Color color = Color.White * TransitionAlpha;
            CroMagGame croMagGame = (CroMagGame)C12Game.Game;
            NetworkSession networkSession = (NetworkSession)croMagGame.Services.GetService(typeof(NetworkSession));
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            // Starting point that the transition offset shifts; it is set again before the gamer
            // list is drawn.
            Vector2 position = new Vector2(100, 150);

            // Adjust the position of the screen title according to the transition state.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            // The squared transition position moves this point left by up to 256 pixels while
            // fading in and right by up to 512 pixels otherwise.
            if (ScreenState == ScreenState.TransitionOn) {
                position.X -= transitionOffset * 256;
            } else {
                position.X += transitionOffset * 512;
            }

            spriteBatch.Begin();

            // The background is drawn first, so every later draw in this batch appears on top of
            // it.
            spriteBatch.Draw(backgroundTexture, screenRect, color);

            spriteBatch.DrawString(headerFont, headerText, textPosition, Color.Tan * TransitionAlpha);


            //Draw Modes

            //Race
            Vector2 raceOffsetSource = new Vector2(GlobalMembersMain.gPaneBase.X + 20, GlobalMembersMain.gPaneBase.Y + 100);
            // The label positions are offsets from gPaneBase and set the layout that the values
            // are placed against.
            spriteBatch.DrawString(this.headerFont, "Game Mode:", raceOffsetSource, color);

            //Tracks
            Vector2 tracksOffsetSource = new Vector2(GlobalMembersMain.gPaneBase.X + 20, GlobalMembersMain.gPaneBase.Y + 170);
            spriteBatch.DrawString(this.headerFont, "Track:", tracksOffsetSource, color);

            //Car
            Vector2 carOffsetSource = new Vector2(260, GlobalMembersMain.gPaneBase.Y + 315);
            spriteBatch.DrawString(this.headerFont, "Car:", carOffsetSource, color);

            //Driver
            Vector2 driverOffsetSource = new Vector2(260, GlobalMembersMain.gPaneBase.Y + 405);
            spriteBatch.DrawString(this.headerFont, "Driver:", driverOffsetSource, color);

            // Default scale for the mode and track values. It is overwritten below in split screen
            // and on the host.
            float scale = 0.95f;

            double totalSeconds = gameTime.TotalGameTime.TotalSeconds;
            // pulsateEffect swings between 0 and 2 about once a second. A highlighted car scales
            // 0.24 to 0.28, a highlighted driver 0.9 to 1.0, and the host's mode or track row 1.0
            // to 1.1.
            float pulsateEffect = (float)Math.Sin(totalSeconds * 6.0) + 1f;
            // The second car and driver column at x 660 appears only in a local session with a
            // player two.
            if (networkSession != null && networkSession.SessionType == NetworkSessionType.Local && croMagGame.SplitScreenPlayer2 != null) {
                //Car
                Vector2 carOffsetSource2 = new Vector2(660, GlobalMembersMain.gPaneBase.Y + 315);
                spriteBatch.DrawString(this.headerFont, "Car:", carOffsetSource2, color);

                //Driver
                Vector2 driverOffsetSource2 = new Vector2(660, GlobalMembersMain.gPaneBase.Y + 405);
                spriteBatch.DrawString(this.headerFont, "Driver:", driverOffsetSource2, color);

                if (player2SelectedItem == 4) {
                    scale = 0.24f + pulsateEffect * 0.02f;
                } else {
                    scale = 0.24f;
                }

                Vector2 vehicleSource1 = new Vector2(carOffsetSource2.X + 180, carOffsetSource2.Y + 45);
                // Drawn about the texture's center, so the pulse grows evenly around a fixed
                // point. gLobbyInfo[1].vehicleType must be a valid arrVehicleTexture index.
                spriteBatch.Draw(arrVehicleTexture[GlobalMembersPlayer.gLobbyInfo[1].vehicleType], vehicleSource1, null, color, 0, new Vector2(arrVehicleTexture[GlobalMembersPlayer.gLobbyInfo[1].vehicleType].Bounds.Center.X, arrVehicleTexture[GlobalMembersPlayer.gLobbyInfo[1].vehicleType].Bounds.Center.Y), scale, SpriteEffects.None, 0.0f);


                if (player2SelectedItem == 5) {
                    scale = 0.9f + pulsateEffect * 0.05f;
                } else {
                    scale = 0.9f;
                }

                Vector2 driverSource1 = new Vector2(driverOffsetSource2.X + 175, driverOffsetSource2.Y + 10);
                // gLobbyInfo[1].sex indexes CharacterName, which stays valid because input only
                // flips it between 0 and 1.
                spriteBatch.DrawString(this.headerFont, CharacterName[GlobalMembersPlayer.gLobbyInfo[1].sex], driverSource1, Color.Yellow * TransitionAlpha, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);

            }

            //Race
            raceOffsetSource.X += this.headerFont.MeasureString("Game Mode:").X + 20;

            //Tracks
            tracksOffsetSource.X += this.headerFont.MeasureString("Track:").X + 20;

            // Only the host gets the pulsing scale for the mode and track rows. A client's
            // selectedItem never drops below 2, so clients always draw both rows at 0.95.
            if (networkSession != null && networkSession.IsHost) {
                scale = 1.0f + pulsateEffect * 0.05f;
            }


            // networkModeNames and gTrackNames are indexed by values that, on clients, have passed
            // HasKnownModeAndTrack in ReceivePackets.
            spriteBatch.DrawString(this.headerFont, networkModeNames[(int)gameSettingsMsg.info.networkMode], raceOffsetSource, Color.Yellow * TransitionAlpha, 0f, Vector2.Zero, (selectedItem == 0 ? scale : 0.95f), SpriteEffects.None, 0f);
            spriteBatch.DrawString(this.headerFont, GlobalMembersInfobar.gTrackNames[(int)gameSettingsMsg.info.trackNum], tracksOffsetSource, Color.Yellow * TransitionAlpha, 0f, Vector2.Zero, (selectedItem == 1 ? scale : 0.95f), SpriteEffects.None, 0f);

            if (selectedItem == 2) {
                scale = 0.24f + pulsateEffect * 0.02f;
            } else {
                scale = 0.24f;
            }
            Vector2 vehicleSource = new Vector2(carOffsetSource.X + 180, carOffsetSource.Y + 45);
            // Player one's car thumbnail, centered and scaled like player two's but taken from
            // croMagGame.Settings.vehicleNum.
            spriteBatch.Draw(arrVehicleTexture[(int)croMagGame.Settings.vehicleNum], vehicleSource, null, color, 0, new Vector2(arrVehicleTexture[(int)croMagGame.Settings.vehicleNum].Bounds.Center.X, arrVehicleTexture[(int)croMagGame.Settings.vehicleNum].Bounds.Center.Y), scale, SpriteEffects.None, 0.0f);



            if (selectedItem == 3) {
                scale = 0.9f + pulsateEffect * 0.05f;
            } else {
                scale = 0.9f;
            }
            Vector2 driverSource = new Vector2(driverOffsetSource.X + 175, driverOffsetSource.Y + 10);
            // Player one's driver name. croMagGame.Settings.characterNum indexes CharacterName
            // directly.
            spriteBatch.DrawString(this.headerFont, CharacterName[(int)croMagGame.Settings.characterNum], driverSource, Color.Yellow * TransitionAlpha, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);


            // The list of other gamers starts here and moves down one font line per gamer.
            position = new Vector2(660, 335);

            // Draw each gamer.
            if (networkSession != null) {
                // If this is a local game without a second player, invite one to join.
                if (networkSession.SessionType == NetworkSessionType.Local && (croMagGame.SplitScreenPlayer2 == null)) {
                    // Pulses the join prompt in local sessions that still lack a player two.
                    scale = 1.0f + pulsateEffect * 0.02f;
                    spriteBatch.DrawString(font, "Press <START> to join.", position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                }
                // The controlling player's gamer, found by gamertag, is drawn at (225, 335) under
                // player one's column. Others stack downward. Example: three other gamers land at
                // y 335, 335 + L and 335 + 2L, where L is the line spacing.
                foreach (NetworkGamer gamer in networkSession.AllGamers) {
                    // If this is the local gamer, set its position to something
                    // else or it will look wrong since we want to draw it FIRST
                    // so it is at the top of the list.
                    if (gamer.Gamertag == Gamer.SignedInGamers[ControllingPlayer.Value].Gamertag) {
                        // Draw the player icon above other IDs on the screen.
                        Vector2 drawPosition = new Vector2(225, 335);
                        this.DrawGamer(gamer, drawPosition);
                    } else {
                        this.DrawGamer(gamer, position);
                        position.Y += base.ScreenManager.Font.LineSpacing;
                    }
                }
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Helper draws the gamertag and other status info of
        /// the specified gamer.
        /// </summary>
        void DrawGamer(NetworkGamer gamer, Vector2 position) {
            // Lays out one gamer row: the ready icon at 12 pixels below the position, the voice
            // icon 34 pixels to its right, and the text 68 pixels right of the position.
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            Vector2 iconSpacing = new Vector2(34, 0);
            Vector2 iconOffset = new Vector2(0, 12);
            Vector2 iconPosition = position + iconOffset;

            // Draw an icon indicating the ready status of this gamer.
            if (gamer.IsReady) {
                spriteBatch.Draw(isReadyTexture, iconPosition, Color.Lime * TransitionAlpha);
            }

            iconPosition += iconSpacing;

            // Draw an icon indicating the voice status of this gamer.
            if (gamer.IsMutedByLocalUser) {
                spriteBatch.Draw(voiceMutedTexture, iconPosition, Color.Red * TransitionAlpha);
            } else if (gamer.IsTalking) {
                spriteBatch.Draw(isTalkingTexture, iconPosition, Color.Yellow * TransitionAlpha);
            } else if (gamer.HasVoice) {
                spriteBatch.Draw(hasVoiceTexture, iconPosition, Color.White * TransitionAlpha);
            }

            StringBuilder gamerString = new StringBuilder();
            // Adds Strings.net_host after the tag for the host, and an empty string for everyone
            // else.
            gamerString.AppendFormat("{0} {1}", gamer.Gamertag, (gamer.IsHost ? Strings.net_host : string.Empty));

            // Draw the gamertag and a host indicator next to the local gamer.
            Color gamerColor = (gamer.IsLocal ? Color.Yellow : Color.White);
            // Local gamers are shown in yellow, remote gamers in white.
            spriteBatch.DrawString(font, gamerString, position + iconSpacing * 2, gamerColor * TransitionAlpha);
        }

        /// <summary>
        /// Handler lets the user change whether they are ready to play,
        /// via the controller's A button
        /// </summary>
        void HandleMenuSelect(LocalNetworkGamer gamer) {
            // A only moves a gamer toward ready; un-readying is done with B. Pressing A again
            // while already ready gives the host a confirmation to start the game, and does
            // nothing for a client.
            if (!gamer.IsReady) {
                if (gamer.IsHost) {
                    CroMagGame croMagGame = (CroMagGame)C12Game.Game;
                    NetworkSession networkSession = (NetworkSession)croMagGame.Services.GetService(typeof(NetworkSession));
                    // A host alone in the session gets a message box instead of readying at once.
                    // In split mode without a player two the box is only a notice; otherwise the
                    // host is readied only if they accept playing solo.
                    if (networkSession != null && networkSession.AllGamers.Count < 2) {

                        MessageBoxScreen messageBox;
                        if ((croMagGame.Settings.multiplayerMode == MultiplayerMode.Split) && (croMagGame.SplitScreenPlayer2 == null)) {
                            messageBox = new MessageBoxScreen(Strings.net_play_no_splitscreen, false);
                        } else {
                            messageBox = new MessageBoxScreen(Strings.net_play_solo);
                            // The handler captures this gamer, so accepting readies the same host
                            // gamer that pressed A.
                            messageBox.Accepted += delegate(object s, PlayerIndexEventArgs e) { gamer.IsReady = true; };
                        }
                        ScreenManager.AddScreen(messageBox, ControllingPlayer);
                    } else {
                        gamer.IsReady = true;
                    }
                }
                else {
                    gamer.IsReady = true;
                }
            } else {
                if (gamer.IsHost) {
                    // Accepting this box calls ConfirmStartGameMessageBoxAccepted, which starts
                    // the session.
                    MessageBoxScreen messageBox = new MessageBoxScreen(Strings.net_start_game);
                    messageBox.Accepted += ConfirmStartGameMessageBoxAccepted;
                    this.ScreenManager.AddScreen(messageBox, gamer.SignedInGamer.PlayerIndex);
                }
            }
        }

        /// <summary>
        /// Checks again that the session is still in Lobby, because Update may already have started
        /// it through the everyone-ready check while the box was open.
        /// </summary>
        void ConfirmStartGameMessageBoxAccepted(object sender, PlayerIndexEventArgs e) {
            CroMagGame croMagGame = (CroMagGame)C12Game.Game;
            NetworkSession networkSession = (NetworkSession)croMagGame.Services.GetService(typeof(NetworkSession));

            if (networkSession != null && networkSession.SessionState == NetworkSessionState.Lobby) {
                // Tell all the clients what cars/characters everyone is using.
                SendPlayerList();

                networkSession.StartGame();
            }
        }
        
            

        /// <summary>
        /// Handler for when the user has chosen to quit
        /// via the "B" button.
        /// </summary>
        void HandleMenuCancel(PlayerIndex player) {
            // B undoes one step for the matching local gamer: a ready gamer becomes not ready, a
            // not-ready player two leaves split screen, and anyone else leaves the session. Every
            // call ends with WriteLeaderboards, which also turns off later leaderboard merging.
            CroMagGame croMagGame = (CroMagGame)C12Game.Game;
            NetworkSession networkSession = (NetworkSession)croMagGame.Services.GetService(typeof(NetworkSession));
            if (networkSession != null) {
                foreach (LocalNetworkGamer localGamer in networkSession.LocalGamers) {
                    if (player == localGamer.SignedInGamer.PlayerIndex) {
                        if (localGamer.IsReady) {
                            // If the player if ready to go,
                            // then switch back to not being ready.
                            localGamer.IsReady = false;
                        } else {
                            // if the player isn't ready to go, then back means leave
                            // or this is PlayerTwo and they left.
                            if (croMagGame.SplitScreenPlayer2 == player) {
                                // Clearing player two hides the second column and lets Start join
                                // a player again. The gamer stays in the session, which is why the
                                // join code checks for an existing local gamer.
                                croMagGame.SplitScreenPlayer2 = null;
                            } else {
                                // cause a screen to be added
                                NetworkSessionComponent.LeaveSession(ScreenManager, player, CroMagGame.HeartBeatMode.DoMultiplayer);
                            }
                        }
                    }
                }
            } else {
                // cause a screen to be added
                NetworkSessionComponent.LeaveSession(ScreenManager, player, CroMagGame.HeartBeatMode.DoMultiplayer);
            }

            // We will attempt to write the leaderboards here.  This should be called no matter what.
            WriteLeaderboards();
        }

        /// <summary>
        /// Periodically sends the game settings (from the host), the local
        /// car and driver choice, and the leaderboards to the other players
        /// in the network session.
        /// </summary>
        void SendPackets(GameTime gameTime) {
            // Sends at most once every two seconds. Example: a send at 10.3 s sets nextUpdate to
            // 12.3 s, so the frames in between send nothing.
            if (gameTime.TotalGameTime > nextUpdate) {
                nextUpdate = gameTime.TotalGameTime + TimeSpan.FromSeconds(2.0);

                CroMagGame croMagGame = (CroMagGame)C12Game.Game;
                // Loads the current settings into the message before anything is written, so the
                // host broadcasts its latest choices.
                gameSettingsMsg.info = croMagGame.Settings;
                NetworkSession networkSession = (NetworkSession)croMagGame.Services.GetService(typeof(NetworkSession));
                
                if (networkSession != null) {                    
                    foreach (LocalNetworkGamer gamer in networkSession.LocalGamers) {
                        // Only the host gamer broadcasts game settings, and sends them reliably
                        // and in order to the whole session.
                        if (gamer.IsHost) {
                            // Send the setting data.
                            gameSettingsMsg.Write(packetWriter);
                            gamer.SendData(packetWriter, SendDataOptions.ReliableInOrder);
                        }

                        // If this is a non-hosting client and playing splitscreen, send the appropriate person's info.
                        if (!gamer.IsHost && croMagGame.Settings.multiplayerMode == MultiplayerMode.Split) {
                            // On a split-screen client, player two's lobby choices are sent as the
                            // car and driver.
                            playerSettingsMsg.carNum = (VehicleNum)GlobalMembersPlayer.gLobbyInfo[1].vehicleType;
                            playerSettingsMsg.charNum = (CharacterNum)GlobalMembersPlayer.gLobbyInfo[1].sex;
                        }
                        // If this client isn't playing splitscreen, this is the Player1's car/driver.
                        else {
                            // Otherwise player one's car and driver from croMagGame.Settings are
                            // sent.
                            playerSettingsMsg.carNum = croMagGame.Settings.vehicleNum;
                            playerSettingsMsg.charNum = croMagGame.Settings.characterNum;
                        }

                        // Send our cars/drivers to the host.
                        playerSettingsMsg.Write(packetWriter);
                        // Addressed to the host alone; ReceivePackets accepts PlayerSettings only
                        // on a host gamer. The host gamer also runs this step and addresses
                        // itself.
                        gamer.SendData(packetWriter, SendDataOptions.ReliableInOrder, networkSession.Host);

                        if (leaderboardMsg != null) {
                            leaderboardMsg.Write(packetWriter);
                            // Leaderboards are broadcast by every local gamer without reliability
                            // or ordering, on each two-second send.
                            gamer.SendData(packetWriter, SendDataOptions.None);
                        }
                    }
                }
            }
        }

        // Once the game gets going, the host should send the playerlist so that all playerIDs match across all clients.
        void SendPlayerList() {
            // The host takes slot 0 of gPlayerIDList; every other gamer fills slots from 1 in
            // AllGamers order. Example: host H with gamers A and B gives H, A, B at slots 0 to 2.
            CroMagGame croMagGame = (CroMagGame)C12Game.Game;

            NetworkSession networkSession = (NetworkSession)croMagGame.Services.GetService(typeof(NetworkSession));
            int localPlayerID = 1;
            if (networkSession != null) {
                foreach (NetworkGamer gamer in networkSession.AllGamers) {
                    if (gamer.IsHost) {
                        GlobalMembersPlayer.gPlayerIDList[0] = gamer.Gamertag;
                    }
                    else {
                        GlobalMembersPlayer.gPlayerIDList[localPlayerID++] = gamer.Gamertag;
                    }
                }

                gameSettingsMsg.info = croMagGame.Settings;

                // Carries numPlayersAtStart, which Update keeps equal to AllGamers.Count on the
                // host.
                PlayerListMessage playerListMsg = new PlayerListMessage(croMagGame.Settings.numPlayersAtStart);

                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers) {
                    if (gamer.IsHost) {
                        // Only the host gamer sends the list, reliably and in order, to the whole
                        // session.
                        playerListMsg.Write(packetWriter);
                        gamer.SendData(packetWriter, SendDataOptions.ReliableInOrder);
                    }
                }
            }
        }

        /// <summary>
        /// Outside split mode, each local gamer's tag is searched for in the first NumPlayers slots
        /// of gPlayerIDList, and the match becomes the local player number. Example: list H, A, B
        /// with local gamer A gives 1. The received flag is set in every case.
        /// </summary>
        void ReceivePlayerList(PacketReader reader) {
            PlayerListMessage playerListMsg = new PlayerListMessage();
            playerListMsg.Read(reader);

            // If this is not a split screen game, then reorder each systems ID list to match the host.
            CroMagGame croMagGame = (CroMagGame)C12Game.Game;
            NetworkSession networkSession = (NetworkSession)croMagGame.Services.GetService(typeof(NetworkSession));

            if (networkSession != null && croMagGame.Settings.multiplayerMode != MultiplayerMode.Split) {
                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers) {
                    for (int i = 0; i < playerListMsg.NumPlayers; i++) {
                        if (GlobalMembersPlayer.gPlayerIDList[i] == gamer.Gamertag) {
                            GlobalMembersPlayer.gLocalPlayerNum = i;
                            GlobalMembersPlayer.LOCAL_PLAYER = i;
                            break;
                        }
                    }
                }
            }
            receivedPlayerList = true;
        }

        /// <summary>
        /// Ignores boards after saving has started and boards sent by the controlling player. Each
        /// incoming non-empty board is merged with the local one, keeping 10 entries. The local
        /// variable here hides the leaderboardMsg field.
        /// </summary>
        void ReceiveLeaderboard(PacketReader reader, string senderGamertag) {
            if (!allowLeaderboardUpdates) {
                return;
            }

            if (senderGamertag != Gamer.SignedInGamers[ControllingPlayer.Value].Gamertag) {
                LeaderboardMessage leaderboardMsg = new LeaderboardMessage();
                leaderboardMsg.Read(reader);
                for (int i = 0; i < leaderboardMsg.leaderboards.Length; i++) {
                    if (leaderboardMsg.leaderboards[i].Count > 0) {
                        List<LIVESupport.LeaderboardEntry2> newList = LIVESupport.ReconcileLeaderboards(this.leaderboards[i], leaderboardMsg.leaderboards[i], 10); // get 10 highscores in each localtion.
                        // Replaces the slot in the shared array, so the next leaderboard broadcast
                        // and WriteLeaderboards both use the merged list.
                        this.leaderboards[i] = newList;
                    }
                }
            }
        }

        /// <summary>
        /// Drops the whole message if the car is outside 0 to NUM_VEHICLES - 1 or the driver is
        /// outside CharacterName. Otherwise it records the sender's latest choice. Example: charNum
        /// 2 is dropped because only indices 0 and 1 exist.
        /// </summary>
        void ReceivePlayerSettings(PacketReader reader, string senderGamertag) {
            PlayerSettingsMessage playerSettingsMsg = new PlayerSettingsMessage();
            playerSettingsMsg.Read(reader);
            if (playerSettingsMsg.carNum < 0 || playerSettingsMsg.carNum >= VehicleNum.NUM_VEHICLES ||
                (int)playerSettingsMsg.charNum < 0 || (int)playerSettingsMsg.charNum >= CharacterName.Length) {
                return;
            }
            playerCars[senderGamertag] = playerSettingsMsg.carNum;
            playerDrivers[senderGamertag] = playerSettingsMsg.charNum;
        }

        /// <summary>
        /// Accepts a mode or track only if it is a valid index into the tables Draw uses. Example:
        /// networkMode 4 is rejected because networkModeNames has four entries.
        /// </summary>
        private static bool HasKnownModeAndTrack(CroMagGame.GameInfo info) {
            int mode = (int)info.networkMode;
            int track = (int)info.trackNum;
            return mode >= 0 && mode < networkModeNames.Length &&
                   track >= 0 && track < GlobalMembersInfobar.gTrackNames.Length;
        }



        /// <summary>
        /// Polls the network for incoming packets.
        /// </summary>
        void ReceivePackets(GameTime gameTime) {
            // Drains each local gamer's queue completely every frame, reading the header of each
            // packet to choose its handler.
            CroMagGame croMagGame = (CroMagGame)C12Game.Game;
            NetworkSession networkSession = (NetworkSession)croMagGame.Services.GetService(typeof(NetworkSession));
            NetworkGamer sender;
            if (networkSession != null) {

                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers) {
                    // Keep reading while packets are available.
                    while (gamer.IsDataAvailable) {
                        // Read a single packet from the network.
                        gamer.ReceiveData(this.packetReader, out sender);

                        // The header gives the message type. Types with no case below are skipped,
                        // and the rest of their packet is not read.
                        MultiplayerMessage.MessageType msgType = MultiplayerMessage.ReadHeader(packetReader);

                        switch (msgType) {
                            // Only a client applies received settings, and only if mode and track
                            // pass the bounds check. Otherwise the previous values stay in place.
                            case MultiplayerMessage.MessageType.GameSettings:
                                // Non hosting system? apply gameInfo.
                                if (!gamer.IsHost) {
                                    // Upon receiving the host's info, apply it to the local settings structure.
                                    GameSettingsMessage receivedSettingsMsg = new GameSettingsMessage();
                                    receivedSettingsMsg.Read(packetReader);
                                    if (HasKnownModeAndTrack(receivedSettingsMsg.info)) {
                                        gameSettingsMsg.info = receivedSettingsMsg.info;
                                    }
                                }
                                break;
                            // Any local gamer handles a player list, so clients and the host alike
                            // set receivedPlayerList.
                            case MultiplayerMessage.MessageType.PlayerList:
                                this.ReceivePlayerList(packetReader);
                                break;
                            case MultiplayerMessage.MessageType.PlayerSettings:
                                // Car and driver reports matter only on the host, where playerCars
                                // and playerDrivers are filled.
                                if (gamer.IsHost) {
                                    this.ReceivePlayerSettings(packetReader, sender.Gamertag);
                                }
                                break;
                            case MultiplayerMessage.MessageType.Leaderboards:
                                this.ReceiveLeaderboard(packetReader, sender.Gamertag);
                                break;
                            // Carries nothing this screen uses and is read no further.
                            case MultiplayerMessage.MessageType.MultipurposeIntegerNOP:
                                break;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Event handler for when the Race menu entry is selected.
        /// </summary>
        public void RaceMenuEntrySelected(object sender, PlayerIndexEventArgs e) {
            // Sets race mode, then rerolls a random list position until the track differs from
            // gMostRecentTrack. The chosen position is stored so right and left step on from it.
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.MENU_SELECTOR_DOWN, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
            CroMagGame croMagGame = (CroMagGame)C12Game.Game;
            croMagGame.Settings.networkMode = NetworkMode.RACE;
            uint index;
            TrackNum chosenTrackNum;
            do {
                index = GlobalMembersRandom.RandomRange_Long(0, 7);
                chosenTrackNum = gRaceTrackPlayerList[index];
            } while (chosenTrackNum == GlobalMembersMain.gMostRecentTrack);

            currentTrackIndex = (int)index;
            croMagGame.Settings.trackNum = chosenTrackNum;
        }

        /// <summary>
        /// Event handler for when the CaptureFlag menu entry is selected.
        /// </summary>
        public void CaptureFlagMenuEntrySelected(object sender, PlayerIndexEventArgs ea) {
            // Same steps as the race handler, but with the capture-the-flag mode and track list.
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.MENU_SELECTOR_DOWN, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
            CroMagGame croMagGame = (CroMagGame)C12Game.Game;
            croMagGame.Settings.networkMode = NetworkMode.CAPTURE_FLAG;
            uint index;
            TrackNum chosenTrackNum;
            do {
                index = GlobalMembersRandom.RandomRange_Long(0, 6);
                chosenTrackNum = gCaptureFlagTrackList[index];
            } while (chosenTrackNum == GlobalMembersMain.gMostRecentTrack);

            currentTrackIndex = (int)index;
            croMagGame.Settings.trackNum = chosenTrackNum;
        }

        /// <summary>
        /// Event handler for when the Tag menu entry is selected.
        /// </summary>
        protected void TagMenuEntrySelected(object sender, PlayerIndexEventArgs e) {
            // Same steps as the race handler, but with the tag mode and track list.
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.MENU_SELECTOR_DOWN, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
            CroMagGame croMagGame = (CroMagGame)C12Game.Game;
            croMagGame.Settings.networkMode = NetworkMode.TAG;
            uint index;
            TrackNum chosenTrackNum;
            do {
                index = GlobalMembersRandom.RandomRange_Long(0, 7);
                chosenTrackNum = gTagTrackList[index];
            } while (chosenTrackNum == GlobalMembersMain.gMostRecentTrack);

            currentTrackIndex = (int)index;
            croMagGame.Settings.trackNum = chosenTrackNum;
        }

        #region Messages

        /// <summary>
        /// Carries a player's chosen car and driver to the host.
        /// </summary>
        internal class PlayerSettingsMessage : MultiplayerMessage {
            /// <summary>
            /// Written and read as 16-bit values after the base message data. Write and Read must
            /// keep the same field order.
            /// </summary>
            public VehicleNum carNum;
            public CharacterNum charNum;
            public PlayerSettingsMessage() {
                this.MsgType = MessageType.PlayerSettings;
            }

            /// <summary>
            /// Writes the base message data first, then the car followed by the driver.
            /// </summary>
            public override void Write(PacketWriter writer) {
                base.Write(writer);
                writer.Write((short)carNum);
                writer.Write((short)charNum);
            }
            /// <summary>
            /// Reads the fields in the order Write put them. ReceivePlayerSettings range-checks the
            /// results, because any 16-bit value can arrive.
            /// </summary>
            public override void Read(PacketReader reader) {
                base.Read(reader);
                this.carNum = (VehicleNum)reader.ReadInt16();
                this.charNum = (CharacterNum)reader.ReadInt16();
            }
        }

        /// <summary>
        /// Represents the GameSettings object.  It's used by the host
        /// off-and-on to send updated settings to the clients.
        /// </summary>
        internal class GameSettingsMessage : MultiplayerMessage {
            /// <summary>
            /// The settings carried from the host: written as six 32-bit integers in a fixed order
            /// that Read must follow.
            /// </summary>
            public CroMagGame.GameInfo info;
            public GameSettingsMessage() {
                this.MsgType = MessageType.GameSettings;
                info = new CroMagGame.GameInfo();
            }
            /// <summary>
            /// Builds a message around given settings instead of default ones.
            /// </summary>
            public GameSettingsMessage(CroMagGame.GameInfo info) {
                this.MsgType = MessageType.GameSettings;
                this.info = info;
            }

            /// <summary>
            /// Writes after the base message data, in this order: game mode, network mode,
            /// multiplayer mode, age, track and starting player count.
            /// </summary>
            public override void Write(PacketWriter writer) {
                base.Write(writer);
                writer.Write((int)info.gameMode);
                writer.Write((int)info.networkMode);
                writer.Write((int)info.multiplayerMode);
                writer.Write((int)info.age);
                writer.Write((int)info.trackNum);
                writer.Write(info.numPlayersAtStart);
            }
            /// <summary>
            /// Reads back the six values in the order Write used. The values are not checked here;
            /// ReceivePackets checks mode and track before using them.
            /// </summary>
            public override void Read(PacketReader reader) {
                base.Read(reader);
                info.gameMode = (GameMode)reader.ReadInt32();
                info.networkMode = (NetworkMode)reader.ReadInt32();
                info.multiplayerMode = (MultiplayerMode)reader.ReadInt32();
                info.age = (Age)reader.ReadInt32();
                info.trackNum = (TrackNum)reader.ReadInt32();
                info.numPlayersAtStart = reader.ReadInt32();
            }
        }

        #endregion
    }
}
