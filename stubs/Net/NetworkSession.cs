// Stand-in for Xbox LIVE / system-link sessions (Microsoft.Xna.Framework.Net, not in MonoGame):
// an in-process session service; each NetworkSession is one console's view of a shared session.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        Local,
        SystemLink,
        PlayerMatch,
        Ranked
    }

    public enum NetworkSessionState
    {
        Lobby,
        Playing,
        Ended
    }

    public enum NetworkSessionEndReason
    {
        ClientSignedOut,
        HostEndedSession,
        RemovedByHost,
        Disconnected
    }

    /// <summary>
    /// Delivery is always reliable and in order here; the options are accepted as given.
    /// </summary>
    [Flags]
    public enum SendDataOptions
    {
        None = 0,
        Reliable = 1,
        InOrder = 2,
        ReliableInOrder = 3
    }

    /// <summary>
    /// The state all consoles in one session share. Open holds the sessions others can find.
    /// </summary>
    class SharedSession
    {
        public static readonly List<SharedSession> Open = new List<SharedSession>();
        public static readonly object Sync = new object();

        public NetworkSessionType Type;
        public int MaxGamers;
        public int PrivateGamerSlots;
        public NetworkSessionProperties Properties;
        public NetworkSessionState State = NetworkSessionState.Lobby;
        public bool Ended;
        public GamerEntry Host;
        public readonly List<GamerEntry> Gamers = new List<GamerEntry>();
        public readonly List<NetworkSession> Consoles = new List<NetworkSession>();

        public int OpenPublicGamerSlots
        {
            get { return Math.Max(0, MaxGamers - PrivateGamerSlots - Gamers.Count); }
        }
    }

    public sealed class NetworkSession : IDisposable
    {
        readonly SharedSession shared;
        readonly List<NetworkGamer> allGamers = new List<NetworkGamer>();
        readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        readonly Dictionary<GamerEntry, NetworkGamer> views = new Dictionary<GamerEntry, NetworkGamer>();
        // Events waiting for the next Update, in the order things happened.
        readonly Queue<Action> notices = new Queue<Action>();
        bool ended;
        bool disposed;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<GameEndedEventArgs> GameEnded;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        /// <summary>
        /// No invites arrive in the stand-in, so this is never raised.
        /// </summary>
        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        NetworkSession(SharedSession shared, IEnumerable<SignedInGamer> gamers)
        {
            this.shared = shared;
            shared.Consoles.Add(this);
            foreach (GamerEntry entry in shared.Gamers)
            {
                See(entry);
            }
            foreach (SignedInGamer gamer in gamers)
            {
                AddLocalGamer(gamer);
            }
        }

        public ReadOnlyCollection<NetworkGamer> AllGamers
        {
            get { return allGamers.AsReadOnly(); }
        }

        public ReadOnlyCollection<LocalNetworkGamer> LocalGamers
        {
            get { return localGamers.AsReadOnly(); }
        }

        public NetworkGamer Host
        {
            get { return shared.Host == null ? null : views[shared.Host]; }
        }

        public bool IsHost
        {
            get { return shared.Host != null && shared.Host.Home == this; }
        }

        public NetworkSessionType SessionType
        {
            get { return shared.Type; }
        }

        public NetworkSessionState SessionState
        {
            get { return ended ? NetworkSessionState.Ended : shared.State; }
        }

        public bool IsEveryoneReady
        {
            get
            {
                foreach (NetworkGamer gamer in allGamers)
                {
                    if (!gamer.IsReady)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        internal GamerEntry HostEntry
        {
            get { return shared.Host; }
        }

        /// <summary>
        /// XNA rejects a maxGamers outside its allowed range, or too many private slots, with
        /// ArgumentOutOfRangeException. This stub stores any values, and OpenPublicGamerSlots
        /// clamps the room left at zero.
        /// </summary>
        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            lock (SharedSession.Sync)
            {
                SharedSession shared = new SharedSession();
                shared.Type = sessionType;
                shared.MaxGamers = maxGamers;
                shared.PrivateGamerSlots = privateGamerSlots;
                shared.Properties = sessionProperties ?? new NetworkSessionProperties();
                SharedSession.Open.Add(shared);
                return new NetworkSession(shared, localGamers);
            }
        }

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            return SessionAsyncResult.Run(delegate { return Create(sessionType, localGamers, maxGamers, privateGamerSlots, sessionProperties); }, callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return (NetworkSession)SessionAsyncResult.End(result);
        }

        /// <summary>
        /// Sessions of this type, in the lobby, with room for the local gamers and the properties
        /// searched for. Local sessions stay on their console.
        /// </summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties)
        {
            List<SignedInGamer> gamers = new List<SignedInGamer>(localGamers);
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            lock (SharedSession.Sync)
            {
                foreach (SharedSession shared in SharedSession.Open)
                {
                    if (shared.Type == sessionType && sessionType != NetworkSessionType.Local &&
                        shared.State == NetworkSessionState.Lobby &&
                        shared.OpenPublicGamerSlots >= gamers.Count &&
                        shared.Properties.Matches(searchProperties))
                    {
                        found.Add(new AvailableNetworkSession(shared, gamers));
                    }
                }
            }
            return new AvailableNetworkSessionCollection(found);
        }

        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            return SessionAsyncResult.Run(delegate { return Find(sessionType, localGamers, searchProperties); }, callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return (AvailableNetworkSessionCollection)SessionAsyncResult.End(result);
        }

        /// <summary>
        /// Joins with the local gamers the session was found for.
        /// </summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            lock (SharedSession.Sync)
            {
                SharedSession shared = availableSession.Shared;
                if (shared.Ended)
                {
                    throw new NetworkSessionJoinException(NetworkSessionJoinError.SessionNotFound);
                }
                if (shared.State != NetworkSessionState.Lobby)
                {
                    throw new NetworkSessionJoinException(NetworkSessionJoinError.SessionNotJoinable);
                }
                if (shared.OpenPublicGamerSlots < availableSession.LocalGamers.Count)
                {
                    throw new NetworkSessionJoinException(NetworkSessionJoinError.SessionFull);
                }
                return new NetworkSession(shared, availableSession.LocalGamers);
            }
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            return SessionAsyncResult.Run(delegate { return Join(availableSession); }, callback, asyncState);
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return (NetworkSession)SessionAsyncResult.End(result);
        }

        /// <summary>
        /// No invite can have been accepted here: EndJoinInvited throws InvalidOperationException.
        /// </summary>
        public static IAsyncResult BeginJoinInvited(IEnumerable<SignedInGamer> localGamers, AsyncCallback callback, object asyncState)
        {
            return SessionAsyncResult.Run(delegate { throw new InvalidOperationException("No invitation has been accepted."); }, callback, asyncState);
        }

        public static NetworkSession EndJoinInvited(IAsyncResult result)
        {
            return (NetworkSession)SessionAsyncResult.End(result);
        }

        /// <summary>
        /// Adds another gamer on this console (split screen); every console sees the join.
        /// </summary>
        public void AddLocalGamer(SignedInGamer gamer)
        {
            lock (SharedSession.Sync)
            {
                GamerEntry entry = new GamerEntry();
                entry.Gamertag = gamer.Gamertag;
                entry.SignedInGamer = gamer;
                entry.Home = this;
                if (shared.Host == null)
                {
                    shared.Host = entry;
                }
                shared.Gamers.Add(entry);
                foreach (NetworkSession console in shared.Consoles)
                {
                    console.See(entry);
                }
            }
        }

        /// <summary>
        /// Host only: moves every console to Playing.
        /// </summary>
        public void StartGame()
        {
            // XNA throws InvalidOperationException when a non-host calls this or the session is
            // not in the lobby, and it raises GameStarted on each console. This stub checks
            // neither, sets the shared state at once and queues no event.
            shared.State = NetworkSessionState.Playing;
        }

        /// <summary>
        /// Host only: back to the lobby, nobody ready; every console gets GameEnded on its next Update.
        /// </summary>
        public void EndGame()
        {
            // XNA throws InvalidOperationException unless the host calls this while the game is
            // playing. This stub accepts any console in any state.
            shared.State = NetworkSessionState.Lobby;
            foreach (GamerEntry entry in shared.Gamers)
            {
                entry.IsReady = false;
            }
            foreach (NetworkSession console in shared.Consoles)
            {
                NetworkSession target = console;
                target.notices.Enqueue(delegate
                {
                    if (target.GameEnded != null)
                    {
                        target.GameEnded(target, new GameEndedEventArgs());
                    }
                });
            }
        }

        /// <summary>
        /// Raises the joins, leaves, game ends and session end that happened since the last call.
        /// </summary>
        public void Update()
        {
            while (notices.Count > 0)
            {
                notices.Dequeue()();
            }
        }

        /// <summary>
        /// Leaves the session. A host that leaves ends it for everyone (HostEndedSession).
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            ended = true;
            lock (SharedSession.Sync)
            {
                bool hostLeaves = IsHost;
                shared.Consoles.Remove(this);
                foreach (LocalNetworkGamer gamer in localGamers)
                {
                    gamer.entry.HasLeft = true;
                    shared.Gamers.Remove(gamer.entry);
                    foreach (NetworkSession console in shared.Consoles)
                    {
                        console.Forget(gamer.entry);
                    }
                }
                if (hostLeaves || shared.Gamers.Count == 0)
                {
                    shared.Ended = true;
                    SharedSession.Open.Remove(shared);
                    foreach (NetworkSession console in shared.Consoles)
                    {
                        console.End(NetworkSessionEndReason.HostEndedSession);
                    }
                }
            }
        }

        internal NetworkGamer ViewOf(GamerEntry entry)
        {
            return views[entry];
        }

        /// <summary>
        /// Queues a packet for one gamer, or for every gamer in the session when to is null.
        /// </summary>
        internal void Send(GamerEntry from, byte[] data, GamerEntry to)
        {
            Packet packet = new Packet();
            packet.Data = data;
            packet.Sender = from;
            if (to != null)
            {
                if (!to.HasLeft)
                {
                    to.Inbox.Enqueue(packet);
                }
                return;
            }
            foreach (GamerEntry entry in shared.Gamers)
            {
                entry.Inbox.Enqueue(packet);
            }
        }

        void See(GamerEntry entry)
        {
            NetworkGamer gamer;
            if (entry.Home == this)
            {
                LocalNetworkGamer local = new LocalNetworkGamer(this, entry);
                localGamers.Add(local);
                gamer = local;
            }
            else
            {
                gamer = new NetworkGamer(this, entry);
            }
            views[entry] = gamer;
            allGamers.Add(gamer);
            notices.Enqueue(delegate
            {
                if (GamerJoined != null)
                {
                    GamerJoined(this, new GamerJoinedEventArgs(gamer));
                }
            });
        }

        void Forget(GamerEntry entry)
        {
            NetworkGamer gamer = views[entry];
            allGamers.Remove(gamer);
            notices.Enqueue(delegate
            {
                if (GamerLeft != null)
                {
                    GamerLeft(this, new GamerLeftEventArgs(gamer));
                }
            });
        }

        void End(NetworkSessionEndReason reason)
        {
            notices.Enqueue(delegate
            {
                ended = true;
                if (SessionEnded != null)
                {
                    SessionEnded(this, new NetworkSessionEndedEventArgs(reason));
                }
            });
        }
    }

    /// <summary>
    /// The stand-in's calls finish at once: the result is complete and the callback has run
    /// before Begin returns. End rethrows a failure.
    /// </summary>
    class SessionAsyncResult : IAsyncResult
    {
        object result;
        Exception error;
        object asyncState;
        System.Threading.ManualResetEvent waitHandle;

        public static IAsyncResult Run(Func<object> work, AsyncCallback callback, object asyncState)
        {
            SessionAsyncResult asyncResult = new SessionAsyncResult();
            asyncResult.asyncState = asyncState;
            try
            {
                asyncResult.result = work();
            }
            catch (Exception e)
            {
                asyncResult.error = e;
            }
            if (callback != null)
            {
                callback(asyncResult);
            }
            return asyncResult;
        }

        public static object End(IAsyncResult result)
        {
            SessionAsyncResult asyncResult = (SessionAsyncResult)result;
            if (asyncResult.error != null)
            {
                throw asyncResult.error;
            }
            return asyncResult.result;
        }

        public object AsyncState
        {
            get { return asyncState; }
        }

        public System.Threading.WaitHandle AsyncWaitHandle
        {
            get
            {
                if (waitHandle == null)
                {
                    waitHandle = new System.Threading.ManualResetEvent(true);
                }
                return waitHandle;
            }
        }

        public bool CompletedSynchronously
        {
            get { return true; }
        }

        public bool IsCompleted
        {
            get { return true; }
        }
    }
}
