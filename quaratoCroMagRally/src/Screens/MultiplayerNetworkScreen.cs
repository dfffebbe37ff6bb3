/*
 * Presents a multiplayer menu with Xbox LIVE, split-screen and system-link entries. LIVE and
 * system link set the shared session limits to 1 local gamer and 4 total, store the multiplayer
 * mode, and move to the game-type selection. Split screen sets the limits to 2 and 2, then creates
 * a local session asynchronously behind a NetworkBusyScreen. The busy screen's completion handler
 * registers a NetworkSessionComponent and moves to the lobby. LoadContent clears the second
 * split-screen player and disposes any leftover session component, so reaching this menu ends an
 * earlier session.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using quarato.XNA;
using quarato.XNA.ScreenManager;
using quarato.Zenrerix;
using quarato.CroMagRally;
using quarato.XNA.Networking;
namespace quarato.CroMagRally.Screens
{
    public class MultiplayerNetworkScreen : MenuScreen
    {
        public MultiplayerNetworkScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5f);
            TransitionOffTime = TimeSpan.FromSeconds(0.5f);
            // All three entries use the same font, the same pair of colours and the same 0.5f
            // value.
            MenuEntry xbox_live = new MenuEntry(Strings.xbox_live, MenuEntry.FontType.MENU_DETAIL, Color.White, new Color(165, 138, 132), 0.5f);
            MenuEntry split_screen = new MenuEntry(Strings.split_screen, MenuEntry.FontType.MENU_DETAIL, Color.White, new Color(165, 138, 132), 0.5f);
            MenuEntry system_link = new MenuEntry(Strings.system_link, MenuEntry.FontType.MENU_DETAIL, Color.White, new Color(165, 138, 132), 0.5f);
            xbox_live.Selected += LIVEMenuEntrySelected;
            split_screen.Selected += SplitScreenMenuEntrySelected;
            system_link.Selected += SystemLinkMenuEntrySelected;
            MenuEntries.Add(xbox_live);
            MenuEntries.Add(split_screen);
            MenuEntries.Add(system_link);
        }
        public Texture2D backgroundTexture;
        public Rectangle screenRect;
        public override void LoadContent()
        {
            base.LoadContent();
            ContentManager content = ScreenManager.Game.Content;
            GlobalMembersSprites.LoadSpriteFile(content, SpriteGroup.FONT_LARGE);
            backgroundTexture = content.Load<Texture2D>(@"Screens\MainMenu_BG");
            // The background rectangle is sized once from the viewport at load time.
            screenRect = new Rectangle(0, 0, ScreenManager.GraphicsDevice.Viewport.Width, ScreenManager.GraphicsDevice.Viewport.Height);
            foreach (MenuEntry entry in MenuEntries)
            {
                entry.LoadContent(content);
            }
            CroMagGame game = C12Game.Game as CroMagGame;
            game.SplitScreenPlayer2 = null;
            NetworkSessionComponent nsComponent = NetworkSessionComponent.FindSessionComponent(game);
            if (nsComponent != null)
            {
                nsComponent.Dispose();
            }
        }
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            base.HandleInput(input, gameTime);
        }
        void LIVEMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The static limits must be reset here, because a split-screen attempt leaves them at
            // 2 and 2.
            NetworkSessionComponent.MaxLocalGamers = 1;
            NetworkSessionComponent.MaxGamers = 4;
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SND_MENU_BEEP, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
            CroMagGame game = C12Game.Game as CroMagGame;
            game.Settings.gameMode = GameMode.MULTIPLAYER;
            game.Settings.multiplayerMode = MultiplayerMode.ONLINE;
            game.SetHeartBeatMode(CroMagGame.HeartBeatMode.SelectMultiplayerGameType, false);
        }
        void SplitScreenMenuEntrySelected(object sender, PlayerIndexEventArgs ea)
        {
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SND_MENU_BEEP, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
            CreateSplitscreenSession();
        }
        void SystemLinkMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            NetworkSessionComponent.MaxLocalGamers = 1;
            NetworkSessionComponent.MaxGamers = 4;
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SND_MENU_BEEP, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
            CroMagGame game = C12Game.Game as CroMagGame;
            game.Settings.gameMode = GameMode.MULTIPLAYER;
            game.Settings.multiplayerMode = MultiplayerMode.SYSTEM_LINK;
            game.SetHeartBeatMode(CroMagGame.HeartBeatMode.SelectMultiplayerGameType, false);
        }
        void CreateSplitscreenSession()
        {
            CroMagGame game = C12Game.Game as CroMagGame;
            game.Settings.gameMode = GameMode.MULTIPLAYER;
            game.Settings.multiplayerMode = MultiplayerMode.Split;
            try
            {
                // These are set before BeginCreate, which receives MaxGamers as the session's
                // maximum.
                NetworkSessionComponent.MaxLocalGamers = 2;
                NetworkSessionComponent.MaxGamers = 2;
                List<SignedInGamer> localGamers = new List<SignedInGamer>();
                // ControllingPlayer.Value throws if no player controls the screen. The catch below
                // turns that into an error screen.
                SignedInGamer gamer1 = Gamer.SignedInGamers[ControllingPlayer.Value];
                if (gamer1 == null)
                {
                    // While the Guide is already visible the sign-in prompt cannot be shown, so
                    // this is reported as an error. Otherwise a one-pane sign-in is opened and the
                    // player must select the entry again.
                    if (Guide.IsVisible)
                    {
                        throw new GamerPrivilegeException();
                    }
                    else
                    {
                        Guide.ShowSignIn(1, false);
                        return;
                    }
                }
                localGamers.Add(gamer1);
                // A Local session is created with only the controlling gamer and zero private
                // slots.
                System.IAsyncResult result = NetworkSession.BeginCreate(NetworkSessionType.Local, localGamers, NetworkSessionComponent.MaxGamers, 0, null, null, null);
                NetworkBusyScreen busyScreen = new NetworkBusyScreen(result);
                busyScreen.OperationCompleted += CreateSessionOperationCompleted;
                ScreenManager.AddScreen(busyScreen, ControllingPlayer);
            }
            catch (Exception e)
            {
                NetworkErrorScreen nes = new NetworkErrorScreen(e);
                ScreenManager.AddScreen(nes, ControllingPlayer);
            }
        }
        void CreateSessionOperationCompleted(object sender, OperationCompletedEventArgs e)
        {
            try
            {
                // Creation failures surface from EndCreate and are shown on an error screen,
                // leaving this menu in place.
                NetworkSession networkSession = NetworkSession.EndCreate(e.AsyncResult);
                NetworkSessionComponent.Create(ScreenManager, networkSession);
                CroMagGame game = C12Game.Game as CroMagGame;
                game.SetHeartBeatMode(CroMagGame.HeartBeatMode.MultiplayerLobby, false);
            }
            catch (Exception exception)
            {
                NetworkErrorScreen errorScreen = new NetworkErrorScreen(exception);
                ScreenManager.AddScreen(errorScreen, ControllingPlayer);
            }
        }
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            GlobalMembersAudio.OAL_PlaySound2D_Parms(SoundEffectNum.SND_MENU_EXIT, -0.5f, GlobalMembersRandom.RandomRange_Float(0.66f, 1.0f), 1.0f, false, true);
            CroMagGame game = C12Game.Game as CroMagGame;
            // Cancelling plays the exit sound and returns to the main menu.
            game.SetHeartBeatMode(CroMagGame.HeartBeatMode.MainMenu, false);
        }
        DateTime nextCheck = DateTime.MinValue;
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }
        public override void Draw(GameTime gameTime)
        {
            // The faded background is drawn in its own batch before base.Draw draws the menu
            // entries over it.
            Color transparentColor = Color.White * TransitionAlpha;
            SpriteBatch sb = ScreenManager.SpriteBatch;
            sb.Begin();
            sb.Draw(backgroundTexture, screenRect, transparentColor);
            sb.End();
            base.Draw(gameTime);
        }
    }
}
