// Stand-in for Photon PUN's components: callbacks base, views, the prefab pool and the handler's settings.
using System.Collections.Generic;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    /// <summary>
    /// Unlike PUN's class, this stub has no OnEnable or OnDisable, which in PUN add and remove the
    /// component as a callback target.
    /// </summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviour
    {
        public virtual void OnConnectedToMaster()
        {
        }

        public virtual void OnDisconnected(DisconnectCause cause)
        {
        }

        public virtual void OnRoomListUpdate(List<RoomInfo> roomList)
        {
        }

        public virtual void OnCreatedRoom()
        {
        }

        public virtual void OnCreateRoomFailed(short returnCode, string message)
        {
        }

        public virtual void OnJoinRoomFailed(short returnCode, string message)
        {
        }

        public virtual void OnJoinedRoom()
        {
        }

        public virtual void OnLeftRoom()
        {
        }

        public virtual void OnPlayerEnteredRoom(Player newPlayer)
        {
        }

        public virtual void OnPlayerLeftRoom(Player otherPlayer)
        {
        }

        public virtual void OnMasterClientSwitched(Player newMasterClient)
        {
        }
    }

    public class PhotonView : MonoBehaviour
    {
        private Player _owner;

        /// <summary>The owner's player; a view nobody instantiated over the network is the local player's.</summary>
        public Player Owner
        {
            get => _owner ?? PhotonNetwork.LocalPlayer;
            internal set => _owner = value;
        }

        public bool IsMine => Owner.IsLocal;
    }

    public class PhotonHandler : MonoBehaviour
    {
        public static int MaxDatagrams { get; set; }
    }

    public interface IPunPrefabPool
    {
        GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);

        void Destroy(GameObject gameObject);
    }

    /// <summary>Prefabs by name, from its cache or else from Resources; instances come back inactive.</summary>
    public class DefaultPool : IPunPrefabPool
    {
        public readonly Dictionary<string, GameObject> ResourceCache = new Dictionary<string, GameObject>();

        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            if (!ResourceCache.TryGetValue(prefabId, out var prefab))
            {
                prefab = Resources.Load<GameObject>(prefabId);
                if (prefab == null)
                {
                    Debug.LogError($"DefaultPool failed to load \"{prefabId}\".");
                    return null;
                }
                ResourceCache.Add(prefabId, prefab);
            }
            var wasActive = prefab.activeSelf;
            prefab.SetActive(false);
            var instance = Object.Instantiate(prefab, position, rotation);
            prefab.SetActive(wasActive);
            return instance;
        }

        public void Destroy(GameObject gameObject) => Object.Destroy(gameObject);
    }
}
