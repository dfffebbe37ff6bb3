using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace quarato.XNA
{
    /// <summary>
    /// Base of the game: sets up the back buffer, the gamer services and the message display,
    /// shows the splash while ShowSplash is set and follows the LIVE sign-in state.
    /// </summary>
    public class C12Game : Game
    {
        /// <summary>
        /// The tracks that keep a leaderboard: the nine race tracks.
        /// </summary>
        public const int NUM_SAVEABLETRACKS = 9;

        public enum LIVEState
        {
            WAITING_FOR_LIVE_LOGIN,
            READING_ACHIEVEMENTS,
            WAITING_FOR_ACHIEVEMENTS,
            READY,
            ERROR_
        }

        static C12Game game;

        /// <summary>
        /// The running game.
        /// </summary>
        public static C12Game Game
        {
            get { return game; }
        }

        GraphicsDeviceManager graphics;
        SpriteBatch splashBatch;
        Texture2D splashTexture;

        public bool IsTrial { get; set; }

        /// <summary>
        /// True from the start; the game clears it when the splash time is over.
        /// </summary>
        public bool ShowSplash { get; set; }

        public LIVEState Gamestate { get; private set; }

        public C12Game(int width, int height)
        {
            game = this;

            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = width;
            graphics.PreferredBackBufferHeight = height;
            Content.RootDirectory = "Content";
            IsMouseVisible = true;

            ShowSplash = true;
            Gamestate = LIVEState.WAITING_FOR_LIVE_LOGIN;

            Components.Add(new GamerServicesComponent(this));

            // Join and leave notices of the network session are shown through this service.
            MessageDisplayComponent messageDisplay = new MessageDisplayComponent(this);
            Components.Add(messageDisplay);
            Services.AddService(typeof(IMessageDisplay), messageDisplay);
        }

        /// <summary>
        /// A signed-in gamer on that pad who may buy content.
        /// </summary>
        public static bool CanBuyGame(PlayerIndex playerIndex)
        {
            SignedInGamer gamer = Gamer.SignedInGamers[playerIndex];
            return gamer != null && gamer.IsSignedInToLive && gamer.Privileges.AllowPurchaseContent;
        }

        /// <summary>
        /// Called once the achievement progress is loaded, and again by the game when the
        /// progress changes.
        /// </summary>
        public virtual void AwardAchievements()
        {
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            splashBatch = new SpriteBatch(GraphicsDevice);
            splashTexture = Content.Load<Texture2D>("Screens\\LogoBack");
        }

        protected override void Update(GameTime gameTime)
        {
            UpdateLIVEState();
            base.Update(gameTime);
        }

        /// <summary>
        /// Waits for a signed-in gamer, then awards what the loaded progress has earned.
        /// Signing everyone out starts over.
        /// </summary>
        void UpdateLIVEState()
        {
            switch (Gamestate)
            {
                case LIVEState.WAITING_FOR_LIVE_LOGIN:
                    if (Gamer.SignedInGamers.Count > 0)
                        Gamestate = LIVEState.READING_ACHIEVEMENTS;
                    break;
                case LIVEState.READING_ACHIEVEMENTS:
                    // The progress was loaded by the game's Initialize.
                    try
                    {
                        AwardAchievements();
                        Gamestate = LIVEState.READY;
                    }
                    catch (Exception)
                    {
                        Gamestate = LIVEState.ERROR_;
                    }
                    break;
                case LIVEState.READY:
                    if (Gamer.SignedInGamers.Count == 0)
                        Gamestate = LIVEState.WAITING_FOR_LIVE_LOGIN;
                    break;
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            if (ShowSplash)
            {
                splashBatch.Begin();
                splashBatch.Draw(splashTexture, GraphicsDevice.Viewport.Bounds, Color.White);
                splashBatch.End();
            }

            base.Draw(gameTime);
        }
    }
}
