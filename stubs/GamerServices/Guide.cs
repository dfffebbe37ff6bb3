// Stand-in for the Xbox LIVE Guide (Microsoft.Xna.Framework.GamerServices, not in MonoGame):
// trial licence, marketplace, sign-in and the system message box, shown on the console.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        Error,
        Warning,
        Alert
    }

    public static class Guide
    {
        static bool simulateTrialMode = true;
        static MessageBoxResult openBox;

        /// <summary>
        /// The stand-in has no licence to buy, so the game is a trial until a test sets this to false.
        /// </summary>
        public static bool SimulateTrialMode
        {
            get { return simulateTrialMode; }
            set { simulateTrialMode = value; }
        }

        public static bool IsTrialMode
        {
            get { return simulateTrialMode; }
        }

        /// <summary>
        /// True while a message box waits for its answer.
        /// </summary>
        public static bool IsVisible
        {
            get { return openBox != null; }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace ({0}): the stand-in store sells nothing; the game stays a trial.", player);
        }

        /// <summary>
        /// Signs a local profile in on each of the next free pads, one per pane.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            for (int i = 0; i < paneCount; i++)
            {
                SignedInGamer gamer = Gamer.SignedInGamers.SignInNextFree();
                if (gamer == null)
                {
                    Console.WriteLine("Sign in: every pad already has a profile.");
                    return;
                }
                Console.WriteLine("Sign in: {0} signed in on {1}.", gamer.Gamertag, gamer.PlayerIndex);
            }
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            if (openBox != null)
            {
                throw new InvalidOperationException("The Guide is already visible.");
            }
            MessageBoxResult box = new MessageBoxResult(new List<string>(buttons), callback, state);

            Console.WriteLine("[{0}] {1}", icon, title);
            Console.WriteLine(text);
            for (int i = 0; i < box.ButtonCount; i++)
            {
                Console.WriteLine("{0}) {1}{2}", i + 1, box.Buttons[i], i == focusButton ? " *" : "");
            }
            Console.WriteLine("Press 1-{0} in the game window to answer, Escape for no answer.", box.ButtonCount);

            openBox = box;
            return box;
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            MessageBoxResult box = (MessageBoxResult)result;
            box.AsyncWaitHandle.WaitOne();
            return box.Answer;
        }

        /// <summary>
        /// Answers the open message box: a 0-based button index, or null for no answer.
        /// Called by GamerServicesComponent from the keys, and by tests.
        /// </summary>
        public static void AnswerMessageBox(int? button)
        {
            MessageBoxResult box = openBox;
            if (box == null)
            {
                return;
            }
            if (button.HasValue && (button.Value < 0 || button.Value >= box.ButtonCount))
            {
                return;
            }
            openBox = null;
            Console.WriteLine(button.HasValue ? "Answer: " + box.Buttons[button.Value] : "Answer: none");
            box.Complete(button);
        }

        class MessageBoxResult : IAsyncResult
        {
            public readonly List<string> Buttons;
            public int? Answer;
            readonly AsyncCallback callback;
            readonly object state;
            readonly ManualResetEvent done = new ManualResetEvent(false);
            bool completed;

            public MessageBoxResult(List<string> buttons, AsyncCallback callback, object state)
            {
                Buttons = buttons;
                this.callback = callback;
                this.state = state;
            }

            public int ButtonCount
            {
                get { return Buttons.Count; }
            }

            public void Complete(int? answer)
            {
                Answer = answer;
                completed = true;
                done.Set();
                if (callback != null)
                {
                    callback(this);
                }
            }

            public object AsyncState
            {
                get { return state; }
            }

            public WaitHandle AsyncWaitHandle
            {
                get { return done; }
            }

            public bool CompletedSynchronously
            {
                get { return false; }
            }

            public bool IsCompleted
            {
                get { return completed; }
            }
        }
    }
}
