// Stand-in for Unity Netcode for GameObjects (Unity.Netcode) and the Unity.Collections types the game uses,
// written from the game's callers. One process plays the host and all of its clients: RPCs are plain calls, each sent by the host (the server).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Unity.Collections
{
    public enum Allocator { Temp }

    public struct FixedString32Bytes : IEquatable<FixedString32Bytes>
    {
        private string text;
        /// <summary>
        /// This holds a string of any length, unlike Unity's FixedString32Bytes, which has room for
        /// only 29 bytes of UTF-8.
        /// </summary>
        public FixedString32Bytes(string value) { text = value; }
        public string Value => text ?? "";
        public static implicit operator FixedString32Bytes(string value) => new FixedString32Bytes(value);
        public bool Equals(FixedString32Bytes other) => Value == other.Value;
        public override bool Equals(object obj) => obj is FixedString32Bytes other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value;
    }
}

namespace Unity.Netcode
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute { public bool RequireOwnership = true; }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    public struct ClientRpcSendParams { public IReadOnlyList<ulong> TargetClientIds; }
    public struct ClientRpcParams { public ClientRpcSendParams Send; }
    public struct ServerRpcReceiveParams { public ulong SenderClientId; }
    public struct ServerRpcParams { public ServerRpcReceiveParams Receive; }

    public enum NetworkVariableReadPermission { Everyone }
    public enum NetworkVariableWritePermission { Server }

    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);
        public OnValueChangedDelegate OnValueChanged;
        private T value;

        /// <summary>
        /// The permission arguments are ignored, so any caller may set Value. Netcode refuses a
        /// write from a client without write permission.
        /// </summary>
        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            this.value = value;
        }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                T previous = this.value;
                this.value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public bool IsServer { get; private set; }
        public bool IsListening { get; private set; }
        public const ulong ServerClientId = 0;
        /// <summary>
        /// LocalClientId is fixed at 0, the host's id, so IsOwner holds only for objects owned by
        /// client 0. In Netcode, a connected client reports its own assigned id.
        /// </summary>
        public ulong LocalClientId => 0;
        public IReadOnlyList<ulong> ConnectedClientsIds => connectedClients;
        private readonly List<ulong> connectedClients = new List<ulong>();
        private ulong nextClientId = 1;

        private void Awake()
        {
            Singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            if (Singleton == this) Singleton = null;
        }

        public bool StartHost()
        {
            IsServer = IsListening = true;
            connectedClients.Clear();
            connectedClients.Add(LocalClientId);
            return true;
        }

        /// <summary>Stand-in only: another device connects to this host; returns its client id.</summary>
        public ulong ConnectClient()
        {
            ulong id = nextClientId++;
            connectedClients.Add(id);
            return id;
        }

        public void Shutdown()
        {
            IsServer = IsListening = false;
            connectedClients.Clear();
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }
        public bool IsOwner => NetworkManager.Singleton != null && OwnerClientId == NetworkManager.Singleton.LocalClientId;

        public void SpawnWithOwnership(ulong clientId)
        {
            OwnerClientId = clientId;
            IsSpawned = true;
        }

        public void Despawn(bool destroy = true)
        {
            if (!IsSpawned) return;
            IsSpawned = false;
            if (destroy) Destroy(gameObject);
        }
    }

    public struct NetworkObjectReference
    {
        private readonly NetworkObject networkObject;
        /// <summary>
        /// Any NetworkObject is accepted here, even a null or unspawned one, whereas Netcode's
        /// constructor throws for those. TryGet still fails unless the object is spawned.
        /// </summary>
        public NetworkObjectReference(NetworkObject networkObject) { this.networkObject = networkObject; }
        public static implicit operator NetworkObjectReference(NetworkObject networkObject) => new NetworkObjectReference(networkObject);

        public bool TryGet(out NetworkObject networkObject)
        {
            networkObject = this.networkObject != null && this.networkObject.IsSpawned ? this.networkObject : null;
            return networkObject != null;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => Unity.Netcode.NetworkManager.Singleton;
        public NetworkObject NetworkObject => GetComponent<NetworkObject>();
        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;
        public virtual void OnDestroy() { }
    }

    public interface IReaderWriter
    {
        void SerializeValue<T>(ref T value) where T : unmanaged;
    }

    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    public struct BufferSerializer<TReaderWriter> where TReaderWriter : IReaderWriter
    {
        private TReaderWriter implementation;
        public BufferSerializer(TReaderWriter implementation) { this.implementation = implementation; }
        public void SerializeValue<T>(ref T value) where T : unmanaged => implementation.SerializeValue(ref value);
    }

    public class FastBufferWriter
    {
        internal readonly MemoryStream Stream = new MemoryStream();
        /// <summary>
        /// The size and allocator are ignored and the stream grows as needed, whereas Netcode's
        /// writer has a fixed capacity.
        /// </summary>
        public FastBufferWriter(int size, Unity.Collections.Allocator allocator) { }

        public void WriteNetworkSerializable<T>(in T value) where T : INetworkSerializable
        {
            T copy = value;
            copy.NetworkSerialize(new BufferSerializer<ByteWriter>(new ByteWriter(this)));
        }

        public byte[] ToArray() => Stream.ToArray();
    }

    public class FastBufferReader
    {
        internal readonly MemoryStream Stream;
        public FastBufferReader(byte[] buffer, Unity.Collections.Allocator allocator) { Stream = new MemoryStream(buffer); }

        public void ReadNetworkSerializable<T>(out T value) where T : INetworkSerializable, new()
        {
            value = new T();
            value.NetworkSerialize(new BufferSerializer<ByteReader>(new ByteReader(this)));
        }
    }

    public struct ByteWriter : IReaderWriter
    {
        private readonly FastBufferWriter writer;
        public ByteWriter(FastBufferWriter writer) { this.writer = writer; }
        public void SerializeValue<T>(ref T value) where T : unmanaged
            => writer.Stream.Write(MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref value, 1)));
    }

    public struct ByteReader : IReaderWriter
    {
        private readonly FastBufferReader reader;
        public ByteReader(FastBufferReader reader) { this.reader = reader; }
        public void SerializeValue<T>(ref T value) where T : unmanaged
            => reader.Stream.ReadExactly(MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref value, 1)));
    }
}
