// Stand-in for finding Xbox LIVE / system-link sessions (Microsoft.Xna.Framework.Net, not in MonoGame):
// the open in-process sessions another local console can join.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public sealed class AvailableNetworkSession
    {
        internal readonly SharedSession Shared;
        // The gamers the session was found for; they are the ones who join it.
        internal readonly List<SignedInGamer> LocalGamers;

        internal AvailableNetworkSession(SharedSession shared, List<SignedInGamer> localGamers)
        {
            Shared = shared;
            LocalGamers = localGamers;
        }

        public string HostGamertag
        {
            get { return Shared.Host == null ? string.Empty : Shared.Host.Gamertag; }
        }

        public int CurrentGamerCount
        {
            get { return Shared.Gamers.Count; }
        }

        public int OpenPublicGamerSlots
        {
            get { return Shared.OpenPublicGamerSlots; }
        }
    }

    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions)
            : base(sessions)
        {
        }

        /// <summary>
        /// Does nothing in this stub, unlike XNA, where disposing the collection releases its
        /// resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Eight optional integers a host sets on its session; a search matches the ones it sets.
    /// </summary>
    public class NetworkSessionProperties
    {
        readonly int?[] values = new int?[8];

        public int? this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        internal bool Matches(NetworkSessionProperties search)
        {
            if (search == null)
            {
                return true;
            }
            for (int i = 0; i < values.Length; i++)
            {
                if (search.values[i].HasValue && search.values[i] != values[i])
                {
                    return false;
                }
            }
            return true;
        }
    }

    public enum NetworkSessionJoinError
    {
        SessionNotFound,
        SessionNotJoinable,
        SessionFull
    }

    public class NetworkSessionJoinException : Exception
    {
        /// <summary>
        /// The stub only puts the error into the message and keeps no JoinError property, unlike
        /// XNA's exception, which exposes it.
        /// </summary>
        public NetworkSessionJoinException(NetworkSessionJoinError joinError)
            : base("The session could not be joined: " + joinError + ".")
        {
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        public GamerLeftEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class GameEndedEventArgs : EventArgs
    {
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        public NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason)
        {
            EndReason = endReason;
        }

        public NetworkSessionEndReason EndReason { get; private set; }
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
        public InviteAcceptedEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }
}
