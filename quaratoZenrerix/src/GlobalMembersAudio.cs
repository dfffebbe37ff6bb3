/*
 * Plays sound effects and one background song through static state shared by the whole game.
 * Effects are looked up by SoundEffectNum in gSoundEffects, whose slots line up with gSoundFiles
 * by index. Each play creates an instance kept in gActiveSounds until DoSoundMaintenance disposes
 * it once it has stopped, so that method needs calling regularly. CheckPlaySong remembers the
 * requested song, its content manager and its loop flag, so switching music back on through
 * gMusicOn can replay it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace quarato.Zenrerix
{
    /// <summary>
    /// Sound effects (loaded by the game as "Sounds\\" + gSoundFiles[i]) and songs through MediaPlayer.
    /// The settings switch music and effects with gMusicOn / gSoundFxOn.
    /// </summary>
    public static partial class GlobalMembersAudio
    {
        /// <summary>
        /// The first 26 names match the SoundEffectNum members in order, so an enum value indexes
        /// its file; the later names have no enum member.
        /// </summary>
        public static string[] gSoundFiles = new string[]
        {
            "CONFIRM_SELECTION",
            "GetSelection",
            "CROW_ALERT1",
            "SFX_UIForward",
            "SND_MENU_BEEP",
            "SND_MENU_EXIT",
            "SOUND_UI_ACCEPT",
            "SOUND_UI_CANCEL",
            "SOUND_UI_OPEN",
            "SOUND_UI_REVCHANGE",
            "SEFF_SKID",
            "SEFF_BOOM",
            "SEFF_MENUNEXT",
            "SEFF_MENUBACK",
            "SEFF_FALL",
            "SND_MenuBack",
            "SND_BRIKXCLICK",
            "SND_INVALID",
            "SOUNDFX_GUIPRESS",
            "SOUNDFX_GUIALERT",
            "SOUNDFX_GUIABORT",
            "MENU_MOVE_UP",
            "MENU_SELECTOR_UP",
            "MENU_SELECTOR_DOWN",
            "BUTTONOK",
            "BUTTONCANCEL",
            "Sound26",
            "Sound27",
            "Sound28",
            "Sound29",
            "Sound30",
            "Sound31",
            "Sound32",
            "Sound33",
            "Sound34",
            "Sound35",
            "Sound36",
            "Sound37",
            "Sound38",
            "Sound39",
            "Sound40",
            "Sound41",
            "Sound42",
            "Sound43",
            "Sound44",
            "Sound45",
            "Sound46",
            "Sound47",
            "Sound48",
            "Sound49",
            "Sound50",
            "Sound51",
            "Sound52",
            "Sound53",
            "Sound54",
            "Sound55",
            "Sound56",
            "Sound57",
            "Sound58",
            "Sound59",
            "Sound60",
            "Sound61",
            "Sound62",
            "Sound63",
            "Sound64",
            "Sound65",
            "Sound66",
            "Sound67",
            "Sound68"
        };

        /// <summary>
        /// Sized from gSoundFiles, so slot i holds the effect for gSoundFiles[i]; slots stay null
        /// until filled, and playing skips null slots.
        /// </summary>
        public static SoundEffect[] gSoundEffects = new SoundEffect[gSoundFiles.Length];

        /// <summary>
        /// Every started instance is kept here so that switching effects off can stop them and
        /// maintenance can dispose finished ones.
        /// </summary>
        static List<SoundEffectInstance> gActiveSounds = new List<SoundEffectInstance>();

        static bool gMusicIsOn = true;
        static bool gSoundFxIsOn = true;
        /// <summary>
        /// These describe the last requested song; gHaveSong stays false until the first
        /// CheckPlaySong, so turning music on before then plays nothing.
        /// </summary>
        static ContentManager gSongContent;
        static SongNum gCurrentSong;
        static bool gHaveSong;
        static bool gSongLoops;

        /// <summary>
        /// Music on or off: off stops the song, on starts the last one asked for again.
        /// </summary>
        public static bool gMusicOn
        {
            get { return gMusicIsOn; }
            set
            {
                // Setting the current value does nothing, so setting true while music is already
                // on does not restart the song.
                if (value == gMusicIsOn)
                {
                    return;
                }
                gMusicIsOn = value;
                if (!value)
                {
                    MediaPlayer.Stop();
                }
                else if (gHaveSong)
                {
                    PlaySong();
                }
            }
        }

        /// <summary>
        /// Sound effects on or off: off silences the effects playing now and later.
        /// </summary>
        public static bool gSoundFxOn
        {
            get { return gSoundFxIsOn; }
            set
            {
                // Unlike gMusicOn there is no early return; turning off stops every instance, and
                // the maintenance call then disposes and drops them all.
                gSoundFxIsOn = value;
                if (!value)
                {
                    foreach (SoundEffectInstance instance in gActiveSounds)
                    {
                        instance.Stop();
                    }
                    DoSoundMaintenance();
                }
            }
        }

        /// <summary>
        /// Plays a sound effect. rate is a pitch factor (1 = as recorded, 2 = an octave up);
        /// a sound that is not playWhenPaused is not started while the game is paused.
        /// </summary>
        public static void OAL_PlaySound2D_Parms(SoundEffectNum effectNum, float pan, float rate, float volume, bool loop = false, bool playWhenPaused = false)
        {
            SoundEffect effect = gSoundEffects[(int)effectNum];
            // Effects that are off, unloaded or blocked by pause return before any instance is
            // created, so nothing is added to gActiveSounds.
            if (!gSoundFxIsOn || effect == null || (GlobalMembersMain.gPaused && !playWhenPaused))
            {
                return;
            }
            SoundEffectInstance instance = effect.CreateInstance();
            instance.Pan = MathHelper.Clamp(pan, -1f, 1f);
            // The rate becomes octaves through log base 2: rate 2 gives 1, 0.5 gives -1, 1 gives
            // 0. The result is clamped to one octave, so rate 4 still plays one octave up, and
            // Math.Max keeps zero or negative rates out of the logarithm (0.01 gives about -6.6,
            // clamped to -1).
            instance.Pitch = MathHelper.Clamp((float)Math.Log(Math.Max(rate, 0.01f), 2.0), -1f, 1f);
            instance.Volume = MathHelper.Clamp(volume, 0f, 1f);
            instance.IsLooped = loop;
            instance.Play();
            // A looped instance never stops by itself, so it stays in the list until effects are
            // switched off.
            gActiveSounds.Add(instance);
        }

        /// <summary>
        /// Frees the effects that have finished playing.
        /// </summary>
        public static void DoSoundMaintenance()
        {
            // Walking backwards keeps RemoveAt from shifting entries not yet checked.
            for (int i = gActiveSounds.Count - 1; i >= 0; i--)
            {
                if (gActiveSounds[i].State == SoundState.Stopped)
                {
                    gActiveSounds[i].Dispose();
                    gActiveSounds.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Plays a song ("Music\\" + its name) unless it is already playing; a paused song resumes.
        /// </summary>
        public static void CheckPlaySong(ContentManager content, SongNum songNum, bool loop)
        {
            // When the same song is already loaded and not stopped, the content and loop arguments
            // are ignored; it only resumes if paused and music is on.
            if (gHaveSong && gCurrentSong == songNum && MediaPlayer.State != MediaState.Stopped)
            {
                if (MediaPlayer.State == MediaState.Paused && gMusicIsOn)
                {
                    MediaPlayer.Resume();
                }
                return;
            }
            // The request is remembered even with music off, so turning gMusicOn on later starts
            // it.
            gSongContent = content;
            gCurrentSong = songNum;
            gSongLoops = loop;
            gHaveSong = true;
            if (gMusicIsOn)
            {
                PlaySong();
            }
        }

        public static void PauseSong()
        {
            // Pausing keeps the remembered song, so a later CheckPlaySong for the same song
            // resumes it instead of reloading.
            if (MediaPlayer.State == MediaState.Playing)
            {
                MediaPlayer.Pause();
            }
        }

        static void PlaySong()
        {
            // The asset name comes from the enum member, so SONG_MENU3 loads "Music\SONG_MENU3"
            // through the remembered content manager.
            Song song = gSongContent.Load<Song>("Music\\" + gCurrentSong.ToString());
            MediaPlayer.IsRepeating = gSongLoops;
            MediaPlayer.Play(song);
        }
    }
}
