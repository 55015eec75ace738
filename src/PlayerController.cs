/*
 * Runs the player's gameplay layer. It reads input, tracks what the crosshair points at, runs
 * hold-to-buy for bots, cycles bought weapons with the scroll wheel and relays photon events to
 * remote copies. Awake gathers scene services, takes the team from a Flag and subscribes to input,
 * money, round and animation events. OnEnable turns a remote copy into a passive puppet and stays
 * disabled until PlayerState is initialised. Each frame, Update runs aiming, bot buying, icon
 * tinting, scrolling and grenades, and LateUpdate raycasts the crosshair. A scroll only stores a
 * pending index; the weapon-hidden animation event selects that weapon later.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace Solrovik
{
    [RequireComponent(typeof(PlayerState), typeof(PlayerMovement))]
    public class PlayerController : NetPlayerSingleton<PlayerController>, ITargetable
    {
        /// <summary>
        /// Seconds a bot key must be held. UpdateBotBuyingProcess fills the HUD icon with the
        /// elapsed time divided by this value.
        /// </summary>
        private const float BOT_BUY_DELAY = 0.5f;
        /// <summary>
        /// The command icon grows to 1.25 times its size and then shrinks back, each step taking
        /// COMMAND_ICON_EFFECT_DURATION seconds.
        /// </summary>
        private const float COMMAND_ICON_MAX_SCALE = 1.25f;
        private const float COMMAND_ICON_EFFECT_DURATION = 0.5f;
        /// <summary>
        /// Length of the crosshair ray in world units; nothing farther away becomes AimTarget.
        /// </summary>
        private const float CROSSHAIR_COLOR_REACTION_DISTANCE = 100f;
        private const float WEAPON_SCROLLING_TIME = 0.5f;
        
        /// <summary>
        /// Raised with the new weapon's index whenever CurrentWeapon is assigned offline or on the
        /// owning client.
        /// </summary>
        public static event Action<int> ChangeWeapon;
        /// <summary>
        /// Event arg -> 1. playerViewID 2. weaponIndex
        /// </summary>
        public static event Action<int,int> OnChangeWeapon;
        /// <summary>
        /// Event arg -> 1. playerActorNum 2. skinIndex
        /// </summary>
        public static event Action<int, int> OnSetSkin;
        /// <summary>
        /// Event arg -> 1. Position 
        /// </summary>
        public static event Action<Vector3> OnSetAimTargetPosition;
        /// <summary>
        /// Event arg -> aimTarget controller
        /// if there is no Target then call with NULL 
        /// </summary>
        public event Action<ITakeDamage> AimTargetChanged;
        /// <summary>
        /// Event arg -> Ammo Booster Ammount UI
        /// </summary>
        public event Action<int> WeaponAmmoBoosterUpdater;
        /// <summary>
        /// Carries the bot type still held at the moment the hold timer completes.
        /// </summary>
        public event Action<BotTypes> BotCreateCommand;
        public event Action<BotCommandType> BotCommandSent;
        public event Action WeaponChanged;
        
        [SerializeField] private Camera _mainCamera;
        [SerializeField] private Camera _weaponCamera;
        [SerializeField] private Camera _bloodCamera;
        [SerializeField] private AudioListener _audioListener;
        [SerializeField] private LayerMask _crosshairReactionLayers;
        /// <summary>
        /// Pairs character names with HUD sprites. UpdateCharacterUI picks the entry whose name
        /// matches PlayerState's character name.
        /// </summary>
        [SerializeField] private List<UICharacterBackground> _charactersBackground = new List<UICharacterBackground>();

        /// <summary>
        /// Stays empty until UpdateCharacterUI fills it. After that, later calls skip the icon and
        /// name update.
        /// </summary>
        public string CurrentCharacterName = String.Empty;

        public GrenadeThrower grenadeThrower;
        
        [Serializable]
        public struct UICharacterBackground
        {
            public string CharacterName;
            public Sprite Image;

            public UICharacterBackground(string characterName, Sprite image)
            {
                CharacterName = characterName;
                Image = image;
            }
        }

        public Camera WeaponCamera => _weaponCamera;
        /// <summary>
        /// Ammo booster amount. Update sends it through WeaponAmmoBoosterUpdater every frame, and
        /// the three methods near the end read, add to or overwrite it.
        /// </summary>
        public int _weaponPercentAmmoBooster;
        private InputController _input;
        private GamePointsCounter _pointsCounter;
        public List<UICharacterBackground> CharactersBackgroundSprites => _charactersBackground;
        public CharacterAnimatorController fullBodyAnimatorController { get; private set; }
        public Photon.Pun.PhotonView PhotonView => _photonView;
        public bool IsControlLocked
        {
            get => _isControlLocked;
            set
            { 
                if (_mouseLooks == null) return;
                // In network play, a copy this client does not own is always locked whatever value
                // is passed. Offline or on the owner, the given value is used. Locking disables
                // PlayerMovement and every MouseLook.
                _isControlLocked = NetworkMainController.IsPlayingNet ? _photonView.IsMine ? value : true : value;
                if (_playerMovement)
                {
                    _playerMovement.enabled = !_isControlLocked;
                }
                foreach (MouseLook mouseLook in _mouseLooks)
                {
                    if (mouseLook)
                    {
                        mouseLook.enabled = !_isControlLocked;
                    }
                }
            }
        }

        /// <summary>
        /// Searches the children through GetCurrentWeapon on each read instead of using the cached
        /// CurrentWeapon.
        /// </summary>
        public int GetCurrentWeaponIndex  => GetCurrentWeapon().WeaponIndex;
        
        public ITakeDamage AimTarget
        {
            get => _aimTarget;
            private set
            {
                // Listeners hear only real changes, so holding the crosshair on one target raises
                // the event once.
                if (value != _aimTarget)
                {
                    _aimTarget = value;
                    AimTargetChanged?.Invoke(_aimTarget);
                }
            }
        }

        public WeaponSoundManager CurrentWeaponSoundManager { get; private set; }
        public ShootingWeaponBehaviour CurrentWeapon
        {
            get => _currentWeapon;
            // Caches the new weapon's sound manager and animator and plays its draw clip. Only the
            // owning or offline client raises ChangeWeapon.
            set
            {
                _currentWeapon = value;
                CurrentWeaponSoundManager = _currentWeapon.GetComponent<WeaponSoundManager>();
                if (CurrentWeaponSoundManager != null) CurrentWeaponSoundManager.PlayGetWeaponClip();
                CurrentWeaponAnimator = _currentWeapon.GetComponent<Animator>();
                if (!NetworkMainController.IsPlayingNet || _photonView.IsMine)
                    ChangeWeapon?.Invoke(_currentWeapon.WeaponIndex);
            }
        }

        public Camera MainCamera => _mainCamera;

        public Animator CurrentWeaponAnimator { get; private set; }
        public FlashlightController Flashlight => _flashlight;
        public GameplayCanvasContext CanvasContext => _canvasContext;

        public int TeamId => _teamId;

        public ITakeDamage Damagable => _playerState;

        public TargetType TargetType => TargetType.Commander;

        public Transform Transform => transform;

        private PhotonView _photonView;
        
        private GameplayCanvasContext _canvasContext;
        private HUDController _hudController;
        private ShootingWeaponBehaviour _currentWeapon;
        private PlayerState _playerState;
        private PlayerMovement _playerMovement;
        private FlashlightController _flashlight;
        private NpcSpawnerController _spawner;
        private AnimationEventBehaviour _animatorEvents;
        
        private Sequence _commandIconEffect;

        private Ray _crosshairRay;
        private RaycastHit _crosshairHit;
        
        private ITakeDamage _aimTarget;
        private BotTypes _currentBotBuyPressed;

        private int _teamId;
        private int _nextWeaponIndex;
        private float _botBuyCounter;
        
        private bool _isBotBuyPressed;
        private bool _isControlLocked;
        private bool _isWeaponScrolling;
        /// <summary>
        /// Starts as two null entries that the IsControlLocked setter skips; OnEnable replaces the
        /// array with the child MouseLooks once the player is initialised.
        /// </summary>
        MouseLook[] _mouseLooks = new MouseLook[2];


        private void Awake()
        {
            _input = FindObjectOfType<InputController>();
            _pointsCounter = FindObjectOfType<GamePointsCounter>();
            _canvasContext = FindObjectOfType<GameplayCanvasContext>();
            _hudController = FindObjectOfType<HUDController>();
            _photonView = GetComponent<PhotonView>();
            _playerState = GetComponent<PlayerState>();
            _flashlight = GetComponentInChildren<FlashlightController>(true);
            _spawner = GetComponent<NpcSpawnerController>();
            // Of the AnimationEventBehaviours under the root, the first is used when it reports
            // IsCallingEvents, and otherwise the second is used.
            var eventBehaviours = transform.root.GetComponentsInChildren<AnimationEventBehaviour>();
            _animatorEvents = eventBehaviours[0].IsCallingEvents ? eventBehaviours[0] : eventBehaviours[1];
            // Team comes from the Flag under the original parent, so this must run before
            // SetParent(null) detaches the player. A player spawned over the network has no
            // parent and takes the players' flag, starting owner 1.
            var flag = transform.parent != null ? transform.parent.GetComponentInChildren<Flag>(true) : FindObjectsOfType<Flag>().First(x => x.StartingOwner == 1);
            _teamId = flag.StartingOwner;
            transform.SetParent(null);
            // Subscriptions are made once here and removed in OnRoundEnd or OnDestroy, not tied to
            // OnEnable and OnDisable.
            SubscribeEvents();
        }
        

        private void Start()
        {
            // Fills the character icon and name on the HUD once all Awake calls have run.
            UpdateCharacterUI();
        }

        private void OnEnable()
        {
            
            // A copy owned by another client gets no cameras, audio listener or control. It is
            // registered with NetworkGameController and renamed, so only the owner's view is seen
            // and heard.
            if (NetworkMainController.IsPlayingNet && !_photonView.IsMine)
            {
                _mainCamera.enabled = false;
                _weaponCamera.enabled = false;
                _bloodCamera.enabled = false;
                _audioListener.enabled = false;
                IsControlLocked = true;
                gameObject.name = "[RemotePlayer]";
                
                NetworkGameController.AddPlayer(gameObject);
                // When a remote copy appears, this client broadcasts its own player's state as
                // four photon events: weapon index, flashlight on or off, max and current health
                // and armor, and nickname. Each event is keyed by the local player's photon view
                // ID.
                int[] weaponData = { NetworkGameController.LocalPlayerPhotonViewID, NetworkGameController.LocalPlayerController.CurrentWeapon.WeaponIndex };
                NetDebug.Log($"Calling player weapon change event with id {weaponData[0]} and weapon index {weaponData[1]}");
                NetworkMainController.CallSimplePhotonEvent(NetworkMainController.PLAYER_WEAPON_CHANGE_EVENT_CODE, weaponData);
                int[] flashlightData = { NetworkGameController.LocalPlayerPhotonViewID, NetworkGameController.LocalPlayerController.Flashlight.IsTernOn ? 1 : 0 };
                NetworkMainController.CallSimplePhotonEvent(NetworkMainController.PLAYER_ACTIVATED_FLASHLIGHT, flashlightData);
                int[] healthAndArmorData = { NetworkGameController.LocalPlayerPhotonViewID, 
                    NetworkGameController.LocalPlayerState.MaxHealth, 
                    NetworkGameController.LocalPlayerState.CurrentHealth,
                    NetworkGameController.LocalPlayerState.MaxArmor,
                    NetworkGameController.LocalPlayerState.CurrentArmor, };
                NetworkMainController.CallSimplePhotonEvent(NetworkMainController.PLAYER_START_HEALTH_AND_ARMOR, healthAndArmorData);
                string[] nameData = { NetworkGameController.LocalPlayerPhotonViewID.ToString(), NetworkMainController.CurrentNetNickname };
                NetworkMainController.CallSimplePhotonEvent(NetworkMainController.PLAYER_START_NAME, nameData);
                GrenadeThrower grenadeThrower = GetComponentInChildren<GrenadeThrower>(true);
                grenadeThrower.Initialize();
            }
            
            // Until PlayerState is initialised, this component disables itself, so Update and
            // LateUpdate do not run and the fields below are not yet filled. Re-enabling it later
            // repeats this check.
            if (!GetComponent<PlayerState>().IsInit)
            {
                enabled = false;
                return;
            }
                // MouseLooks, movement and the full-body animator controller are fetched only
                // after PlayerState is ready.
                _mouseLooks = GetComponentsInChildren<MouseLook>();
                _playerMovement = GetComponent<PlayerMovement>();
                fullBodyAnimatorController = GetComponent<PlayerInfo>().CharacterAnimatorController;
        }
        
        
        
        private void Update()
        {
            // Aim position runs first, then bot buying. The icon tint runs after the money tint
            // set elsewhere, then scrolling and the grenade key.
            SetAimTargetPosition();
            UpdateBotBuyingProcess();
            UpdateBoyBuyingAvailable();
            WeaponScrollWheel();
            // The grenade key is looked up by name in KeySelection.Keys, and the throw is ignored
            // while controls are locked.
            if (!IsControlLocked && Input.GetKeyDown(KeySelection.Keys["Grenade"]))
                grenadeThrower.ThrowGrenade();
            WeaponAmmoBoosterUpdater?.Invoke(_weaponPercentAmmoBooster);
        }

        private void LateUpdate()
        {
            // Runs after every Update, so the ray uses the camera pose after this frame's mouse
            // look.
            SetCrosshairAimTarget();
        }

        private void OnDestroy()
        {
            UnsubscribeEvents();
        }
        
        /// <summary>
        /// Network events are subscribed on every copy, and their handlers filter by owner. Input
        /// commands are wired only on the owning copy.
        /// </summary>
        private void SubscribeEvents()
        {
            NetworkMainController.PlayerSetSkin += OnPlayerSetSkinOverNet;
            NetworkMainController.PlayerWeaponChange += OnPlayerWeaponChangeOverNet;
            NetworkMainController.PlayerShot += OnPlayerShootOverNet;
            // Only our own player answers the keyboard; remote copies follow their owners' events.
            if (_photonView.IsMine)
            {
                _input.BotBuyInputChanged += OnBotBuyInputChanged;
                _input.AttackCommand += SendBotAttackCommand;
                _input.FollowOwnerCommand += SendBotFollowCommand;
                _input.CaptureFlagCommand += SendBotCaptureCommand;
            }
            // Money changes re-tint the bot icons by price, and the round end shuts the player
            // down.
            _playerState.MoneyAmountChanged += UpdateBotBuyingAbility;
            _pointsCounter.RoundEnded += OnRoundEnd;
            // The weapon-hidden animation event completes the pending scroll switch.
            _animatorEvents.OnWeaponHidden += OnWeaponChanging;
        }

        /// <summary>
        /// Called from both OnRoundEnd and OnDestroy.
        /// </summary>
        private void UnsubscribeEvents()
        {
            NetworkMainController.PlayerShot -= OnPlayerShootOverNet;
            NetworkMainController.PlayerWeaponChange -= OnPlayerWeaponChangeOverNet;
            NetworkMainController.PlayerSetSkin -= OnPlayerSetSkinOverNet;
            _input.BotBuyInputChanged -= OnBotBuyInputChanged;
            _input.AttackCommand -= SendBotAttackCommand;
            _input.FollowOwnerCommand -= SendBotFollowCommand;
            _input.CaptureFlagCommand -= SendBotCaptureCommand;
            _playerState.MoneyAmountChanged -= UpdateBotBuyingAbility;
            _pointsCounter.RoundEnded -= OnRoundEnd;
            _animatorEvents.OnWeaponHidden -= OnWeaponChanging;

        }

        /// <summary>
        /// Tracks one bot key at a time. While one type is held, presses of other types are
        /// ignored, and only releasing that same type resets the state to None.
        /// </summary>
        private void OnBotBuyInputChanged(BotTypes botType, bool isPressed)
        {
            if (_currentBotBuyPressed == botType  && !isPressed )
            {
                _currentBotBuyPressed = BotTypes.None;

            }
            else if (_currentBotBuyPressed == BotTypes.None && isPressed)
            {
                _currentBotBuyPressed = botType;
            } 
        }

        public void SetWeaponCameraActivity(bool isActive)
        {
            _weaponCamera.enabled = isActive;
        }

        /// <summary>
        /// Plays the buy sound and passes the held bot type to BotCreateCommand listeners.
        /// </summary>
        private void SendBotCreateCommand()
        {
            Singleton<HUDController>.Instance.PlayBotBuySound();
            BotCreateCommand?.Invoke(_currentBotBuyPressed);
        }

        /// <summary>
        /// This method and the two after it differ only in the HUD icon they pulse and the command
        /// type they send.
        /// </summary>
        private void SendBotAttackCommand()
        {
            Singleton<HUDController>.Instance.PlayBotCommandSound();
            MakeCommandIconEffectUI(_hudController.AttackCommand);
            BotCommandSent?.Invoke(BotCommandType.AttackTarget);
        }

        private void SendBotFollowCommand()
        {
            Singleton<HUDController>.Instance.PlayBotCommandSound();
            MakeCommandIconEffectUI(_hudController.FollowCommandIcon);
            BotCommandSent?.Invoke(BotCommandType.FollowOwner);
        }

        private void SendBotCaptureCommand()
        {
            Singleton<HUDController>.Instance.PlayBotCommandSound();
            MakeCommandIconEffectUI(_hudController.CaptureFlagCommand);
            BotCommandSent?.Invoke(BotCommandType.CaptureFlag);
        }

        /// <summary>
        /// The pulse lasts 1 s in total, 0.5 s up to 1.25 and 0.5 s back to 1.
        /// </summary>
        private void MakeCommandIconEffectUI(Transform icon)
        {
            _commandIconEffect = DOTween.Sequence();
            _commandIconEffect.Append(icon.DOScale(COMMAND_ICON_MAX_SCALE, COMMAND_ICON_EFFECT_DURATION));
            _commandIconEffect.Append(icon.DOScale(1f, COMMAND_ICON_EFFECT_DURATION));
        }

        /// <summary>
        /// Icon i is white when the money covers bot prefab i's price and gray otherwise. Example:
        /// 300 money and a 250 price give white.
        /// </summary>
        private void UpdateBotBuyingAbility(int currentMoney)
        {
            for (int i = 0; i < TeamsData.CurrentTeamsData.BotPrefabs.Length; i++)
            {
                _hudController.BotIcons[i].color = currentMoney >=
                                                   TeamsData.CurrentTeamsData.BotPrefabs[i].Data.Price
                    ? Color.white
                    : Color.gray;
            }
        }

        /// <summary>
        /// Buying needs unlocked controls, a held bot key, spawner capacity, being near the flag
        /// and enough money. The bot type's numeric value minus one is the index into both
        /// BotPrefabs and BotFillableIcons.
        /// </summary>
        private void UpdateBotBuyingProcess()
        {
            if (!IsControlLocked && _currentBotBuyPressed != BotTypes.None && _spawner.CanSpawnMore 
                && _spawner.IsNearFlag 
                && TeamsData.CurrentTeamsData.BotPrefabs[(int)_currentBotBuyPressed - 1].Data.Price <= _playerState.PlayerMoney)
            {
                _isBotBuyPressed = true;
                _botBuyCounter += Time.deltaTime;
                // After 0.3 s of holding, the icon fill is 0.3 / 0.5 = 0.6.
                _hudController.BotFillableIcons[(int)_currentBotBuyPressed - 1].fillAmount = _botBuyCounter / BOT_BUY_DELAY;
                if (_botBuyCounter >= BOT_BUY_DELAY)
                {
                    SendBotCreateCommand();
                    // The counter restarts instead of stopping, so a key held while the conditions
                    // still hold buys another bot every 0.5 s.
                    _botBuyCounter = 0f;
                }
            }
            else if(_isBotBuyPressed)
            {
                _botBuyCounter = 0f;
                foreach (var fillableIcon in _hudController.BotFillableIcons)
                {
                    fillableIcon.fillAmount = 0f;
                }
                _isBotBuyPressed = false;
            }
        }

        /// <summary>
        /// Runs every Update after UpdateBotBuyingAbility, so the near-flag tint overrides the
        /// price tint each frame. Only our own player tints the shared HUD icons.
        /// </summary>
        private void UpdateBoyBuyingAvailable()
        {
            if (NetworkMainController.IsPlayingNet && !_photonView.IsMine) return;
            Color iconColor = _spawner.IsNearFlag ? Color.white : Color.gray;
            foreach (var botIcon in _hudController.BotIcons)
            {
                botIcon.color = iconColor;
            }
        }
        
        /// <summary>
        /// Runs the icon and name update only while CurrentCharacterName is empty, the HUD icon
        /// exists and backgrounds are configured.
        /// </summary>
        public void UpdateCharacterUI()
        {
            if (_canvasContext.CharacterIcon != null && _charactersBackground.Count > 0 && 
                string.IsNullOrEmpty(CurrentCharacterName))
            {
                var background = _charactersBackground.Find(x => x.CharacterName == PlayerState.Instance.CharacterName);
                _canvasContext.CharacterIcon.sprite = background.Image;
                _canvasContext.CharacterName.text = background.CharacterName.ToUpper();
                CurrentCharacterName = background.CharacterName;
            }
            if (NetworkMainController.IsPlayingNet)
            {
                // The Resurrections panel is hidden in network play every time this method is
                // called.
                _canvasContext.Resurrections.SetActive(false);
            }
        }

        /// <summary>
        /// Returns the first child weapon whose own GameObject is active. If there is none, it
        /// clears CurrentWeaponAnimator and returns null.
        /// </summary>
        public ShootingWeaponBehaviour GetCurrentWeapon()
        {
            foreach (var weapon in transform.GetComponentsInChildren<ShootingWeaponBehaviour>())
            {
                if (weapon.gameObject.activeSelf)
                {
                    return weapon;
                }
            }

            CurrentWeaponAnimator = null;
            return null;
        }

        private void SetCrosshairAimTarget()
        {
            // Casts from the weapon camera's position along its forward axis, up to 100 units,
            // only against _crosshairReactionLayers and ignoring triggers.
            _crosshairRay = new Ray(_weaponCamera.transform.position, _weaponCamera.transform.forward);
            Debug.DrawRay(_crosshairRay.origin, _crosshairRay.direction * CROSSHAIR_COLOR_REACTION_DISTANCE, Color.cyan);
            if (Physics.Raycast(_crosshairRay, out _crosshairHit, CROSSHAIR_COLOR_REACTION_DISTANCE, _crosshairReactionLayers, QueryTriggerInteraction.Ignore))
            {
                // The damageable component may sit on the hit collider's object or any of its
                // parents. A hit with none sets AimTarget to null.
                AimTarget = _crosshairHit.transform.GetComponentInParent<ITakeDamage>();
            }
            else
            {
                AimTarget = null;
            }
        }

        public int GetAmmoBuster()
        {
            return _weaponPercentAmmoBooster;
        }

        /// <summary>
        /// Adds to the current amount, so a negative value lowers it.
        /// </summary>
        public void UpdateAmmoBooster(int value)
        {
            _weaponPercentAmmoBooster += value;
        }
        /// <summary>
        /// Replaces the amount outright.
        /// </summary>
        public void SetAmmoBuster(int value)
        {
            _weaponPercentAmmoBooster = value;
        }
        
        /// <summary>
        /// Returns every child weapon found by GetComponentsInChildren, not only the active one.
        /// </summary>
        public IEnumerable<ShootingWeaponBehaviour> GetPlayerAllWeapons()
        {
            return transform.GetComponentsInChildren<ShootingWeaponBehaviour>();
        }

        /// <summary>
        /// Acts only on a copy this client does not own whose owner's actor number equals the ID in
        /// the event. The owner's own copy ignores its echo.
        /// </summary>
        private void OnPlayerShootOverNet(int playerNetID)
        {
            NetDebug.Log($"recieved player shoot event with id {playerNetID}");
            if (!PhotonView.IsMine && PhotonView.Owner.ActorNumber == playerNetID)
            {
                CurrentWeapon.OnShootOverNet();
            }
        }

        /// <summary>
        /// Uses the same owner filter as the shot handler and passes the ID and weapon index on
        /// through OnChangeWeapon.
        /// </summary>
        private void OnPlayerWeaponChangeOverNet(int[] arrayData)
        {
            NetDebug.Log($"recieved player change weapon event with id {arrayData[0]}, weaponIndex {arrayData[1]}");
            if (!PhotonView.IsMine && PhotonView.Owner.ActorNumber == arrayData[0])
            {
                OnChangeWeapon?.Invoke(arrayData[0], arrayData[1]);
            }
        }

        /// <summary>
        /// Uses the same owner filter and passes the ID and skin index on through OnSetSkin.
        /// </summary>
        private void OnPlayerSetSkinOverNet(int[] arrayData)
        {
            NetDebug.Log($"recieved player set skin event with id {arrayData[0]}, skinIndex {arrayData[1]}");
            if (!PhotonView.IsMine && PhotonView.Owner.ActorNumber == arrayData[0])
            {
                OnSetSkin?.Invoke(arrayData[0], arrayData[1]);
            }
        }
        
        /// <summary>
        /// Detaches all handlers, locks controls and deactivates the player. The true argument lets
        /// FindObjectOfType find the inactive scene camera so it can be switched on.
        /// </summary>
        private void OnRoundEnd(int teamId)
        {
            UnsubscribeEvents();
            IsControlLocked = true;
            gameObject.SetActive(false);
            FindObjectOfType<SceneCameraSearch>(true).gameObject.SetActive(true);
        }

        private void WeaponScrollWheel()
        {
            // A new scroll is accepted only when nothing is pending, at least one weapon is bought
            // and the current weapon is not reloading.
            if(!IsControlLocked && _input.ScrollAxis != 0 
                && !_isWeaponScrolling && Singleton<WeaponShopController>.Instance.BoughtWeapons.Count > 0 
                && !CurrentWeapon.IsReloading)
            {
                _isWeaponScrolling = true;
                if(_input.ScrollAxis > 0)
                {
                    // Forward wraps around. With three bought weapons, index 2 plus 1 gives 3,
                    // which is above 2, so it becomes 0.
                    _nextWeaponIndex =
                        Singleton<WeaponShopController>.Instance.CurrentWeaponIndex + 1;
                    if (_nextWeaponIndex > Singleton<WeaponShopController>.Instance.BoughtWeapons.Count - 1)
                    {
                        _nextWeaponIndex = 0;
                    }
                }
                else
                {
                    // Backward wraps the other way: from index 0, minus 1 gives -1, which becomes
                    // Count - 1, here 2.
                    _nextWeaponIndex =
                        Singleton<WeaponShopController>.Instance.CurrentWeaponIndex - 1;
                    if (_nextWeaponIndex < 0)
                    {
                        _nextWeaponIndex = Singleton<WeaponShopController>.Instance.BoughtWeapons.Count - 1;
                    }
                }
                WeaponChanged?.Invoke();
                // A weapon that can't be hidden now (aiming, shooting) gives no hide event, so
                // scrolling stays possible.
                _isWeaponScrolling = CurrentWeapon.IsHidden;
            }
        }
        
        /// <summary>
        /// Called by the hide animation event. It selects the stored bought weapon, enables
        /// whatever CurrentWeapon then refers to, and allows the next scroll.
        /// </summary>
        private void OnWeaponChanging()
        {
            Singleton<WeaponShopController>.Instance.BoughtWeapons[_nextWeaponIndex].SelectItem();
            CurrentWeapon.enabled = true;
            _isWeaponScrolling = false;
        }

        private void SetAimTargetPosition()
        {
            if (NetworkMainController.IsPlayingNet && !_photonView.IsMine) return;
            // Uses the screen centre 2 units in front of the weapon camera; for 1920x1080 that is
            // screen point (960, 540, 2). Only the owner or an offline player sends it.
            var worldPosition = _weaponCamera.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2, 2f));
            OnSetAimTargetPosition?.Invoke(worldPosition);
        }
    }
}
