/*
 * Gives code typed, static access to localized text entries stored as embedded resources under the
 * base name quarato.Zenrerix.Strings. The first read of any text property goes through
 * ResourceManager, which builds one System.Resources.ResourceManager for the class and keeps it in
 * a static field. Every later read reuses that manager. Each text property asks the manager for
 * the entry whose key matches its own name, passing the class-wide Culture value. Culture is the
 * only setting all properties share, so assigning it changes the language of every later read
 * across the whole program; it must be set before the reads that should use it.
 */
namespace quarato.Zenrerix {
    /// <summary>
    /// The class holds no instance data and all its state lives in the two static fields below.
    /// These attributes tell the debugger to step over its members instead of stopping inside them.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    public class Strings {
        /// <summary>
        /// Null until the ResourceManager getter first runs. After that it holds the single manager
        /// the getter hands out, so every property reads through the same instance.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        /// <summary>
        /// Starts null, which GetString treats as using the current thread's UI culture. Once set
        /// through Culture, the chosen culture overrides that for every property in the class,
        /// whichever thread reads it.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        /// <summary>
        /// Internal, so code outside this assembly cannot create an instance. None is needed,
        /// because every member is static.
        /// </summary>
        internal Strings() {
        }

        /// <summary>
        /// EditorBrowsable Advanced keeps this out of editor completion lists in some setups, but
        /// code can still call it to read entries by a key built at run time. For example,
        /// ResourceManager.GetString("back", Strings.Culture) gives the same result as
        /// Strings.back.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Lazy creation means nothing is loaded until a text property or a direct caller
                // first touches this getter.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must match the embedded resource name exactly, as namespace
                    // plus file name without the .resources extension or a culture suffix. If it
                    // does not match, construction still succeeds, but the first GetString call
                    // throws MissingManifestResourceException. Satellite resources for other
                    // cultures are searched for relative to the assembly that holds Strings.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("quarato.Zenrerix.Strings", typeof(Strings).Assembly);
                    // Assigned only after the constructor returns, so the field is either null or
                    // a complete manager.
                    resourceMan = temp;
                }
                // Every call after the first skips the block above and returns the cached manager
                // unchanged. Setting Culture never replaces it.
                return resourceMan;
            }
        }
        /// <summary>
        /// Reads and writes the shared resourceCulture field with no checks. Assigning null
        /// restores lookup by the thread's current UI culture.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                // Returns null until something assigns a culture, which leaves the UI language
                // following the thread's culture.
                return resourceCulture;
            }
            set {
                // Takes effect on the next property read. Strings that callers have already
                // fetched keep the language they were read in, so any screen that holds text must
                // read it again after a change.
                resourceCulture = value;
            }
        }
        /// <summary>
        /// Every text property follows this pattern, with the key written as a string literal equal
        /// to the property name. Renaming the property alone leaves the key unchanged. Changing the
        /// literal without a matching resource entry makes the getter return null.
        /// </summary>
        public static string about_upper {
            get {
                // Worked lookup: with Culture set to fr-CA, GetString looks for about_upper in
                // fr-CA resources, then fr, then the neutral resources embedded in this assembly,
                // and returns the first match. If none of them has the key, the result is null
                // rather than an exception.
                return ResourceManager.GetString("about_upper", resourceCulture);
            }
        }
        public static string acceleration {
            get {
                return ResourceManager.GetString("acceleration", resourceCulture);
            }
        }
        public static string achievements {
            get {
                return ResourceManager.GetString("achievements", resourceCulture);
            }
        }
        public static string achievements_upper {
            get {
                return ResourceManager.GetString("achievements_upper", resourceCulture);
            }
        }
        public static string acquired {
            get {
                return ResourceManager.GetString("acquired", resourceCulture);
            }
        }
        /// <summary>
        /// Keys are compared case-sensitively by default, so the resource entry must be spelled
        /// are_you_sure in exactly this lower-case form.
        /// </summary>
        public static string are_you_sure {
            get {
                return ResourceManager.GetString("are_you_sure", resourceCulture);
            }
        }
        public static string atlantis {
            get {
                return ResourceManager.GetString("atlantis", resourceCulture);
            }
        }
        public static string average_score {
            get {
                return ResourceManager.GetString("average_score", resourceCulture);
            }
        }
        public static string aztec {
            get {
                return ResourceManager.GetString("aztec", resourceCulture);
            }
        }
        public static string back {
            get {
                return ResourceManager.GetString("back", resourceCulture);
            }
        }
        public static string background_music_text {
            get {
                return ResourceManager.GetString("background_music_text", resourceCulture);
            }
        }
        public static string background_music_title {
            get {
                return ResourceManager.GetString("background_music_title", resourceCulture);
            }
        }
        public static string best_time {
            get {
                return ResourceManager.GetString("best_time", resourceCulture);
            }
        }
        public static string bone_buggy {
            get {
                return ResourceManager.GetString("bone_buggy", resourceCulture);
            }
        }
        /// <summary>
        /// Each call repeats the lookup instead of keeping the string in this class, so the value
        /// always reflects the Culture in force at the moment of the call.
        /// </summary>
        public static string button_no {
            get {
                return ResourceManager.GetString("button_no", resourceCulture);
            }
        }
        public static string button_ok {
            get {
                return ResourceManager.GetString("button_ok", resourceCulture);
            }
        }
        public static string button_yes {
            get {
                return ResourceManager.GetString("button_yes", resourceCulture);
            }
        }
        public static string buy {
            get {
                return ResourceManager.GetString("buy", resourceCulture);
            }
        }
        public static string buy_cromag_now {
            get {
                return ResourceManager.GetString("buy_cromag_now", resourceCulture);
            }
        }
        public static string buy_now {
            get {
                return ResourceManager.GetString("buy_now", resourceCulture);
            }
        }
        public static string capture_flag {
            get {
                return ResourceManager.GetString("capture_flag", resourceCulture);
            }
        }
        public static string catapult {
            get {
                return ResourceManager.GetString("catapult", resourceCulture);
            }
        }
        /// <summary>
        /// Reading two properties in a row while another thread changes Culture can give strings
        /// from two different cultures, because each getter reads the shared field separately.
        /// </summary>
        public static string celtic {
            get {
                return ResourceManager.GetString("celtic", resourceCulture);
            }
        }
        public static string chariot {
            get {
                return ResourceManager.GetString("chariot", resourceCulture);
            }
        }
        public static string coliseum {
            get {
                return ResourceManager.GetString("coliseum", resourceCulture);
            }
        }
        public static string congrats {
            get {
                return ResourceManager.GetString("congrats", resourceCulture);
            }
        }
        public static string crash {
            get {
                return ResourceManager.GetString("crash", resourceCulture);
            }
        }
        public static string crete {
            get {
                return ResourceManager.GetString("crete", resourceCulture);
            }
        }
        public static string cromag_crashed {
            get {
                return ResourceManager.GetString("cromag_crashed", resourceCulture);
            }
        }
        /// <summary>
        /// Returns whatever text is stored under date. The culture used here affects only which
        /// resource entry is chosen, not how callers format numbers or dates.
        /// </summary>
        public static string date {
            get {
                return ResourceManager.GetString("date", resourceCulture);
            }
        }
        public static string desert {
            get {
                return ResourceManager.GetString("desert", resourceCulture);
            }
        }
        public static string difficulty {
            get {
                return ResourceManager.GetString("difficulty", resourceCulture);
            }
        }
        public static string driver_pov {
            get {
                return ResourceManager.GetString("driver_pov", resourceCulture);
            }
        }
        public static string earned_cromagman {
            get {
                return ResourceManager.GetString("earned_cromagman", resourceCulture);
            }
        }
        public static string easy {
            get {
                return ResourceManager.GetString("easy", resourceCulture);
            }
        }
        public static string exit {
            get {
                return ResourceManager.GetString("exit", resourceCulture);
            }
        }
        /// <summary>
        /// Nothing here maps a number to one of these entries, so callers pick the property
        /// themselves. Adding another entry of this kind needs both a resource key and a new
        /// property.
        /// </summary>
        public static string fifth {
            get {
                return ResourceManager.GetString("fifth", resourceCulture);
            }
        }
        public static string final_lap {
            get {
                return ResourceManager.GetString("final_lap", resourceCulture);
            }
        }
        public static string first {
            get {
                return ResourceManager.GetString("first", resourceCulture);
            }
        }
        public static string forward {
            get {
                return ResourceManager.GetString("forward", resourceCulture);
            }
        }
        public static string fourth {
            get {
                return ResourceManager.GetString("fourth", resourceCulture);
            }
        }
        /// <summary>
        /// Like every getter here, it never throws for a missing key once the neutral resources
        /// load; it returns null instead, so callers must be ready for that.
        /// </summary>
        public static string gamer {
            get {
                return ResourceManager.GetString("gamer", resourceCulture);
            }
        }
        public static string gather {
            get {
                return ResourceManager.GetString("gather", resourceCulture);
            }
        }
        public static string gather_lower {
            get {
                return ResourceManager.GetString("gather_lower", resourceCulture);
            }
        }
        public static string geode {
            get {
                return ResourceManager.GetString("geode", resourceCulture);
            }
        }
        public static string giza {
            get {
                return ResourceManager.GetString("giza", resourceCulture);
            }
        }
        public static string glaciers {
            get {
                return ResourceManager.GetString("glaciers", resourceCulture);
            }
        }
        public static string great_wall {
            get {
                return ResourceManager.GetString("great_wall", resourceCulture);
            }
        }
        public static string hard {
            get {
                return ResourceManager.GetString("hard", resourceCulture);
            }
        }
        public static string help_upper {
            get {
                return ResourceManager.GetString("help_upper", resourceCulture);
            }
        }
        /// <summary>
        /// The stored text is returned as-is, with no validation or parsing. Code that uses this
        /// value must handle a null result if the key is missing.
        /// </summary>
        public static string help_url {
            get {
                return ResourceManager.GetString("help_url", resourceCulture);
            }
        }
        public static string hi_score {
            get {
                return ResourceManager.GetString("hi_score", resourceCulture);
            }
        }
        public static string hot_rock {
            get {
                return ResourceManager.GetString("hot_rock", resourceCulture);
            }
        }
        public static string info {
            get {
                return ResourceManager.GetString("info", resourceCulture);
            }
        }
        public static string invert_steering {
            get {
                return ResourceManager.GetString("invert_steering", resourceCulture);
            }
        }
        public static string jungle {
            get {
                return ResourceManager.GetString("jungle", resourceCulture);
            }
        }
        /// <summary>
        /// The key includes the digit exactly as written, so the resource entry must be named lap2.
        /// No numbered lookup turns 2 into this key.
        /// </summary>
        public static string lap2 {
            get {
                return ResourceManager.GetString("lap2", resourceCulture);
            }
        }
        public static string leaderboard {
            get {
                return ResourceManager.GetString("leaderboard", resourceCulture);
            }
        }
        public static string leaderboard_no_rankings {
            get {
                return ResourceManager.GetString("leaderboard_no_rankings", resourceCulture);
            }
        }
        public static string leaderboards_upper {
            get {
                return ResourceManager.GetString("leaderboards_upper", resourceCulture);
            }
        }
        /// <summary>
        /// A missing entry yields null. In C#, concatenating null with other strings gives just the
        /// other parts, so a missing message can appear as blank text rather than an error.
        /// </summary>
        public static string live_error_communicating {
            get {
                return ResourceManager.GetString("live_error_communicating", resourceCulture);
            }
        }
        public static string live_update_required {
            get {
                return ResourceManager.GetString("live_update_required", resourceCulture);
            }
        }
        public static string live_waiting_for_achievements {
            get {
                return ResourceManager.GetString("live_waiting_for_achievements", resourceCulture);
            }
        }
        public static string live_waiting_for_leaderboard {
            get {
                return ResourceManager.GetString("live_waiting_for_leaderboard", resourceCulture);
            }
        }
        public static string live_waiting_for_login {
            get {
                return ResourceManager.GetString("live_waiting_for_login", resourceCulture);
            }
        }
        public static string loading {
            get {
                return ResourceManager.GetString("loading", resourceCulture);
            }
        }
        public static string locked {
            get {
                return ResourceManager.GetString("locked", resourceCulture);
            }
        }
        public static string logmobile {
            get {
                return ResourceManager.GetString("logmobile", resourceCulture);
            }
        }
        public static string losses {
            get {
                return ResourceManager.GetString("losses", resourceCulture);
            }
        }
        public static string mammoth_mobile {
            get {
                return ResourceManager.GetString("mammoth_mobile", resourceCulture);
            }
        }
        public static string maze {
            get {
                return ResourceManager.GetString("maze", resourceCulture);
            }
        }
        public static string medieval {
            get {
                return ResourceManager.GetString("medieval", resourceCulture);
            }
        }
        public static string medium {
            get {
                return ResourceManager.GetString("medium", resourceCulture);
            }
        }
        /// <summary>
        /// The returned text comes from whichever culture first has the key in the fallback chain,
        /// so one entry can be translated while its neighbours still show neutral text.
        /// </summary>
        public static string multiplayer {
            get {
                return ResourceManager.GetString("multiplayer", resourceCulture);
            }
        }
        public static string music {
            get {
                return ResourceManager.GetString("music", resourceCulture);
            }
        }
        public static string net_create_session {
            get {
                return ResourceManager.GetString("net_create_session", resourceCulture);
            }
        }
        public static string net_find_session {
            get {
                return ResourceManager.GetString("net_find_session", resourceCulture);
            }
        }
        public static string net_host {
            get {
                return ResourceManager.GetString("net_host", resourceCulture);
            }
        }
        public static string net_no_sessions_found {
            get {
                return ResourceManager.GetString("net_no_sessions_found", resourceCulture);
            }
        }
        public static string net_play_no_splitscreen {
            get {
                return ResourceManager.GetString("net_play_no_splitscreen", resourceCulture);
            }
        }
        public static string net_play_solo {
            get {
                return ResourceManager.GetString("net_play_solo", resourceCulture);
            }
        }
        public static string net_player_match {
            get {
                return ResourceManager.GetString("net_player_match", resourceCulture);
            }
        }
        /// <summary>
        /// Key and property name are identical letter for letter, so a change to either must be
        /// repeated in the other and in the resource file.
        /// </summary>
        public static string net_session_droppped {
            get {
                return ResourceManager.GetString("net_session_droppped", resourceCulture);
            }
        }
        public static string net_start_game {
            get {
                return ResourceManager.GetString("net_start_game", resourceCulture);
            }
        }
        public static string net_system_link {
            get {
                return ResourceManager.GetString("net_system_link", resourceCulture);
            }
        }
        public static string not_yet {
            get {
                return ResourceManager.GetString("not_yet", resourceCulture);
            }
        }
        public static string obelisk {
            get {
                return ResourceManager.GetString("obelisk", resourceCulture);
            }
        }
        /// <summary>
        /// Very short keys such as of are looked up the same way, with no special handling, and
        /// their text may differ in length between cultures.
        /// </summary>
        public static string of {
            get {
                return ResourceManager.GetString("of", resourceCulture);
            }
        }
        public static string off {
            get {
                return ResourceManager.GetString("off", resourceCulture);
            }
        }
        public static string on {
            get {
                return ResourceManager.GetString("on", resourceCulture);
            }
        }
        public static string options_upper {
            get {
                return ResourceManager.GetString("options_upper", resourceCulture);
            }
        }
        /// <summary>
        /// Every read goes through ResourceManager, so if no property has been read yet, the first
        /// call from any of them also creates the shared manager.
        /// </summary>
        public static string page_down {
            get {
                return ResourceManager.GetString("page_down", resourceCulture);
            }
        }
        public static string page_up {
            get {
                return ResourceManager.GetString("page_up", resourceCulture);
            }
        }
        public static string play_game {
            get {
                return ResourceManager.GetString("play_game", resourceCulture);
            }
        }
        public static string player_race {
            get {
                return ResourceManager.GetString("player_race", resourceCulture);
            }
        }
        public static string quit {
            get {
                return ResourceManager.GetString("quit", resourceCulture);
            }
        }
        public static string race {
            get {
                return ResourceManager.GetString("race", resourceCulture);
            }
        }
        public static string ramps {
            get {
                return ResourceManager.GetString("ramps", resourceCulture);
            }
        }
        public static string reset_to_default {
            get {
                return ResourceManager.GetString("reset_to_default", resourceCulture);
            }
        }
        public static string resume {
            get {
                return ResourceManager.GetString("resume", resourceCulture);
            }
        }
        public static string reverse {
            get {
                return ResourceManager.GetString("reverse", resourceCulture);
            }
        }
        public static string second {
            get {
                return ResourceManager.GetString("second", resourceCulture);
            }
        }
        /// <summary>
        /// Plain lookups like this one have no side effects beyond possibly loading resources for
        /// the requested culture on first use.
        /// </summary>
        public static string settings {
            get {
                return ResourceManager.GetString("settings", resourceCulture);
            }
        }
        public static string sixth {
            get {
                return ResourceManager.GetString("sixth", resourceCulture);
            }
        }
        public static string sound_fx {
            get {
                return ResourceManager.GetString("sound_fx", resourceCulture);
            }
        }
        public static string speed {
            get {
                return ResourceManager.GetString("speed", resourceCulture);
            }
        }
        public static string spiral {
            get {
                return ResourceManager.GetString("spiral", resourceCulture);
            }
        }
        public static string split_screen {
            get {
                return ResourceManager.GetString("split_screen", resourceCulture);
            }
        }
        public static string steering_sensitivity {
            get {
                return ResourceManager.GetString("steering_sensitivity", resourceCulture);
            }
        }
        public static string stonehenge {
            get {
                return ResourceManager.GetString("stonehenge", resourceCulture);
            }
        }
        public static string suspension {
            get {
                return ResourceManager.GetString("suspension", resourceCulture);
            }
        }
        public static string system_link {
            get {
                return ResourceManager.GetString("system_link", resourceCulture);
            }
        }
        public static string tag {
            get {
                return ResourceManager.GetString("tag", resourceCulture);
            }
        }
        public static string tarpits {
            get {
                return ResourceManager.GetString("tarpits", resourceCulture);
            }
        }
        public static string third {
            get {
                return ResourceManager.GetString("third", resourceCulture);
            }
        }
        /// <summary>
        /// When Culture names a culture with no satellite resources, lookup falls back to the
        /// neutral resources in this assembly. The text returned here is then the neutral entry, as
        /// long as that set has this key.
        /// </summary>
        public static string title_update_header {
            get {
                return ResourceManager.GetString("title_update_header", resourceCulture);
            }
        }
        public static string title_update_message {
            get {
                return ResourceManager.GetString("title_update_message", resourceCulture);
            }
        }
        public static string traction {
            get {
                return ResourceManager.GetString("traction", resourceCulture);
            }
        }
        public static string trojan {
            get {
                return ResourceManager.GetString("trojan", resourceCulture);
            }
        }
        public static string turtle_tank {
            get {
                return ResourceManager.GetString("turtle_tank", resourceCulture);
            }
        }
        /// <summary>
        /// Like the other properties, this returns text only, and callers alone decide whether and
        /// where it is shown.
        /// </summary>
        public static string upsell_powerups {
            get {
                return ResourceManager.GetString("upsell_powerups", resourceCulture);
            }
        }
        public static string upsell_tracks {
            get {
                return ResourceManager.GetString("upsell_tracks", resourceCulture);
            }
        }
        public static string upsell_vehicles {
            get {
                return ResourceManager.GetString("upsell_vehicles", resourceCulture);
            }
        }
        public static string vibration {
            get {
                return ResourceManager.GetString("vibration", resourceCulture);
            }
        }
        public static string vikings {
            get {
                return ResourceManager.GetString("vikings", resourceCulture);
            }
        }
        public static string wins {
            get {
                return ResourceManager.GetString("wins", resourceCulture);
            }
        }
        /// <summary>
        /// Property names are used verbatim as keys. Keys that contain underscores or share a
        /// leading word, as here and in the net_ and live_ groups, are still separate entries with
        /// no grouping in the lookup.
        /// </summary>
        public static string xbox_live {
            get {
                return ResourceManager.GetString("xbox_live", resourceCulture);
            }
        }
        public static string you_lost {
            get {
                return ResourceManager.GetString("you_lost", resourceCulture);
            }
        }
        /// <summary>
        /// This is the last entry. A new string needs both a resource entry and a property like
        /// this one, with the literal matching the key, or callers can read it through
        /// ResourceManager.GetString directly.
        /// </summary>
        public static string you_win {
            get {
                return ResourceManager.GetString("you_win", resourceCulture);
            }
        }
    }
}
