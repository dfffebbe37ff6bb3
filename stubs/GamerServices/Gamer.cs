// Stand-in for Xbox LIVE gamer profiles (Microsoft.Xna.Framework.GamerServices, not in MonoGame):
// local profiles on the pads, all signed in to the stand-in LIVE.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        protected Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        /// <summary>
        /// The profiles signed in on this machine. At start one, "Player1", on pad One.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        public string Gamertag { get; protected set; }
    }

    public class SignedInGamer : Gamer
    {
        readonly GamerPrivileges privileges = new GamerPrivileges();
        readonly List<string> awardedAchievements = new List<string>();

        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
            : base(gamertag)
        {
            PlayerIndex = playerIndex;
            IsSignedInToLive = true;
        }

        public static event EventHandler<SignedOutEventArgs> SignedOut;

        public PlayerIndex PlayerIndex { get; private set; }

        public bool IsSignedInToLive { get; private set; }

        public bool IsGuest
        {
            get { return false; }
        }

        public GamerPrivileges Privileges
        {
            get { return privileges; }
        }

        /// <summary>
        /// Awards the achievement to this gamer; the stand-in LIVE remembers it for the process.
        /// </summary>
        public void AwardAchievement(string achievementKey)
        {
            if (!awardedAchievements.Contains(achievementKey))
            {
                awardedAchievements.Add(achievementKey);
                Console.WriteLine("Achievement awarded to {0}: {1}", Gamertag, achievementKey);
            }
        }
    }

    /// <summary>
    /// What a profile may do: every local profile here may play online and buy.
    /// </summary>
    public class GamerPrivileges
    {
        public bool AllowOnlineSessions
        {
            get { return true; }
        }

        public bool AllowPurchaseContent
        {
            get { return true; }
        }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        readonly SignedInGamer[] byPad = new SignedInGamer[4];

        internal SignedInGamerCollection()
        {
            byPad[0] = new SignedInGamer("Player1", PlayerIndex.One);
        }

        /// <summary>
        /// The gamer signed in on the pad, or null when nobody is.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get { return byPad[(int)index]; }
        }

        public int Count
        {
            get
            {
                int count = 0;
                foreach (SignedInGamer gamer in byPad)
                {
                    if (gamer != null)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Signs a new local profile in on the first free pad; null when all four are taken.
        /// </summary>
        internal SignedInGamer SignInNextFree()
        {
            for (int i = 0; i < byPad.Length; i++)
            {
                if (byPad[i] == null)
                {
                    byPad[i] = new SignedInGamer("Player" + (i + 1), (PlayerIndex)i);
                    return byPad[i];
                }
            }
            return null;
        }

        public IEnumerator<SignedInGamer> GetEnumerator()
        {
            foreach (SignedInGamer gamer in byPad)
            {
                if (gamer != null)
                {
                    yield return gamer;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Thrown when a gamer may not do what was asked (e.g. nobody signed in on the pad).
    /// </summary>
    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException()
            : base("The gamer does not have the privilege for this.")
        {
        }
    }
}
