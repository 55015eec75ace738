/*
 * Drives the Photon connection for the whole game and turns Photon traffic into static C# events.
 * Awake restores the last saved status from PlayerPrefs, sets Photon rates and connects. Start
 * fills Photon's DefaultPool from a Resources asset before moving from the preload scene to the
 * main menu. Static methods step through lobby and room while setting CurrentNetStatus, which
 * raises NetStatusChanged and saves itself. OnEvent unpacks raised events by code into typed
 * events, and the Photon callbacks settle the status, record unexpected disconnects for a later
 * notice and reconnect after disconnects.
 */
using Photon.Realtime;
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using ExitGames.Client.Photon;

namespace Solrovik
{
    [DisallowMultipleComponent]
	public class NetworkMainController : MonoBehaviourPunCallbacks, IOnEventCallback
	{

        #region Public Fields

        /// <summary>
        /// Stored as its int in PlayerPrefs, so reordering the members changes what a saved value
        /// means.
        /// </summary>
        public enum NetStatuses
        {
            Disconnected,
            Disconnecting,
            ConnectingToMaster,
            ConnectedToMaster,
            ConnectingToLobby,
            LeavingLobby,
            ConnectingToRoom,
            ConnectedToRoom,
            LeavingRoom
        }

        /// <summary>
        /// Codes shared by every client. OnEvent switches on them, so sender and receiver must
        /// agree on each value and on its payload shape.
        /// </summary>
        public const byte PLAYER_SHOOT_EVENT_CODE = 1;
        public const byte PLAYER_START_HEALTH_AND_ARMOR = 2;
        public const byte PLAYER_START_NAME = 3;
        public const byte PLAYER_HEALTH_OR_ARMOR_UPGRADED = 4;
        public const byte PLAYER_DIED_EVENT_CODE = 5;
        public const byte PLAYER_RESURRECTED_EVENT_CODE = 6;
        public const byte PLAYER_WEAPON_CHANGE_EVENT_CODE = 7;
        public const byte PLAYER_SET_SKIN_EVENT_CODE = 8;
        public const byte PLAYER_GOT_DAMAGED_EVENT_CODE = 9;
        public const byte PLAYER_ACTIVATED_FLASHLIGHT = 10;
        public const byte PLAYER_THREW_GRENADE = 11;
        public const byte PLAYER_SET_HANDS_IK_VALUE = 12;
        public const byte PLAYER_SET_HANDS_IK_VALUE_BY_WEAPON = 13;

        public const byte SPAWNER_WAVE_STARTED_EVENT_CODE = 14;
        public const byte SPAWNER_WAVE_ENDED_EVENT_CODE = 15;

        public const byte ENEMY_ATTACKED_EVENT_CODE = 16;
        public const byte ENEMY_ATTACK_ENDED_EVENT_CODE = 17;
        public const byte ENEMY_DIED_EVENT_CODE = 18;
        public const byte ENEMY_GOT_DAMAGED_EVENT_CODE = 19;
        public const byte ENEMY_HEAD_EXPLODED_EVENT_CODE = 20;
        public const byte ENEMY_SPECIAL_MADE_EXPLOTION_EVENT_CODE = 21;
        public const byte ENEMY_SPECIAL_MADE_DAMAGING_ZONE_EVENT_CODE = 22;

        public const byte BUILDING_GOT_DAMAGED_EVENT_CODE = 23;
        public const byte BUILDING_GOT_REPAIR_EVENT_CODE = 24;
        public const byte BUILDING_SOLD_EVENT_CODE = 25;
        public const byte BUILDING_SET_COST = 26;

        public const byte WIN_CODE = 27;

        #endregion

        #region Events

        /// <summary>
        /// These events are static, so subscribers outlive any controller instance and must
        /// unsubscribe themselves.
        /// </summary>
        public static event System.Action<NetStatuses> NetStatusChanged;
		public static event System.Action Disconnected;
		public static event System.Action<string> ConnectedToRegion;
		public static event System.Action<List<RoomInfo>> RoomsListUpdated;

        public static event System.Action<int> WaveStarted;
        public static event System.Action<int> WaveEnded;

        public static event System.Action<int> PlayerShot;
		public static event System.Action<int[]> PlayerStartHealthAndArmor;
		public static event System.Action<string[]> PlayerStartName;
		public static event System.Action<int[]> PlayerHealthOrArmorUpgraded;
		public static event System.Action<int> PlayerDied;
		public static event System.Action<int> PlayerResurrected;
		public static event System.Action<int[]> PlayerGotDamaged;
        public static event System.Action<int[]> PlayerWeaponChange;
        public static event System.Action<int[]> PlayerSetSkin;
        public static event System.Action<int[]> PlayerActivatedFlashlight;
        public static event System.Action<int> PlayerThrewGrenade;
        public static event System.Action<int[]> PlayerSetIKValue;
        public static event System.Action<int[]> PlayerSetIKValueByWeapon;

        public static event System.Action<int> EnemyAttacked;
        public static event System.Action<int> EnemyAttackEnded;
        public static event System.Action<int> EnemyDied;
        public static event System.Action<int> EnemyHeadExploded;
        public static event System.Action<int> EnemySpecialMadeExplotion;
        public static event System.Action<int> EnemySpecialMadeDamagingZone;

        public static event System.Action<int[]> BuildingSolded;
        public static event System.Action<int[]> BuildingSetCost;

        public static event System.Action OnWin;

        #endregion

        #region Properties

        public static Room CurrentRoom => PhotonNetwork.CurrentRoom;
		public static string CurrentRegionShort => PhotonNetwork.CloudRegion?.Replace(REGION_PATH_PART, string.Empty);
		public static string BestRegionSummary => PhotonNetwork.BestRegionSummaryInPreferences;
		/// <summary>
		/// The summary is semicolon-separated and the part before the first ';' is taken. For
		/// example "eu;12;..." gives "eu". Null until a first connection has found the best region.
		/// </summary>
		public static string BestRegion => BestRegionSummary?.Split($";".ToCharArray())[0];
		public static string CurrentNetNickname => PhotonNetwork.NickName;
		/// <summary>
		/// True in any connected state, including inside a room, not only on the master server.
		/// </summary>
		public static bool IsConnectedToMaster => PhotonNetwork.IsConnected;
		public static bool IsConnectingToRoom => CurrentNetStatus == NetStatuses.ConnectingToRoom;
		public static bool IsConnectedToRoom => CurrentNetStatus == NetStatuses.ConnectedToRoom;
		/// <summary>
		/// Counts a pending create or join as playing, so events raised during it are still sent.
		/// </summary>
		public static bool IsPlayingNet => IsConnectedToRoom || IsConnectingToRoom;
		public static bool IsHost => PhotonNetwork.IsMasterClient;
		/// <summary>
		/// True when offline or when this client is the master client, so inside a room only one
		/// client gets true.
		/// </summary>
		public static bool IsMainControl => !IsPlayingNet || IsHost;

		/// <summary>
		/// The setter acts only on a real change. It raises NetStatusChanged, saves the value so
		/// the next Awake restores it, and logs.
		/// </summary>
		public static NetStatuses CurrentNetStatus
		{
			get => _currentNetStatus;
			private set
			{
				if (value != _currentNetStatus)
				{
					_currentNetStatus = value;
					NetStatusChanged?.Invoke(_currentNetStatus);
					PlayerPrefs.SetInt(NET_STATUS_KEY, (int)_currentNetStatus);
					NetDebug.Log($"<color=red>Current net status: {CurrentNetStatus}</color>");
				}
			}
		}

		/// <summary>
		/// Kept in PlayerPrefs so the flag survives a scene reload and reaches a later Start. 1
		/// means set, and any other value means clear.
		/// </summary>
		public static bool WereDisconnected
		{
			get => PlayerPrefs.GetInt(DISCONNECTED_KEY) == 1;

			private set => PlayerPrefs.SetInt(DISCONNECTED_KEY, value ? 1 : 0);
		}
		#endregion

		#region Private Fields

		private const string REGION_PATH_PART = "/*";
		private const string NET_STATUS_KEY = "NetStatus";
		private const string DISCONNECTED_KEY = "disconnected";

		/// <summary>
		/// Used both as the seconds that must pass before a disconnect notice may show and as the
		/// resend and datagram limits in SetPhotonParameters.
		/// </summary>
		private const int TIME_TO_START_APP = 10;

		[SerializeField]
		private SceneLoadingManager _sceneLoadingManager;
		private static NetStatuses _currentNetStatus;
		/// <summary>
		/// ReceiverGroup.All makes the sender receive its own event too, so every client runs the
		/// same OnEvent handling.
		/// </summary>
		private static RaiseEventOptions _raiseEventOptions = new RaiseEventOptions { Receivers = ReceiverGroup.All };
		private ResourceRequest _prefabHolderRequest;
		private NetworkPrefabsHolder _prefabHolder;

		/// <summary>
		/// Set by LeaveRoom and cleared only in Awake. A master switch after a chosen leave is
		/// therefore not recorded as a disconnect.
		/// </summary>
		private static bool _isLeavingRoomOnPurpose = false;

		/// <summary>
		/// A region asked for while the old connection was still closing, connected to once it has.
		/// </summary>
		private static string _regionToConnect;

		#endregion

		#region UnityMethods

		private void Awake()
		{
            // Static state survives scene loads, so each new instance resets it.
            _isLeavingRoomOnPurpose = false;
			// Restores the status saved by the setter. On a first run the stored default 0 gives
			// Disconnected.
			CurrentNetStatus = GetSavedStatus();
			SetPhotonParameters();
			// Does nothing while Photon is still connected, for example after a scene reload.
			TryConnectToMaster();
		}

		private void Start()
		{
			LaunchPreloadMenu();
			CheckIfWereDisconnected();
		}

		private void OnApplicationQuit()
		{
			Disconnect();
		}
		#endregion

		#region PublicMethods

		public static void SetPhotonNickname(string nickName)
		{
			NetDebug.Log($"Changing photon nickname to: {nickName}");
			PhotonNetwork.NickName = nickName;
		}

		public static void Disconnect()
        {
            // The guard leaves the status unchanged on a second call or on a call made while
            // offline.
            if (PhotonNetwork.IsConnected)
            {
                CurrentNetStatus = NetStatuses.Disconnecting;
                NetDebug.Log($"Disconnecting");
                PhotonNetwork.Disconnect();
            }
        }

		public static void ConnectToRegion(string regionName)
		{
			// Disconnect is asynchronous, so a connect issued while the old connection is still
			// closing is refused; the region is then kept for the reconnect in OnDisconnected.
			Disconnect();
			CurrentNetStatus = NetStatuses.ConnectingToMaster;
			NetDebug.Log($"Connecting to region: {regionName}");
			// The field is set to null after a successful start, so a later reconnect falls back
			// to the settings.
			_regionToConnect = PhotonNetwork.ConnectToRegion(regionName) ? null : regionName;
		}

		public static void JoinLobby()
		{
			NetDebug.Log($"Joining lobby");
			CurrentNetStatus = NetStatuses.ConnectingToLobby;
			PhotonNetwork.JoinLobby();
		}

		public static void LeaveLobby()
		{
            // Sent only while the client is ready for operations. Otherwise the status stays as it
            // was.
            if (IsConnectedToMaster && PhotonNetwork.IsConnectedAndReady) 
            {
			    NetDebug.Log($"Leaving lobby");
			    CurrentNetStatus = NetStatuses.LeavingLobby;
			    PhotonNetwork.LeaveLobby();
            }
		}

		public static void CreateRoom(string roomName, RoomOptions options)
		{
			NetDebug.Log($"Creating room with name: {roomName}");
			CurrentNetStatus = NetStatuses.ConnectingToRoom;
			PhotonNetwork.CreateRoom(roomName, options);
		}

		public static void JoinRoom(string roomName)
		{
			NetDebug.Log($"Joining room with name: {roomName}");
			CurrentNetStatus = NetStatuses.ConnectingToRoom;
			PhotonNetwork.JoinRoom(roomName);
		}

		public static void LeaveRoom()
		{
			NetDebug.Log($"Leaving current room");
            _isLeavingRoomOnPurpose = true;
			CurrentNetStatus = NetStatuses.LeavingRoom;
			// Passing true leaves the player inactive in the room rather than removing them at
			// once.
			PhotonNetwork.LeaveRoom(true);
		}

		public static void CallSimplePhotonEvent(byte eventCode, object content)
		{
			// Offline the call is dropped and no local handler runs, since OnEvent only sees
			// events that come through Photon.
			if (IsPlayingNet)
			{
				NetDebug.Log($"Calling simple photon event");
				PhotonNetwork.RaiseEvent(eventCode, content, _raiseEventOptions, SendOptions.SendReliable);
			}
		}

		public static void UpdateCurrentRoomWave(int waveIndex)
		{
			// Writes back the whole property table with the wave changed. Without a current room,
			// CurrentRoom is null and this throws.
			var roomSettings = CurrentRoom.CustomProperties;
			roomSettings[NetworkLobbyContoller.GAME_WAVE_KEY] = waveIndex;
			CurrentRoom.SetCustomProperties(roomSettings);
		}
		#endregion

		#region PrivateMethods

		private void CheckIfWereDisconnected()
		{
			// The Disconnected event is raised only if the app has run more than 10 seconds and a
			// scene listens for it. The flag is cleared only then, so an early check, or one in a
			// scene passed through, keeps it for a later one.
			if (WereDisconnected && Time.realtimeSinceStartup>TIME_TO_START_APP && Disconnected != null)
			{
                Disconnected?.Invoke();
				WereDisconnected = false;
			}
		}

		private NetStatuses GetSavedStatus()
		{
			return (NetStatuses)PlayerPrefs.GetInt(NET_STATUS_KEY);
		}

		private void SetPhotonParameters()
		{
			// Clients in a room follow the master client's scene loads.
			PhotonNetwork.AutomaticallySyncScene = true;
            PhotonNetwork.MaxResendsBeforeDisconnect = TIME_TO_START_APP;
            PhotonNetwork.QuickResends = 7;
            // Rates per second: 5 sends and 6 serializations.
            PhotonNetwork.SendRate = 5;
            PhotonNetwork.SerializationRate = 6;
            PhotonHandler.MaxDatagrams = TIME_TO_START_APP;
		}

		private void TryConnectToMaster()
		{
			NetDebug.Log($"Trying to connect to master server with settings");
			if (!IsConnectedToMaster)
			{
				// A region left over from ConnectToRegion takes priority over the settings. The
				// line after this branch clears it, so it is used only once.
				if (_regionToConnect != null)
					PhotonNetwork.ConnectToRegion(_regionToConnect);
				else
					PhotonNetwork.ConnectUsingSettings();
				_regionToConnect = null;
			}
		}

		private void TryInitPrefabPool()
		{
			// The pool is filled once. A non-DefaultPool or an already filled cache only logs; on
			// the first scene, reloaded to leave a level, the main menu follows at once.
			if (PhotonNetwork.PrefabPool is DefaultPool pool && pool.ResourceCache.Count == 0)
			{
				LoadPrefabHolder();
			}
			else 
			{
				NetDebug.Log($"Prefab pool is null");
				if (Singleton<SceneLoadingManager>.Instance.GetCurrentSceneIndex() == (int)SceneNames.Preload)
					Singleton<SceneLoadingManager>.Instance.LoadLevel(SceneNames.MainMenu);
			}
		}

		private void LaunchPreloadMenu()
		{
			TryInitPrefabPool();
		}

		private void UpdatePreloadMenuUI(int currentPrefab, int allPrefabs)
		{
			// Called with the count of prefabs added so far, so the last value is 100%. A zero
			// count gives NaN.
			var progress = (float)currentPrefab / (float)allPrefabs;
			// For example, 3 of 12 gives 0.25, shown as "25 %".
			_sceneLoadingManager.progressText.text = $"{(int)(progress * 100):F0} %";
			_sceneLoadingManager.progressBar.value = progress;
		}
		
		private IEnumerator FillPoolEnumerator()
		{
			// FillPhotonPool adds every prefab and returns true, so the wait ends on its first
			// check.
			yield return new WaitUntil(FillPhotonPool);
            NetDebug.Log("Created prefab pool");
            if (Singleton<SceneLoadingManager>.Instance.GetCurrentSceneIndex() == (int)SceneNames.Preload)
                Singleton<SceneLoadingManager>.Instance.LoadLevel(SceneNames.MainMenu);
		}

		private void LoadPrefabHolder()
		{
			// Loads the asset named after the type. It must therefore be called
			// NetworkPrefabsHolder and sit under a Resources folder.
			_prefabHolderRequest = Resources.LoadAsync<NetworkPrefabsHolder>(typeof(NetworkPrefabsHolder).Name);
			_prefabHolderRequest.completed += OnPrefabHolderLoaded;
		}

		private void OnPrefabHolderLoaded(AsyncOperation operation)
		{
			// Unsubscribed first so the handler runs once per request. If no asset of that type
			// was found, asset is null and FillPhotonPool throws.
			_prefabHolderRequest.completed -= OnPrefabHolderLoaded;
			_prefabHolder = _prefabHolderRequest.asset as NetworkPrefabsHolder;
			StartCoroutine(FillPoolEnumerator());
		}

		private bool FillPhotonPool()
		{
			var pool = PhotonNetwork.PrefabPool as DefaultPool;
			
			for (var i = 0; i < _prefabHolder.NetworkPrefabs.Length; ++i)
			{
				// Keyed by the prefab's object name. Two prefabs with the same name make Add
				// throw, and instantiating by a name resolves to the prefab registered under it.
				pool.ResourceCache.Add(_prefabHolder.NetworkPrefabs[i].name, _prefabHolder.NetworkPrefabs[i]);
				UpdatePreloadMenuUI(i + 1, _prefabHolder.NetworkPrefabs.Length);
			}
			return true;
		}

		#endregion

		#region CallbacksAndEvents

		/// <summary>
		/// Each case checks the payload type, and for most arrays also a minimum length, before
		/// raising its event. A mismatch or an unknown code is dropped, with only the log above to
		/// show it.
		/// </summary>
		public void OnEvent(EventData photonEvent)
		{
			NetDebug.Log($"recieved photon event with code: {photonEvent.Code}");
			switch (photonEvent.Code)
			{
				case PLAYER_SHOOT_EVENT_CODE:
                    {
                        if (photonEvent.CustomData is int playerViewID)
                        {
                            NetDebug.Log($"Invoking player shoot event with id: {playerViewID}");
                            PlayerShot?.Invoke(playerViewID);
                        }
						break;
					}
				case PLAYER_START_HEALTH_AND_ARMOR:
					{
						// Layout: 0 view id, 1 max health, 2 health, 3 max armor, 4 armor.
						if (photonEvent.CustomData is int[] contentData && contentData.Length >= 5)
						{
							NetDebug.Log($"Invoking player start data event with id: {contentData[0]}, max health: {contentData[1]}, health: {contentData[2]}," +
								$" max armor: {contentData[3]} and armor: {contentData[4]}");
							PlayerStartHealthAndArmor?.Invoke(contentData);
						}
						break;
					}
				case PLAYER_START_NAME:
					{
						// Index 0 is the id and index 1 is the name, both as strings.
						if (photonEvent.CustomData is string[] contentData && contentData.Length >= 2)
						{
							NetDebug.Log($"Invoking player start name event with id: {contentData[0]} and name: {contentData[1]}");
							PlayerStartName?.Invoke(contentData);
						}
						break;
					}
				case PLAYER_HEALTH_OR_ARMOR_UPGRADED:
					{
						if (photonEvent.CustomData is int[] contentData && contentData.Length >= 5)
						{
							NetDebug.Log($"Invoking player upgrade data event with id: {contentData[0]}, max health: {contentData[1]}, health: {contentData[2]}," +
								$" max armor: {contentData[3]} and armor: {contentData[4]}");
							PlayerHealthOrArmorUpgraded?.Invoke(contentData);
						}
						break;
					}
				case PLAYER_DIED_EVENT_CODE:
					{
						if (photonEvent.CustomData is int viewId)
						{
							NetDebug.Log($"Invoking player died event with id: {viewId}");
							PlayerDied?.Invoke(viewId);
						}
						break;
					}
				case PLAYER_RESURRECTED_EVENT_CODE:
					{
						if (photonEvent.CustomData is int viewId)
						{
							NetDebug.Log($"Invoking player resurrected event with id: {viewId}");
							PlayerResurrected?.Invoke(viewId);
						}
						break;
					}
				case PLAYER_WEAPON_CHANGE_EVENT_CODE:
					{
						// Index 0 is the id and index 1 is the weapon index.
						if (photonEvent.CustomData is int[] contentData && contentData.Length >= 2)
						{
							NetDebug.Log($"Invoking player change weapon event with id: {contentData[0]} and weapon index: {contentData[1]}");
							PlayerWeaponChange?.Invoke(contentData);
						}
						break;
					}
				case PLAYER_SET_SKIN_EVENT_CODE:
					{
						if (photonEvent.CustomData is int[] contentData && contentData.Length >= 2)
						{
							NetDebug.Log($"Invoking player set skin event with id: {contentData[0]} ans skin index: {contentData[1]}");
							PlayerSetSkin?.Invoke(contentData);
						}
						break;
					}
				case PLAYER_GOT_DAMAGED_EVENT_CODE:
					{
						if (photonEvent.CustomData is int[] contentData && contentData.Length >= 2)
						{
							PlayerGotDamaged?.Invoke(contentData);
						}
						break;
					}

				case PLAYER_ACTIVATED_FLASHLIGHT:
					{
						if (photonEvent.CustomData is int[] contentData && contentData.Length >= 2)
						{
							NetDebug.Log($"Invoking player activated flashlight event with id: {contentData[0]} and flashlight state: {contentData[1]}");
							PlayerActivatedFlashlight?.Invoke(contentData);
						}
						break;
					}
				case PLAYER_THREW_GRENADE:
					{
						if (photonEvent.CustomData is int grenadeIndex)
						{
							NetDebug.Log($"Invoking player threw grenade event with index {grenadeIndex}");
							PlayerThrewGrenade?.Invoke(grenadeIndex);
						}
						break;
					}

				case SPAWNER_WAVE_STARTED_EVENT_CODE:
                    {
                        if (photonEvent.CustomData is int waveIndex)
                        {
                            NetDebug.Log($"Invoking wave started event with wave index {waveIndex}");
                            WaveStarted?.Invoke(waveIndex);
                        }
						break;
                    }
				case SPAWNER_WAVE_ENDED_EVENT_CODE:
                    {
                        if (photonEvent.CustomData is int waveIndex)
                        {
                            NetDebug.Log($"Invoking wave ended event with wave index {waveIndex}");
                            WaveEnded?.Invoke(waveIndex);
                        }
						break;
                    }
				case ENEMY_ATTACKED_EVENT_CODE:
                    {
                        if (photonEvent.CustomData is int enemyId)
                        {
                            NetDebug.Log($"Invoking enemy attacked event with id: {enemyId}");
                            EnemyAttacked?.Invoke(enemyId);
                        }
						break;
                    }
				case ENEMY_ATTACK_ENDED_EVENT_CODE:
                    {
                        if (photonEvent.CustomData is int enemyId)
                        {
                            NetDebug.Log($"Invoking enemy attack ended event with id: {enemyId}");
                            EnemyAttackEnded?.Invoke(enemyId);
                        }
						break;
                    }
				case ENEMY_DIED_EVENT_CODE:
                    {
                        if (photonEvent.CustomData is int enemyId)
                        {
                            NetDebug.Log($"Invoking enemy died event with id: {enemyId}");
                            EnemyDied?.Invoke(enemyId);
                        }
						break;
                    }
				// Received but not forwarded, since there is no event for it.
				case ENEMY_GOT_DAMAGED_EVENT_CODE:
                    {
						break;
                    }
				case ENEMY_HEAD_EXPLODED_EVENT_CODE:
                    {
                        if (photonEvent.CustomData is int enemyId)
                        {
                            NetDebug.Log($"Invoking enemy head exploded event with id: {enemyId}");
                            EnemyHeadExploded?.Invoke(enemyId);
                        }
						break;
                    }
				case ENEMY_SPECIAL_MADE_EXPLOTION_EVENT_CODE:
                    {
                        if (photonEvent.CustomData is int enemyId)
                        {
                            NetDebug.Log($"Invoking enemy made explotion event with id: {enemyId}");
                            EnemySpecialMadeExplotion?.Invoke(enemyId);
                        }
						break;
                    }
				case ENEMY_SPECIAL_MADE_DAMAGING_ZONE_EVENT_CODE:
                    {
                        if (photonEvent.CustomData is int enemyId)
                        {
                            NetDebug.Log($"Invoking enemy made damaging effect event with id: {enemyId}");
                            EnemySpecialMadeDamagingZone?.Invoke(enemyId);
                        }
						break;
                    }
				// No length check in this case or the three below, so handlers must check the
				// array themselves.
				case PLAYER_SET_HANDS_IK_VALUE:
					{
						if (photonEvent.CustomData is int[] contentData)
						{
							PlayerSetIKValue?.Invoke(contentData);
						}
						break;
					}
				case BUILDING_SOLD_EVENT_CODE:
					{
						if (photonEvent.CustomData is int[] contentData)
						{
							BuildingSolded?.Invoke(contentData);
						}
						break;
					}
				case PLAYER_SET_HANDS_IK_VALUE_BY_WEAPON:
					{
						if (photonEvent.CustomData is int[] contentData)
						{
							PlayerSetIKValueByWeapon?.Invoke(contentData);
						}
						break;
					}
				case BUILDING_SET_COST:
					{
						if (photonEvent.CustomData is int[] costData)
						{
							BuildingSetCost?.Invoke(costData);
						}
						break;
                    }
				// Carries no payload, and any content sent with it is ignored.
				case WIN_CODE:
                    {
                        OnWin?.Invoke();
						break;
                    }

                // Received and ignored.
                case BUILDING_GOT_DAMAGED_EVENT_CODE: break;
				case BUILDING_GOT_REPAIR_EVENT_CODE: break;
				default: break;
			}
		}

		public override void OnDisconnected(DisconnectCause cause)
		{
			NetDebug.Log($"Disconnected because of: {cause}");
			NetDebug.Log($"Trying to connect to master");
			CurrentNetStatus = NetStatuses.Disconnected;

			// Only causes other than None and a client-requested disconnect set the flag, which
			// the next Start reports.
			switch (cause)
			{
				case DisconnectCause.None:
				case DisconnectCause.DisconnectByClientLogic:
					break;
				default:
					WereDisconnected = true;
					break;
			}
			// On a DNS failure in the preload scene, the client moves on to the main menu and
			// skips the retry.
			if (cause == DisconnectCause.DnsExceptionOnConnect && Singleton<SceneLoadingManager>.Instance.GetCurrentSceneIndex() == (int)SceneNames.Preload)
			{
				Singleton<SceneLoadingManager>.Instance.LoadLevelAsync(SceneNames.MainMenu);
				return;
			}
			// Reconnects after every other cause, including a client-requested disconnect. It uses
			// a region kept by ConnectToRegion if there is one.
			TryConnectToMaster();
		}

		public override void OnRoomListUpdate(List<RoomInfo> roomList)
		{
			NetDebug.Log($"Rooms list updating, found {roomList.Count} rooms");
			RoomsListUpdated?.Invoke(roomList);
		}
		
		public override void OnJoinedRoom()
		{
			NetDebug.Log($"Joined room");
			CurrentNetStatus = NetStatuses.ConnectedToRoom;
			// Only the host loads the scene, and with AutomaticallySyncScene the other clients
			// follow it.
			if (IsHost)
			{
				if (CurrentRoom.CustomProperties.TryGetValue(NetworkLobbyContoller.GAME_SCENE_KEY, out var scene))
				{
					// The property is parsed from its text form as an int, so a value that is not
					// a number throws.
					Singleton<SceneLoadingManager>.Instance.LoadNetworkLevelAsync(int.Parse(scene.ToString()));
				}
				else
				{
					throw new System.Exception("Cant find scene property of room");
				}
			}
		}

		public override void OnLeftRoom()
		{
			NetDebug.Log($"Left room");
			CurrentNetStatus = NetStatuses.ConnectedToMaster;
			// ?. skips the load when no SceneLoadingManager is found.
			Singleton<SceneLoadingManager>.Instance?.LoadNetworkLevelAsync(SceneNames.MainMenu);
		}

		/// <summary>
		/// A refused create or join leaves the client on the master server.
		/// </summary>
		public override void OnCreateRoomFailed(short returnCode, string message)
		{
			NetDebug.Log($"Creating room failed: {message}");
			CurrentNetStatus = NetStatuses.ConnectedToMaster;
		}

		public override void OnJoinRoomFailed(short returnCode, string message)
		{
			NetDebug.Log($"Joining room failed: {message}");
			CurrentNetStatus = NetStatuses.ConnectedToMaster;
		}

		/// <summary>
		/// Photon raises OnJoinedRoom for the creator afterwards, and there the host loads the
		/// scene.
		/// </summary>
		public override void OnCreatedRoom()
		{
			NetDebug.Log($"Room is created");
			CurrentNetStatus = NetStatuses.ConnectedToRoom;
		}

		public override void OnConnectedToMaster()
		{
			NetDebug.Log($"Connected to master server");
			NetDebug.Log($"Connected to region: {CurrentRegionShort}");
			CurrentNetStatus = NetStatuses.ConnectedToMaster;
			// Also reached after each reconnect. Listeners get the region with its suffix
			// stripped.
			ConnectedToRegion?.Invoke(CurrentRegionShort);
		}

		public override void OnMasterClientSwitched(Player newMasterClient)
		{
			NetDebug.Log($"Master client switched to {newMasterClient.NickName}");
			// A new master client makes every client still in the room leave it. The flag is set
			// only when this client did not start the leave itself.
			if (IsConnectedToRoom) 
			{
				NetDebug.Log($"Leaving room becuase host left");
                if(!_isLeavingRoomOnPurpose)
				    WereDisconnected = true;
				LeaveRoom();
			}
		}

		#endregion
	}
}
