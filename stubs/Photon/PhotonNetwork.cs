// Stand-in for Photon PUN's client and the game server it talks to: an in-process server with a few named regions,
// rooms per region, and callbacks that reach every enabled MonoBehaviourPunCallbacks on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        /// <summary>The stand-in server's regions, nearest first.</summary>
        internal static readonly string[] Regions = { "eu", "ru", "rue", "tr", "za", "in", "asia", "jp", "kr", "au", "us", "usw", "cae", "sa" };
        internal const string BEST_REGION_KEY = "PUNCloudBestRegion";

        private static readonly List<(int frame, Action call)> _pending = new List<(int, Action)>();
        internal static readonly List<Room> Rooms = new List<Room>();
        private static string _region;
        private static bool _inLobby;
        private static AsyncOperation _levelLoading;

        static PhotonNetwork()
        {
            Engine.Ticked += Dispatch;
            Engine.Resetting += Reset;
        }

        public static bool AutomaticallySyncScene { get; set; }

        public static int MaxResendsBeforeDisconnect { get; set; }

        public static int QuickResends { get; set; }

        public static int SendRate { get; set; }

        public static int SerializationRate { get; set; }

        public static string NickName { get; set; } = string.Empty;

        public static IPunPrefabPool PrefabPool { get; set; } = new DefaultPool();

        public static Player LocalPlayer { get; private set; } = new Player(-1, null, true);

        public static bool IsConnected { get; private set; }

        public static bool IsConnectedAndReady => IsConnected && _region != null;

        public static string CloudRegion => _region == null ? null : _region + "/*";

        /// <summary>"region;ping;all regions", kept like Photon keeps it once a first connection found the best region.</summary>
        public static string BestRegionSummaryInPreferences => PlayerPrefs.GetString(BEST_REGION_KEY, null);

        public static Room CurrentRoom { get; private set; }

        public static bool InLobby => _inLobby;

        public static bool IsMasterClient => CurrentRoom == null || CurrentRoom.MasterClient == LocalPlayer;

        public static float LevelLoadingProgress => _levelLoading?.progress ?? 0f;

        public static bool ConnectUsingSettings()
        {
            if (IsConnected)
                return false;
            if (BestRegionSummaryInPreferences == null)
                PlayerPrefs.SetString(BEST_REGION_KEY, $"{Regions[0]};{Ping(Regions[0])};{string.Join(",", Regions)}");
            return ConnectToRegion(BestRegionSummaryInPreferences.Split(';')[0]);
        }

        public static bool ConnectToRegion(string region)
        {
            if (IsConnected || !Regions.Contains(region))
                return false;
            IsConnected = true;
            Later(() =>
            {
                _region = region;
                Callback(c => c.OnConnectedToMaster());
            });
            return true;
        }

        public static void Disconnect() => Drop(DisconnectCause.DisconnectByClientLogic);

        public static bool JoinLobby()
        {
            if (!IsConnectedAndReady || CurrentRoom != null)
                return false;
            _inLobby = true;
            Later(() => Callback(c => c.OnRoomListUpdate(RoomList())));
            return true;
        }

        public static bool LeaveLobby()
        {
            var wasIn = _inLobby;
            _inLobby = false;
            return wasIn;
        }

        public static bool CreateRoom(string roomName, RoomOptions roomOptions)
        {
            if (!IsConnectedAndReady || CurrentRoom != null || Rooms.Any(r => r.Name == roomName && r.Region == _region))
                return false;
            var room = new Room(roomName, roomOptions ?? new RoomOptions(), _region);
            Rooms.Add(room);
            Enter(room);
            Later(() => Callback(c => c.OnCreatedRoom()));
            Later(() => Callback(c => c.OnJoinedRoom()));
            return true;
        }

        public static bool JoinRoom(string roomName)
        {
            var room = Rooms.FirstOrDefault(r => r.Name == roomName && r.Region == _region);
            if (!IsConnectedAndReady || CurrentRoom != null || room == null || !room.IsOpen
                || room.MaxPlayers > 0 && room.PlayerCount >= room.MaxPlayers)
                return false;
            Enter(room);
            Later(() => Callback(c => c.OnJoinedRoom()));
            return true;
        }

        public static bool LeaveRoom(bool becomeInactive = true)
        {
            var room = CurrentRoom;
            if (room == null)
                return false;
            Exit(room, LocalPlayer);
            CurrentRoom = null;
            LocalPlayer.ActorNumber = -1;
            Later(() => Callback(c => c.OnLeftRoom()));
            return true;
        }

        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (CurrentRoom == null)
                return false;
            var receivers = raiseEventOptions?.Receivers ?? ReceiverGroup.Others;
            if (receivers == ReceiverGroup.All || receivers == ReceiverGroup.MasterClient && IsMasterClient)
                Deliver(new EventData { Code = eventCode, CustomData = eventContent, Sender = LocalPlayer.ActorNumber });
            return true;
        }

        public static void LoadLevel(int levelNumber)
        {
            if (AutomaticallySyncScene && CurrentRoom != null && IsMasterClient)
                CurrentRoom.CustomProperties["curScn"] = levelNumber;
            _levelLoading = SceneManager.LoadSceneAsync(levelNumber);
        }

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation)
            => CurrentRoom == null ? null : Spawn(prefabName, position, rotation, LocalPlayer);

        public static GameObject InstantiateRoomObject(string prefabName, Vector3 position, Quaternion rotation)
            => CurrentRoom == null || !IsMasterClient ? null : Spawn(prefabName, position, rotation, null);

        public static void Destroy(GameObject targetGo) => PrefabPool.Destroy(targetGo);

        // The server's side

        internal static void Later(Action call) => _pending.Add((Time.frameCount, call));

        internal static void Deliver(EventData photonEvent)
            => Later(() => Callback(c => (c as IOnEventCallback)?.OnEvent(photonEvent)));

        internal static void Drop(DisconnectCause cause)
        {
            if (!IsConnected)
                return;
            if (CurrentRoom != null)
                Exit(CurrentRoom, LocalPlayer);
            CurrentRoom = null;
            IsConnected = _inLobby = false;
            _region = null;
            Later(() => Callback(c => c.OnDisconnected(cause)));
        }

        internal static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, Player owner)
        {
            var instance = PrefabPool.Instantiate(prefabName, position, rotation);
            if (instance == null)
                return null;
            foreach (var view in instance.GetComponentsInChildren<PhotonView>(true))
                view.Owner = owner;
            instance.SetActive(true);
            return instance;
        }

        internal static void Callback(Action<MonoBehaviourPunCallbacks> call)
        {
            foreach (var target in UnityEngine.Object.FindObjectsOfType<MonoBehaviourPunCallbacks>().Where(t => t.isActiveAndEnabled))
            {
                try
                {
                    call(target);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Engine.Exceptions.Add(e);
                }
            }
        }

        internal static List<RoomInfo> RoomList() => Rooms.Where(r => r.Region == _region && r.IsVisible).Cast<RoomInfo>().ToList();

        private static void Enter(Room room)
        {
            LocalPlayer.ActorNumber = room.nextActor++;
            room.players.Add(LocalPlayer);
            CurrentRoom = room;
            _inLobby = false;
        }

        internal static void Exit(Room room, Player player)
        {
            var wasMaster = room.MasterClient == player;
            room.players.Remove(player);
            if (room.PlayerCount == 0)
                Rooms.Remove(room);
            else if (room == CurrentRoom && player != LocalPlayer)
            {
                Later(() => Callback(c => c.OnPlayerLeftRoom(player)));
                if (wasMaster)
                    Later(() => Callback(c => c.OnMasterClientSwitched(room.MasterClient)));
            }
        }

        private static int Ping(string region) => 20 + 15 * Array.IndexOf(Regions, region);

        private static void Dispatch()
        {
            var due = _pending.Where(p => p.frame < Time.frameCount).ToList();
            _pending.RemoveAll(due.Contains);
            foreach (var (_, call) in due)
                call();
        }

        private static void Reset()
        {
            _pending.Clear();
            Rooms.Clear();
            _region = null;
            _inLobby = false;
            _levelLoading = null;
            IsConnected = false;
            CurrentRoom = null;
            NickName = string.Empty;
            LocalPlayer = new Player(-1, null, true);
            PrefabPool = new DefaultPool();
        }
    }
}
