// For the race: when a local player finishes, call
//     LIVESupport.RecordRaceResult(TrackNum track, int place, TimeSpan time, string name, CharacterNum driver)
// (place 0 = first). It records the leaderboard time (race tracks), the TrackProgress bit for a
// top-three place and the achievement progress, and saves; then call C12Game.Game.AwardAchievements().
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace quarato.Zenrerix
{
    /// <summary>
    /// Achievements (progress -1 = earned), track progress and the per-track best-time leaderboards,
    /// all kept in one file (gDataFilePath) in the user's data folder.
    /// </summary>
    public static class LIVESupport
    {
        /// <summary>
        /// One stored time on a track board. Id keeps an entry unique when boards are merged, and
        /// ReconcileLeaderboards overwrites position whenever a board is re-ranked.
        /// </summary>
        public class LeaderboardEntry2
        {
            public Guid Id;
            public DateTime Date;
            public string Name;
            public int position;        // rank on the board, from 1
            public TimeSpan Time;
        }

        public const string CroMagManAchievement = "CroMagMan";
        public const string OldWorldManAchievement = "OldWorldMan";
        public const string NewWorldManAchievement = "NewWorldMan";
        public const string GotTheCakeAchievement = "GotTheCake";
        public const string HungryManAchievement = "HungryMan";
        public const string ClearCoatAchievement = "ClearCoat";
        public const string NiceViewAchievement = "NiceView";
        public const string PiltdownManAchievement = "PiltdownMan";
        public const string KeepItCleanAchievement = "KeepItClean";
        public const string BrogTheDistanceAchievement = "BrogTheDistance";
        public const string GragTheDistanceAchievement = "GragTheDistance";
        public const string CollectorAchievement = "Collector";
        public const string GoingForSpeedAchievement = "GoingForSpeed";
        public const string OmegaManAchievement = "OmegaMan";

        public static int CroMagManProgress;        // top three on all race tracks (track bits)
        public static int OldWorldManProgress;      // top three on the three stone age tracks (track bits)
        public static int NewWorldManProgress;      // top three on the three iron age tracks (track bits)
        public static int GotTheCakeProgress;       // a win on hard
        public static int HungryManProgress;        // 10 wins
        public static int ClearCoatProgress;        // 25 races finished
        public static int NiceViewProgress;         // every race track finished (track bits)
        public static int PiltdownManProgress;      // 50 opponents attacked
        public static int KeepItCleanProgress;      // a win without powerups
        public static int BrogTheDistanceProgress;  // 10 races finished as Brog
        public static int GragTheDistanceProgress;  // 10 races finished as Grag
        public static int CollectorProgress;        // a gather game won
        public static int GoingForSpeedProgress;    // 5 wins on medium or hard
        public static int OmegaProgress;            // all the others

        // bit per race track: placed in the top three there
        public static int TrackProgress;

        /// <summary>
        /// The same path is used for reading and writing. WriteFile creates its folder on demand.
        /// </summary>
        public static string gDataFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CroMagRally", "CroMagRally.dat");

        const int NUM_RACE_TRACKS = 9;
        const int LEADERBOARD_SIZE = 10;
        /// <summary>
        /// This has nine low bits set (511), one per race track 0 to 8. AddBits compares against it
        /// to tell when every race track has been covered.
        /// </summary>
        const int ALL_RACE_TRACKS = (1 << NUM_RACE_TRACKS) - 1;

        /// <summary>
        /// Guards each read-modify-write of the file. C# locks are re-entrant, so ReadFile taking
        /// this lock again inside SaveLeaderboard or RecordRaceResult does not block.
        /// </summary>
        static object gFileLock = new object();

        /// <summary>
        /// Awards an achievement to the signed-in gamers.
        /// </summary>
        public static void AwardAchievement(string achievementKey)
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                gamer.AwardAchievement(achievementKey);
            }
        }

        /// <summary>
        /// With no file, ReadFile returns null and the in-memory progress is left unchanged. The
        /// boards it reads are thrown away.
        /// </summary>
        public static void LoadAchievementProgress()
        {
            List<LeaderboardEntry2>[] boards;
            int[] progress = ReadFile(out boards);
            if (progress != null)
            {
                // SetProgress reads indices 0 to 14, so the stored progress array must hold at
                // least 15 values.
                SetProgress(progress);
            }
        }

        /// <summary>
        /// Fills entries with a track's leaderboard, best time first.
        /// </summary>
        public static void LoadLeaderboard(int track, List<LeaderboardEntry2> entries)
        {
            List<LeaderboardEntry2>[] boards;
            // ReadFile always returns nine lists, empty when there is no file, so boards is never
            // null here.
            ReadFile(out boards);
            entries.Clear();
            // A track outside 0 to 8 leaves entries empty.
            if (track >= 0 && track < boards.Length)
            {
                entries.AddRange(boards[track]);
            }
        }

        /// <summary>
        /// The other boards are carried over from the file. The progress written, however, comes
        /// from the in-memory fields and not from the file, so a save also stores the current
        /// progress. A track outside 0 to 8 throws on the index.
        /// </summary>
        public static void SaveLeaderboard(int track, List<LeaderboardEntry2> entries)
        {
            lock (gFileLock)
            {
                List<LeaderboardEntry2>[] boards;
                ReadFile(out boards);
                boards[track] = new List<LeaderboardEntry2>(entries);
                WriteFile(boards);
            }
        }

        /// <summary>
        /// Merges two boards of a track: each entry once (by Id), the best count times, ranked.
        /// </summary>
        public static List<LeaderboardEntry2> ReconcileLeaderboards(List<LeaderboardEntry2> mine, List<LeaderboardEntry2> theirs, int count)
        {
            List<LeaderboardEntry2> merged = new List<LeaderboardEntry2>();
            List<Guid> seen = new List<Guid>();
            // The boards are walked mine first, so when an Id appears in both, the entry from mine
            // is the one kept.
            foreach (List<LeaderboardEntry2> board in new List<LeaderboardEntry2>[] { mine, theirs })
            {
                foreach (LeaderboardEntry2 entry in board)
                {
                    if (!seen.Contains(entry.Id))
                    {
                        seen.Add(entry.Id);
                        merged.Add(entry);
                    }
                }
            }
            // List.Sort is not stable, so entries with equal times may end up in either order.
            merged.Sort(delegate(LeaderboardEntry2 a, LeaderboardEntry2 b) { return a.Time.CompareTo(b.Time); });
            if (merged.Count > count)
            {
                // For example, ten saved entries plus one new faster time make eleven. After
                // sorting, the slowest is dropped, leaving ten.
                merged.RemoveRange(count, merged.Count - count);
            }
            for (int i = 0; i < merged.Count; i++)
            {
                // Ranks are rewritten on the entry objects themselves, which are the same objects
                // held by the input lists.
                merged[i].position = i + 1;
            }
            return merged;
        }

        /// <summary>
        /// Records a local player's finish (place 0 = first): leaderboard time on a race track,
        /// TrackProgress for a top-three place, achievement progress; then saves.
        /// </summary>
        public static void RecordRaceResult(TrackNum track, int place, TimeSpan time, string name, CharacterNum driver)
        {
            // This stays 0 for non-race tracks and in gather mode, so no track bit is recorded
            // then.
            int trackBit = 0;
            bool won = (place == 0);
            lock (gFileLock)
            {
                List<LeaderboardEntry2>[] boards;
                ReadFile(out boards);

                // Only TrackNum values below nine have leaderboards, and gather mode races never
                // post a time.
                if ((int)track < NUM_RACE_TRACKS && GlobalMembersMain.gGameMode != GameMode.Gather)
                {
                    // For example, track 7 gives 0x80.
                    trackBit = 1 << (int)track;

                    LeaderboardEntry2 entry = new LeaderboardEntry2();
                    entry.Id = Guid.NewGuid();
                    entry.Date = DateTime.Now;
                    entry.Name = name;
                    entry.Time = time;
                    // The new time is merged as a one-entry board. If it is slower than all ten
                    // stored times, it is dropped again by the trim.
                    boards[(int)track] = ReconcileLeaderboards(boards[(int)track], new List<LeaderboardEntry2> { entry }, LEADERBOARD_SIZE);

                    if (place < 3)
                    {
                        TrackProgress |= trackBit;
                    }
                    // Any finish on a race track counts here, whatever the place.
                    AddBits(ref NiceViewProgress, trackBit, ALL_RACE_TRACKS);
                    if (place < 3)
                    {
                        AddBits(ref CroMagManProgress, trackBit, ALL_RACE_TRACKS);
                        // The masks keep only tracks 0–2 (0x007) and 6–8 (0x1c0). Track 1 gives
                        // 0x002 to the first and 0 to the second; tracks 3–5 feed only CroMagMan
                        // and NiceView.
                        AddBits(ref OldWorldManProgress, trackBit & 0x007, 0x007);
                        AddBits(ref NewWorldManProgress, trackBit & 0x1c0, 0x1c0);
                    }
                }

                // These three are earned outright by setting -1, with no counting.
                if (won && GlobalMembersMain.gGameMode == GameMode.Gather)
                {
                    CollectorProgress = -1;
                }
                // This uses the lowest difficulty during the race, so a race partly played on an
                // easier setting does not qualify.
                if (won && GlobalMembersMain.gLowestDifficultyInRace == Difficulty.Hard)
                {
                    GotTheCakeProgress = -1;
                }
                if (won && GlobalMembersMain.gNumPowerupsUsed == 0)
                {
                    KeepItCleanProgress = -1;
                }
                if (won)
                {
                    AddCount(ref HungryManProgress, 1, 10);
                }
                // A win at any difficulty other than Easy counts.
                if (won && GlobalMembersMain.gLowestDifficultyInRace != Difficulty.Easy)
                {
                    AddCount(ref GoingForSpeedProgress, 1, 5);
                }
                // Every recorded finish counts, including ones on non-race tracks and in gather
                // mode.
                AddCount(ref ClearCoatProgress, 1, 25);
                // The whole gAssaultVictims count is added in one step. For example, 48 plus 3
                // gives 51, which reaches 50 and becomes -1.
                AddCount(ref PiltdownManProgress, GlobalMembersPlayer.gAssaultVictims, 50);
                // Every driver other than Brog counts toward Grag.
                if (driver == CharacterNum.CHARACTER_BROG)
                {
                    AddCount(ref BrogTheDistanceProgress, 1, 10);
                }
                else
                {
                    AddCount(ref GragTheDistanceProgress, 1, 10);
                }

                // Once earned, Omega is not recomputed.
                if (OmegaProgress != -1)
                {
                    int[] progress = GetProgress();
                    int earned = 0;
                    // Indices 0 to 12 of GetProgress are the thirteen other achievements; Omega at
                    // 13 and TrackProgress at 14 are left out.
                    for (int i = 0; i < 13; i++)
                    {
                        if (progress[i] == -1)
                        {
                            earned++;
                        }
                    }
                    // Until all are earned, Omega holds the number earned so far. With twelve
                    // earned it stores 12, and with all thirteen it stores -1.
                    OmegaProgress = (earned == 13) ? -1 : earned;
                }

                // The file is written on every call, even when only the counters changed.
                WriteFile(boards);
            }
        }

        // progress counts up to target, then becomes -1 (earned)
        static void AddCount(ref int progress, int amount, int target)
        {
            // -1 is sticky: once earned, an achievement never counts again.
            if (progress == -1)
            {
                return;
            }
            progress += amount;
            // For example, ClearCoat at 24 plus 1 reaches 25 and becomes -1. An amount of 0
            // changes nothing unless the progress already meets the target.
            if (progress >= target)
            {
                progress = -1;
            }
        }

        // progress collects bits until it holds all of them, then becomes -1 (earned)
        static void AddBits(ref int progress, int bits, int all)
        {
            if (progress == -1)
            {
                return;
            }
            // For example, CroMagMan at 0x0FF ORed with 0x100 gives 0x1FF, which equals all, so it
            // becomes -1.
            progress |= bits;
            if ((progress & all) == all)
            {
                progress = -1;
            }
        }

        /// <summary>
        /// The order here is the file layout and must match SetProgress index for index. Reordering
        /// it changes what existing files load into.
        /// </summary>
        static int[] GetProgress()
        {
            return new int[]
            {
                CroMagManProgress, OldWorldManProgress, NewWorldManProgress, GotTheCakeProgress,
                HungryManProgress, ClearCoatProgress, NiceViewProgress, PiltdownManProgress,
                KeepItCleanProgress, BrogTheDistanceProgress, GragTheDistanceProgress, CollectorProgress,
                GoingForSpeedProgress, OmegaProgress, TrackProgress
            };
        }

        static void SetProgress(int[] p)
        {
            CroMagManProgress = p[0];
            OldWorldManProgress = p[1];
            NewWorldManProgress = p[2];
            GotTheCakeProgress = p[3];
            HungryManProgress = p[4];
            ClearCoatProgress = p[5];
            NiceViewProgress = p[6];
            PiltdownManProgress = p[7];
            KeepItCleanProgress = p[8];
            BrogTheDistanceProgress = p[9];
            GragTheDistanceProgress = p[10];
            CollectorProgress = p[11];
            GoingForSpeedProgress = p[12];
            OmegaProgress = p[13];
            TrackProgress = p[14];
        }

        /// <summary>
        /// Reads the file: returns the saved progress (null when there is no file) and the boards.
        /// </summary>
        static int[] ReadFile(out List<LeaderboardEntry2>[] boards)
        {
            // There are always nine fresh lists, so callers can index any race track even when
            // there is no file or it stores fewer boards.
            boards = new List<LeaderboardEntry2>[NUM_RACE_TRACKS];
            for (int i = 0; i < NUM_RACE_TRACKS; i++)
            {
                boards[i] = new List<LeaderboardEntry2>();
            }
            lock (gFileLock)
            {
                if (!File.Exists(gDataFilePath))
                {
                    return null;
                }
                using (BinaryReader reader = new BinaryReader(File.OpenRead(gDataFilePath)))
                {
                    // Layout: progress count, progress values, board count, then for each board
                    // its entry count and entries. This is the order WriteFile uses.
                    int[] progress = new int[reader.ReadInt32()];
                    for (int i = 0; i < progress.Length; i++)
                    {
                        progress[i] = reader.ReadInt32();
                    }
                    int boardCount = reader.ReadInt32();
                    // Only the first nine boards are read; any further stored boards are ignored.
                    for (int i = 0; i < boardCount && i < NUM_RACE_TRACKS; i++)
                    {
                        int entryCount = reader.ReadInt32();
                        for (int k = 0; k < entryCount; k++)
                        {
                            LeaderboardEntry2 entry = new LeaderboardEntry2();
                            // The Guid is stored as its string form and parsed back here.
                            entry.Id = new Guid(reader.ReadString());
                            // ToBinary and FromBinary keep the DateTime's Kind as well as its
                            // ticks.
                            entry.Date = DateTime.FromBinary(reader.ReadInt64());
                            entry.Name = reader.ReadString();
                            entry.position = reader.ReadInt32();
                            entry.Time = TimeSpan.FromTicks(reader.ReadInt64());
                            boards[i].Add(entry);
                        }
                    }
                    return progress;
                }
            }
        }

        /// <summary>
        /// This does not lock on its own, so callers must already hold gFileLock. It writes the
        /// current in-memory progress, not values read from the file.
        /// </summary>
        static void WriteFile(List<LeaderboardEntry2>[] boards)
        {
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(gDataFilePath)));
            // File.Create truncates an existing file, so the whole contents are rewritten each
            // time.
            using (BinaryWriter writer = new BinaryWriter(File.Create(gDataFilePath)))
            {
                int[] progress = GetProgress();
                writer.Write(progress.Length);
                foreach (int value in progress)
                {
                    writer.Write(value);
                }
                writer.Write(boards.Length);
                foreach (List<LeaderboardEntry2> board in boards)
                {
                    writer.Write(board.Count);
                    foreach (LeaderboardEntry2 entry in board)
                    {
                        writer.Write(entry.Id.ToString());
                        writer.Write(entry.Date.ToBinary());
                        // BinaryWriter throws on a null string, so a missing name is written as an
                        // empty string.
                        writer.Write(entry.Name ?? "");
                        writer.Write(entry.position);
                        writer.Write(entry.Time.Ticks);
                    }
                }
            }
        }
    }
}
