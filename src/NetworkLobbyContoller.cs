/*
 * Runs the multiplayer lobby screen: creating password-protected rooms on a chosen level,
 * collecting room lists from every server region, and joining a room in whichever region hosts it.
 * It listens to static events on NetworkMainController (region connected, room list, status
 * change, disconnect) and drives it back with region, lobby and room calls. While the finding
 * panel is open, each received room list is cached under the current region index and the
 * controller hops to the next region, so it cycles through every region. Joining takes two steps:
 * ConnectToChosenRoom sets _isConnectingToRoom and reconnects to the room's region, then
 * OnNetStatusChanged calls JoinRoom once the master connection is back.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Photon.Realtime;
using NetStatuses = Solrovik.NetworkMainController.NetStatuses;
using ExitGames.Client.Photon;
using System;
using System.Text;

namespace Solrovik
{
    [DisallowMultipleComponent]
    public sealed class NetworkLobbyContoller : MonoBehaviour
    {
        /// <summary>
        /// Custom room property keys: they are written when a room is created and read back from
        /// the RoomInfo entries in the lobby list.
        /// </summary>
        public const string PASSWORD_KEY = "psw";
        public const string GAME_SCENE_KEY = "map";
        public const string GAME_WAVE_KEY = "wave";
        public const string REGION_KEY = "reg";

        private const int MAX_PLAYERS = 4;
        private const int FINDING_ROOMS_TEXT_LOCALIZATION_KEY = 253;
        private const int TEST_SCENE_INDEX = 12;
        private const int START_WAVE_INDEX = 1;

        /// <summary>
        /// Parallel to REGION_SHORT_NAMES: entry i is the localization ID for the region at index
        /// i, and both arrays hold 14 entries. Rooms store this ID rather than the short name under
        /// REGION_KEY.
        /// </summary>
        public static readonly int[] REGION_LOCALIZATION_KEYS =
        {
            234, 235, 236, 237, 238, 239, 240, 241, 242, 243, 244, 245, 246, 254
        };

        public static readonly string[] REGION_SHORT_NAMES =
        {
            "asia", "au", "cae", "eu", "in", "jp", "ru", "rue", "za", "sa", "kr", "us", "usw", "tr"
        };

        [Header("Creating room elements")]
        [SerializeField] private GameObject _creatingRoomPanel;
        [SerializeField] private Dropdown _serverRegionDropDown;
        [SerializeField] private InputField _creatingRoomNameField;
        [SerializeField] private InputField _creatingRoomPasswordField;
        [SerializeField] private Button _creatingRoomNewGameButton;

        [SerializeField] private GameObject _choosingLevelPanel;

        [SerializeField] private Button _startTestLevelButton;

        [Header("Finding and connecting room elements")]
        [SerializeField] private Text _lobbyConnectionInfo;
        [SerializeField] private GameObject _findingRoomPanel;
        [SerializeField] private GameObject _connectingToRoomPanel;
        [SerializeField] private InputField _connectingToRoomNameField;
        [SerializeField] private InputField _connectingToRoomPasswordFiel;
        [SerializeField] private Button _connectingToRoomButton;

        [Header("Disconnect menu")]
        [SerializeField] private GameObject _disconnectMenuPanel;

        [Header("Level datas")]
        [SerializeField] private LevelData[] _levelDatasMultiplayer;

        private LocalizationManager _localizationManager;
        private LocalUserData _localUserData;
        private RoomsUpdater _roomsUpdater;
        /// <summary>
        /// Rooms received from the lobby, keyed by region index, so a new list for one region
        /// replaces only that region's entry.
        /// </summary>
        private Dictionary<int, List<RoomInfo>> _roomsInfos = new Dictionary<int, List<RoomInfo>>();
        private List<int> _regionLocalizationKeys = REGION_LOCALIZATION_KEYS.ToList();
        private List<string> _regionShortNames = REGION_SHORT_NAMES.ToList();
        private RoomInfo _chosenRoom;
        private bool _isConnectingToRoom;

        public event Action<List<RoomInfo>> RoomsListUpdated;

        /// <summary>
        /// Flattens every region's cached rooms into one list, and room row indices are positions
        /// in this list. It is rebuilt on each access.
        /// </summary>
        public List<RoomInfo> AllCashedRooms =>
            _roomsInfos.Values.SelectMany(x => x).ToList();

        private string CurrentRegionLocalizedName => _localizationManager
            .GetWordByID(_regionLocalizationKeys[CurrentRegionIndex]);

        /// <summary>
        /// Position of the connected region in _regionShortNames, or -1 when that region is not in
        /// the table.
        /// </summary>
        private int CurrentRegionIndex
        {
            get
            {
                if (!_regionShortNames.Contains(NetworkMainController.CurrentRegionShort)) return -1;

                return _regionShortNames.IndexOf(NetworkMainController.CurrentRegionShort);
            }
        }

        /// <summary>
        /// Wraps around the table, e.g. from index 13 ("tr"), 13 + 1 is not below 14, so it returns
        /// 0 ("asia"). It returns -1 when the current region is unknown.
        /// </summary>
        private int NextRegionIndex
        {
            get
            {
                if (CurrentRegionIndex != -1)
                {
                    if (CurrentRegionIndex + 1 < _regionShortNames.Count) return CurrentRegionIndex + 1;
                    else return 0;
                }
                else return -1;
            }
        }

        /// <summary>
        /// UI state doubles as lobby state: an active finding panel means region cycling is in
        /// progress.
        /// </summary>
        private bool IsFindingRooms => _findingRoomPanel.activeSelf;
        private bool IsRoomChosen => _connectingToRoomPanel.activeSelf;

        /// <summary>
        /// Dependencies must be resolved before SubscribeEvents, which attaches handlers to the
        /// fields they fill.
        /// </summary>
        private void Awake()
        {
            GetDependencies();
            SubscribeEvents();
        }

        /// <summary>
        /// Fills the region dropdown, pushes the stored username as the network nickname, then
        /// selects the best region.
        /// </summary>
        private void Start()
        {
            UpdateDropDownRegionOptions();
            UpdatePhotonNickname(LocalUserData.Username);
            SetBaseRegionToDropdown();
        }

        /// <summary>
        /// NetworkMainController's events are static, so without this they would keep invoking
        /// handlers on a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            UnsubscribeEvents();
        }

        private void GetDependencies()
        {
            _localizationManager = LocalizationManager.Instance;
            _roomsUpdater = GetComponent<RoomsUpdater>();
            _localUserData = FindObjectOfType<LocalUserData>();
        }

        private void ShowDisconnectedPanel()
        {
            _disconnectMenuPanel.SetActive(true);
        }

        private void UpdateDropDownRegionOptions()
        {
            _serverRegionDropDown.options = new List<Dropdown.OptionData>();
            _serverRegionDropDown.AddOptions(_regionLocalizationKeys.Select(x =>
            {
                return new Dropdown.OptionData(_localizationManager.GetWordByID(x));
            }).ToList());
        }

        /// <summary>
        /// Stores the list under the region it came from and raises RoomsListUpdated with the
        /// combined list from all regions.
        /// </summary>
        private void UpdateCachedRoomList(List<RoomInfo> roomList)
        {
            _roomsInfos[CurrentRegionIndex] = roomList;
            NetDebug.Log($"Updated rooms, recieved: {roomList.Count}");

            RoomsListUpdated?.Invoke(AllCashedRooms);

            // Connecting to the next region brings a new master connection, and OnNetStatusChanged
            // then joins that region's lobby, which delivers the next list and keeps the cycle
            // going.
            if (IsFindingRooms)
            {
                NetDebug.Log("Switching region to find rooms");
                NetworkMainController.ConnectToRegion(_regionShortNames[NextRegionIndex]);
            }
        }

        private void SubscribeEvents()
        {
            _creatingRoomNewGameButton.onClick.AddListener(TryChooseLevelForRoom);
            _localizationManager.CurrentLanguageChanged += UpdateDropDownRegionOptions;
            NetworkMainController.ConnectedToRegion += OnConnectedToRegion;
            _localUserData.UserNameChanged += UpdatePhotonNickname;
            NetworkMainController.RoomsListUpdated += UpdateCachedRoomList;
            NetworkMainController.NetStatusChanged += OnNetStatusChanged;
            NetworkMainController.Disconnected += ShowDisconnectedPanel;
            _roomsUpdater.RoomRowClicked += OnRoomRowClicked;
            _startTestLevelButton.onClick.AddListener(CreateRoomWithTestLevel);
            _serverRegionDropDown.onValueChanged.AddListener(UpdateCurrentRegionFromDropdown);

            // Each lambda captures its own levelData, so every level button creates a room with
            // its own level index.
            foreach (var levelData in _levelDatasMultiplayer)
            {
                levelData.LevelStartButton.onClick.AddListener(() =>
                {
                    CreateRoomWithChosenLevel(levelData.LevelIndex);
                });
            }
        }

        private void UnsubscribeEvents()
        {
            _creatingRoomNewGameButton.onClick.RemoveListener(TryChooseLevelForRoom);
            _localizationManager.CurrentLanguageChanged -= UpdateDropDownRegionOptions;
            NetworkMainController.ConnectedToRegion -= OnConnectedToRegion;
            _localUserData.UserNameChanged -= UpdatePhotonNickname;
            NetworkMainController.RoomsListUpdated -= UpdateCachedRoomList;
            NetworkMainController.NetStatusChanged -= OnNetStatusChanged;
            NetworkMainController.Disconnected -= ShowDisconnectedPanel;
            _roomsUpdater.RoomRowClicked -= OnRoomRowClicked;
            _startTestLevelButton.onClick.RemoveListener(CreateRoomWithTestLevel);
            _serverRegionDropDown.onValueChanged.RemoveListener(UpdateCurrentRegionFromDropdown);
        }

        private void CreateRoomWithTestLevel()
        {
            TryCreateRoom(TEST_SCENE_INDEX, START_WAVE_INDEX);
        }

        private void CreateRoomWithChosenLevel(int levelIndex)
        {
            TryCreateRoom(levelIndex, START_WAVE_INDEX);
        }

        /// <summary>
        /// Shows the localized "finding rooms" label followed by the connected region's localized
        /// name.
        /// </summary>
        private void OnConnectedToRegion(string currentRegionShort)
        {
            _lobbyConnectionInfo.text = _localizationManager
               .GetWordByID(FINDING_ROOMS_TEXT_LOCALIZATION_KEY) + ": " + CurrentRegionLocalizedName;
        }

        private void UpdatePhotonNickname(string nickname)
        {
            NetworkMainController.SetPhotonNickname(nickname);
        }

        private void SetBaseRegionToDropdown()
        {
            NetDebug.Log("Setting dropdown region to : " + NetworkMainController.BestRegion);
            // SetValueWithoutNotify keeps onValueChanged from firing, so selecting the best region
            // here does not start a reconnect through UpdateCurrentRegionFromDropdown.
            _serverRegionDropDown.SetValueWithoutNotify(_regionShortNames.IndexOf(NetworkMainController.BestRegion));
        }

        /// <summary>
        /// Only two statuses are handled here, and all others are ignored.
        /// </summary>
        private void OnNetStatusChanged(NetStatuses currentStatus)
        {
            switch (currentStatus)
            {
                case NetStatuses.ConnectedToMaster:
                    // A pending join takes priority over lobby browsing, so a reconnect started by
                    // ConnectToChosenRoom leads to JoinRoom and not to JoinLobby.
                    if (_isConnectingToRoom)
                    {
                        _findingRoomPanel.SetActive(false);
                        _connectingToRoomPanel.SetActive(false);
                        NetworkMainController.JoinRoom(_chosenRoom.Name);
                        _isConnectingToRoom = false;
                    }
                    else if (IsFindingRooms) NetworkMainController.JoinLobby();

                    break;
                // After the lobby is left with the finding panel closed, region cycling stops and
                // the client returns to the best region, with the dropdown reset to match.
                case NetStatuses.LeavingLobby:
                    if (!IsFindingRooms)
                    {
                        NetDebug.Log("Stopping finding rooms");
                        NetworkMainController.ConnectToRegion(NetworkMainController.BestRegion);
                        SetBaseRegionToDropdown();
                    }

                    break;
            }
        }

        private void UpdateCurrentRegionFromDropdown(int regionIndex)
        {
            UpdateCurrentRegion(_regionShortNames[regionIndex]);
        }

        /// <summary>
        /// With doReconnect false it skips the call when already in that region, while a join
        /// forces the reconnect so ConnectedToMaster fires and the pending join runs.
        /// </summary>
        private void UpdateCurrentRegion(string regionName, bool doReconnect = false)
        {
            if (NetworkMainController.CurrentRegionShort != regionName || doReconnect)
            {
                NetworkMainController.ConnectToRegion(regionName);
                NetDebug.Log("Connecting to region: " + regionName);
            }
        }

        private void TryChooseLevelForRoom()
        {
            if (!HasEmptyNames(_creatingRoomNameField))
            {
                _creatingRoomPanel.SetActive(false);
                _choosingLevelPanel.SetActive(true);
            }
        }

        /// <summary>
        /// levelIndex and waveIndex go into room properties so that joining clients can read the
        /// map and the starting wave.
        /// </summary>
        private void TryCreateRoom(int levelIndex, int waveIndex)
        {
            // Listing the keys in CustomRoomPropertiesForLobby makes them visible in lobby
            // RoomInfo, which the password and region checks need before joining.
            RoomOptions roomOptions = new RoomOptions()
            {
                IsOpen = true,
                IsVisible = true,
                MaxPlayers = MAX_PLAYERS,
                CustomRoomPropertiesForLobby = new string[] { GAME_SCENE_KEY, PASSWORD_KEY, GAME_WAVE_KEY, REGION_KEY }
            };

            Hashtable hashTable = new Hashtable
            {
                { GAME_SCENE_KEY, levelIndex },
                { PASSWORD_KEY, Convert.ToBase64String(Encoding.UTF8.GetBytes(_creatingRoomPasswordField.text)) },
                { GAME_WAVE_KEY, waveIndex },
                { REGION_KEY, _regionLocalizationKeys[_regionShortNames.IndexOf(NetworkMainController.CurrentRegionShort)] }
            };

            roomOptions.CustomRoomProperties = hashTable;

            // Options are built first, but nothing is sent unless both the room name and the
            // nickname are non-empty.
            if (!HasEmptyNames(_creatingRoomNameField))
            {
                _creatingRoomPanel.SetActive(false);
                NetworkMainController.CreateRoom(_creatingRoomNameField.text, roomOptions);
            }
        }

        /// <summary>
        /// roomIndex is a position in AllCashedRooms as it stands when the button is pressed.
        /// </summary>
        private void TryJoinChosenRoom(int roomIndex)
        {
            _chosenRoom = AllCashedRooms[roomIndex];

            if (!HasEmptyNames(_connectingToRoomNameField) && CheckIfPasswordCorrectForChosenRoom(_chosenRoom))
            {
                ConnectToChosenRoom(_chosenRoom);
            }
        }

        /// <summary>
        /// Leaves the lobby and opens the connect panel for the clicked room. The join button's
        /// listener is replaced so that it only targets this row.
        /// </summary>
        private void OnRoomRowClicked(int roomIndex)
        {
            NetworkMainController.LeaveLobby();
            _connectingToRoomPanel.SetActive(true);
            _connectingToRoomNameField.text = AllCashedRooms[roomIndex].Name;
            _connectingToRoomButton.onClick.RemoveAllListeners();
            _connectingToRoomButton.onClick.AddListener(() => TryJoinChosenRoom(roomIndex));
        }

        #region Creating a room

        private bool IsRoomNameEmpty(InputField roomNameField) =>
            roomNameField.text.Equals(string.Empty);

        private bool IsNetNicknameEmpty() =>
           NetworkMainController.CurrentNetNickname.Equals(string.Empty);

        /// <summary>
        /// Only exact empty strings count, so a name made of spaces passes.
        /// </summary>
        private bool HasEmptyNames(InputField roomNameField)
        {
            if (IsRoomNameEmpty(roomNameField)) return true;
            if (IsNetNicknameEmpty()) return true;

            return false;
        }

        #endregion

        #region Connecting to room

        /// <summary>
        /// Returns true when the stored password is empty or decodes to the typed text. It throws
        /// if the room has no password property.
        /// </summary>
        private bool CheckIfPasswordCorrectForChosenRoom(RoomInfo chosenRoom)
        {
            if (chosenRoom.CustomProperties.TryGetValue(PASSWORD_KEY, out var passwordProperty))
            {
                if (!passwordProperty.ToString().Equals(string.Empty))
                {
                    if (Encoding.UTF8.GetString(Convert.FromBase64String(passwordProperty.ToString()))
                        .Equals(_connectingToRoomPasswordFiel.text)) return true;
                    else return false;
                }

                else return true;
            }
            else throw new Exception("Cant find password property of room");
        }

        private void ConnectToChosenRoom(RoomInfo chosenRoom)
        {
            if (chosenRoom.CustomProperties.TryGetValue(REGION_KEY, out var roomRegion))
            {
                // The flag must be set before the reconnect so the coming ConnectedToMaster status
                // leads to JoinRoom.
                _isConnectingToRoom = true;

                // Parses the stored localization ID and finds its index, which gives the short
                // name, e.g. 237 gives index 3, which is "eu".
                var roomRegionShortName = _regionShortNames[
                    _regionLocalizationKeys.IndexOf(int.Parse(roomRegion.ToString()))];

                NetDebug.Log("Chosen room region short name: " + roomRegionShortName);
                UpdateCurrentRegion(roomRegionShortName, true);
            }
            else throw new Exception("Cant find region property of room");
        }

        #endregion
    }
}
