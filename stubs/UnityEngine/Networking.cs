// Stand-in for the engine's networking layer: plain, just what the plug-in calls (the game runs as the host).
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    [Serializable]
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        public uint Value;

        public NetworkInstanceId(uint value) => Value = value;

        public bool IsEmpty() => Value == 0;

        public bool Equals(NetworkInstanceId other) => Value == other.Value;

        public override bool Equals(object obj) => obj is NetworkInstanceId other && Equals(other);

        public override int GetHashCode() => (int)Value;

        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.Value == b.Value;

        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.Value != b.Value;

        public override string ToString() => Value.ToString();
    }

    public static class NetworkServer
    {
        private static readonly Dictionary<NetworkInstanceId, NetworkIdentity> table = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        private static uint lastId;

        /// <summary>
        /// Fixed to true here, so isServer is always true; in Unity's networking this is true only
        /// while a server is listening.
        /// </summary>
        public static bool active { get; set; } = true;

        // Every object given a netId, by that id.
        public static IReadOnlyDictionary<NetworkInstanceId, NetworkIdentity> objects => table;

        // The object is already live: it only gets a netId (if it has a NetworkIdentity).
        public static void Spawn(GameObject obj)
        {
            NetworkIdentity identity = obj ? obj.GetComponent<NetworkIdentity>() : null;
            if (identity)
            {
                Register(identity);
            }
        }

        internal static void Register(NetworkIdentity identity)
        {
            if (identity.assignedId.IsEmpty())
            {
                identity.assignedId = new NetworkInstanceId(++lastId);
                table[identity.assignedId] = identity;
            }
        }

        internal static NetworkIdentity Find(NetworkInstanceId netId)
        {
            return table.TryGetValue(netId, out NetworkIdentity identity) && identity ? identity : null;
        }
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public bool localPlayerAuthority;
        public bool hasAuthority;

        // Runtime-only: a copy starts without an id.
        internal NetworkInstanceId assignedId;

        // A live networked object is on the network: it gets its id the first time one is asked for.
        public NetworkInstanceId netId
        {
            get
            {
                if (assignedId.IsEmpty() && gameObject.isLive)
                {
                    NetworkServer.Register(this);
                }
                return assignedId;
            }
        }

        public bool isServer => NetworkServer.active;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        protected delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

        private static readonly Dictionary<(Type, int), CmdDelegate> commands = new Dictionary<(Type, int), CmdDelegate>();

        public bool isServer => NetworkServer.active;

        public bool hasAuthority
        {
            get
            {
                NetworkIdentity identity = GetComponent<NetworkIdentity>();
                return identity && identity.hasAuthority;
            }
        }

        public NetworkInstanceId netId
        {
            get
            {
                NetworkIdentity identity = GetComponent<NetworkIdentity>();
                return identity ? identity.netId : default;
            }
        }

        /// <summary>
        /// This only assigns the field. dirtyBit is ignored and nothing is marked dirty or sent,
        /// unlike Unity's networking, which sets the dirty bit when the value changes.
        /// </summary>
        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            fieldValue = value;
        }

        protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
        {
            commands[(invokeClass, cmdHash)] = func;
        }

        // The command message travels to the server's copy of the object (here: the same world) and runs there.
        protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
        {
            NetworkReader reader = new NetworkReader(writer.ToArray());
            reader.ReadInt16();
            if (reader.ReadInt16() != NetworkMessageTypes.Command)
            {
                return;
            }
            int cmdHash = (int)reader.ReadPackedUInt32();
            NetworkIdentity target = NetworkServer.Find(reader.ReadNetworkId());
            if (!target)
            {
                return;
            }
            foreach (NetworkBehaviour behaviour in target.GetComponents<NetworkBehaviour>())
            {
                for (Type type = behaviour.GetType(); type != null; type = type.BaseType)
                {
                    if (commands.TryGetValue((type, cmdHash), out CmdDelegate handler))
                    {
                        handler(behaviour, reader);
                        return;
                    }
                }
            }
        }
    }

    internal static class NetworkMessageTypes
    {
        internal const short Command = 5;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
    }

    public class NetworkWriter
    {
        private readonly List<byte> bytes = new List<byte>();

        public int Position => bytes.Count;

        public byte[] ToArray() => bytes.ToArray();

        public void Write(byte value) => bytes.Add(value);

        public void Write(ushort value)
        {
            bytes.Add((byte)value);
            bytes.Add((byte)(value >> 8));
        }

        public void Write(short value) => Write((ushort)value);

        public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);

        // 7 bits per byte, low bits first; the high bit says another byte follows.
        public void WritePackedUInt32(uint value)
        {
            // Unity's networking packs uint32 values with its own byte ranges rather than this
            // 7-bit form, so bytes written here differ from its format; only this stub's
            // NetworkReader reads them back.
            while (value >= 0x80)
            {
                bytes.Add((byte)(value | 0x80));
                value >>= 7;
            }
            bytes.Add((byte)value);
        }
    }

    public class NetworkReader
    {
        private readonly byte[] buffer;

        public NetworkReader(byte[] buffer) => this.buffer = buffer;

        public int Position { get; private set; }

        public byte ReadByte()
        {
            if (Position >= buffer.Length)
            {
                throw new IndexOutOfRangeException("NetworkReader: read past the end of the message");
            }
            return buffer[Position++];
        }

        public ushort ReadUInt16()
        {
            int low = ReadByte();
            int high = ReadByte();
            return (ushort)(low | (high << 8));
        }

        public short ReadInt16() => (short)ReadUInt16();

        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());

        public uint ReadPackedUInt32()
        {
            uint value = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = ReadByte();
                value |= (uint)(b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                {
                    return value;
                }
            }
        }
    }
}
