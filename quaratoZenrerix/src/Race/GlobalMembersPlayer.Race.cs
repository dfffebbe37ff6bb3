// Racing-engine stand-in: who plays where, and the race's network messages (controls, torches, tag).
using System;
using Microsoft.Xna.Framework.Net;
using quarato.XNA.Networking;

namespace quarato.Zenrerix
{
    public static partial class GlobalMembersPlayer
    {
        // tag: the player who is "it"
        public static short gWhoIsTagged;

        static PacketWriter gRacePacketWriter = new PacketWriter();

        public static bool IsLocalPlayer(int playerNum)
        {
            return playerNum == LOCAL_PLAYER ||
                   (GlobalMembersMain.gMultiplayerMode == MultiplayerMode.Split && playerNum == LOCAL_PLAYER2);
        }

        /// <summary>
        /// A human on another machine: moved by its messages, not here.
        /// </summary>
        public static bool IsRemotePlayer(int playerNum)
        {
            return GlobalMembersMain.gNetGameStarted && gNetworkSession != null &&
                   !IsLocalPlayer(playerNum) && !gPlayerInfo[playerNum].isComputer;
        }

        static LocalNetworkGamer LocalGamerOf(int playerNum)
        {
            if (!GlobalMembersMain.gNetGameStarted || gNetworkSession == null)
            {
                return null;
            }
            foreach (LocalNetworkGamer gamer in gNetworkSession.LocalGamers)
            {
                if (gamer.Gamertag == gPlayerIDList[playerNum])
                {
                    return gamer;
                }
            }
            return null;
        }

        /// <summary>
        /// Online: each local player's controls and place on the track go out once a frame.
        /// Payload: uint controlBits, float throttleLevel, float raceProgress, float speed.
        /// </summary>
        public static void SendControlUpdates()
        {
            if (GlobalMembersMain.gMultiplayerMode == MultiplayerMode.Split)
            {
                return;
            }
            for (int i = 0; i < gNumPlayersWhenGameStarted; i++)
            {
                LocalNetworkGamer gamer = IsLocalPlayer(i) ? LocalGamerOf(i) : null;
                if (gamer == null)
                {
                    continue;
                }
                PlayerInfoType p = gPlayerInfo[i];
                new MultiplayerMessage { MsgType = MultiplayerMessage.MessageType.ControlUpdate }.Write(gRacePacketWriter);
                gRacePacketWriter.Write(p.controlBits);
                gRacePacketWriter.Write(p.throttleLevel);
                gRacePacketWriter.Write(p.raceProgress);
                gRacePacketWriter.Write(p.speed);
                gamer.SendData(gRacePacketWriter, SendDataOptions.None);
            }
        }

        /// <summary>
        /// A ControlUpdate from another machine's player. True when that player had already had one
        /// this frame, so the rest are left for the next frame.
        /// </summary>
        public static bool ReceiveNetPlayerData(string gamertag, PacketReader reader)
        {
            uint controlBits = reader.ReadUInt32();
            float throttleLevel = reader.ReadSingle();
            float raceProgress = reader.ReadSingle();
            float speed = reader.ReadSingle();

            short playerNum = PlayerIdFromGamertag(gamertag);
            if (playerNum < 0 || IsLocalPlayer(playerNum))
            {
                return false;
            }
            PlayerInfoType p = gPlayerInfo[playerNum];
            bool hadData = p.gotNetData;
            p.controlBits = controlBits;
            p.throttleLevel = throttleLevel;
            p.raceProgress = raceProgress;
            p.speed = speed;
            p.gotNetData = true;
            return hadData;
        }

        /// <summary>
        /// Capture the flag: a local player's torch event. Payload: float raceProgress, short team
        /// torches (the player's team's delivered torches).
        /// </summary>
        public static void SendTorchMessage(int playerNum, MultiplayerMessage.MessageType msgType)
        {
            LocalNetworkGamer gamer = LocalGamerOf(playerNum);
            if (gamer == null)
            {
                return;
            }
            new MultiplayerMessage { MsgType = msgType }.Write(gRacePacketWriter);
            gRacePacketWriter.Write(gPlayerInfo[playerNum].raceProgress);
            gRacePacketWriter.Write((short)GlobalMembersMain.gTeamTorches[playerNum % 2]);
            gamer.SendData(gRacePacketWriter, SendDataOptions.Reliable);
        }

        /// <summary>
        /// Reads a torch message; the remote player it concerns, or -1 (unknown or our own).
        /// </summary>
        static short ReceiveTorchMessage(string gamertag, PacketReader reader)
        {
            float raceProgress = reader.ReadSingle();
            short teamTorches = reader.ReadInt16();

            short playerNum = PlayerIdFromGamertag(gamertag);
            if (playerNum < 0 || IsLocalPlayer(playerNum))
            {
                return -1;
            }
            gPlayerInfo[playerNum].raceProgress = raceProgress;
            GlobalMembersMain.gTeamTorches[playerNum % 2] = teamTorches;
            return playerNum;
        }

        public static void ReceiveGotTorchMessage(string gamertag, PacketReader reader)
        {
            short playerNum = ReceiveTorchMessage(gamertag, reader);
            if (playerNum >= 0)
            {
                gPlayerInfo[playerNum].hasTorch = true;
            }
        }

        public static void ReceiveDropTorchMessage(string gamertag, PacketReader reader)
        {
            short playerNum = ReceiveTorchMessage(gamertag, reader);
            if (playerNum >= 0)
            {
                gPlayerInfo[playerNum].hasTorch = false;
            }
        }

        public static void ReceiveDropTorchAtBaseMessage(string gamertag, PacketReader reader)
        {
            short playerNum = ReceiveTorchMessage(gamertag, reader);
            if (playerNum >= 0)
            {
                gPlayerInfo[playerNum].hasTorch = false;
            }
        }

        /// <summary>
        /// Tag: the tagged local player caught another one. Payload: short newly tagged player.
        /// </summary>
        public static void SendWhoIsTagged(int fromPlayer, int taggedPlayer)
        {
            LocalNetworkGamer gamer = LocalGamerOf(fromPlayer);
            if (gamer == null)
            {
                return;
            }
            new MultiplayerMessage { MsgType = MultiplayerMessage.MessageType.WhoIsTagged }.Write(gRacePacketWriter);
            gRacePacketWriter.Write((short)taggedPlayer);
            gamer.SendData(gRacePacketWriter, SendDataOptions.Reliable);
        }

        public static void ReceiveWhoIsTaggedMessage(string gamertag, PacketReader reader)
        {
            short taggedPlayer = reader.ReadInt16();

            short playerNum = PlayerIdFromGamertag(gamertag);
            if (playerNum < 0 || IsLocalPlayer(playerNum) || taggedPlayer < 0 || taggedPlayer >= gMaxPlayers)
            {
                return;
            }
            GlobalMembersMain.SetTagged(taggedPlayer);
        }
    }
}
