// Stand-in for Unity Netcode for GameObjects, not Netcode: one host in this process is server, client
// and owner of what it spawns, and an RPC runs its body here. Nothing goes over a network.
using System;
using System.Linq;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public bool IsListening { get; set; }

        public void StartHost()
        {
            Singleton = this;
            IsListening = true;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsOwner { get; internal set; }
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
    }

    public class NetworkObject : MonoBehaviour
    {
        public void Spawn()
        {
            foreach (var behaviour in gameObject.components.OfType<NetworkBehaviour>())
            {
                behaviour.IsOwner = true;
                behaviour.OnNetworkSpawn();
            }
        }
    }

    public enum NetworkVariableReadPermission { Everyone }
    public enum NetworkVariableWritePermission { Owner }

    public class NetworkVariable<T>
    {
        private T value;
        public Action<T, T> OnValueChanged;

        public NetworkVariable(T value, NetworkVariableReadPermission readPerm, NetworkVariableWritePermission writePerm) => this.value = value;

        public T Value
        {
            get => value;
            // Every write raises OnValueChanged, even a write of an equal value, and the
            // permissions are ignored; Netcode skips an unchanged value and rejects a write its
            // permissions forbid.
            set
            {
                var previous = this.value;
                this.value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    public class ClientRpcAttribute : Attribute { }
}
