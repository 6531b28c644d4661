// Stand-in for Unity Netcode and Unity.Collections: every peer lives in this process, and a named
// message is handed as bytes to the handler of the peer it is addressed to.
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace Unity.Collections
{
    public enum Allocator { Temp }
}

namespace Unity.Netcode
{
    public class NetworkManager
    {
        public const ulong ServerClientId = 0;
        public static NetworkManager Singleton;
        public bool IsListening, IsServer, IsConnectedClient;
        public CustomMessagingManager CustomMessagingManager;
        public IEnumerable<ulong> ConnectedClientsIds => CustomMessagingManager.Peers.Keys;

        public void StartHost() => Start(ServerClientId, true);
        public void StartClient(ulong id) => Start(id, false);

        private void Start(ulong id, bool server)
        {
            Singleton = this;
            IsListening = IsConnectedClient = true;
            IsServer = server;
            CustomMessagingManager = new CustomMessagingManager(id);
        }

        public void Shutdown()
        {
            IsListening = IsServer = IsConnectedClient = false;
            CustomMessagingManager.Leave();
        }
    }

    public class CustomMessagingManager
    {
        public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);

        internal static readonly Dictionary<ulong, CustomMessagingManager> Peers = new Dictionary<ulong, CustomMessagingManager>();
        private readonly Dictionary<string, HandleNamedMessageDelegate> _handlers = new Dictionary<string, HandleNamedMessageDelegate>();
        private readonly ulong _id;

        public CustomMessagingManager(ulong localClientId)
        {
            _id = localClientId;
            Peers[localClientId] = this;
        }

        internal void Leave() => Peers.Remove(_id);
        public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate handler) => _handlers[name] = handler;
        public void UnregisterNamedMessageHandler(string name) => _handlers.Remove(name);

        /// <summary>
        /// The handler runs at once, inside this call, and a message without a peer or handler is
        /// dropped; in Unity Netcode a message goes through the transport and arrives later.
        /// </summary>
        public void SendNamedMessage(string name, ulong clientId, FastBufferWriter writer)
        {
            if (Peers.TryGetValue(clientId, out CustomMessagingManager peer) && peer._handlers.TryGetValue(name, out HandleNamedMessageDelegate h))
                h(_id, new FastBufferReader(writer.ToArray()));
        }
    }

    public class FastBufferWriter : IDisposable
    {
        private readonly List<byte> _bytes = new List<byte>();
        /// <summary>
        /// Size, allocator and maximum size are ignored, so the buffer grows without limit.
        /// </summary>
        public FastBufferWriter(int size, Allocator allocator, int maxSize) { }
        public void WriteValueSafe(byte value) => _bytes.Add(value);
        public void WriteValueSafe(bool value) => _bytes.Add(value ? (byte)1 : (byte)0);
        public void WriteValueSafe(int value) => _bytes.AddRange(BitConverter.GetBytes(value));

        public byte[] ToArray() => _bytes.ToArray();
        public void Dispose() { }
    }

    public class FastBufferReader
    {
        private readonly byte[] _bytes;
        public FastBufferReader(byte[] bytes) { _bytes = bytes; }
        public int Position { get; private set; }
        public int Length => _bytes.Length;

        public void ReadValueSafe(out byte value) => value = _bytes[Take(1)];
        public void ReadValueSafe(out bool value) => value = _bytes[Take(1)] != 0;
        public void ReadValueSafe(out int value) => value = BitConverter.ToInt32(_bytes, Take(4));

        private int Take(int n)
        {
            if (Position + n > Length) throw new OverflowException("Reading past the end of the buffer");
            Position += n;
            return Position - n;
        }
    }
}
