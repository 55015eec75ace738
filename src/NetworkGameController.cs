/*
 * Sets up a match scene. Awake resets match statistics, collects the flags and spawns the local
 * player, either locally or through Photon. It also spawns a commander bot at each enemy flag and
 * hides the connection banner; Start then runs every IInitialize under the local player. Static
 * lists track players and their PlayerState, and each add or remove raises PlayerAmounChanged,
 * which switches between solo and cooperative difficulty. On the host, each PlayerDied schedules a
 * check that starts a ten-second countdown to leaving the room once no player is alive.
 */
using DG.Tweening;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Solrovik
{
	[DisallowMultipleComponent]
	public sealed class NetworkGameController : MonoBehaviourPunCallbacks
	{
		#region Variables

		/// <summary>
		/// Seconds, used both as the countdown's end value and as its duration.
		/// </summary>
		private const float TIME_BEFORE_GAME_OVER_AFTER_ALL_DEAD = 10;

		// Player data
		public static event Action<int> PlayerAmounChanged;
        /// <summary>
        /// These two static lists outlive a single controller, and AddPlayer and RemovePlayer keep
        /// them in step.
        /// </summary>
        private static List<GameObject> _allPlayerList = new();
        private static List<PlayerState> _allPlayerStates = new();
		public static List<GameObject> AllPlayerList => _allPlayerList;
		public static List<PlayerState> AllPlayerStates => _allPlayerStates;
		// Players lists

        [SerializeField] private DifficultyData _baseNetworkGameDifficulty;
        [SerializeField] private DifficultyData _cooperatibeNetworkGameDifficulty;

        [SerializeField] private GameObject _playerPrefabJohnson;
		[SerializeField] private GameObject _playerPrefabAlice;
		[SerializeField] private GameObject _playerPrefabMargo;
		[SerializeField] private GameObject _playerPrefabMichael;
		public static GameObject _localPlayer;
		public static PhotonView _localPlayerView;
		public static PlayerState _localPlayerState;
		public static PlayerController _localPlayerController;
        public static PlayerInfo _localPlayerInfo;

        public static GameObject LocalPlayer { get { return _localPlayer; } private set { _localPlayer = value; } }
		public static PhotonView LocalPlayerView => _localPlayerView;
		public static PlayerState LocalPlayerState => _localPlayerState;
		public static PlayerController LocalPlayerController => _localPlayerController;
        public static PlayerInfo LocalPlayerInfo => _localPlayerInfo;
        /// <summary>
        /// Returns the owner's actor number in the room. CreatePlayer must have set
        /// _localPlayerView first.
        /// </summary>
        public static int LocalPlayerPhotonViewID => _localPlayerView.Owner.ActorNumber;

		public static int PlayerListCount => _allPlayerList.Count;
		/// <summary>
		/// Builds a new list of the states whose IsAlive is true on each call and returns its size.
		/// </summary>
		public static int PlayerAliveCount => _allPlayerStates.FindAll(x => x.IsAlive).Count;

		private GameObject _currentPlayerPrefab;

		private static List<CommanderController> _allCommanders = new List<CommanderController>();

		private string _selectedCharName => StatisticsManager.CharacterName;

		// Flags
		private static Flag[] _allFlags;

		// Canvas
		private GameplayCanvasContext _canvasContext;

		public static event Action StartIinitialize;

        // Sequences and tweens
        private Sequence _playerConnectionInfoSequence;
        private Tween _gameOverCountDownTween;
        private Tween _checkIfAllAreDeadTween;
        #endregion

        #region Unity methods
        private void Awake()
        {
            // Sets DOTween's capacity to 400 tweeners and 40 sequences, with verbose logging.
            DOTween.Init(false, false, LogBehaviour.Verbose).SetCapacity(400, 40);

            // A match starts its counters from zero.
            StatisticsManager.SetToZeroStatisticsForGame();

            // CreatePlayer and CreateBotCommanders both read these flags, so this must run before
            // them.
            _allFlags = FindObjectsOfType<Flag>();

            // Whatever name is passed, the Johnson prefab is chosen.
            GetCurrentCharacterSkinInfo(_selectedCharName);

            // Subscribing before CreatePlayer means the AddPlayer call inside it already sets the
            // difficulty for the first player.
            PlayerAmounChanged += OnPlayerAmountChanged;

            CreatePlayer();

            CreateBotCommanders();

            _canvasContext = FindObjectOfType<GameplayCanvasContext>(true);
            _canvasContext.ConnectionPlayersCanvasGroup.alpha = 0f;
            _canvasContext.ConnectionPlayersCanvasGroup.gameObject.SetActive(true);

			// Only the host watches deaths; the unsubscription in OnDestroy runs either way, and
			// removing an absent handler does nothing.
			if (NetworkMainController.IsHost)
				NetworkMainController.PlayerDied += CheckIfAllAreDead;
        }

		/// <summary>
		/// Runs after Awake, so LocalPlayer already exists when its initializers are collected.
		/// </summary>
		private void Start()
        {
            Initialize();
        }

        private void OnDisable()
        {
            // These calls act on every DOTween tween and sequence, not just this controller's.
            DOTween.KillAll();
            DOTween.ClearCachedTweens();
            DOTween.Clear(false);
        }

        private void OnDestroy()
		{
			_gameOverCountDownTween?.Kill();
			_checkIfAllAreDeadTween?.Kill();

			PlayerAmounChanged -= OnPlayerAmountChanged;
			NetworkMainController.PlayerDied -= CheckIfAllAreDead;
			// The static commander list is cleared here so the next match starts empty.
			TeamsData.Dispose();
			_allCommanders.Clear();
		}
        #endregion

        #region Net
        public override void OnPlayerEnteredRoom(Player newPlayer)
		{
			NetDebug.Log("Player " + newPlayer.NickName + " entered");

            ShowPlayerEnteredUI(newPlayer.NickName);
		}

		public override void OnPlayerLeftRoom(Player otherPlayer)
		{
			NetDebug.Log("Player " + otherPlayer.NickName + " left");

            ShowPlayerLeftUI(otherPlayer.NickName);
        }

		public override void OnMasterClientSwitched(Player newMasterClient)
		{
			NetDebug.Log("new MasterClient is " + newMasterClient.NickName);
		}
		#endregion

		#region Initializers
		private void Initialize()
		{
			NetDebug.Log("Initializing local player");
			// Inactive children are included, so disabled parts of the player are still
			// initialized.
			var initializers = LocalPlayer.GetComponentsInChildren<IInitialize>(true);
			foreach (var init in initializers)
				init.Initialize();

            StartIinitialize?.Invoke();
        }
        #endregion

        #region UI
        /// <summary>
        /// Show UI with player that entered this room
        /// </summary>
        /// <param name="playerName"> Player nickname </param>
        private void ShowPlayerEnteredUI(string playerName)
        {
            // Completing the previous sequence jumps it to its end, so a new banner never overlaps
            // an old fade.
            _playerConnectionInfoSequence?.Complete();

            _canvasContext.DisconnectedPlayerTextElement.SetActive(false);
            _canvasContext.ConnectedPlayerNameText.text = playerName;
            _canvasContext.ConnectedPlayerTextElement.SetActive(true);

            _playerConnectionInfoSequence = DOTween.Sequence();
            // Timeline: a one-second fade-in, a three-second hold and a one-second fade-out, five
            // seconds in all.
            _playerConnectionInfoSequence.Append(DOVirtual.Float(0f, 1f, 1f, SetConnectionPlayersCanvasGroupAlpha));
            _playerConnectionInfoSequence.AppendInterval(3f);
            _playerConnectionInfoSequence.Append(DOVirtual.Float(1f, 0f, 1f, SetConnectionPlayersCanvasGroupAlpha));
        }

        /// <summary>
        /// Show UI with player that left this room
        /// </summary>
        /// <param name="playerName"> Player nickname </param>
        private void ShowPlayerLeftUI(string playerName)
        {
            _playerConnectionInfoSequence?.Complete();

            _canvasContext.ConnectedPlayerTextElement.SetActive(false);
            _canvasContext.DisconnectedPlayerNameText.text = playerName;
            _canvasContext.DisconnectedPlayerTextElement.SetActive(true);

            _playerConnectionInfoSequence = DOTween.Sequence();
            _playerConnectionInfoSequence.Append(DOVirtual.Float(0f, 1f, 1f, SetConnectionPlayersCanvasGroupAlpha));
            _playerConnectionInfoSequence.AppendInterval(3f);
            _playerConnectionInfoSequence.Append(DOVirtual.Float(1f, 0f, 1f, SetConnectionPlayersCanvasGroupAlpha));
        }

        private void SetConnectionPlayersCanvasGroupAlpha(float alpha)
        {
            _canvasContext.ConnectionPlayersCanvasGroup.alpha = alpha;
        }
        #endregion

        /// <summary>
        /// Change game difficulty depends on current player count
        /// </summary>
        private void OnPlayerAmountChanged(int currentPlayerAmount)
        {
            // For example, two players select the cooperative data, while one or zero select the
            // base data.
            if (currentPlayerAmount > 1)
                BloodAndZombies.Difficulty = _cooperatibeNetworkGameDifficulty;
            else
                BloodAndZombies.Difficulty = _baseNetworkGameDifficulty;
        }

        public static GameObject InstantiateNetObject(string prefabName, Vector3 spawnPosition, Quaternion spawnRotation) 
			=> PhotonNetwork.Instantiate(prefabName, spawnPosition, spawnRotation);
        /// <summary>
        /// Unlike InstantiateNetObject, this creates an object owned by the room rather than by the
        /// calling player.
        /// </summary>
        public static GameObject InstantiateNetRoomObject(string prefabName, Vector3 spawnPosition, Quaternion spawnRotation)
            => PhotonNetwork.InstantiateRoomObject(prefabName, spawnPosition, spawnRotation);
        /// <summary>
        /// Destroys the object across the network once the delay has passed, in scaled time.
        /// </summary>
        public static void DestroyNetObject(GameObject gameobject, float delay) => DOVirtual.DelayedCall(delay, () => PhotonNetwork.Destroy(gameobject), false);

        #region Lists
        public static void AddPlayer(GameObject player)
		{
			_allPlayerList.Add(player);
			_allPlayerStates.Add(player.GetComponent<PlayerState>());
			NetDebug.Log("Add new player");

			// Listeners receive the new count after the add.
			PlayerAmounChanged?.Invoke(_allPlayerList.Count);
		}

		public static void RemovePlayer(GameObject player)
		{
			_allPlayerList.Remove(player);
			_allPlayerStates.Remove(player.GetComponent<PlayerState>());
			NetDebug.Log("Removed player");

            PlayerAmounChanged?.Invoke(_allPlayerList.Count);
        }
        #endregion

        #region Character skin
        private void GetCurrentCharacterSkinInfo(string skinName)
        {
            _currentPlayerPrefab = _playerPrefabJohnson;
        }
        #endregion

        #region Exit game after all ally players death
        private void CheckIfAllAreDead(int deadPlayerId)
        {
            // Each death schedules a check half a second later instead of counting right away.
            _checkIfAllAreDeadTween = DOVirtual.DelayedCall(0.5f, StartCountdownIfAllAreDead);
        }

        private void StartCountdownIfAllAreDead()
        {
            // Zero alive starts a 10 second timer in place of any running one, so only one is
            // left to cancel; otherwise any running countdown is cancelled.
            if (PlayerAliveCount == 0)
            {
                _gameOverCountDownTween.Kill();
                // The value runs from 0 to 10 over 10 seconds, calling TryExitGameIfAllDead on
                // each update; only a countdown that runs to the end leaves the room.
                _gameOverCountDownTween = DOVirtual.Float(0, TIME_BEFORE_GAME_OVER_AFTER_ALL_DEAD, TIME_BEFORE_GAME_OVER_AFTER_ALL_DEAD, TryExitGameIfAllDead)
                    .OnComplete(() =>
                    {
                        NetworkMainController.LeaveRoom();
                    });
            }
            else
                _gameOverCountDownTween.Kill();
        }

        private void TryExitGameIfAllDead(float timePassed)
        {
            // If someone is alive again mid-countdown, killing the tween stops OnComplete from
            // running, so the room is not left.
            if (PlayerAliveCount > 0)
                _gameOverCountDownTween.Kill();
        }
        #endregion

        private void CreatePlayer()
		{
			// The local player is spawned at the first flag with starting owner 1, through the
			// network in a room; First throws if none exists.
			var flag = _allFlags.First(x => x.StartingOwner == 1);

			// Offline, the player is parented under the flag; online, Photon creates it by prefab
			// name with no parent.
			if (!NetworkMainController.IsPlayingNet)
				LocalPlayer = Instantiate(_currentPlayerPrefab, flag.SpawnObject.position, Quaternion.identity, flag.transform);
			else
				LocalPlayer = InstantiateNetObject(_currentPlayerPrefab.name, flag.SpawnObject.position, Quaternion.identity);
			LocalPlayer.name = "[LocalPlayer]";

			// These cached components back the static LocalPlayer properties.
			_localPlayerView = LocalPlayer.GetComponentInChildren<PhotonView>(true);
			_localPlayerState = LocalPlayer.GetComponentInChildren<PlayerState>(true);
			_localPlayerController = LocalPlayer.GetComponentInChildren<PlayerController>(true);
			_localPlayerInfo = LocalPlayer.GetComponentInChildren<PlayerInfo>(true);

			AddPlayer(LocalPlayer);
		}

		private void CreateBotCommanders()
		{
			// Every flag with starting owner above 1 gets a bot; for example, owners 1, 2 and 3
			// yield two bots.
			var allRedFlags = _allFlags.Where(x => x.StartingOwner > 1).ToList();

			for (int i = 0; i < allRedFlags.Count; i++)
			{
				// Every bot uses the first commander prefab and is parented under its flag.
				var bot = Instantiate(TeamsData.CurrentTeamsData.CommanderPrefabs[0].gameObject, allRedFlags[i].SpawnObject.position, Quaternion.identity, allRedFlags[i].transform);
				// Turns each bot to face the local player, which CreatePlayer must already have
				// spawned.
				bot.transform.LookAt(LocalPlayer.transform);
				_allCommanders.Add(bot.GetComponent<CommanderController>());
			}

		}
	}
}
