// Racing-engine stand-in: the race in outline (progress along the track, laps, places, finish, game modes).
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using quarato.XNA;

namespace quarato.Zenrerix
{
    public static partial class GlobalMembersMain
    {
        public const int NUM_LAPS = 3;
        public const int GATHER_ITEMS_PER_LAP = 4;
        public const int GATHER_GOAL = 10;          // items that end a gather game
        public const float BATTLE_TIME = 120f;      // seconds of a tag or capture-the-flag round
        public const int TORCHES_TO_WIN = 3;
        const float LAPS_PER_SECOND = 1f / 20f;     // a lap at full speed takes 20 s
        const float REVERSE_SPEED = 0.3f;
        const float TAG_RANGE = 0.02f;              // laps: how close the tagged player must get
        const float TAG_IMMUNITY = 2f;              // seconds before a tag can pass on again
        const float COOLDOWN_TIME = 10f;            // seconds from the finish to game over

        // control bits, as MainGameScreen sets them
        const uint CONTROL_BIT_HANDBRAKE = 4;
        const uint CONTROL_BIT_ACCELERATE = 8;
        const uint CONTROL_BIT_BRAKE = 16;

        public static int gNumFinished;
        public static float gBattleTimer;                   // seconds left of a tag or flag round
        public static int[] gTeamTorches = new int[2];      // capture the flag: torches delivered per team
        static float gTagImmunityTimer;

        /// <summary>
        /// Resets the race state before a track is played.
        /// </summary>
        public static void PlayGame_Init()
        {
            gGameOver = false;
            gTrackCompleted = false;
            gTrackCompletedCoolDownTimer = 0f;
            gNumFinished = 0;
            gBattleTimer = BATTLE_TIME;
            gTeamTorches[0] = gTeamTorches[1] = 0;
            gTagImmunityTimer = TAG_IMMUNITY;
            GlobalMembersPlayer.gWhoIsTagged = 0;
            GlobalMembersPlayer.gHostSaidGo = false;
            GlobalMembersMisc.gRaceStarted = false;
            GlobalMembersMisc.gRaceInProgress = false;
            GlobalMembersCamera.InitCameras();
            GlobalMembersOGL_Support.gFadeAlpha = 1f;
        }

        /// <summary>
        /// Sets up the players and the HUD for the loaded track.
        /// </summary>
        public static void InitArea(ContentManager content)
        {
            GlobalMembersInfobar.InitInfobar(content);
            if (GlobalMembersOGL_Support.gWhiteTexture == null)
            {
                GlobalMembersOGL_Support.gWhiteTexture = new Texture2D(GlobalMembersOGL_Support.graphicsDevice, 1, 1);
                GlobalMembersOGL_Support.gWhiteTexture.SetData(new Color[] { Color.White });
            }

            for (int i = 0; i < GlobalMembersPlayer.gMaxPlayers; i++)
            {
                PlayerInfoType p = GlobalMembersPlayer.gPlayerInfo[i];
                p.ResetRaceState();
                p.isComputer = (gMultiplayerMode == MultiplayerMode.Single && i != GlobalMembersPlayer.LOCAL_PLAYER);
                if (gNetGameStarted && GlobalMembersPlayer.gPlayerIDList[i] != null)
                {
                    p.gamertag = GlobalMembersPlayer.gPlayerIDList[i];
                }
                else if (i == GlobalMembersPlayer.LOCAL_PLAYER && Gamer.SignedInGamers[GlobalMembersMisc.player] != null)
                {
                    p.gamertag = Gamer.SignedInGamers[GlobalMembersMisc.player].Gamertag;
                }
                else
                {
                    p.gamertag = "Player " + (i + 1);
                }
            }
        }

        /// <summary>
        /// One frame of the race: the start-up countdown, then every player's move.
        /// </summary>
        public static void MoveEverything()
        {
            float dt = GlobalMembersMisc.gFramesPerSecondFrac;

            GlobalMembersCamera.UpdateCameraStartup(dt);
            if (!GlobalMembersMisc.gRaceStarted)
            {
                if (GlobalMembersCamera.gCameraStartupTimer > 0f || !GlobalMembersPlayer.gHostSaidGo)
                {
                    return;
                }
                GlobalMembersMisc.gRaceStarted = true;
            }

            if (GlobalMembersMisc.gRaceInProgress)
            {
                gAccumulatedRaceTime += TimeSpan.FromSeconds(dt);
            }

            for (int i = 0; i < GlobalMembersPlayer.gNumPlayersWhenGameStarted; i++)
            {
                PlayerInfoType p = GlobalMembersPlayer.gPlayerInfo[i];
                p.lastProgress = p.raceProgress;
                if (p.playerLeftGame)
                {
                    p.raceComplete = true;
                    p.hasTorch = false;
                }
                // remote players' progress arrives in their ControlUpdate messages
                if (!p.raceComplete && !GlobalMembersPlayer.IsRemotePlayer(i))
                {
                    MovePlayer(p, i, dt);
                }
                p.lap = (int)Math.Floor(p.raceProgress);
                p.checkpoint = GlobalMembersCheckpoints.CheckpointOfProgress(p.raceProgress);
                p.gotNetData = false;
            }

            GlobalMembersPlayer.SendControlUpdates();
            UpdatePlaces();
        }

        /// <summary>
        /// Speeds a player up or down toward what its controls (or, for a computer, the difficulty)
        /// ask for, and moves it along the track.
        /// </summary>
        static void MovePlayer(PlayerInfoType p, int playerNum, float dt)
        {
            float target = 0f;
            float rate = 1.5f;
            if (p.isComputer)
            {
                target = 0.6f + 0.09f * (int)Difficulty + 0.025f * playerNum;
            }
            else
            {
                if ((p.controlBits & CONTROL_BIT_ACCELERATE) != 0)
                {
                    target = (p.throttleLevel > 0f) ? p.throttleLevel : 1f;
                }
                if ((p.controlBits & CONTROL_BIT_BRAKE) != 0)
                {
                    target = -REVERSE_SPEED;
                }
                if ((p.controlBits & CONTROL_BIT_HANDBRAKE) != 0)
                {
                    target = 0f;
                    rate = 5f;
                }
            }
            p.speed += (target - p.speed) * Math.Min(1f, rate * dt);
            p.raceProgress = Math.Max(0f, p.raceProgress + p.speed * LAPS_PER_SECOND * dt);
        }

        /// <summary>
        /// Places: finished players keep the place they finished in; the others rank by progress
        /// (tag: by time tagged, capture the flag: by team torches).
        /// </summary>
        static void UpdatePlaces()
        {
            int numPlayers = GlobalMembersPlayer.gNumPlayersWhenGameStarted;
            for (int i = 0; i < numPlayers; i++)
            {
                PlayerInfoType p = GlobalMembersPlayer.gPlayerInfo[i];
                if (p.raceComplete)
                {
                    continue;
                }
                int place = gNumFinished + 1;
                for (int j = 0; j < numPlayers; j++)
                {
                    PlayerInfoType q = GlobalMembersPlayer.gPlayerInfo[j];
                    if (j != i && !q.raceComplete && IsAhead(q, j, p, i))
                    {
                        place++;
                    }
                }
                p.place = place;
            }
        }

        static bool IsAhead(PlayerInfoType q, int j, PlayerInfoType p, int i)
        {
            NetworkMode mode = CurrentRaceType();
            if (mode == NetworkMode.TAG && q.tagTime != p.tagTime)
            {
                return q.tagTime < p.tagTime;
            }
            if (mode == NetworkMode.CAPTURE_FLAG && gTeamTorches[j % 2] != gTeamTorches[i % 2])
            {
                return gTeamTorches[j % 2] > gTeamTorches[i % 2];
            }
            return q.raceProgress > p.raceProgress || (q.raceProgress == p.raceProgress && j < i);
        }

        /// <summary>
        /// The kind of game: race (also gather), capture the flag or tag.
        /// </summary>
        public static NetworkMode CurrentRaceType()
        {
            if (gGameMode == GameMode.MULTIPLAYER && gNetworkMode != NetworkMode.None)
            {
                return gNetworkMode;
            }
            return NetworkMode.RACE;
        }

        /// <summary>
        /// The rules of the game mode: laps or items to finish, torches, tag, and the round timer.
        /// </summary>
        public static void UpdateGameModeSpecifics()
        {
            if (!GlobalMembersMisc.gRaceStarted || gGameOver)
            {
                return;
            }
            float dt = GlobalMembersMisc.gFramesPerSecondFrac;
            NetworkMode mode = CurrentRaceType();

            if (mode == NetworkMode.RACE)
            {
                for (int i = 0; i < GlobalMembersPlayer.gNumPlayersWhenGameStarted; i++)
                {
                    PlayerInfoType p = GlobalMembersPlayer.gPlayerInfo[i];
                    if (p.raceComplete)
                    {
                        continue;
                    }
                    if (gGameMode == GameMode.Gather)
                    {
                        p.numItems = (int)(p.raceProgress * GATHER_ITEMS_PER_LAP);
                        if (p.numItems >= GATHER_GOAL)
                        {
                            FinishPlayer(i);
                        }
                    }
                    else if (p.raceProgress >= NUM_LAPS)
                    {
                        FinishPlayer(i);
                    }
                }
                return;
            }

            if (gTrackCompleted)
            {
                return;
            }
            if (mode == NetworkMode.TAG)
            {
                UpdateTag(dt);
            }
            else
            {
                UpdateTorches();
            }

            gBattleTimer -= dt;
            if (gBattleTimer <= 0f || gTeamTorches[0] >= TORCHES_TO_WIN || gTeamTorches[1] >= TORCHES_TO_WIN)
            {
                gBattleTimer = Math.Max(0f, gBattleTimer);
                UpdatePlaces();
                for (int i = 0; i < GlobalMembersPlayer.gNumPlayersWhenGameStarted; i++)
                {
                    GlobalMembersPlayer.gPlayerInfo[i].raceComplete = true;
                    GlobalMembersPlayer.gPlayerInfo[i].finishTime = gAccumulatedRaceTime;
                }
                gNumFinished = GlobalMembersPlayer.gNumPlayersWhenGameStarted;
                gTrackCompleted = true;
            }
        }

        /// <summary>
        /// Tag: the tagged player's time grows; it passes the tag on by catching up with another kart.
        /// </summary>
        static void UpdateTag(float dt)
        {
            int it = GlobalMembersPlayer.gWhoIsTagged;
            PlayerInfoType tagged = GlobalMembersPlayer.gPlayerInfo[it];
            tagged.tagTime += dt;
            gTagImmunityTimer -= dt;
            if (gTagImmunityTimer > 0f || GlobalMembersPlayer.IsRemotePlayer(it))
            {
                return;
            }
            for (int j = 0; j < GlobalMembersPlayer.gNumPlayersWhenGameStarted; j++)
            {
                PlayerInfoType other = GlobalMembersPlayer.gPlayerInfo[j];
                if (j == it || other.playerLeftGame)
                {
                    continue;
                }
                float gap = other.raceProgress - tagged.raceProgress;
                gap -= (float)Math.Floor(gap);
                if (gap < TAG_RANGE)
                {
                    SetTagged(j);
                    GlobalMembersPlayer.SendWhoIsTagged(it, j);
                    return;
                }
            }
        }

        public static void SetTagged(int playerNum)
        {
            GlobalMembersPlayer.gWhoIsTagged = (short)playerNum;
            gTagImmunityTimer = TAG_IMMUNITY;
        }

        /// <summary>
        /// Capture the flag: half way round a lap a player takes the other team's torch, brings it
        /// home across the start line, and drops it if it stops.
        /// </summary>
        static void UpdateTorches()
        {
            for (int i = 0; i < GlobalMembersPlayer.gNumPlayersWhenGameStarted; i++)
            {
                PlayerInfoType p = GlobalMembersPlayer.gPlayerInfo[i];
                if (p.playerLeftGame || GlobalMembersPlayer.IsRemotePlayer(i))
                {
                    continue;
                }
                float lastFrac = p.lastProgress - (float)Math.Floor(p.lastProgress);
                float frac = p.raceProgress - (float)Math.Floor(p.raceProgress);
                if (!p.hasTorch && p.raceProgress > p.lastProgress && lastFrac < 0.5f && frac >= 0.5f)
                {
                    p.hasTorch = true;
                    GlobalMembersPlayer.SendTorchMessage(i, quarato.XNA.Networking.MultiplayerMessage.MessageType.GotTorch);
                }
                else if (p.hasTorch && Math.Floor(p.raceProgress) > Math.Floor(p.lastProgress))
                {
                    p.hasTorch = false;
                    gTeamTorches[i % 2]++;
                    GlobalMembersPlayer.SendTorchMessage(i, quarato.XNA.Networking.MultiplayerMessage.MessageType.DropTorchAtBase);
                }
                else if (p.hasTorch && p.speed <= 0f)
                {
                    p.hasTorch = false;
                    GlobalMembersPlayer.SendTorchMessage(i, quarato.XNA.Networking.MultiplayerMessage.MessageType.DropTorch);
                }
            }
        }

        /// <summary>
        /// A player crossed the finish: its place is fixed; once all local players are in, the track
        /// is completed and the result goes to the leaderboard and achievements.
        /// </summary>
        static void FinishPlayer(int playerNum)
        {
            PlayerInfoType p = GlobalMembersPlayer.gPlayerInfo[playerNum];
            p.raceComplete = true;
            p.finishTime = gAccumulatedRaceTime;
            p.place = ++gNumFinished;

            if (!GlobalMembersPlayer.IsLocalPlayer(playerNum))
            {
                return;
            }
            LIVESupport.RecordRaceResult(gTrackNum, p.place - 1, p.finishTime, p.gamertag, (CharacterNum)p.sex);
            C12Game.Game.AwardAchievements();

            bool allLocalDone = GlobalMembersPlayer.gPlayerInfo[GlobalMembersPlayer.LOCAL_PLAYER].raceComplete;
            if (gMultiplayerMode == MultiplayerMode.Split && GlobalMembersPlayer.LOCAL_PLAYER2 >= 0)
            {
                allLocalDone = allLocalDone && GlobalMembersPlayer.gPlayerInfo[GlobalMembersPlayer.LOCAL_PLAYER2].raceComplete;
            }
            if (allLocalDone)
            {
                gTrackCompleted = true;
            }
        }

        /// <summary>
        /// After the track is completed: counts the cool-down (seconds since the finish) up to game over.
        /// </summary>
        public static void DoTrackCooldown()
        {
            gTrackCompletedCoolDownTimer += GlobalMembersMisc.gFramesPerSecondFrac;
            if (gTrackCompletedCoolDownTimer >= COOLDOWN_TIME)
            {
                gGameOver = true;
            }
        }

        /// <summary>
        /// Leaves the race: drops the level and stops the race state.
        /// </summary>
        public static void PlayGame_Cleanup()
        {
            GlobalMembersMisc.gRaceStarted = false;
            GlobalMembersMisc.gRaceInProgress = false;
            WorldObjectManager.LevelModel = null;
            LevelInfo.CurrentLevel = null;
        }
    }
}
