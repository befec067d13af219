/*
 * Stand-in for Unity Netcode (with Unity.Collections' Allocator): this process is the host, so a
 * named message to the server or to all goes at once to the handler registered under its name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Collections
{
    public enum Allocator { Temp = 2 }
}

namespace Unity.Netcode
{
    public class NetworkManager
    {
        public const ulong ServerClientId = 0;
        public static NetworkManager Singleton { get; private set; }
        public bool IsServer { get; private set; }
        public CustomMessagingManager CustomMessagingManager { get; private set; }
        public NetworkSpawnManager SpawnManager { get; private set; }

        public bool StartHost()
        {
            Singleton = this;
            IsServer = true;
            CustomMessagingManager = new CustomMessagingManager();
            SpawnManager = new NetworkSpawnManager();
            return true;
        }
    }

    public class NetworkSpawnManager
    {
        public readonly Dictionary<ulong, NetworkObject> SpawnedObjects = new Dictionary<ulong, NetworkObject>();
    }

    public class CustomMessagingManager
    {
        public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);

        private readonly Dictionary<string, HandleNamedMessageDelegate> _handlers = new Dictionary<string, HandleNamedMessageDelegate>();

        public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback) => _handlers[name] = callback;

        /// <summary>The only client in this process is the host, so only messages for it arrive.</summary>
        public void SendNamedMessage(string name, ulong clientId, FastBufferWriter messageStream)
        {
            // Unlike Netcode, delivery is immediate and in-process, and messages for any client
            // but the host are dropped.
            if (clientId == NetworkManager.ServerClientId) SendNamedMessageToAll(name, messageStream);
        }

        public void SendNamedMessageToAll(string name, FastBufferWriter messageStream)
        {
            if (_handlers.TryGetValue(name, out var handler))
                handler(NetworkManager.ServerClientId, new FastBufferReader(messageStream.Values));
        }
    }

    public struct FastBufferWriter : IDisposable
    {
        internal readonly List<object> Values;
        /// <summary>
        /// Size and allocator are ignored; values are kept as boxed objects with no capacity limit.
        /// </summary>
        public FastBufferWriter(int size, Collections.Allocator allocator) => Values = new List<object>();
        public void WriteValueSafe<T>(in T value) where T : unmanaged => Values.Add(value);
        public void Dispose() { }
    }

    public struct FastBufferReader
    {
        private readonly List<object> _values;
        private int _position;
        internal FastBufferReader(List<object> values) { _values = values; _position = 0; }
        /// <summary>
        /// Values come back by position; reading the wrong type throws InvalidCastException instead
        /// of reinterpreting bytes.
        /// </summary>
        public void ReadValueSafe<T>(out T value) where T : unmanaged => value = (T)_values[_position++];
    }

    public class NetworkObject : MonoBehaviour
    {
        private static ulong _nextId = 1;
        public ulong NetworkObjectId { get; private set; }

        public void Spawn()
        {
            NetworkObjectId = _nextId++;
            NetworkManager.Singleton.SpawnManager.SpawnedObjects[NetworkObjectId] = this;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkObject NetworkObject => GetComponent<NetworkObject>();
        public ulong NetworkObjectId => NetworkObject.NetworkObjectId;
    }
}
