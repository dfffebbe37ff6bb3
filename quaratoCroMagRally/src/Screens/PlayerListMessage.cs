/*
 * Sends the lobby's player roster with each player's chosen car and driver, and on receipt copies
 * these into the shared GlobalMembersPlayer arrays. Write takes its data from the static
 * gPlayerIDList and LobbyScreen's playerCars and playerDrivers dictionaries. Read overwrites the
 * leading entries of gPlayerIDList and gLobbyInfo. After an int count, each player is sent as an
 * id string, a car short and a driver short, in that order on both sides.
 */
using System;
using quarato.XNA.Networking;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input.Touch;
using quarato.Zenrerix;

namespace quarato.CroMagRally.Screens
{
    public class PlayerListMessage:MultiplayerMessage
    {
        /// <summary>
        /// Number of players in the message; -1 from the parameterless constructor until Read sets
        /// it.
        /// </summary>
        public int NumPlayers { get; set; }
        public PlayerListMessage(int numPlayers)
        {
            NumPlayers = numPlayers;
            MsgType = MultiplayerMessage.MessageType.PlayerList;
            
        }
        public PlayerListMessage()
            : base()
        {
            NumPlayers = -1;
            MsgType = MultiplayerMessage.MessageType.PlayerList;
        }
        public override void Write(PacketWriter writer)
        {
            base.Write(writer);
            writer.Write(NumPlayers);
            // Only the first NumPlayers ids in gPlayerIDList are sent.
            for (int i = 0; i < NumPlayers; i++)
            {
                if ((GlobalMembersPlayer.gPlayerIDList[i] != null))
                {
                    writer.Write(GlobalMembersPlayer.gPlayerIDList[i]);
                }
                // A player with no car entry in the dictionary is sent as car 0.
                if ((LobbyScreen.playerCars.ContainsKey(GlobalMembersPlayer.gPlayerIDList[i])))
                {
                    writer.Write((short)LobbyScreen.playerCars[GlobalMembersPlayer.gPlayerIDList[i]]);
                }
                else
                {
                    writer.Write((short)0);
                }
                // Likewise, a player with no driver entry is sent as driver 0.
                if ((LobbyScreen.playerDrivers.ContainsKey(GlobalMembersPlayer.gPlayerIDList[i])))
                {
                    writer.Write((short)LobbyScreen.playerDrivers[GlobalMembersPlayer.gPlayerIDList[i]]);
                }
                else
                {
                    writer.Write((short)0);
                }
            }
        }
        public override void Read(PacketReader reader)
        {
            base.Read(reader);
            // The count is written as an Int32 and narrowed to a short here.
            NumPlayers =(short) reader.ReadInt32();
            // The count is capped at the smaller of the two arrays, so if 8 players are sent and
            // the arrays hold 6 and 4, only 4 players are read.
            int capacity = Math.Min(GlobalMembersPlayer.gPlayerIDList.Length, GlobalMembersPlayer.gLobbyInfo.Length);
            if (NumPlayers > capacity)
            {
                NumPlayers = capacity;
            }
            for (int i = 0; i < NumPlayers; i++)
            {
                GlobalMembersPlayer.gPlayerIDList[i] = reader.ReadString();
                // A fresh PlayerInfoType replaces any info already stored for this slot.
                GlobalMembersPlayer.gLobbyInfo[i] = new PlayerInfoType();
                // The car value from Write lands in vehicleType and the driver value in sex.
                GlobalMembersPlayer.gLobbyInfo[i].vehicleType = reader.ReadInt16();
                GlobalMembersPlayer.gLobbyInfo[i].sex = reader.ReadInt16();
            }
        }
    }
}
