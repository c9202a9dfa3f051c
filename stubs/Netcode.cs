// Stand-in for Unity Netcode for GameObjects (Unity.Netcode): one process plays every client, so
// spawning, ownership and RPCs take effect at once on the local objects.
namespace Unity.Netcode
{
    public class NetworkManager
    {
        public static NetworkManager Singleton { get; set; }
        public bool IsServer, IsHost;
        public ulong LocalClientId;
    }

    public struct NetworkObjectReference
    {
        public NetworkObject obj;
        public static implicit operator NetworkObjectReference(NetworkObject o) { return new NetworkObjectReference { obj = o }; }
    }

    public class NetworkObject : UnityEngine.MonoBehaviour
    {
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }
        public void Spawn(bool destroyWithScene = false) { IsSpawned = true; OwnerClientId = 0; }
        /// <summary>
        /// There is no server or spawn check here; Netcode for GameObjects throws when
        /// ChangeOwnership is called on a client.
        /// </summary>
        public void ChangeOwnership(ulong newOwnerClientId) { OwnerClientId = newOwnerClientId; }
        public void Despawn(bool destroy = true)
        {
            IsSpawned = false;
            if (destroy) Destroy(gameObject);
        }
    }

    public class NetworkBehaviour : UnityEngine.MonoBehaviour
    {
        public NetworkObject NetworkObject { get { return GetComponent<NetworkObject>(); } }
        public bool IsServer { get { return NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer; } }
        public ulong OwnerClientId { get { var n = NetworkObject; return n != null ? n.OwnerClientId : 0; } }
        public bool IsOwner { get { return NetworkManager.Singleton != null && OwnerClientId == NetworkManager.Singleton.LocalClientId; } }
    }
}
