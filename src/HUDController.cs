/*
 * Drives the in-game HUD for the local player: stat texts, flag and team-points widgets, round
 * timer, dash cooldown, building-shop icon pulse and UI sounds. Awake finds the scene objects.
 * Start reads the local player state and its components, shows current values, builds the flag and
 * points widgets and only then subscribes to events, so the local player state must exist by
 * Start. Handlers update widgets by index. The round end unsubscribes all handlers and deactivates
 * the whole HUD object.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    public sealed class HUDController : Singleton<HUDController>, WindowEntity
    {
        [SerializeField] private GameObject _hudInterface;
        [SerializeField] private AudioSource _soundSource;
        [SerializeField] private AudioClip _shopOpeningSound;
        [SerializeField] private AudioClip _botBuySound;
        [SerializeField] private AudioClip _botCommandSound;
        
        [Header("Stats Amount Fields:")]
        [SerializeField] private TMP_Text _healthText;
        [SerializeField] private TMP_Text _armorText;
        [SerializeField] private TMP_Text _moneyAmountText;
        [SerializeField] private TMP_Text _botsAmountText;
        [Header("Interactive Prompts:")]
        [SerializeField] private GameObject _interactivePrompt;
        [SerializeField] private GameObject _ESCPrompt;
        [Header("Flags data")]
        [SerializeField] private GameObject _flagElementPrefab;
        [SerializeField] private GameObject _flagsElement;
        [SerializeField] private Sprite[] _flagSprites;
        [Header("Points data")] 
        [SerializeField] private GameObject _pointsElementPrefab;
        [SerializeField] private GameObject _pointsElementLeft;
        [SerializeField] private GameObject _pointsElementRight;
        [Header("Main Player Interface: ")] 
        [Range(0, 5)][SerializeField] private float _buildingShopIconScaleChangeAmount;
        [Range(0, 5)][SerializeField] private float _buildingShopIconScaleChangeDuration;
        [SerializeField] private Transform _buildingShopIcon;
        [SerializeField] private Transform _botShopIcon;
        [SerializeField] private Transform _weaponShopIcon;
        [SerializeField] private Transform _followCommandIcon;
        [SerializeField] private Transform _captureFlagCommand;
        [SerializeField] private Transform _attackCommand;
        [SerializeField] private Image[] _botIcons;
        [SerializeField] private Image[] _botFillableIcons;
        [SerializeField] private MiniMapController _miniMap;
        [Header("Round time")]
        [SerializeField] private TMP_Text _roundTime;
        [Header("Win and lose screens: ")]
        [SerializeField] private GameObject _winScreen;
        [SerializeField] private GameObject _loseScreen;
        [SerializeField] private GameObject _temporaryDeathScreen;
        [SerializeField] private TMP_Text _temporaryDeathScreenTimer;

        [Header("Dash icon")] 
        [SerializeField] private Image _dashBackImage;
        [SerializeField] private Color _baseDashBackColor;
        [SerializeField] private Color _notReadyDashBackColor;

        #region PropertiesFields

        /// <summary>
        /// Keyed by widget index, not team id; index i stands for the team in
        /// _pointsCounter.TeamIndexes[i].
        /// </summary>
        private Dictionary<int, int> _points;
        private PlayerState _player;
        private PlayerMovement _playerMovement;
        private NpcSpawnerController _playerSpawner;
        private GamePointsCounter _pointsCounter;
        private BuildingPlace[] _buildingPlaces;
        private Flag[] _flagsOnScene;
        private PointPossessionUI[] _flagsElements;
        private PlayerPointsProgressUI[] _pointsElements;
        private Sequence _buildingShopScaleSequence;
        private int _minutesLeft;
        private int _secondsLeft;
        /// <summary>
        /// Starts true through the field itself, so the setter's cursor and control side effects do
        /// not run at startup.
        /// </summary>
        private bool _isOpen = true;

        #endregion

        #region Properties

        public Transform FollowCommandIcon => _followCommandIcon;
        
        public Transform CaptureFlagCommand => _captureFlagCommand;

        public Transform AttackCommand => _attackCommand;

        public GameObject HudInterface => _hudInterface;

        public GameObject InteractivePrompt => _interactivePrompt;

        public GameObject ESCPrompt => _ESCPrompt;

        public GameObject WinScreen => _winScreen;
        
        public GameObject LoseScreen => _loseScreen;

        public GameObject TemporaryDeathScreen => _temporaryDeathScreen;

        public MiniMapController MiniMap => _miniMap;

        public TMP_Text TemporaryDeathScreenTimer => _temporaryDeathScreenTimer;

        public TMP_Text HealthText => _healthText;

        public TMP_Text ArmorText => _armorText;
        
        public Image[] BotIcons => _botIcons;

        public Image[] BotFillableIcons => _botFillableIcons;

        public Sprite[] FlagSprites => _flagSprites;

        public bool IsOpen
        {
            get => _isOpen;
            // Opening unlocks the local player's controls when there is one, locks and hides the
            // cursor, and shows the HUD. Closing only hides the HUD and leaves the cursor and
            // controls as they are.
            set
            { 
                _isOpen = value;

                if (_isOpen)
                {
                    if (NetworkGameController.LocalPlayerController != null)
                    {
                        NetworkGameController.LocalPlayerController.IsControlLocked = false;
                    }
                    Cursor.lockState = CursorLockMode.Locked;
                    Cursor.visible = false;
                    HudInterface.SetActive(true);
                    return;
                }
                
                HudInterface.SetActive(false);
            }
        }

        #endregion

        private void Awake()
        {
            _buildingPlaces = FindObjectsOfType<BuildingPlace>();
            // Flags are sorted by PointIndex, and the flag handlers index _flagsElements by
            // PointIndex. The indices must therefore run 0 to count-1 for array slots and flags to
            // line up.
            _flagsOnScene = FindObjectsOfType<Flag>().OrderBy(x => x.PointIndex).ToArray();
            _pointsCounter = FindObjectOfType<GamePointsCounter>();
            _points = new Dictionary<int, int>();
        }

        private void Start()
        {
            _player = NetworkGameController.LocalPlayerState;
            _playerMovement = _player.GetComponent<PlayerMovement>();
            _playerSpawner = _player.GetComponent<NpcSpawnerController>();
            
            // The bot count and stats are shown from current values before subscribing. The
            // widgets are built before SubscribeEvents, so points and flag handlers always find
            // their elements.
            OnPlayerBotsAmountChanged();
            SetPlayerStartStats();
            CreateFlagsElements();
            CreatePointsElements();
            SubscribeEvents();
        }

        private void Update()
        {
            UpdateRoundTime();
            UpdateDashCooldown();
        }

        private void OnDestroy()
        {
            UnsubscribeEvents();
        }

        public void PlayShopOpenSound()
        {
            PlaySound(_shopOpeningSound);
        }

        public void PlayBotBuySound()
        {
            PlaySound(_botBuySound);
        }
        
        public void PlayBotCommandSound()
        {
            PlaySound(_botCommandSound);
        }

        #region EventFunctions

        private void SubscribeEvents()
        {
            foreach (var buildingPlace in _buildingPlaces)
            {
                buildingPlace.ReadyToPlaceStateChanged += OnReadyToPlaceBuildingStateChanged;
            }

            foreach (var flag in _flagsOnScene)
            {
                flag.TemporaryOwnerChanged += OnFlagTemporaryOwnerChanged;
                flag.ProgressChanged += OnFlagProgressChanged;
            }

            _pointsCounter.PointsChanged += OnPointsChanged;
            
            _player.HealthAmountChanged += OnHealthAmountChanged;
            _player.ArmorAmountChanged += OnArmorAmountChanged;
            _player.MoneyAmountChanged += OnMoneyChanged;
            _playerSpawner.BotsAmountChanged += OnPlayerBotsAmountChanged;
            _pointsCounter.RoundEnded += OnRoundEnd;
        }

        /// <summary>
        /// Runs from both OnRoundEnd and OnDestroy; removing a handler that is no longer attached
        /// does nothing for these events, so the second pass changes nothing.
        /// </summary>
        private void UnsubscribeEvents()
        {
            foreach (var buildingPlace in _buildingPlaces)
            {
                buildingPlace.ReadyToPlaceStateChanged -= OnReadyToPlaceBuildingStateChanged;
            }

            foreach (var flag in _flagsOnScene)
            {
                flag.TemporaryOwnerChanged -= OnFlagTemporaryOwnerChanged;
                flag.ProgressChanged -= OnFlagProgressChanged;
            }
            
            _pointsCounter.PointsChanged -= OnPointsChanged;
            
            _player.HealthAmountChanged -= OnHealthAmountChanged;
            _player.ArmorAmountChanged -= OnArmorAmountChanged;
            _player.MoneyAmountChanged -= OnMoneyChanged;
            _playerSpawner.BotsAmountChanged -= OnPlayerBotsAmountChanged;
            _pointsCounter.RoundEnded -= OnRoundEnd;
        }

        private void CreateFlagsElements()
        {
            // Flag i takes sprite i, so _flagSprites needs at least as many entries as there are
            // flags on the scene.
            _flagsElements = new PointPossessionUI[_flagsOnScene.Length];

            for (int i = 0; i < _flagsOnScene.Length; i++)
            {
                GameObject flagObj = Instantiate(_flagElementPrefab, _flagsElement.transform);
                _flagsElements[i] = flagObj.GetComponent<PointPossessionUI>();
                _flagsElements[i].Icon.sprite = _flagSprites[i];
                _flagsElements[i].Frame.fillAmount = _flagsOnScene[i].FlagProgress;
                // The background starts in the starting owner's team colour, with TeamDatas
                // indexed by team id.
                _flagsElements[i].Background.color = TeamsData.CurrentTeamsData.TeamDatas[_flagsOnScene[i].StartingOwner].TeamColor;
            }
        }

        private void CreatePointsElements()
        {
            _pointsElements = new PlayerPointsProgressUI[_pointsCounter.TeamIndexes.Length];
            
            for (int i = 0; i < _pointsCounter.TeamIndexes.Length; i++)
            {
                // Widgets alternate sides: even indices go under the left container and odd ones
                // under the right. With four teams, 0 and 2 sit left and 1 and 3 sit right.
                GameObject pointsObj = Instantiate(_pointsElementPrefab, i % 2 == 0 ? _pointsElementLeft.transform : _pointsElementRight.transform);
                _pointsElements[i] = pointsObj.GetComponent<PlayerPointsProgressUI>();
                _pointsElements[i].Text.text = "0";
                _pointsElements[i].Background.sprite = TeamsData.CurrentTeamsData.TeamDatas[_pointsCounter.TeamIndexes[i]].PointsLineBackground;
                // Seeds keys 0 to n-1 at zero; OnPointsChanged overwrites them later.
                _points.Add(i, 0);
            }
        }

        private void OnPointsChanged()
        {
            // Any points change refreshes every team widget, reading each total from the counter
            // instead of from event arguments.
            for (int i = 0; i < _pointsElements.Length; i++)
            {
                int points = _pointsCounter.GetPointsAmountForTeam(_pointsCounter.TeamIndexes[i]);
                _pointsElements[i].Text.text = points.ToString();
                _points[i] = points;
            }
        }

        private void OnFlagProgressChanged(Flag flag)
        {
            // FlagProgress is used directly as the frame's fill fraction, and Image clamps
            // fillAmount to 0 to 1.
            _flagsElements[flag.PointIndex].Frame.fillAmount = flag.FlagProgress;
        }

        private void OnFlagTemporaryOwnerChanged(Flag flag)
        {
            // Recolours the flag's widget background to the colour of its TemporaryOwnerId team.
            _flagsElements[flag.PointIndex].Background.color = TeamsData.CurrentTeamsData.TeamDatas[flag.TemporaryOwnerId].TeamColor;
        }

        private void SetPlayerStartStats()
        {
            OnHealthAmountChanged(_player.CurrentHealth);
            OnArmorAmountChanged(_player.CurrentArmor);
            OnMoneyChanged(_player.PlayerMoney);
        }
        
        private void OnHealthAmountChanged(int currentHealth)
        {
            _healthText.text = currentHealth.ToString();
        }

        private void OnArmorAmountChanged(int currentArmor)
        {
            _armorText.text = currentArmor.ToString();
        }

        private void OnMoneyChanged(int currentMoney)
        {
            // The format always shows two decimals with digit grouping, using the symbols
            // NumberFormats.SpacedNumber supplies, so 1234567 is shown in groups of three followed
            // by 00.
            _moneyAmountText.text = currentMoney.ToString("#,0.00", NumberFormats.SpacedNumber);
        }

        private void OnReadyToPlaceBuildingStateChanged(bool isReady)
        {
            if (isReady)
            {
                // Any running sequence is killed first so that two sequences never drive the
                // icon's scale at once.
                _buildingShopScaleSequence?.Kill();
                _buildingShopScaleSequence = DOTween.Sequence();
                // SetLoops(-1) repeats the grow-and-shrink pair until the next state change kills
                // the sequence.
                _buildingShopScaleSequence.Append(_buildingShopIcon.DOScale(_buildingShopIconScaleChangeAmount, _buildingShopIconScaleChangeDuration))
                                          .Append(_buildingShopIcon.DOScale(1, _buildingShopIconScaleChangeDuration))
                                          .SetLoops(-1);
                return;
            }

            _buildingShopScaleSequence?.Kill();
            _buildingShopScaleSequence = DOTween.Sequence();
            // When placing is no longer ready, the icon eases back to scale 1 over one duration
            // instead of snapping.
            _buildingShopScaleSequence.Append(_buildingShopIcon.DOScale(1, _buildingShopIconScaleChangeDuration));
        }

        private void OnPlayerBotsAmountChanged()
        {
            // Shows the current and maximum bot counts, for example "3 / 5".
            _botsAmountText.text = $"{_playerSpawner.BotsAmount} / {_playerSpawner.MaxBotsAmount}";
        }
        
        #endregion

        /// <summary>
        /// The time left is rounded to whole seconds, shown zero-padded: 125.4 s left is "2:05"
        /// and 59.6 s is "1:00".
        /// </summary>
        private void UpdateRoundTime()
        {
            // Once the round has ended, the last shown time stays on screen unchanged.
            if (!_pointsCounter.IsRoundEnded)
            {
                var timeLeft = Mathf.RoundToInt(_pointsCounter.TimeLeftTillRoundEnd);
                _minutesLeft = timeLeft / 60;
                _secondsLeft = timeLeft % 60;
                _roundTime.text = $"{_minutesLeft}:{_secondsLeft:00}";
            }
        }

        private void OnRoundEnd(int teamId)
        {
            UnsubscribeEvents();
            // Deactivating this object also stops Update, so the timer and dash icon stop
            // refreshing.
            gameObject.SetActive(false);
        }

        private void PlaySound(AudioClip sound)
        {
            // PlayOneShot lets clips overlap on the single AudioSource instead of replacing one
            // another.
            _soundSource.PlayOneShot(sound);
        }

        private void UpdateDashCooldown()
        {
            _dashBackImage.fillAmount = _playerMovement.DashPart;
            // DashPart works as a 0 to 1 fill. Below 1 the back image takes the not-ready colour,
            // and at 1 or more it takes the base colour.
            _dashBackImage.color = _playerMovement.DashPart < 1f ? _notReadyDashBackColor : _baseDashBackColor;
        }
    }
}
