// Stand-in for Photon's cloud: the in-process game server with its regions and rooms, where the host and the tests
// play the other clients.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Photon
{
    public static class PhotonServer
    {
        /// <summary>The regions, nearest first.</summary>
        public static readonly string[] Regions = { "eu", "ru", "rue", "tr", "za", "in", "asia", "jp", "kr", "au", "us", "usw", "cae", "sa" };

        internal static readonly List<Room> Rooms = new List<Room>();

        /// <summary>While down, a connection fails as if the server's address could not be resolved.</summary>
        public static bool Down { get; set; }

        /// <summary>Another client's room: it is in the room as its master client.</summary>
        public static Room OpenRoom(string name, string region, Hashtable properties, int maxPlayers, string masterNickName)
        {
            var room = new Room(name, new RoomOptions { MaxPlayers = maxPlayers, CustomRoomProperties = properties }, region);
            room.players.Add(new Player(room.nextActor++, masterNickName, false));
            Rooms.Add(room);
            return room;
        }

        /// <summary>Another client joins the room we are in.</summary>
        public static Player Join(string nickName)
        {
            var room = PhotonNetwork.CurrentRoom;
            var player = new Player(room.nextActor++, nickName, false);
            room.players.Add(player);
            PhotonNetwork.Later(() => PhotonNetwork.Callback(c => c.OnPlayerEnteredRoom(player)));
            return player;
        }

        /// <summary>Another client of our room, by its nickname.</summary>
        public static Player Find(string nickName) => PhotonNetwork.CurrentRoom?.players.FirstOrDefault(p => !p.IsLocal && p.NickName == nickName);

        /// <summary>Another client leaves our room; the objects it instantiated go with it.</summary>
        public static void Leave(Player player)
        {
            foreach (var view in UnityEngine.Object.FindObjectsOfType<PhotonView>(true).Where(v => v.Owner == player))
                PhotonNetwork.PrefabPool.Destroy(view.transform.root.gameObject);
            PhotonNetwork.Exit(PhotonNetwork.CurrentRoom, player);
        }

        /// <summary>Another client instantiates a prefab of the pool: our copy of it is that client's, not ours.</summary>
        public static GameObject Instantiate(Player player, string prefabName, Vector3 position)
            => PhotonNetwork.Spawn(prefabName, position, Quaternion.identity, player);

        /// <summary>Another client raises an event for every client of the room.</summary>
        public static void RaiseEvent(Player player, byte eventCode, object content)
            => PhotonNetwork.Deliver(new EventData { Code = eventCode, CustomData = content, Sender = player.ActorNumber });

        /// <summary>The server ends our connection.</summary>
        public static void Drop(DisconnectCause cause) => PhotonNetwork.Drop(cause);

        internal static int Ping(string region) => 20 + 15 * Array.IndexOf(Regions, region);

        internal static void Reset()
        {
            Rooms.Clear();
            Down = false;
        }
    }
}
