using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using quarato.CroMagRally;
using quarato.CroMagRally.Screens;
using quarato.XNA.ScreenManager;
using quarato.Zenrerix;
using Xunit;

namespace quarato.CroMagRally.Tests
{
    /// <summary>
    /// One game for the whole run, built as Program builds it and stepped a frame at a time.
    /// Input goes to the screen on top through InputState, as the screen manager hands it on.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public CroMagGame Game;
        public ScreenManager ScreenManager;

        public GameFixture()
        {
            LIVESupport.gDataFilePath = Path.Combine(Path.GetTempPath(), "cromag-tests-" + Guid.NewGuid().ToString("N"), "CroMagRally.dat");
            Game = new CroMagGame();
            Game.RunOneFrame();
            ScreenManager = Game.Components.OfType<ScreenManager>().First();
            // the start: two seconds of splash, then the title screen
            while (Game.ShowSplash)
                Game.RunOneFrame();
            TitleAfterSplash = WaitFor<PressStartScreen>() != null;
        }

        public bool TitleAfterSplash;

        public GameScreen Top
        {
            get { return ScreenManager.GetScreens().Last(); }
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Game.RunOneFrame();
        }

        /// <summary>
        /// Steps frames until a screen of type T is on top (and active), or fails.
        /// </summary>
        public T WaitFor<T>(int maxFrames = 600) where T : GameScreen
        {
            for (int i = 0; i < maxFrames; i++)
            {
                T screen = Top as T;
                if (screen != null && screen.IsActive)
                    return screen;
                Game.RunOneFrame();
            }
            throw new Xunit.Sdk.XunitException("screen not reached: " + typeof(T).Name + ", top is " + Top.GetType().Name);
        }

        /// <summary>
        /// A new press of the keys, given to the screen on top.
        /// </summary>
        public void Press(params Keys[] keys)
        {
            InputState input = new InputState();
            input.CurrentKeyboardStates[0] = new KeyboardState(keys);
            Top.HandleInput(input, new GameTime());
            Game.RunOneFrame();
        }

        public void Dispose()
        {
            Game.Dispose();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
