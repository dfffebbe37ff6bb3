using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace quarato.XNA.ScreenManager
{
    /// <summary>
    /// Where a screen is in its transition on or off.
    /// </summary>
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }

    /// <summary>
    /// One layer of the game's screens: a menu, the race, a popup. Screens fade on when added
    /// and off when they exit or another screen covers them.
    /// </summary>
    public abstract class GameScreen
    {
        bool otherScreenHasFocus;

        protected GameScreen()
        {
            TransitionPosition = 1;
            ScreenState = ScreenState.TransitionOn;
        }

        /// <summary>
        /// A popup lets the screens below it stay drawn.
        /// </summary>
        public bool IsPopup { get; protected set; }

        public TimeSpan TransitionOnTime { get; protected set; }
        public TimeSpan TransitionOffTime { get; protected set; }

        /// <summary>
        /// 0 when fully on, 1 when fully off.
        /// </summary>
        public float TransitionPosition { get; protected set; }

        public float TransitionAlpha
        {
            get { return 1f - TransitionPosition; }
        }

        public ScreenState ScreenState { get; protected set; }

        /// <summary>
        /// Set while the screen transitions off for good; it is removed when the transition ends.
        /// </summary>
        public bool IsExiting { get; protected internal set; }

        /// <summary>
        /// True while this screen is on (or coming on) and has the input.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return !otherScreenHasFocus &&
                       (ScreenState == ScreenState.TransitionOn ||
                        ScreenState == ScreenState.Active);
            }
        }

        /// <summary>
        /// The player whose input this screen takes; null means any player.
        /// </summary>
        public PlayerIndex? ControllingPlayer { get; internal set; }

        public ScreenManager ScreenManager { get; internal set; }

        /// <summary>
        /// The touch gestures this screen wants.
        /// </summary>
        public GestureType EnabledGestures { get; protected set; }

        /// <summary>
        /// Raised when the screen manager has removed this screen.
        /// </summary>
        public event EventHandler OnRemoved;

        public virtual void LoadContent()
        {
        }

        public virtual void UnloadContent()
        {
        }

        /// <summary>
        /// Moves the transition on or off. Runs whether or not the screen has the input.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            this.otherScreenHasFocus = otherScreenHasFocus;

            if (IsExiting)
            {
                ScreenState = ScreenState.TransitionOff;

                if (!UpdateTransition(gameTime, TransitionOffTime, 1))
                {
                    ScreenManager.RemoveScreen(this);
                }
            }
            else if (coveredByOtherScreen)
            {
                if (UpdateTransition(gameTime, TransitionOffTime, 1))
                    ScreenState = ScreenState.TransitionOff;
                else
                    ScreenState = ScreenState.Hidden;
            }
            else
            {
                if (UpdateTransition(gameTime, TransitionOnTime, -1))
                    ScreenState = ScreenState.TransitionOn;
                else
                    ScreenState = ScreenState.Active;
            }
        }

        /// <summary>
        /// Returns true while the transition is still under way.
        /// </summary>
        bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float transitionDelta;

            if (time == TimeSpan.Zero)
                transitionDelta = 1;
            else
                transitionDelta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            TransitionPosition += transitionDelta * direction;

            if ((direction < 0 && TransitionPosition <= 0) ||
                (direction > 0 && TransitionPosition >= 1))
            {
                TransitionPosition = MathHelper.Clamp(TransitionPosition, 0, 1);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only called on the screen that has the input.
        /// </summary>
        public virtual void HandleInput(InputState input, GameTime gameTime)
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// Transitions the screen off and then removes it; without an off time it goes at once.
        /// </summary>
        public void ExitScreen()
        {
            if (TransitionOffTime == TimeSpan.Zero)
                ScreenManager.RemoveScreen(this);
            else
                IsExiting = true;
        }

        internal void RaiseRemoved()
        {
            if (OnRemoved != null)
                OnRemoved(this, EventArgs.Empty);
        }
    }
}
