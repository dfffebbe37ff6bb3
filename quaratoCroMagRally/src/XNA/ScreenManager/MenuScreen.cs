using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace quarato.XNA.ScreenManager
{
    /// <summary>
    /// A screen with a list of entries: up and down move the selection, select raises the
    /// entry's Selected event, cancel calls OnCancel.
    /// </summary>
    public abstract class MenuScreen : GameScreen
    {
        protected List<MenuEntry> menuEntries = new List<MenuEntry>();
        protected float menuEntryPadding = 10;
        int selectedEntry;

        protected MenuScreen()
        {
            MenuPosition = new Vector2(0, 250);
        }

        public IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }

        /// <summary>
        /// Where the first entry goes. Entries are centred on X (on the viewport when X is 0)
        /// and stacked down from Y.
        /// </summary>
        public Vector2 MenuPosition { get; set; }

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            if (menuEntries.Count > 0)
            {
                if (input.IsMenuUp(ControllingPlayer))
                {
                    selectedEntry--;
                    if (selectedEntry < 0)
                        selectedEntry = menuEntries.Count - 1;
                }

                if (input.IsMenuDown(ControllingPlayer))
                {
                    selectedEntry++;
                    if (selectedEntry >= menuEntries.Count)
                        selectedEntry = 0;
                }
            }

            PlayerIndex playerIndex;

            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                if (selectedEntry < menuEntries.Count)
                    OnSelectEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }
        }

        protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            menuEntries[entryIndex].OnSelectEntry(playerIndex);
        }

        /// <summary>
        /// By default cancelling leaves the menu.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }

        /// <summary>
        /// Places the entries; during transitions they slide in from the left and out to the
        /// right.
        /// </summary>
        protected virtual void UpdateMenuEntryLocations()
        {
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            Vector2 position = MenuPosition;
            float centreX = MenuPosition.X;
            if (centreX == 0)
                centreX = ScreenManager.GraphicsDevice.Viewport.Width / 2;

            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                position.X = centreX - menuEntry.GetWidth(this) / 2;

                if (ScreenState == ScreenState.TransitionOn)
                    position.X -= transitionOffset * 256;
                else
                    position.X += transitionOffset * 512;

                menuEntry.Position = position;

                position.Y += menuEntry.GetHeight(this) + (menuEntryPadding * 2);
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Entries may have been removed since the last frame.
            if (selectedEntry >= menuEntries.Count)
                selectedEntry = Math.Max(menuEntries.Count - 1, 0);

            for (int i = 0; i < menuEntries.Count; i++)
            {
                bool isSelected = IsActive && (i == selectedEntry);
                menuEntries[i].Update(this, isSelected, gameTime);
            }

            UpdateMenuEntryLocations();
        }

        public override void Draw(GameTime gameTime)
        {
            UpdateMenuEntryLocations();

            ScreenManager.SpriteBatch.Begin();

            for (int i = 0; i < menuEntries.Count; i++)
            {
                bool isSelected = IsActive && (i == selectedEntry);
                menuEntries[i].Draw(this, isSelected, gameTime);
            }

            ScreenManager.SpriteBatch.End();
        }
    }
}
