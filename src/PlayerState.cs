/*
 * Keeps one player character's health, armour and money, and runs its death and respawn in a
 * Photon PUN match. On the owner's copy, TakeDamage spends armour before health,
 * RegainHealthAndArmor refills both after a delay, and a death either starts a countdown to
 * respawn at the nearest team flag or shows the lose screen when the team has no flags. Remote
 * copies take no local decisions: Awake subscribes them to NetworkMainController events, and their
 * handlers copy the owner's values onto a ConnectedPlayerUI bar. That UI is made only by
 * OnSetStartHealthAndArmorOverNet, and the death routines use the animator controller set only in
 * Initialize, so both must run before the code that reads them.
 */
using UnityEngine;
using UnityEngine.Events;
using Photon.Pun;
using System;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using Random = UnityEngine.Random;
using DG.Tweening;
using System.Linq;
using ExitGames.Client.Photon;
using System.Collections.Generic;

namespace Solrovik
{
    public class PlayerState : MonoBehaviour, IInitialize, ITakeDamage
    {
        /// <summary>
        /// Length in seconds of the countdown tween in DieTemporary; it counts 10 down to 0
        /// linearly, so with 10 seconds the shown number drops about once a second.
        /// </summary>
        private const float RESURRECTION_TIME = 10;

        [Header("Characteristics")]
        [SerializeField] private int _currentHealth = 100;
        [SerializeField] private int _maxHealth = 100;
        [SerializeField] private int _currentArmor = 200;
        [SerializeField] private int _maxArmor = 200;
        /// <summary>
        /// While true, TakeDamage ignores every hit; a remote copy sets it for 1.2 seconds after
        /// OnResurrectOverNet.
        /// </summary>
        public bool IsImmortal;
        /// <summary>
        /// Initialize adds startCashCount to the starting money only when setStartBonuse is true,
        /// and adds it through the setter, so no bonus percent or statistic applies.
        /// </summary>
        public bool setStartBonuse;
        public int startCashCount;

        [Header("Info")]
        [SerializeField] private string _characterName;
        [SerializeField] private Genders _gender;
        [SerializeField] private GameObject _handsToDisableWhileDead;
        [SerializeField] private GameObject _weaponToDisableWhileDead;

        [Header("Camera Shake settings")]
        public Camera cameraToShake;
        public float durationShake;      
        public float magnitudeShake;
        public float randomShakeY;
        public float randomShakeX;

        [Header("Events")]
        public UnityEvent OnDieEvent = new UnityEvent();

        /// <summary>
        /// Seconds after each hit before regain starts; TakeDamage reloads _armorRegainTimer with
        /// it.
        /// </summary>
        [SerializeField] private int _timeBeforeRegain;
        /// <summary>
        /// Amounts added once per full second by RegainHealthAndArmor, each clamped to its own
        /// maximum.
        /// </summary>
        [SerializeField] private int _healthRegaintPerSecond;
        [SerializeField] private int _armorRegainPerSecond;
        /// <summary>
        /// First Animator among the children, inactive ones included; it is enabled for the death
        /// and resurrection clips and switched off again in GetUp.
        /// </summary>
        private Animator _deathCameraAnimator; 
        private AnimationRootReciever _rootAnimationEventsReciever;
        private CharacterController _characterController;
        private Rigidbody _rigidbody;
        private PhotonView _playerView;
        private CharacterAnimatorController _fullBodyAnimatorController;
        private PlayerController _playerController;
        private PlayerInfo _playerInfo;
        private PlayerMovement _playerMovement;
        private GamePointsCounter _pointsCounter;
        private Tween _resurrectionTween;
        private Tween _onResurrectedTween;
        /// <summary>
        /// Chosen in OnDie and again in TryResurrect as the team flag closest to the body;
        /// Resurrect moves the player to its SpawnObject.
        /// </summary>
        private Flag _respawnFlag;
        private InputController _inputController;
        /// <summary>
        /// Copied from the serialized maxima in Initialize before any ChangeMax call, and returned
        /// unchanged by the GetBase methods.
        /// </summary>
        private int _baseMaxArmorValue;
        private int _baseMaxHealthValue;
        /// <summary>
        /// Percent added to positive earnings in ChangeMoneyAmount; zero skips the bonus step.
        /// </summary>
        private int _moneyBonusPercent;
        private int _playerMoney;
        /// <summary>
        /// _armorRegainTimer counts down the post-hit delay, while _armorRegainSecondTimer adds up
        /// frame time so regain ticks once per full second.
        /// </summary>
        private float _armorRegainTimer;
        private float _armorRegainSecondTimer;

        [Header("Audio")]
        public AudioClip[] takeDamageSounds;
        public AudioClip[] femaleTakeDamageSounds;
        public AudioClip deathSound;
        public AudioClip femaleDeathSound;
        public AudioSource audioSource;

        /// <summary>
        /// Raised by DieTemporary, DieCompletely and OnDieOld with this object as the victim.
        /// </summary>
        public event Action<ITakeDamage> Died;
        public event Action<int> MoneyAmountChanged;
        public event Action<int> HealthAmountChanged;
        public event Action<int> ArmorAmountChanged;
        /// <summary>
        /// Invoked every frame from Update with the current alive state, not only when it changes.
        /// </summary>
        public event Action<bool> IsAliveCallback;
        public static event Action <bool, int> SwitchHandsIk;

        public Transform DamagableTransform => transform;
        public ITargetable Target => _target;
        public Genders Gender => _gender;
        /// <summary>
        /// Health is clamped at 0 by every writer shown, so exactly 0 health means dead.
        /// </summary>
        public bool IsAlive => CurrentHealth > 0;
        public bool IsHitBox => false;
        /// <summary>
        /// Resolves to NetworkGameController.LocalPlayerState, so on any copy it yields the local
        /// player's state, not this object.
        /// </summary>
        public static PlayerState Instance => NetworkGameController.LocalPlayerState;

        public int CurrentHealth
        {
            get => _currentHealth;
            // Events fire only on a real change, but callers that add then clamp set the value
            // twice: healing 95 by 10 with a max of 100 raises HealthAmountChanged with 105 and
            // then with 100.
            private set
            {
                if(value != _currentHealth)
                {
                    _currentHealth = value;
                    HealthAmountChanged?.Invoke(_currentHealth);
                }
            }
        }
        public int CurrentArmor
        {
            get => _currentArmor;
            // Same rule as health: ChangeArmorAmount can briefly raise ArmorAmountChanged with a
            // negative or over-maximum value before clamping it.
            private set
            {
                if(value != _currentArmor)
                {
                    _currentArmor = value;
                    ArmorAmountChanged?.Invoke(_currentArmor);
                }
            }
        }
        public int PlayerMoney 
        {
            get => _playerMoney;
            // ChangeMoneyAmount can raise MoneyAmountChanged with a negative sum before clamping
            // it to 0.
            private set
            {
                if(value != _playerMoney)
                {
                    _playerMoney = value;
                    MoneyAmountChanged?.Invoke(_playerMoney);
                }
            }
        }
        public int MaxHealth => _maxHealth;
        public int MaxArmor => _maxArmor;
        public PhotonView PlayerView => _playerView;
        public PlayerInfo PlayerInfo => _playerInfo;
        /// <summary>
        /// Made only for remote copies, in OnSetStartHealthAndArmorOverNet; every
        /// UpdateConnectedPlayerUI method reads it without a null check.
        /// </summary>
        public ConnectedPlayerUI ConnectedPlayerUI { get; private set; }
        private ITargetable _target;
        public string CharacterName => _characterName;
        public bool IsInit { get; private set; }
        public bool IsTurret => false;
        public bool IsDestroyed { get; private set; }

        /// <summary>
        /// Caches sibling components and picks subscriptions by ownership: remote copies listen for
        /// the owner's broadcasts, the owner's copy on a non-host client listens only for damage
        /// from the host, and the host's own copy subscribes to none of these. MoneyAdded is
        /// subscribed on every copy, and OnGotMoney filters it.
        /// </summary>
        private void Awake()
        {
            _characterController = GetComponent<CharacterController>();
            _deathCameraAnimator = GetComponentInChildren<Animator>(true);
            // ResurrectedEnd on this receiver is the signal Resurrect waits for before GetUp
            // restores control.
            _rootAnimationEventsReciever = _deathCameraAnimator.GetComponent<AnimationRootReciever>();
            _rigidbody = GetComponent<Rigidbody>();
            _playerView = GetComponent<PhotonView>();
            _playerController = GetComponent<PlayerController>();
            _target = _playerController;
            _playerInfo = GetComponent<PlayerInfo>();
            _playerMovement = GetComponent<PlayerMovement>();

            _pointsCounter = FindObjectOfType<GamePointsCounter>();
            _inputController = FindObjectOfType<InputController>();

            _pointsCounter.MoneyAdded += OnGotMoney;

            if (!_playerView.IsMine)
            {
                NetworkMainController.PlayerStartHealthAndArmor += OnSetStartHealthAndArmorOverNet;
                NetworkMainController.PlayerHealthOrArmorUpgraded += OnUpgradedHealthOrArmorOverNet;
                NetworkMainController.PlayerStartName += OnPlayerStartNameOverNet;
                NetworkMainController.PlayerDied += OnDieOverNet;
                NetworkMainController.PlayerResurrected += OnResurrectOverNet;
            }
            // The host deals the damage to every player and sends it to the player's own client.
            else if (!NetworkMainController.IsHost)
                NetworkMainController.PlayerGotDamaged += OnTakeDamageOverNet;
        }

        private void OnEnable()
        {
            IsInit = true;
        }

        /// <summary>
        /// Each frame it publishes alive state, runs regain, and once enabled turns the
        /// NetPlayerSingleton movement and controller back on. Movement is re-enabled only while
        /// control is unlocked, so the lock set at death keeps movement off until GetUp.
        /// </summary>
        private void Update()
        {      
            IsAliveCallback?.Invoke(IsAlive);      
            RegainHealthAndArmor();

            if(IsInit)
            {
                if(!NetPlayerSingleton<PlayerMovement>.Instance.enabled && NetPlayerSingleton<PlayerController>.Instance.IsControlLocked == false)
                {
                    NetPlayerSingleton<PlayerMovement>.Instance.enabled = true;
                }

                if (!NetPlayerSingleton<PlayerController>.Instance.enabled)
                {
                    NetPlayerSingleton<PlayerController>.Instance.enabled = true;
                }
            }
        }

        /// <summary>
        /// Killing the tweens stops TryResurrect or the immortality reset from running on a
        /// destroyed object. Every network handler is removed whether or not Awake added it, which
        /// C# allows, and the input handlers match those added in DieCompletely.
        /// </summary>
        private void OnDestroy()
        {
            _resurrectionTween?.Kill();
            _onResurrectedTween?.Kill();
            IsDestroyed = true;

            if(ConnectedPlayerUI != null)
            {
                Destroy(ConnectedPlayerUI.gameObject);
            }

            _pointsCounter.MoneyAdded -= OnGotMoney;

            NetworkMainController.PlayerStartHealthAndArmor -= OnSetStartHealthAndArmorOverNet;
            NetworkMainController.PlayerHealthOrArmorUpgraded -= OnUpgradedHealthOrArmorOverNet;
            NetworkMainController.PlayerStartName -= OnPlayerStartNameOverNet;
            NetworkMainController.PlayerDied -= OnDieOverNet;
            NetworkMainController.PlayerResurrected -= OnResurrectOverNet;
            NetworkMainController.PlayerGotDamaged -= OnTakeDamageOverNet;

            NetworkGameController.RemovePlayer(gameObject);

            _inputController.SpacePressed -= RepeatGame;
            _inputController.CancelPressed -= ExitGame;
        }

        /// <summary>
        /// Records the base maxima, then sets starting money from the MoneyForSceneAdder asset
        /// loaded from Resources by its type name. Also fetches the full-body animator controller
        /// that OnDead and OnResurrect need later.
        /// </summary>
        public void Initialize()
        {
            _baseMaxArmorValue = _maxArmor;
            _baseMaxHealthValue = _maxHealth;

            PlayerMoney = Resources.Load<MoneyForSceneAdder>(nameof(MoneyForSceneAdder)).
                                    GetStartSceneMoney();

            if (setStartBonuse == true)
            {
                PlayerMoney += startCashCount;
            } 
            _fullBodyAnimatorController = GetComponent<PlayerInfo>().CharacterAnimatorController;
        }

        private void OnPlayerStartNameOverNet(string[] nameData)
        {
            // nameData holds the actor number as text at index 0 and the display name at index 1;
            // int.Parse throws on text that is not a number.
            if (int.Parse(nameData[0]) == _playerView.Owner.ActorNumber && !_playerView.IsMine)
            {
                ConnectedPlayerUI.PlayearName.text = nameData[1];
            }
        }

        /// <summary>
        /// Heals one point per second while alive; the check follows the wait, so the loop ends
        /// within a second of death.
        /// </summary>
        private IEnumerator HealingCoroutine()
        {
            while (IsAlive)
            {
                yield return new WaitForSeconds(1);

                if (CurrentHealth < _maxHealth)
                {
                    TakeHealing(1);
                }
            }
        }

        /// <summary>
        /// Armour takes the hit first and the overflow goes to health: with 30 armour, 100 health
        /// and a 50 hit, beyondArmor is 20, armour drops to 0 and health to 80. The host then
        /// rebroadcasts the raw damage so the owner's client runs this same method.
        /// </summary>
        public void TakeDamage(Damage damage)
        {
            if (IsAlive == true && IsImmortal == false)
            {
                if (!TryGetComponent<DamagingEffectsController>(out var damagingEffectsController))
                {
                    if (IsAlive == true)
                    {
                        if (PlayerView.IsMine)
                        {
                            StartCoroutine(CameraShake.Shake(cameraToShake, durationShake, magnitudeShake, randomShakeX, randomShakeY));
                        }
                    }
                }
                var healthRate = 0f;

                if (CurrentArmor > 0)
                {
                    // Computed before the armour changes, because ChangeArmorAmount clamps armour
                    // at 0 and the overflow would be lost.
                    var beyondArmor = damage.DamageValue - CurrentArmor;
                    ChangeArmorAmount(-damage.DamageValue);
                    // The hit ratio is taken after the armour changes, so a hit that empties the
                    // armour gives a ratio of 0 and a full-strength blood overlay. Damage beyond
                    // the remaining armour reaches health.
                    healthRate = (float)CurrentArmor / MaxArmor;
                    if (beyondArmor > 0)
                        TakeDamageOld(beyondArmor);
                }
                else
                {
                    // Here the ratio is taken before the health loss, so it reflects the state
                    // just before this hit.
                    healthRate = (float)CurrentHealth / MaxHealth;
                    TakeDamageOld(damage.DamageValue);
                }

                // Remote copies in a networked match only update their bars; blood and sound
                // effects below are for the local view.
                if (NetworkMainController.IsPlayingNet && !PlayerView.IsMine)
                {
                    UpdateConnectedPlayerUIArmor(MaxArmor, CurrentArmor);
                    UpdateConnectedPlayerUIHealth(MaxHealth, CurrentHealth);
                }

                // Blood overlay for offline play or the player's own copy, its strength being 1
                // minus the ratio worked out above.
                if (!NetworkMainController.IsConnectedToRoom || PlayerView.IsMine)
                {
                    NetPlayerSingleton<BloodScreen>.Instance.UpdateBloodMaterial(1f - healthRate, true);
                    ShowBlood();
                }
                // Sends the raw damage, not the split, so the owner's client reruns the armour and
                // health split on its own values.
                if (NetworkMainController.IsHost)
                {
                    NetworkMainController.CallSimplePhotonEvent(NetworkMainController.PLAYER_GOT_DAMAGED_EVENT_CODE, new int[] { PlayerView.Owner.ActorNumber, damage.DamageValue });
                }

                // Every accepted hit restarts the regain delay, so steady fire keeps regain off.
                _armorRegainTimer = _timeBeforeRegain;
            }
        }

        /// <summary>
        /// The team's income is money earned, counted with its bonus like any other earning, by
        /// our own player only: another player's copy earns on its owner's client.
        /// </summary>
        private void OnGotMoney(Dictionary<int, int> moneyData)
        {
            if (!_playerView.IsMine)
                return;
            // moneyData is keyed by team id; a missing key makes the Dictionary indexer throw.
            ChangeMoneyAmount(moneyData[_target.TeamId]);
        }

        /// <summary>
        /// Only the owner's copy on a non-host client subscribes, so TakeDamage runs there with
        /// IsHost false and does not broadcast again. The array is actor number then damage, and
        /// any error is logged only as a stack trace.
        /// </summary>
        private void OnTakeDamageOverNet(int[] playerIdAndDamage)
        {
            try
            {
                NetDebug.Log($"Recieved player take damage over net event with player id: {playerIdAndDamage[0]} and damage: {playerIdAndDamage[1]}");
                if (PlayerView.Owner.ActorNumber == playerIdAndDamage[0])
                {
                    TakeDamage(new Damage(playerIdAndDamage[1], this));
                }
            }
            catch(Exception ex)
            {
                Debug.LogError(ex.StackTrace);
            }
        }

        private void OnDieOverNet(int playerId)
        {
            // Mirrors the owner's death on a remote copy: zero values, empty bars and a red icon.
            // It does not call OnDie, so no respawn logic runs here.
            if(_playerView.Owner.ActorNumber == playerId && !_playerView.IsMine)
            {
                CurrentHealth = 0;
                CurrentArmor = 0;
                UpdateConnectedPlayerUIArmor(_maxArmor, CurrentArmor);
                UpdateConnectedPlayerUIHealth(_maxHealth, CurrentHealth);
                UpdateConnectedPlayerUIIcon(Color.red);
            }
        }

        private void OnResurrectOverNet(int playerId)
        {
            if(_playerView.Owner.ActorNumber == playerId && !_playerView.IsMine)
            {
                IsImmortal = true;
                CurrentHealth = MaxHealth;
                CurrentArmor = MaxArmor;
                UpdateConnectedPlayerUIArmor(MaxArmor, CurrentArmor);
                UpdateConnectedPlayerUIHealth(MaxHealth, CurrentHealth);
                UpdateConnectedPlayerUIIcon(Color.white);
                // Kept in a field so OnDestroy can kill it before it writes to a destroyed object.
                _onResurrectedTween = DOVirtual.DelayedCall(1.2F, () => IsImmortal = false);
            }
        }
     
        #region DieRoutines
        public void ShowDamageImageType(TypeOfDamage typeOfDamage, float delay)
        {
            while (delay > 0)
            {
                delay -= Time.deltaTime; 
            }
        }

        /// <summary>
        /// Owner only: broadcasts the death first, then chooses between a timed respawn and a final
        /// death depending on whether the team still owns a flag.
        /// </summary>
        public void OnDie()
        {
            // Another player's copy does not die here; its owner's PLAYER_DIED event shows it.
            if (!_playerView.IsMine)
                return;
            NetworkMainController.CallSimplePhotonEvent(NetworkMainController.PLAYER_DIED_EVENT_CODE, _playerView.Owner.ActorNumber);
            List<Flag> teamFlags = _pointsCounter.FlagsOnScene.Where(x => x.TeamId == _playerController.TeamId).ToList();

            if(teamFlags.Count> 0 )
            {
                // Sorting by squared distance gives the same order as true distance without a
                // square root.
                _respawnFlag = teamFlags.OrderBy(x => (x.transform.position - transform.position).sqrMagnitude).First();
                DieTemporary();
            }
            else
            {
                DieCompletely();
            }
        }

        /// <summary>
        /// Raises Died, locks control and freezes physics, hides hands and weapon, plays the death
        /// camera clip and starts the respawn countdown.
        /// </summary>
        private void DieTemporary()
        {
            Died?.Invoke(this);
            WindowManager.Instance.UnsubcribeAll();
            NetPlayerSingleton<PlayerController>.Instance.IsControlLocked = true;
            _playerMovement.enabled = false;
            _characterController.enabled = false;
            _rigidbody.useGravity = false;
            _playerController.CurrentWeapon.RemoveAiming();
            _handsToDisableWhileDead.SetActive(false);
            _weaponToDisableWhileDead.SetActive(false);
            _deathCameraAnimator.enabled = true;
            _deathCameraAnimator.Play("RootDead");
            _fullBodyAnimatorController.OnDead();
            HUDController.Instance.TemporaryDeathScreen.SetActive(true);
            // DOVirtual.Int calls UpdateReviveTimer with each whole value from 10 to 0 and calls
            // TryResurrect when the tween completes.
            _resurrectionTween = DOVirtual.Int(10, 0, RESURRECTION_TIME, UpdateReviveTimer).SetEase(Ease.Linear).OnComplete(TryResurrect);
        }
        /// <summary>
        /// Like DieTemporary but final: it turns off the weapon camera, shows the lose screen and
        /// lets Space reload the scene or Cancel leave to the preload scene.
        /// </summary>
        private void DieCompletely()
        {
            Died?.Invoke(this);
            WindowManager.Instance.UnsubcribeAll();
            NetPlayerSingleton<PlayerController>.Instance.IsControlLocked = true;
            _playerMovement.enabled = false;
            _characterController.enabled = false;
            _rigidbody.useGravity = false;
            _playerController.CurrentWeapon.RemoveAiming();
            _playerController.WeaponCamera.enabled = false;
            _deathCameraAnimator.enabled = true;
            _deathCameraAnimator.Play("RootDead");
            _fullBodyAnimatorController.OnDead();
            HUDController.Instance.LoseScreen.SetActive(true);
            _inputController.SpacePressed += RepeatGame;
            _inputController.CancelPressed += ExitGame;
        }
        private void UpdateReviveTimer(int time)
        {
            HUDController.Instance.TemporaryDeathScreenTimer.text = time.ToString();
        }
        /// <summary>
        /// Checks the flags again because the team may have lost them all during the countdown, in
        /// which case the death becomes final.
        /// </summary>
        private void TryResurrect()
        {
            List<Flag> teamFlags = _pointsCounter.FlagsOnScene.Where(x => x.TeamId == _playerController.TeamId).ToList();

            if (teamFlags.Count > 0)
            {
                _respawnFlag = teamFlags.OrderBy(x => (x.transform.position - transform.position).sqrMagnitude).First();
                Resurrect();
            }
            else
            {
                DieCompletely();
            }
        }
        private void Resurrect()
        {
            // Subscribed before the clip starts so the end-of-animation event cannot be missed;
            // GetUp removes it again.
            _rootAnimationEventsReciever.ResurrectedEnd += GetUp;
            // The CharacterController is still disabled from DieTemporary, so this direct position
            // write is not overridden before GetUp enables it.
            transform.position = _respawnFlag.SpawnObject.position;
            _deathCameraAnimator.enabled = true;
            _deathCameraAnimator.Play("RootResurrect");
            _fullBodyAnimatorController.OnResurrect();
            // Armour is refilled first, then a very large heal fills health in one call, since
            // TakeHealing clamps to MaxHealth and also sends the new values to the other players.
            CurrentArmor = MaxArmor;
            TakeHealing(10000000);
            // Lets remote copies refill their bars and make the player briefly immortal through
            // OnResurrectOverNet.
            if (_playerView.IsMine)
                NetworkMainController.CallSimplePhotonEvent(NetworkMainController.PLAYER_RESURRECTED_EVENT_CODE, _playerView.Owner.ActorNumber);
            WindowManager.Instance.SubscribeAllAgain();
            HUDController.Instance.TemporaryDeathScreen.SetActive(false);
        }
        /// <summary>
        /// Undoes what DieTemporary turned off, in reverse order of need: body and physics first,
        /// then a full clip, and control is unlocked last.
        /// </summary>
        private void GetUp()
        {
            _rootAnimationEventsReciever.ResurrectedEnd -= GetUp;
            _handsToDisableWhileDead.SetActive(true);
            _weaponToDisableWhileDead.SetActive(true);
            _characterController.enabled = true;
            _rigidbody.useGravity = true;
            _playerMovement.enabled = true;
            _deathCameraAnimator.enabled = false;
            _playerController.CurrentWeapon.ReloadClip();
            NetPlayerSingleton<PlayerController>.Instance.IsControlLocked = false;
        }
        #endregion

        /// <summary>
        /// Signed amount; the result is clamped to 0..MaxHealth. The owner then broadcasts the
        /// tuple actor, max health, health, max armour, armour, in the order
        /// OnUpgradedHealthOrArmorOverNet reads it.
        /// </summary>
        public void TakeHealing(int healing)
        {
            CurrentHealth += healing;
            CurrentHealth = CurrentHealth < 0 ? 0 : CurrentHealth;
            if (CurrentHealth > MaxHealth)
            {
                CurrentHealth = MaxHealth;
            }

            if (NetworkMainController.IsPlayingNet && _playerView.IsMine)
            {
                NetworkMainController.CallSimplePhotonEvent(NetworkMainController.PLAYER_HEALTH_OR_ARMOR_UPGRADED,
                    new int[] { _playerView.Owner.ActorNumber, MaxHealth, CurrentHealth, MaxArmor, CurrentArmor});
            }
        }
        /// <summary>
        /// Passing the full maximum as the amount always fills health, since TakeHealing clamps the
        /// sum.
        /// </summary>
        public void Healing()
        {
            if (CurrentHealth < _maxHealth)
            {
                TakeHealing(_maxHealth);
            }
        }

        /// <summary>
        /// Signed change clamped to 0..MaxArmor; TakeDamage passes a negative hit here, and the
        /// same five-value tuple is broadcast as in TakeHealing.
        /// </summary>
        public void ChangeArmorAmount(int armor)
        {
            CurrentArmor += armor;

            CurrentArmor = CurrentArmor < 0 ? 0 : CurrentArmor;

            if (CurrentArmor > MaxArmor)
            {
                CurrentArmor = _maxArmor;
            }

            if (NetworkMainController.IsPlayingNet && _playerView.IsMine)
            {
                NetworkMainController.CallSimplePhotonEvent(NetworkMainController.PLAYER_HEALTH_OR_ARMOR_UPGRADED,
                    new int[] { _playerView.Owner.ActorNumber, MaxHealth, CurrentHealth, MaxArmor, CurrentArmor });
            }
        }

        /// <summary>
        /// Only the maximum changes, floored at 0; the current armour keeps its value until the
        /// next ChangeArmorAmount call clamps it.
        /// </summary>
        public void ChangeMaxArmorAmount(int count)
        {
            _maxArmor += count;
            _maxArmor = _maxArmor < 0 ? 0 : _maxArmor;

            if (NetworkMainController.IsPlayingNet && _playerView.IsMine)
            {
                NetworkMainController.CallSimplePhotonEvent(NetworkMainController.PLAYER_HEALTH_OR_ARMOR_UPGRADED,
                    new int[] { _playerView.Owner.ActorNumber, MaxHealth, CurrentHealth, MaxArmor, CurrentArmor });
            }
        }

        private void OnUpgradedHealthOrArmorOverNet(int[] playerIdAndArmorValue)
        {
            // Remote copy only. The maxima are written before the current values, so the bars
            // below divide by the new maxima.
            if (_playerView.Owner.ActorNumber == playerIdAndArmorValue[0] && !_playerView.IsMine)
            {
                _maxHealth = playerIdAndArmorValue[1];
                CurrentHealth = playerIdAndArmorValue[2];
                _maxArmor = playerIdAndArmorValue[3];
                CurrentArmor = playerIdAndArmorValue[4];
                UpdateConnectedPlayerUIHealth(MaxHealth, CurrentHealth);
                UpdateConnectedPlayerUIArmor(MaxArmor, CurrentArmor);
            }
        }

        private void OnSetStartHealthAndArmorOverNet(int[] playerStartInfo)
        {
            // The null check makes this run once per remote copy, and later start messages are
            // ignored. It builds the copy's UI under the canvas container and sets the character
            // avatar.
            if (_playerView.Owner.ActorNumber == playerStartInfo[0] && !_playerView.IsMine && ConnectedPlayerUI == null)
            {
                _maxHealth = playerStartInfo[1];
                CurrentHealth = playerStartInfo[2];
                _maxArmor = playerStartInfo[3];
                CurrentArmor = playerStartInfo[4];
                ConnectedPlayerUI = Instantiate(_playerController.CanvasContext.ConnectedPlayerUIPrefab, _playerController.CanvasContext._showConnectedPlayerUIElements.transform).GetComponent<ConnectedPlayerUI>();
                ConnectedPlayerUI.CharacterIcon.sprite = _playerInfo.CharacterAvatar;
            }
        }

        private void UpdateConnectedPlayerUIIcon(Color charIconColor)
        {
            ConnectedPlayerUI.CharacterIcon.color = charIconColor;
        }

        private void UpdateConnectedPlayerUIHealth(int maxHealth, int health)
        {
            // Float division, so a maximum of 0 gives NaN or infinity here rather than an
            // exception.
            ConnectedPlayerUI.HealthImageBar.fillAmount = (float)health / maxHealth;
        }

        private void UpdateConnectedPlayerUIArmor(int maxArmor, int armor)
        {
            ConnectedPlayerUI.ArmorImageBar.fillAmount = (float)armor / maxArmor;
        }

        public void ChangeMaxHealthAmount(int count)
        {
            // Floors the maximum at 0 and leaves current health unchanged, then broadcasts the
            // tuple for remote copies.
            _maxHealth += count;
            _maxHealth = _maxHealth < 0 ? 0 : _maxHealth;

            if (NetworkMainController.IsPlayingNet && _playerView.IsMine)
            {
                NetworkMainController.CallSimplePhotonEvent(NetworkMainController.PLAYER_HEALTH_OR_ARMOR_UPGRADED,
                    new int[] { _playerView.Owner.ActorNumber, MaxHealth, CurrentHealth, MaxArmor, CurrentArmor });
            }
        }

        /// <summary>
        /// Positive amounts get the bonus and count toward statistics: 250 with a 10 percent bonus
        /// adds (int)(2.5 × 10) = 25, so 275 is recorded and added. Negative amounts skip both and
        /// the total is clamped at 0.
        /// </summary>
        public void ChangeMoneyAmount(int money)
        {
            if (money > 0)
            {
                if (_moneyBonusPercent != 0)
                {
                    money += (int)(money / 100.0f * _moneyBonusPercent);
                }
                StatisticsManager.IncreaseEarnedMoneyStatistic(money);
            }
            PlayerMoney += money;
            PlayerMoney = PlayerMoney < 0 ? 0 : PlayerMoney;
        }

        /// <summary>
        /// Returns 0 until Initialize has run.
        /// </summary>
        public int GetBaseMaxHealthValue()
        {
            return _baseMaxHealthValue;
        }

        public int GetBaseMaxArmorValue()
        {
            return _baseMaxArmorValue;
        }

        /// <summary>
        /// Int Random.Range excludes its upper bound, so 8 disabled screens give 2 or 3
        /// activations, and fewer than 4 give none.
        /// </summary>
        private void ShowBlood()
        {
            if(NetPlayerSingleton<BloodContainer>.Instance.disabledBloodScreens.Count > 0)
            {
                var bloodCount = Random.Range(NetPlayerSingleton<BloodContainer>.Instance.disabledBloodScreens.Count / 4,
                NetPlayerSingleton<BloodContainer>.Instance.disabledBloodScreens.Count / 2);

                for (var i=bloodCount; i>0; i--)
                {
                    // Elements are drawn at random each pass, so the same screen may be picked
                    // more than once.
                    var newBloodScreen = NetPlayerSingleton<BloodContainer>.Instance.disabledBloodScreens.GetRandomElement();
                    newBloodScreen.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Counts down the post-hit delay, then, while alive and not both full, adds the per-second
        /// amounts each time a full second adds up. The second timer is not reset by hits, so the
        /// first tick can come in under a second once the delay ends.
        /// </summary>
        private void RegainHealthAndArmor()
        {
            if(_armorRegainTimer> 0)
            {
                _armorRegainTimer -= Time.deltaTime;
            }

            // && binds tighter than ||, so the last test is armour full and health full together.
            if(IsAlive == false || _armorRegainTimer > 0 || CurrentArmor >= MaxArmor && CurrentHealth >= MaxHealth)
            {
                return;
            }

            _armorRegainSecondTimer += Time.deltaTime;

            if(_armorRegainSecondTimer >= 1)
            {
                CurrentArmor = Mathf.Clamp(_currentArmor + _armorRegainPerSecond, 0, MaxArmor);
                CurrentHealth = Mathf.Clamp(_currentHealth + _healthRegaintPerSecond, 0, MaxHealth);
                _armorRegainSecondTimer = 0;
            }
        }
        
        private void ExitGame()
        {
            SceneLoadingManager.Instance.LoadLevel(SceneNames.Preload);
        }

        private void RepeatGame()
        {
            // Reloads the current scene by index; DieCompletely binds this to Space.
            SceneLoadingManager.Instance.LoadLevel(SceneLoadingManager.Instance.GetCurrentSceneIndex());
        }

        #region Old
        /// <summary>
        /// Applies damage straight to health, clamped to 0..max. Reaching 0 turns off this object's
        /// Collider if it has one, runs OnDie and plays the death sound; otherwise it plays a hurt
        /// sound.
        /// </summary>
        public void TakeDamageOld(int damage)
        {
            if (!IsAlive)
            {
                return;
            }

            CurrentHealth -= damage;
            CurrentHealth = Mathf.Clamp(CurrentHealth, 0, _maxHealth);

            if (!IsAlive)
            {
                var collider = GetComponent<Collider>();
                if (collider != null)
                {
                    collider.enabled = false;
                }              

                OnDie();
                PlaySound(Gender == Genders.MALE ? deathSound : femaleDeathSound);
            }
            else
            {
                PlayRandomAudioClip(Gender == Genders.MALE ? takeDamageSounds : femaleTakeDamageSounds);
            }
        }

        /// <summary>
        /// Raises both death events and plays the gender's death sound, without the respawn logic
        /// in OnDie.
        /// </summary>
        public virtual void OnDieOld()
        {
            Died?.Invoke(this);
            OnDieEvent?.Invoke();
            PlaySound(Gender == Genders.MALE ? deathSound : femaleDeathSound);
        }

        /// <summary>
        /// With waiting true a new clip starts only if the source is idle, so rapid hits do not cut
        /// each other off; false always restarts the source. An empty array does nothing.
        /// </summary>
        public void PlayRandomAudioClip(AudioClip[] clips, bool waiting = true)
        {
            if (clips.Length == 0)
            {
                return;
            }

            if (waiting)
            {
                if (!audioSource.isPlaying)
                {
                    audioSource.clip = clips.GetRandomElement();
                    audioSource.Play();
                }
                return;
            }
            else
            {
                audioSource.clip = clips.GetRandomElement();
                audioSource.Play();
            }
        }

        public void PlaySound(AudioClip sound)
        {
            if (sound == null || audioSource == null)
            {
                return;
            }

            // Death sounds always interrupt; other sounds play only on an idle source. Priority 0
            // is the highest Unity priority, and it stays set for later clips.
            if (!audioSource.isPlaying || sound == deathSound || sound == femaleDeathSound)
            {
                audioSource.priority = 0;
                audioSource.clip = sound;
                audioSource.Play();
            }
        }
        #endregion
    }
}
