/*
 * A popup menu of four settings: music, sound effects, vibration and difficulty. Each entry's
 * Selected handler flips or steps its value, plays the selection sound, then calls
 * SetMenuEntryText. That rebuilds every label from the live values, so labels never hold state of
 * their own. LoadContent centres a background texture and loads the entries. Draw puts that
 * background, faded with the transition, under the base menu drawing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using quarato.Zenrerix;
using quarato.XNA;
using quarato.XNA.ScreenManager;

namespace quarato.CroMagRally.Screens
{
    /// <summary>
    /// The settings screen is brought up over the main menu (through the options screen) or the
    /// pause menu. Selecting an entry switches its value; back closes the screen.
    /// </summary>
    public class SettingsScreen : MenuScreen
    {
        Texture2D backgroundTexture;
        Rectangle screenRect;

        MenuEntry musicMenuEntry;
        MenuEntry soundFxMenuEntry;
        MenuEntry vibrationMenuEntry;
        MenuEntry difficultyMenuEntry;

        public SettingsScreen()
        {
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            // The menu is anchored at the pane's horizontal centre, a third of the way down the
            // pane.
            MenuPosition = new Vector2(GlobalMembersMain.gPaneBase.X + GlobalMembersMain.gPaneSize.X / 2f, GlobalMembersMain.gPaneBase.Y + GlobalMembersMain.gPaneSize.Y / 3f);

            // Text starts empty; SetMenuEntryText fills all four entries before the constructor
            // returns.
            musicMenuEntry = new MenuEntry(string.Empty, MenuEntry.FontType.NovaMono, Color.White, new Color(165, 138, 132), 0.45f);
            soundFxMenuEntry = new MenuEntry(string.Empty, MenuEntry.FontType.NovaMono, Color.White, new Color(165, 138, 132), 0.45f);
            vibrationMenuEntry = new MenuEntry(string.Empty, MenuEntry.FontType.NovaMono, Color.White, new Color(165, 138, 132), 0.45f);
            difficultyMenuEntry = new MenuEntry(string.Empty, MenuEntry.FontType.NovaMono, Color.White, new Color(165, 138, 132), 0.45f);
            // This must follow the four constructions above, since it writes to each entry's Text.
            SetMenuEntryText();

            musicMenuEntry.Selected += MusicMenuEntrySelected;
            soundFxMenuEntry.Selected += SoundFxMenuEntrySelected;
            vibrationMenuEntry.Selected += VibrationMenuEntrySelected;
            difficultyMenuEntry.Selected += DifficultyMenuEntrySelected;

            // The menu shows entries in the order they are added here: music, sound effects,
            // vibration, difficulty.
            MenuEntries.Add(musicMenuEntry);
            MenuEntries.Add(soundFxMenuEntry);
            MenuEntries.Add(vibrationMenuEntry);
            MenuEntries.Add(difficultyMenuEntry);
        }

        public override void LoadContent()
        {
            base.LoadContent();

            ContentManager content = ScreenManager.Game.Content;
            backgroundTexture = content.Load<Texture2D>(@"Screens\PauseBack800");
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            // This centres the texture in the viewport: a texture 600 wide in a viewport 1280 wide
            // lands at X = 340. A texture larger than the viewport gets a negative offset.
            screenRect = new Rectangle((viewport.Width - backgroundTexture.Width) / 2, (viewport.Height - backgroundTexture.Height) / 2, backgroundTexture.Width, backgroundTexture.Height);

            // Each entry loads its content from the same ContentManager as the background.
            foreach (MenuEntry entry in MenuEntries)
                entry.LoadContent(content);
        }

        /// <summary>
        /// Music, effects and difficulty live in the engine, which honours them; vibration is
        /// kept with the game's settings.
        /// </summary>
        void SetMenuEntryText()
        {
            // The cast requires the running game to be a CroMagGame; any other C12Game throws
            // InvalidCastException here.
            CroMagGame game = (CroMagGame)C12Game.Game;

            musicMenuEntry.Text = Strings.music + ": " + OnOff(GlobalMembersAudio.gMusicOn);
            soundFxMenuEntry.Text = Strings.sound_fx + ": " + OnOff(GlobalMembersAudio.gSoundFxOn);
            vibrationMenuEntry.Text = Strings.vibration + ": " + OnOff(game.Settings.isVibration);
            difficultyMenuEntry.Text = Strings.difficulty + ": " + DifficultyName(GlobalMembersMain.Difficulty);
        }

        static string OnOff(bool on)
        {
            return on ? Strings.on : Strings.off;
        }

        /// <summary>
        /// Any value other than Easy or Medium falls to the default and is shown as hard.
        /// </summary>
        static string DifficultyName(Difficulty difficulty)
        {
            switch (difficulty)
            {
                case Difficulty.Easy:
                    return Strings.easy;
                case Difficulty.Medium:
                    return Strings.medium;
                default:
                    return Strings.hard;
            }
        }

        void PlaySelectSound()
        {
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.GetSelection, -.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.00f), 1, false, true);
        }

        void MusicMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The flag is flipped before SetMenuEntryText, so the rebuilt label shows the new
            // value.
            GlobalMembersAudio.gMusicOn = !GlobalMembersAudio.gMusicOn;
            PlaySelectSound();
            SetMenuEntryText();
        }

        void SoundFxMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            GlobalMembersAudio.gSoundFxOn = !GlobalMembersAudio.gSoundFxOn;
            PlaySelectSound();
            SetMenuEntryText();
        }

        void VibrationMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            CroMagGame game = (CroMagGame)C12Game.Game;
            // Vibration lives on the game's Settings object, unlike music and effects, which are
            // audio globals.
            game.Settings.isVibration = !game.Settings.isVibration;
            PlaySelectSound();
            SetMenuEntryText();
        }

        /// <summary>
        /// Steps easy, medium, hard, then back to easy.
        /// </summary>
        void DifficultyMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // This cycles by the enum's int value: 0 becomes 1, 1 becomes 2, and 2 + 1 = 3, which
            // wraps to 3 % 3 = 0.
            GlobalMembersMain.Difficulty = (Difficulty)(((int)GlobalMembersMain.Difficulty + 1) % 3);
            PlaySelectSound();
            SetMenuEntryText();
        }

        /// <summary>
        /// Backspace goes back as on the options screen, where a held Escape quits the game.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            // The base menu input runs first; Backspace below is an extra way to cancel.
            base.HandleInput(input, gameTime);

            PlayerIndex playerIndex;
            // With no ControllingPlayer, every slot is checked, but InputState fills only slot 0
            // from the keyboard.
            if (input.IsNewKeyPress(Keys.Back, ControllingPlayer, out playerIndex))
                OnCancel(playerIndex);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin();
            // The background's alpha follows TransitionAlpha, so it fades over the half-second on
            // and off times set in the constructor.
            spriteBatch.Draw(backgroundTexture, screenRect, Color.White * TransitionAlpha);
            spriteBatch.End();

            // Base drawing comes after the background, so what the menu draws lies on top of it.
            base.Draw(gameTime);
        }
    }
}
