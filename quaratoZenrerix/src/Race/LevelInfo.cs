// Racing-engine stand-in: one level description per track (the level's models are placeholders).
using System;

namespace quarato.Zenrerix
{
    /// <summary>
    /// Each track is a separate LevelInfo instance with no data of its own, so code can tell levels
    /// apart only by reference. CurrentLevel has no initializer and stays null until one of these
    /// is assigned to it.
    /// </summary>
    public class LevelInfo
    {
        /// <summary>
        /// Every field holds a fresh, empty instance; two fields never share an object, so
        /// comparing CurrentLevel against them finds at most one match.
        /// </summary>
        public static LevelInfo Desert = new LevelInfo();
        public static LevelInfo Jungle = new LevelInfo();
        public static LevelInfo Ice = new LevelInfo();
        public static LevelInfo Crete = new LevelInfo();
        public static LevelInfo China = new LevelInfo();
        public static LevelInfo Egypt = new LevelInfo();
        public static LevelInfo Europe = new LevelInfo();
        public static LevelInfo Scandinavia = new LevelInfo();
        public static LevelInfo Atlantis = new LevelInfo();
        public static LevelInfo Aztec = new LevelInfo();
        public static LevelInfo Celtic = new LevelInfo();
        public static LevelInfo Coliseum = new LevelInfo();
        public static LevelInfo Ramps = new LevelInfo();
        public static LevelInfo Spiral = new LevelInfo();
        public static LevelInfo Stonehenge = new LevelInfo();
        public static LevelInfo Tarpits = new LevelInfo();

        // the level of the race being played
        public static LevelInfo CurrentLevel;
    }
}
