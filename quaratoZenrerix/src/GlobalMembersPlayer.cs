/*
 * Holds per-player tables sized gMaxPlayers (6) and the network-session globals. gPlayerInfo and
 * gLobbyInfo are each filled with their own PlayerInfoType objects when the class initialises, so
 * their entries are never null. PlayerIdFromGamertag maps a gamertag back to its slot in
 * gPlayerIDList.
 */
using System;
using Microsoft.Xna.Framework.Net;

namespace quarato.Zenrerix
{
    public static partial class GlobalMembersPlayer
    {
        public const int gMaxPlayers = 6;

        public static PlayerInfoType[] gPlayerInfo = NewPlayerTable();
        public static PlayerInfoType[] gLobbyInfo = NewPlayerTable();

        // gamertags by player id, in the host's order
        public static string[] gPlayerIDList = new string[gMaxPlayers];

        public static int LOCAL_PLAYER = 0;
        public static int LOCAL_PLAYER2 = 1;
        public static int gLocalPlayerNum = 0;
        public static bool gLocalPlayerIsHost;

        public static NetworkSession gNetworkSession;
        public static bool gHostSaidGo;
        public static byte gNumPlayersWhenGameStarted = gMaxPlayers;

        public static double[] VibrationTimer = new double[gMaxPlayers];
        public static int gAssaultVictims;
        public static TimeSpan gLastUpdate;

        static PlayerInfoType[] NewPlayerTable()
        {
            PlayerInfoType[] table = new PlayerInfoType[gMaxPlayers];
            for (int i = 0; i < gMaxPlayers; i++)
            {
                table[i] = new PlayerInfoType();
            }
            return table;
        }

        /// <summary>
        /// The player id of a gamertag (its index in gPlayerIDList), or -1.
        /// </summary>
        public static short PlayerIdFromGamertag(string gamertag)
        {
            // The search is linear and the first match wins. Unset slots hold null, so a null
            // gamertag matches the first empty slot.
            for (short i = 0; i < gMaxPlayers; i++)
            {
                if (gPlayerIDList[i] == gamertag)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
