using System;

namespace quarato.Zenrerix
{
    /// <summary>
    /// One player's state (race slots in GlobalMembersPlayer.gPlayerInfo, lobby choices in gLobbyInfo).
    /// </summary>
    public partial class PlayerInfoType
    {
        public string gamertag = "";
        public bool isComputer;
        public bool playerLeftGame;
        public bool raceComplete;

        public short vehicleType;
        public short sex;

        // controls: CONTROL_BIT_* of this frame and the newly pressed ones
        public uint controlBits;
        public uint controlBits_New;
        public float throttleLevel;

        public PowerupType powType;
        public short powQuantity;
        public float attackTimer;
    }
}
