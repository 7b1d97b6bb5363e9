// Stand-in for Unity Netcode for GameObjects (Unity.Netcode) and the Unity.Collections types the game uses,
// written from the game's callers. One process plays the host and all of its clients: RPCs are plain calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Unity.Collections
{
    public enum Allocator { Temp, Persistent }

    public struct FixedString32Bytes : IEquatable<FixedString32Bytes>
    {
        private string text;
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

    public enum NetworkVariableReadPermission { Everyone, Owner }
    public enum NetworkVariableWritePermission { Server, Owner }

    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);
        public OnValueChangedDelegate OnValueChanged;
        private T value;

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
        public bool IsHost { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsListening { get; private set; }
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
            IsServer = IsHost = IsClient = IsListening = true;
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
            IsServer = IsHost = IsClient = IsListening = false;
            connectedClients.Clear();
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        private static ulong nextObjectId = 1;
        public ulong NetworkObjectId { get; private set; }
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }
        public bool IsOwner => NetworkManager.Singleton != null && OwnerClientId == NetworkManager.Singleton.LocalClientId;

        public void Spawn(bool destroyWithScene = false) => SpawnWithOwnership(0, destroyWithScene);

        public void SpawnWithOwnership(ulong clientId, bool destroyWithScene = false)
        {
            OwnerClientId = clientId;
            NetworkObjectId = nextObjectId++;
            IsSpawned = true;
            foreach (NetworkBehaviour behaviour in GetComponents<NetworkBehaviour>()) behaviour.OnNetworkSpawn();
        }

        public void Despawn(bool destroy = true)
        {
            if (!IsSpawned) return;
            IsSpawned = false;
            foreach (NetworkBehaviour behaviour in GetComponents<NetworkBehaviour>()) behaviour.OnNetworkDespawn();
            if (destroy) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            IsSpawned = false;
        }
    }

    public struct NetworkObjectReference
    {
        private readonly NetworkObject networkObject;
        public NetworkObjectReference(NetworkObject networkObject) { this.networkObject = networkObject; }
        public static implicit operator NetworkObjectReference(NetworkObject networkObject) => new NetworkObjectReference(networkObject);
        public static implicit operator NetworkObjectReference(GameObject gameObject) => new NetworkObjectReference(gameObject.GetComponent<NetworkObject>());

        public bool TryGet(out NetworkObject networkObject, NetworkManager networkManager = null)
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
        public bool IsClient => NetworkManager != null && NetworkManager.IsClient;
        public bool IsHost => NetworkManager != null && NetworkManager.IsHost;
        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
        public ulong OwnerClientId => NetworkObject != null ? NetworkObject.OwnerClientId : 0;

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
        public virtual void OnDestroy() { }
    }

    public interface IReaderWriter
    {
        bool IsReader { get; }
        bool IsWriter { get; }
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
        public bool IsReader => implementation.IsReader;
        public bool IsWriter => implementation.IsWriter;
        public void SerializeValue<T>(ref T value) where T : unmanaged => implementation.SerializeValue(ref value);
    }

    public class FastBufferWriter
    {
        internal readonly MemoryStream Stream = new MemoryStream();
        public FastBufferWriter(int size, Unity.Collections.Allocator allocator) { }

        public void WriteNetworkSerializable<T>(in T value) where T : INetworkSerializable
        {
            T copy = value;
            copy.NetworkSerialize(new BufferSerializer<BufferSerializerWriter>(new BufferSerializerWriter(this)));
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
            value.NetworkSerialize(new BufferSerializer<BufferSerializerReader>(new BufferSerializerReader(this)));
        }
    }

    public struct BufferSerializerWriter : IReaderWriter
    {
        private readonly FastBufferWriter writer;
        public BufferSerializerWriter(FastBufferWriter writer) { this.writer = writer; }
        public bool IsReader => false;
        public bool IsWriter => true;
        public void SerializeValue<T>(ref T value) where T : unmanaged
            => writer.Stream.Write(MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref value, 1)));
    }

    public struct BufferSerializerReader : IReaderWriter
    {
        private readonly FastBufferReader reader;
        public BufferSerializerReader(FastBufferReader reader) { this.reader = reader; }
        public bool IsReader => true;
        public bool IsWriter => false;
        public void SerializeValue<T>(ref T value) where T : unmanaged
            => reader.Stream.ReadExactly(MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref value, 1)));
    }
}
