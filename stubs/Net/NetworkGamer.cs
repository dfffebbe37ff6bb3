// Stand-in for Xbox LIVE / system-link session members (Microsoft.Xna.Framework.Net, not in MonoGame):
// a NetworkGamer is one console's view of a gamer in an in-process session.
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// One gamer of a shared session as all consoles see it: ready flag and packet inbox.
    /// </summary>
    class GamerEntry
    {
        public string Gamertag;
        public bool IsReady;
        public bool HasLeft;
        public NetworkSession Home;
        public SignedInGamer SignedInGamer;
        public readonly Queue<Packet> Inbox = new Queue<Packet>();
    }

    class Packet
    {
        public byte[] Data;
        public GamerEntry Sender;
    }

    public class NetworkGamer : Gamer
    {
        internal readonly GamerEntry entry;
        internal readonly NetworkSession session;

        internal NetworkGamer(NetworkSession session, GamerEntry entry)
            : base(entry.Gamertag)
        {
            this.session = session;
            this.entry = entry;
        }

        public bool IsReady
        {
            get { return entry.IsReady; }
        }

        public bool IsHost
        {
            get { return session.HostEntry == entry; }
        }

        /// <summary>
        /// True for gamers playing on the console that owns this view.
        /// </summary>
        public bool IsLocal
        {
            get { return entry.Home == session; }
        }

        // No voice chat here.
        public bool HasVoice
        {
            get { return false; }
        }

        public bool IsTalking
        {
            get { return false; }
        }

        public bool IsMutedByLocalUser
        {
            get { return false; }
        }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        internal LocalNetworkGamer(NetworkSession session, GamerEntry entry)
            : base(session, entry)
        {
        }

        public SignedInGamer SignedInGamer
        {
            get { return entry.SignedInGamer; }
        }

        /// <summary>
        /// Every console sees the change at once.
        /// </summary>
        public new bool IsReady
        {
            get { return entry.IsReady; }
            set { entry.IsReady = value; }
        }

        public bool IsDataAvailable
        {
            get { return entry.Inbox.Count > 0; }
        }

        /// <summary>
        /// Queues the packet for every gamer in the session, this one included, and empties the writer.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            session.Send(entry, data.TakeData(), null);
        }

        /// <summary>
        /// Queues the packet for the one gamer named, and empties the writer.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            session.Send(entry, data.TakeData(), recipient.entry);
        }

        /// <summary>
        /// Loads the oldest queued packet into the reader; throws InvalidOperationException when none is queued.
        /// </summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            Packet packet = entry.Inbox.Dequeue();
            data.Load(packet.Data);
            sender = session.ViewOf(packet.Sender);
            return packet.Data.Length;
        }
    }
}
