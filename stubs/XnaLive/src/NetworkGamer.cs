// Stand-in for XNA 4.0 Net NetworkGamer and LocalNetworkGamer (one session object's view of a gamer).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkGamer : Gamer
    {
        internal readonly NetworkSession viewer;
        internal readonly LocalNetworkGamer owner;

        internal NetworkGamer(NetworkSession viewer, LocalNetworkGamer owner)
        {
            this.viewer = viewer;
            this.owner = owner ?? (LocalNetworkGamer)this;
            if (owner != null) Gamertag = owner.Gamertag;
        }

        public byte Id { get { return owner.id; } }
        public bool IsLocal { get { return owner == this; } }
        public bool IsHost { get { return viewer.hub.host == owner.viewer; } }
        public bool IsReady { get { return owner.ready; } set { owner.ready = value; } }
        /// <summary>
        /// Always zero here; XNA reports the measured latency to that gamer.
        /// </summary>
        public TimeSpan RoundtripTime { get { return TimeSpan.Zero; } }
    }

    public sealed class LocalNetworkGamer : NetworkGamer
    {
        internal readonly SignedInGamer signedInGamer;
        internal readonly byte id;
        internal volatile bool ready;
        internal readonly Queue<KeyValuePair<byte[], NetworkGamer>> inbox = new Queue<KeyValuePair<byte[], NetworkGamer>>();

        internal LocalNetworkGamer(NetworkSession session, SignedInGamer signedInGamer, byte id)
            : base(session, null)
        {
            this.signedInGamer = signedInGamer;
            this.id = id;
            Gamertag = signedInGamer.Gamertag;
        }

        public SignedInGamer SignedInGamer { get { return signedInGamer; } }

        public bool IsDataAvailable { get { lock (NetworkSession.Sync) return inbox.Count > 0; } }

        /// <summary>
        /// The options are ignored: delivery goes through an in-process queue, so every packet
        /// arrives in order whatever was asked.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options) { viewer.Send(data.TakeData(), null); }

        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient) { viewer.Send(data.TakeData(), recipient); }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<byte[], NetworkGamer> packet;
            lock (NetworkSession.Sync)
            {
                if (inbox.Count == 0) { sender = null; return 0; }
                packet = inbox.Dequeue();
            }
            data.Fill(packet.Key);
            sender = packet.Value;
            return packet.Key.Length;
        }

        /// <summary>
        /// Empty here; XNA turns voice chat with that gamer on or off.
        /// </summary>
        public void EnableSendVoice(NetworkGamer remoteGamer, bool enable) { }
    }
}
