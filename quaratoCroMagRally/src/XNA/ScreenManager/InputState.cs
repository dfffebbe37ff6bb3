using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace quarato.XNA.ScreenManager
{
    /// <summary>
    /// The current and previous state of the pads, the keyboard, the mouse and touch. The
    /// keyboard is player One's (slot 0) and counts like a pad: each pad button has a key.
    /// </summary>
    public class InputState
    {
        public const int MaxInputs = 4;

        public readonly KeyboardState[] CurrentKeyboardStates = new KeyboardState[MaxInputs];
        public readonly GamePadState[] CurrentGamePadStates = new GamePadState[MaxInputs];

        public readonly KeyboardState[] LastKeyboardStates = new KeyboardState[MaxInputs];
        public readonly GamePadState[] LastGamePadStates = new GamePadState[MaxInputs];

        /// <summary>
        /// Which pads have been connected at some time, so unplugging one can be noticed.
        /// </summary>
        public readonly bool[] GamePadWasConnected = new bool[MaxInputs];

        public MouseState MouseState;
        public TouchCollection TouchState;

        /// <summary>
        /// Reads the devices: the only place that does.
        /// </summary>
        public void Update()
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                LastKeyboardStates[i] = CurrentKeyboardStates[i];
                LastGamePadStates[i] = CurrentGamePadStates[i];

                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);

                if (CurrentGamePadStates[i].IsConnected)
                    GamePadWasConnected[i] = true;
            }

            // One keyboard, player One's.
            CurrentKeyboardStates[0] = Keyboard.GetState();

            MouseState = Mouse.GetState();
            TouchState = TouchPanel.GetState();
        }

        /// <summary>
        /// A key pressed this frame and not the last. With no controlling player every
        /// player is checked; playerIndex tells who pressed it.
        /// </summary>
        public bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                playerIndex = controllingPlayer.Value;
                int i = (int)playerIndex;

                return CurrentKeyboardStates[i].IsKeyDown(key) && LastKeyboardStates[i].IsKeyUp(key);
            }

            return IsNewKeyPress(key, PlayerIndex.One, out playerIndex) ||
                   IsNewKeyPress(key, PlayerIndex.Two, out playerIndex) ||
                   IsNewKeyPress(key, PlayerIndex.Three, out playerIndex) ||
                   IsNewKeyPress(key, PlayerIndex.Four, out playerIndex);
        }

        /// <summary>
        /// A pad button, or its key, pressed this frame and not the last. With no controlling
        /// player every player is checked; playerIndex tells who pressed it.
        /// </summary>
        public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                playerIndex = controllingPlayer.Value;
                int i = (int)playerIndex;

                if (CurrentGamePadStates[i].IsButtonDown(button) && LastGamePadStates[i].IsButtonUp(button))
                    return true;

                return IsNewKeyEquivalentPress(button, i);
            }

            return IsNewButtonPress(button, PlayerIndex.One, out playerIndex) ||
                   IsNewButtonPress(button, PlayerIndex.Two, out playerIndex) ||
                   IsNewButtonPress(button, PlayerIndex.Three, out playerIndex) ||
                   IsNewButtonPress(button, PlayerIndex.Four, out playerIndex);
        }

        /// <summary>
        /// The keys that stand for a pad button.
        /// </summary>
        bool IsNewKeyEquivalentPress(Buttons button, int i)
        {
            switch (button)
            {
                case Buttons.A:
                    return IsNewKey(Keys.Enter, i) || IsNewKey(Keys.Space, i);
                case Buttons.Start:
                    return IsNewKey(Keys.Enter, i);
                case Buttons.B:
                case Buttons.Back:
                    return IsNewKey(Keys.Escape, i);
                case Buttons.X:
                    return IsNewKey(Keys.X, i);
                case Buttons.Y:
                    return IsNewKey(Keys.Y, i);
                case Buttons.DPadUp:
                case Buttons.LeftThumbstickUp:
                    return IsNewKey(Keys.Up, i);
                case Buttons.DPadDown:
                case Buttons.LeftThumbstickDown:
                    return IsNewKey(Keys.Down, i);
                case Buttons.DPadLeft:
                case Buttons.LeftThumbstickLeft:
                    return IsNewKey(Keys.Left, i);
                case Buttons.DPadRight:
                case Buttons.LeftThumbstickRight:
                    return IsNewKey(Keys.Right, i);
                case Buttons.LeftShoulder:
                    return IsNewKey(Keys.PageUp, i);
                case Buttons.RightShoulder:
                    return IsNewKey(Keys.PageDown, i);
            }
            return false;
        }

        bool IsNewKey(Keys key, int i)
        {
            return CurrentKeyboardStates[i].IsKeyDown(key) && LastKeyboardStates[i].IsKeyUp(key);
        }

        /// <summary>
        /// A new press of the back button (or Escape) by that player.
        /// </summary>
        public bool IsBackButtonPressed(PlayerIndex playerIndex)
        {
            PlayerIndex pressedBy;
            return IsNewButtonPress(Buttons.Back, playerIndex, out pressedBy);
        }

        public bool IsMenuSelect(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
        }

        public bool IsMenuCancel(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex);
        }

        public bool IsMenuUp(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickUp, controllingPlayer, out playerIndex);
        }

        public bool IsMenuDown(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex);
        }
    }

    /// <summary>
    /// The ref forms the race screen calls; they answer like the out forms.
    /// </summary>
    public static class InputStateExtensions
    {
        public static bool IsNewButtonPress(this InputState input, Buttons button, PlayerIndex? controllingPlayer, ref PlayerIndex playerIndex)
        {
            return input.IsNewButtonPress(button, controllingPlayer, out playerIndex);
        }

        public static bool IsNewKeyPress(this InputState input, Keys key, PlayerIndex? controllingPlayer, ref PlayerIndex playerIndex)
        {
            return input.IsNewKeyPress(key, controllingPlayer, out playerIndex);
        }
    }
}
