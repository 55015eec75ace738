// Stand-in for Photon's cloud: the in-process game server with its regions and rooms, where the host and the tests
// play the other clients.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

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
