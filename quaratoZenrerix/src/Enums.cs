using System;

namespace quarato.Zenrerix
{
    /// <summary>
    /// Tracks: the nine race tracks (the select-track order), then the eight battle arenas.
    /// </summary>
    public enum TrackNum
    {
        TRACK_NUM_DESERT,
        TRACK_NUM_JUNGLE,
        TRACK_NUM_ICE,
        TRACK_NUM_CRETE,
        TRACK_NUM_CHINA,
        TRACK_NUM_EGYPT,
        TRACK_NUM_EUROPE,
        TRACK_NUM_SCANDINAVIA,
        TRACK_NUM_ATLANTIS,
        TRACK_NUM_AZTEC,
        TRACK_NUM_CELTIC,
        TRACK_NUM_COLISEUM,
        TRACK_NUM_MAZE,
        TRACK_NUM_RAMPS,
        TRACK_NUM_SPIRAL,
        TRACK_NUM_STONEHENGE,
        TRACK_NUM_TARPITS
    }

    /// <summary>
    /// Vehicles in the select-vehicle order.
    /// </summary>
    public enum VehicleNum
    {
        CAR_TYPE_MAMMOTH,
        CAR_TYPE_BONEBUGGY,
        CAR_TYPE_GEODE,
        CAR_TYPE_LOGMOBILE,
        CAR_TYPE_TURTLE,
        CAR_TYPE_ROCK,
        CAR_TYPE_TROJANHORSE,
        CAR_TYPE_OBELISK,
        CAR_TYPE_CATAPULT,
        CAR_TYPE_CHARIOT,
        NUM_VEHICLES
    }

    /// <summary>
    /// Drivers; the value is the player's sex (0 = Brog, 1 = Grag).
    /// </summary>
    public enum CharacterNum
    {
        CHARACTER_BROG,
        CHARACTER_GRAG
    }

    public enum Age
    {
        STONE_AGE,
        BRONZE_AGE,
        IRON_AGE
    }

    public enum Difficulty
    {
        Easy,
        Medium,
        Hard
    }

    public enum GameMode
    {
        GAME_MODE_SINGLE,
        Gather,
        MULTIPLAYER
    }

    /// <summary>
    /// Multiplayer game types; RACE, CAPTURE_FLAG and TAG are consecutive (the lobby steps through them).
    /// </summary>
    public enum NetworkMode
    {
        None,
        RACE,
        CAPTURE_FLAG,
        TAG
    }

    public enum MultiplayerMode
    {
        Single,
        Split,
        ONLINE,
        SYSTEM_LINK
    }

    public enum Genre
    {
        GENRE_SKELETON,
        GENRE_SPRITE,
        GENRE_CUSTOM,
        GENRE_METAOBJECT,
        GENRE_NORMAL
    }

    [Flags]
    public enum StatusBits
    {
        NONE = 0,
        STATUS_BIT_ISCULLED = 1,
        STATUS_BIT_HIDDEN = 2,
        STATUS_BIT_AUTOFADE = 4,
        STATUS_BIT_KEEPBACKFACES = 8,
        STATUS_BIT_DONTDIE = 16
    }

    /// <summary>
    /// Skeleton models; SKELETON_BUG is the menu bug.
    /// </summary>
    public enum SkeletonType
    {
        SKELETON_STANDARDMALE,
        SKELETON_STANDARDFEMALE,
        SKELETON_BABY,
        SKELETON_SWAMPBABOON,
        SKELETON_BUG = 4,
        SKELETON_JUNGLEGIANTDEATHWORM,
        SKELETON_BISON,
        SKELETON_CHILDBISON,
        SKELETON_ICESLED,
        SKELETON_CAMEL,
        SKELETON_BABYCAMEL,
        SKELETON_FALLINPIT,
        SKELETON_BULL,
        SKELETON_TORNADO,
        SKELETON_POLARBEAR,
        SKELETON_LADY,
        SKELETON_STONEHINGE
    }

    /// <summary>
    /// Sprite types of sprite group GROUP_BASIC.
    /// </summary>
    public enum MetaObjectType
    {
        OBJECT_Logo
    }

    public enum CameraMode
    {
        CAMERA_TYPE_NORMAL,
        CAMERA_TYPE_REARVIEW
    }

    public enum PowerupType
    {
        BUG,
        COUGH,
        BEARTRAP,
        TORCH,
        FAR_TORCH
    }

    public enum SpriteGroup
    {
        Xbox = 0,
        SPRITE_GROUP_MISC,
        FONT_LARGE
    }

    /// <summary>
    /// Sound effects; the value indexes GlobalMembersAudio.gSoundEffects.
    /// </summary>
    public enum SoundEffectNum
    {
        CONFIRM_SELECTION,
        GetSelection,
        CROW_ALERT1,
        SFX_UIForward,
        SND_MENU_BEEP,
        SND_MENU_EXIT,
        SOUND_UI_ACCEPT,
        SOUND_UI_CANCEL,
        SOUND_UI_OPEN,
        SOUND_UI_REVCHANGE,
        SEFF_SKID,
        SEFF_BOOM,
        SEFF_MENUNEXT,
        SEFF_MENUBACK,
        SEFF_FALL,
        SND_MenuBack,
        SND_BRIKXCLICK,
        SND_INVALID,
        SOUNDFX_GUIPRESS,
        SOUNDFX_GUIALERT,
        SOUNDFX_GUIABORT,
        MENU_MOVE_UP,
        MENU_SELECTOR_UP,
        MENU_SELECTOR_DOWN,
        BUTTONOK,
        BUTTONCANCEL
    }

    /// <summary>
    /// Songs, loaded as "Music\" + the member name.
    /// </summary>
    public enum SongNum
    {
        SONG_MENU3,
        SONG_CAVEMANTHEME1
    }
}
