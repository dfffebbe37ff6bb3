using Microsoft.Xna.Framework.Net;

namespace quarato.XNA.Networking
{
    /// <summary>
    /// A network message: a one-byte header naming its type, then whatever the type carries.
    /// Receivers read the header with ReadHeader, then the body with the type's Read.
    /// </summary>
    public class MultiplayerMessage
    {
        public enum MessageType
        {
            GameSettings,
            PlayerSettings,
            PlayerList,
            Leaderboards,
            MultipurposeIntegerNOP,
            PlayerReady,
            HostSaidGo,
            ControlUpdate,
            DropTorchAtBase,
            DropTorch,
            GotTorch,
            WhoIsTagged
        }

        public MessageType MsgType;

        public virtual void Write(PacketWriter writer)
        {
            writer.Write((byte)MsgType);
        }

        /// <summary>
        /// Reads the body; the header has already been read by ReadHeader.
        /// </summary>
        public virtual void Read(PacketReader reader)
        {
        }

        public static MessageType ReadHeader(PacketReader reader)
        {
            return (MessageType)reader.ReadByte();
        }
    }
}
