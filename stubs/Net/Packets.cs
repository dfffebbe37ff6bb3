// Stand-in for the XNA packet streams (Microsoft.Xna.Framework.Net, not in MonoGame):
// plain binary streams over a MemoryStream (BinaryWriter/BinaryReader semantics).
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Collects one packet. LocalNetworkGamer.SendData takes the bytes and empties the writer.
    /// </summary>
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        /// <summary>
        /// The packet written so far; the writer is left empty for the next one.
        /// </summary>
        internal byte[] TakeData()
        {
            Flush();
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    /// <summary>
    /// Reads one received packet; LocalNetworkGamer.ReceiveData refills it.
    /// </summary>
    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        internal void Load(byte[] data)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }
}
