// Stand-in for Photon PUN's client: it connects to the in-process server (PhotonServer), and its callbacks reach every
// enabled MonoBehaviourPunCallbacks on a later frame.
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
        internal const string BEST_REGION_KEY = "PUNCloudBestRegion";
        private const string CURRENT_SCENE_KEY = "curScn";

        private enum State
        {
            Disconnected,
            Connecting,
            Connected,
            Disconnecting
        }

        private static readonly List<(int frame, Action call)> _pending = new List<(int, Action)>();
        private static State _state;
        private static string _region;
        private static bool _inLobby;
        private static AsyncOperation _levelLoading;

        static PhotonNetwork()
        {
            Engine.Ticked += Dispatch;
            Engine.Resetting += Reset;
        }

        public static bool AutomaticallySyncScene { get; set; }

        /// <summary>
        /// These rates are only stored and nothing in this stub reads them, whereas in PUN they set
        /// resend limits and how often messages and observed views are sent.
        /// </summary>
        public static int MaxResendsBeforeDisconnect { get; set; }

        public static int QuickResends { get; set; }

        public static int SendRate { get; set; }

        public static int SerializationRate { get; set; }

        public static string NickName { get; set; } = string.Empty;

        public static IPunPrefabPool PrefabPool { get; set; } = new DefaultPool();

        public static Player LocalPlayer { get; private set; } = new Player(-1, null, true);

        /// <summary>True from the start of a connection until its disconnect has completed.</summary>
        public static bool IsConnected => _state != State.Disconnected;

        public static bool IsConnectedAndReady => _state == State.Connected;

        public static string CloudRegion => _region == null ? null : _region + "/*";

        /// <summary>"region;ping;all regions", kept once a first connection has pinged the regions.</summary>
        public static string BestRegionSummaryInPreferences => PlayerPrefs.GetString(BEST_REGION_KEY, null);

        public static Room CurrentRoom { get; private set; }

        public static bool InLobby => _inLobby;

        public static bool IsMasterClient => CurrentRoom != null && CurrentRoom.MasterClient == LocalPlayer;

        public static float LevelLoadingProgress => _levelLoading?.progress ?? 0f;

        public static bool ConnectUsingSettings()
        {
            var best = BestRegionSummaryInPreferences?.Split(';')[0] ?? PhotonServer.Regions.OrderBy(PhotonServer.Ping).First();
            return Connect(best, () =>
            {
                if (BestRegionSummaryInPreferences == null)
                    PlayerPrefs.SetString(BEST_REGION_KEY, $"{best};{PhotonServer.Ping(best)};{string.Join(",", PhotonServer.Regions)}");
            });
        }

        public static bool ConnectToRegion(string region) => PhotonServer.Regions.Contains(region) && Connect(region, null);

        public static void Disconnect()
        {
            if (_state == State.Disconnected || _state == State.Disconnecting)
                return;
            _state = State.Disconnecting;
            Later(() => Close(DisconnectCause.DisconnectByClientLogic));
        }

        public static bool JoinLobby()
        {
            if (!IsConnectedAndReady || CurrentRoom != null)
                return false;
            _inLobby = true;
            // Only OnRoomListUpdate is called, a frame later, whereas PUN also calls OnJoinedLobby
            // when the lobby is joined.
            Later(() =>
            {
                if (_inLobby && _state == State.Connected)
                    Callback(c => c.OnRoomListUpdate(RoomList()));
            });
            return true;
        }

        /// <summary>
        /// Leaving is immediate and calls no OnLeftLobby, unlike PUN, which sends the request and
        /// then calls OnLeftLobby.
        /// </summary>
        public static bool LeaveLobby()
        {
            var wasIn = _inLobby;
            _inLobby = false;
            return wasIn;
        }

        public static bool CreateRoom(string roomName, RoomOptions roomOptions)
        {
            if (!IsConnectedAndReady || CurrentRoom != null)
                return false;
            var region = _region;
            Later(() =>
            {
                if (_state != State.Connected)
                    return;
                if (PhotonServer.Rooms.Any(r => r.Name == roomName && r.Region == region))
                {
                    Callback(c => c.OnCreateRoomFailed(ErrorCode.GameIdAlreadyExists, "A game with the specified id already exist."));
                    return;
                }
                var room = new Room(roomName, roomOptions ?? new RoomOptions(), region);
                PhotonServer.Rooms.Add(room);
                Enter(room);
                Callback(c => c.OnCreatedRoom());
                Callback(c => c.OnJoinedRoom());
            });
            return true;
        }

        public static bool JoinRoom(string roomName)
        {
            if (!IsConnectedAndReady || CurrentRoom != null)
                return false;
            var region = _region;
            Later(() =>
            {
                if (_state != State.Connected)
                    return;
                var room = PhotonServer.Rooms.FirstOrDefault(r => r.Name == roomName && r.Region == region);
                if (room == null || !room.IsOpen || room.MaxPlayers > 0 && room.PlayerCount >= room.MaxPlayers)
                {
                    Callback(c => c.OnJoinRoomFailed(room == null ? ErrorCode.GameDoesNotExist : ErrorCode.GameFull, "The game can't be joined."));
                    return;
                }
                Enter(room);
                Callback(c => c.OnJoinedRoom());
                if (AutomaticallySyncScene && !IsMasterClient && room.CustomProperties[CURRENT_SCENE_KEY] is int scene)
                    LoadLevel(scene);
            });
            return true;
        }

        /// <summary>
        /// The becomeInactive argument is ignored and only OnLeftRoom follows, whereas in PUN the
        /// client then returns to the master server and OnConnectedToMaster is called again.
        /// </summary>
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

        /// <summary>
        /// Only the local client's own copy is delivered: for All, or for MasterClient when this
        /// client is master. Events meant for other players are sent nowhere, unlike PUN, which
        /// passes them through the server.
        /// </summary>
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
            if (AutomaticallySyncScene && IsMasterClient)
                CurrentRoom.CustomProperties[CURRENT_SCENE_KEY] = levelNumber;
            _levelLoading = SceneManager.LoadSceneAsync(levelNumber);
        }

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation)
            => CurrentRoom == null ? null : Spawn(prefabName, position, rotation, LocalPlayer);

        public static GameObject InstantiateRoomObject(string prefabName, Vector3 position, Quaternion rotation)
            => IsMasterClient ? Spawn(prefabName, position, rotation, null) : null;

        /// <summary>
        /// No ownership check is made and nothing is sent to other clients, whereas PUN lets only
        /// the owner or the master client destroy a networked object and removes it for everyone in
        /// the room.
        /// </summary>
        public static void Destroy(GameObject targetGo) => PrefabPool.Destroy(targetGo);

        // The client's side of the server

        internal static void Later(Action call) => _pending.Add((Time.frameCount, call));

        internal static void Deliver(EventData photonEvent)
            => Later(() => Callback(c => (c as IOnEventCallback)?.OnEvent(photonEvent)));

        internal static void Drop(DisconnectCause cause)
        {
            if (_state == State.Disconnected)
                return;
            _state = State.Disconnecting;
            Close(cause);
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

        internal static void Exit(Room room, Player player)
        {
            var wasMaster = room.MasterClient == player;
            room.players.Remove(player);
            if (room.PlayerCount == 0)
                PhotonServer.Rooms.Remove(room);
            else if (room == CurrentRoom && player != LocalPlayer)
            {
                Later(() => Callback(c => c.OnPlayerLeftRoom(player)));
                var master = room.MasterClient;
                if (wasMaster)
                    Later(() => Callback(c => c.OnMasterClientSwitched(master)));
            }
        }

        private static bool Connect(string region, Action onConnected)
        {
            if (_state != State.Disconnected)
            {
                Debug.LogError($"Connect to {region} failed: the client is {_state}, not disconnected.");
                return false;
            }
            _state = State.Connecting;
            Later(() =>
            {
                if (_state != State.Connecting)
                    return;
                if (PhotonServer.Down)
                {
                    Close(DisconnectCause.DnsExceptionOnConnect);
                    return;
                }
                _state = State.Connected;
                _region = region;
                onConnected?.Invoke();
                Callback(c => c.OnConnectedToMaster());
            });
            return true;
        }

        private static void Close(DisconnectCause cause)
        {
            if (CurrentRoom != null)
                Exit(CurrentRoom, LocalPlayer);
            CurrentRoom = null;
            LocalPlayer.ActorNumber = -1;
            _state = State.Disconnected;
            _inLobby = false;
            _region = null;
            Callback(c => c.OnDisconnected(cause));
        }

        private static List<RoomInfo> RoomList() => PhotonServer.Rooms.Where(r => r.Region == _region && r.IsVisible).Cast<RoomInfo>().ToList();

        private static void Enter(Room room)
        {
            LocalPlayer.ActorNumber = room.nextActor++;
            room.players.Add(LocalPlayer);
            CurrentRoom = room;
            _inLobby = false;
        }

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
            PhotonServer.Reset();
            _state = State.Disconnected;
            _region = null;
            _inLobby = false;
            _levelLoading = null;
            CurrentRoom = null;
            NickName = string.Empty;
            LocalPlayer = new Player(-1, null, true);
            PrefabPool = new DefaultPool();
        }
    }
}
