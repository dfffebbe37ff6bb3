/*
 * Shows the pause menu over a paused race, with four entries (help, settings, resume, exit) whose
 * Selected events the constructor wires to handlers. Resume, the back button and cancel clear the
 * shared gPaused flag so the race continues. In single player, exit opens an asynchronous
 * confirmation box whose callback sets gGameOver on "yes" and raises the exit flag. Update then
 * closes the screen and unpauses. In multiplayer, exit ends the network game as host or leaves the
 * session as a client. Draw stretches a background over the viewport before the base class draws
 * the entries.
 */
#region Using Statements
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
#endregion

using quarato.XNA;
using quarato.XNA.ScreenManager;

namespace quarato.CroMagRally.Screens
{
    /// <summary>
    /// The pause menu shown while a race is paused.  From here the user can open
    /// help or settings, resume the race or exit it.
    /// </summary>
    public class PausedMenuScreen : MenuScreen
    {
        Texture2D backgroundTexture;
        Rectangle screenRect;
        /// <summary>
        /// Raised only by the message box callback, which does nothing else to the screen; Update
        /// consumes it, closes the screen and clears it again.
        /// </summary>
        bool exit = false;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PausedMenuScreen()
        {
            // Centres the menu horizontally on the pane and places it about a third of the way
            // down the pane, then 20 units higher.
            MenuPosition = new Vector2(Zenrerix.GlobalMembersMain.gPaneBase.X + Zenrerix.GlobalMembersMain.gPaneSize.X / 2f, Zenrerix.GlobalMembersMain.gPaneBase.Y + Zenrerix.GlobalMembersMain.gPaneSize.Y / 3.1f - 20f);
            // All four entries share the same font, colours and 0.45 scale, and are added to
            // MenuEntries in help, settings, resume, exit order.
            MenuEntry helpMenuEntry = new MenuEntry(Zenrerix.Strings.help_upper, MenuEntry.FontType.NovaMono, Color.White, new Color(165, 138, 132), 0.45f);
            MenuEntry settingsMenuEntry = new MenuEntry(Zenrerix.Strings.settings, MenuEntry.FontType.NovaMono, Color.White, new Color(165, 138, 132), 0.45f);
            MenuEntry resumeMenuEntry = new MenuEntry(Zenrerix.Strings.resume, MenuEntry.FontType.NovaMono, Color.White, new Color(165, 138, 132), 0.45f);
            MenuEntry exitMenuEntry = new MenuEntry(Zenrerix.Strings.exit, MenuEntry.FontType.NovaMono, Color.White, new Color(165, 138, 132), 0.45f);

            helpMenuEntry.Selected += helpMenuEntry_Selected;
            settingsMenuEntry.Selected += SettingsMenuEntrySelected;
            resumeMenuEntry.Selected += ResumeMenuEntrySelected;
            exitMenuEntry.Selected += ExitMenuEntrySelected;

            MenuEntries.Add(helpMenuEntry);
            MenuEntries.Add(settingsMenuEntry);
            MenuEntries.Add(resumeMenuEntry);
            MenuEntries.Add(exitMenuEntry);
        }


        public override void LoadContent()
        {
            base.LoadContent();

            ContentManager content = ScreenManager.Game.Content;
            backgroundTexture = content.Load<Texture2D>(@"Screens\PauseBack800");
            // Sized from the viewport as it is at load time, so the background texture is
            // stretched to fill the whole screen.
            screenRect = new Rectangle(0, 0, ScreenManager.GraphicsDevice.Viewport.Width, ScreenManager.GraphicsDevice.Viewport.Height);

            foreach (MenuEntry entry in MenuEntries)
                entry.LoadContent(content);
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }


        protected override void OnCancel(PlayerIndex playerIndex)
        {
            base.OnCancel(playerIndex);

            // Cancelling the menu also clears the pause flag so the race picks up again.
            Zenrerix.GlobalMembersMain.gPaused = false; // unpause game
        }
        /// <summary>
        /// Respond to user input, changing selection and responding to accept and
        /// cancel input.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            base.HandleInput(input, gameTime);

            // A gamepad that was connected has been unplugged.
            for (int i = 0; i < InputState.MaxInputs; ++i)
                if (input.GamePadWasConnected[i])
                    if (!input.CurrentGamePadStates[i].IsConnected)
                        return;         // dont do the rest
            // Reached only when no previously connected gamepad has been unplugged; a null
            // ControllingPlayer falls back to PlayerIndex.One.
            if (input.IsBackButtonPressed(ControllingPlayer.GetValueOrDefault()))
            {
                Zenrerix.GlobalMembersMain.gPaused = false; // unpause game
                ExitScreen();
            }
        }


        void helpMenuEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            // Plays the selection sound with a random value between 0.66 and 1.00. The help screen
            // is stacked on top without clearing gPaused, so the race stays paused.
            Zenrerix.GlobalMembersAudio.OAL_PlaySound2D_Parms(Zenrerix.SoundEffectNum.GetSelection, -.5f, Zenrerix.GlobalMembersRandom.RandomRange_Float(0.66f, 1.00f), 1, false, true);
            // Add the helpScreen.
            ScreenManager.AddScreen(new HelpScreen(), e.PlayerIndex);

        }

        /// <summary>
        /// Event handler for when the Settings menu entry is selected.
        /// </summary>
        void SettingsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Zenrerix.GlobalMembersAudio.OAL_PlaySound2D_Parms(Zenrerix.SoundEffectNum.GetSelection, -.5f, Zenrerix.GlobalMembersRandom.RandomRange_Float(0.66f, 1.00f), 1, false, true);
            // Add the SettingsScreen.
            ScreenManager.AddScreen(new SettingsScreen(), e.PlayerIndex);
        }

        void ResumeMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The flag is cleared before the screen closes, so the race resumes as the menu goes
            // away.
            Zenrerix.GlobalMembersMain.gPaused = false; // unpause game
            Zenrerix.GlobalMembersAudio.OAL_PlaySound2D_Parms(Zenrerix.SoundEffectNum.GetSelection, -.5f, Zenrerix.GlobalMembersRandom.RandomRange_Float(0.66f, 1.00f), 1, false, true);
            ExitScreen();
        }

        void ExitMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Zenrerix.GlobalMembersAudio.OAL_PlaySound2D_Parms(Zenrerix.SoundEffectNum.GetSelection, -.5f, Zenrerix.GlobalMembersRandom.RandomRange_Float(0.66f, 1.00f), 1, false, true);


            // Only single player asks for confirmation; networked games leave at once.
            if (Zenrerix.GlobalMembersMain.gMultiplayerMode == Zenrerix.MultiplayerMode.Single)
            {
                // Create the menu items
                List<string> messageBoxItems = new List<string>();
                // Index 0 is "no" and is also the default button passed below; index 1 is "yes",
                // which is the value GetMBResult tests for.
                messageBoxItems.Add(Zenrerix.Strings.button_no);
                messageBoxItems.Add(Zenrerix.Strings.button_yes);
                Guide.BeginShowMessageBox(Zenrerix.Strings.exit, Zenrerix.Strings.are_you_sure, messageBoxItems, 0, MessageBoxIcon.Warning, GetMBResult, null);
            }
            else // play online or over xlink
            {
                // The NetworkSession is fetched from the game's services. The host ends the game,
                // while a client leaves the session and goes back to the main menu.
                CroMagGame game = ((CroMagGame)C12Game.Game); // get the game reference
                NetworkSession session = (NetworkSession)game.Services.GetService(typeof(NetworkSession));
                if (session.IsHost)
                    session.EndGame();
                else
                    NetworkSessionComponent.LeaveSession(ScreenManager, e.PlayerIndex, CroMagGame.HeartBeatMode.MainMenu);
            }
        }
        protected void GetMBResult(IAsyncResult r)
        {
            // The result is null if the box was dismissed without a choice; in that case gGameOver
            // is left unchanged.
            int? res = Guide.EndShowMessageBox(r);
            if (res.HasValue)
                if (res.Value == 1)
                    Zenrerix.GlobalMembersMain.gGameOver = true;
            // Set whatever the answer, so choosing "no" also closes the pause menu and resumes the
            // race.
            exit = true;
        }
        /// <summary>
        /// Updates the screen and closes it once the exit message box has been answered.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // Frame-rate counting and audio maintenance run only while this screen is the active
            // one.
            if (IsActive)
            {
                Zenrerix.GlobalMembersMisc.CalcFramesPerSecond(gameTime);
                Zenrerix.GlobalMembersAudio.DoSoundMaintenance(); // update spatial audio
            }
            if (exit)
            {
                Zenrerix.GlobalMembersMain.gPaused = false; // unpause game
                ExitScreen();
                // Reset so that ExitScreen is called only once per confirmation.
                exit = false;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            // The background is drawn in its own batch before base.Draw, so the menu entries
            // appear on top of it.
            spriteBatch.Begin();
            spriteBatch.Draw(backgroundTexture, screenRect, Color.White);
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
