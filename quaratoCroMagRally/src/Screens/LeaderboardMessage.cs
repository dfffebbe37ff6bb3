/*
 * Carries a set of leaderboards, each a list of entries, in a multiplayer packet and rebuilds the
 * same set on the receiving side. Both methods handle the base message header first. Write sends a
 * leaderboard count, then for each board an entry count followed by each entry's fields, and Read
 * takes them back in the same order, so the two must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using quarato.XNA.Networking;
using Microsoft.Xna.Framework.Net;
using static quarato.Zenrerix.LIVESupport;

namespace quarato.CroMagRally.Screens
{
    class LeaderboardMessage:MultiplayerMessage
    {
        /// <summary>
        /// One list of entries per leaderboard; set by the sender before Write, and replaced with a
        /// new array by Read.
        /// </summary>
        public List<LeaderboardEntry2>[] leaderboards;
        public LeaderboardMessage()
        {
            MsgType = MultiplayerMessage.MessageType.Leaderboards;
        }
        public override void Write(PacketWriter writer)
        {
            base.Write(writer);
            // The count goes out as a 16-bit value to match the ReadInt16 in Read.
            writer.Write((short)leaderboards.Length);
            for (int i = 0; i < leaderboards.Length; i++)
            {
                writer.Write(leaderboards[i].Count);
                foreach (LeaderboardEntry2 entry in leaderboards[i])
                {
                    // The Guid travels as its string form and is parsed back with new
                    // Guid(string).
                    writer.Write(entry.Id.ToString());
                    // The date is sent as a 64-bit UTC file time, so FromFileTimeUtc restores it
                    // with UTC kind.
                    writer.Write(entry.Date.ToFileTimeUtc());
                    writer.Write(entry.Name);
                    writer.Write(entry.position);
                    // The time is sent as total milliseconds in a double, so 1:23.450 becomes
                    // 83450.0 and FromMilliseconds rebuilds it.
                    writer.Write(entry.Time.TotalMilliseconds);
                }
            }
        }
        public override void Read(PacketReader reader)
        {
            base.Read(reader);
            short leaderboardCount = reader.ReadInt16();
            // Any earlier array is replaced; a count of zero leaves an empty array.
            leaderboards = new List<LeaderboardEntry2>[leaderboardCount];
            for(int i=0; i<leaderboardCount; i++){
                leaderboards[i]=new List<LeaderboardEntry2>();
                int entryCount = reader.ReadInt32();
                for (int k = 0; k < entryCount; k++)
                {
                    LeaderboardEntry2 entry = new LeaderboardEntry2();
                    entry.Id = new Guid(reader.ReadString());
                    entry.Date = DateTime.FromFileTimeUtc(reader.ReadInt64());
                    entry.Name = reader.ReadString();
                    entry.position = reader.ReadInt32();
                    entry.Time = TimeSpan.FromMilliseconds(reader.ReadDouble());
                    leaderboards[i].Add(entry);
                }
            }
        }
    }
}
