// Stand-in for Unity Netcode (Unity.Netcode): the network manager's host flag, network objects and
// references to them, and network behaviours. There is no network: this process is the host.
namespace Unity.Netcode
{
    using UnityEngine;

    public sealed class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public bool IsHost { get; set; } = true;

        private void Awake() { Singleton = this; }
    }

    public sealed class NetworkObject : MonoBehaviour
    {
        public bool IsSpawned { get; set; } = true;
    }

    public struct NetworkObjectReference
    {
        private readonly NetworkObject _target;

        public NetworkObjectReference(NetworkObject networkObject) { _target = networkObject; }

        public bool TryGet(out NetworkObject networkObject)
        {
            networkObject = _target;
            return networkObject != null;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkObject NetworkObject => GetComponent<NetworkObject>();
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
    }
}
