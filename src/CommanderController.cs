/*
 * Drives a computer-controlled team commander as a state machine: Update runs the per-state step
 * in UpdateLogic, SetState runs the one-off entry actions of each state, and scan, damage and
 * flag-owner events from other components switch states. The commander walks to flags its team
 * does not own and captures them. It spends money from the points counter on turrets and bots, and
 * attacks or defends against enemies the NpcSpawnerController reports, dashing at timed intervals.
 * Orders and spawn requests leave through the BotCommandSent, BotCreateCommand and
 * TurretCreateCommand events. On death it ragdolls, then respawns at an allied flag or, with none
 * left, destroys its bots and itself.
 */
using DG.Tweening;
using Photon.Pun;
using Photon.Realtime;
using RootMotion.FinalIK;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;

namespace Solrovik
{
    /// <summary>
    /// Initialize fetches the NpcSpawnerController required here, and it supplies the enemies, the
    /// bot list, the near-flag check and the bot buy time.
    /// </summary>
    [RequireComponent(typeof(NpcSpawnerController))]
    public sealed class CommanderController : NpcController, ITakeDamage
    {
        /// <summary>
        /// Delay in seconds before the DOTween call that requests the two starting turrets.
        /// </summary>
        private const float TIME_TO_PLACE_START_TURRETS = 0.1f;
        /// <summary>
        /// Interval in seconds between resends of the current state's order to the bots; the timer
        /// starts at zero, so the first Update sends one at once.
        /// </summary>
        private const float TIME_TO_UPDATE_COMMANDS = 10.0f;
        /// <summary>
        /// Seconds the ragdoll stays down before TryRessurect runs.
        /// </summary>
        private const float DEATH_TIME = 10.0f;

        /// <summary>
        /// Compared with a squared distance, so 9 means within 3 units of the flag.
        /// </summary>
        private const float DISTANCE_TO_CAPTURE_FLAG = 9.0f;

        /// <summary>
        /// Also compared with a squared distance, so the turret is placed within 3 units of its
        /// building place.
        /// </summary>
        private const float DISTANCE_TO_PLACE_TURRET = 9.0f;
        /// <summary>
        /// Also squared: 1000 allows shooting up to about 31.6 units away.
        /// </summary>
        private const float DISTANCE_TO_START_SHOOTING = 1000.0f;

        /// <summary>
        /// Extra length added to the line-of-sight ray beyond the target's distance.
        /// </summary>
        private const float ADDITIONAL_EYE_DISTANCE = 0.5f;

        /// <summary>
        /// Chance of taking the nearest candidate flag rather than the second nearest.
        /// </summary>
        private const float PROBABILITY_OF_CLOSEST_FLAG = 0.6f;

        /// <summary>
        /// Real-time seconds between periodic reachability checks of the agent's destination.
        /// </summary>
        private const float TIME_TO_UPDATE_REACHABLE_PATH = 5.0f;

        [SerializeField] private Bullet _bulletPrefab;
        [SerializeField] private Transform _bulletSpawnPoint;
        [SerializeField] private Transform _eyesTransform;

        [SerializeField] private LayerMask _obstaclesLayers;

        /// <summary>
        /// Added to Money once in Initialize.
        /// </summary>
        [SerializeField] private int _startMoney;
        [SerializeField] private int _minBotsAmount;
        /// <summary>
        /// Bot buying stops once the spawner reports this many bots.
        /// </summary>
        [SerializeField] private int _maxBotsAmount;
        [SerializeField] private int _bulletDamage;
        [SerializeField] private int _bulletForce;

        /// <summary>
        /// Multiplied by deltaTime to form the Slerp factor in LookAtTarget, so a higher value
        /// turns faster.
        /// </summary>
        [SerializeField] private float _lookAtTargetDamping;

        [Header("Regain parameters")]
        [SerializeField] private int _timeBeforeHealthRegain;
        /// <summary>
        /// Health added for each full second of regeneration.
        /// </summary>
        [SerializeField] private int _healthRegaintPerSecond;

        [Header("Dash Settings")]
        [SerializeField] private float _dashForce;
        /// <summary>
        /// Duration of one dash in seconds.
        /// </summary>
        [SerializeField] private float _dashTime;
        /// <summary>
        /// Fixed gap between dashes while defending or attacking, and the lower bound of the random
        /// gap otherwise.
        /// </summary>
        [SerializeField] private float _dashCooldown;
        /// <summary>
        /// Upper bound of the random gap between dashes, and the first countdown value.
        /// </summary>
        [SerializeField] private float _maxToNextDash;

        [Header("Target choise")]
        [SerializeField] private float _timeNotToChangeTargetAfterDamage;

        /// <summary>
        /// Counts down to the next dash attempt in CountTimeToMakeDash.
        /// </summary>
        private float _timerToCastDash;
        /// <summary>
        /// Remaining time of the current dash; UpdateDashCooldown ends the dash when it reaches
        /// zero.
        /// </summary>
        private float _dashTimer;
        private float _dashCooldownTimer;

        /// <summary>
        /// Raised with the team id when the commander dies with no allied flag left to respawn at.
        /// </summary>
        public event Action<int> CommandDied;
        /// <summary>
        /// Raised from TakeDamage when a hit leaves the commander dead.
        /// </summary>
        public event Action<ITakeDamage> Died;
        /// <summary>
        /// Requests a bot of the given type; BuyBot charges only if the spawner's bot list grows
        /// during this call.
        /// </summary>
        public event Action<BotTypes> BotCreateCommand;
        public event Action<BotCommandType> BotCommandSent;
        /// <summary>
        /// Requests a turret, passing the building place GameObject's instance id and the turret
        /// prefab.
        /// </summary>
        public event Action<int, GameObject> TurretCreateCommand;

        // Far in the past, so no lock on a damage dealer runs before the first one is taken.
        private float _lastTimeChangedTargetAfterDamage = float.MinValue;

        /// <summary>
        /// Starts at zero and changes only through _startMoney, OnGotMoney, BuyBot and PlaceTurret.
        /// </summary>
        public int Money 
        { 
            get => _money; 
            private set
            {
                if (value != _money)
                {
                    _money = value;
                }
            }
        }

        /// <summary>
        /// True from Dash until EndDash; while it is set the NavMeshAgent is off and OnDash moves
        /// the transform directly.
        /// </summary>
        private bool _isDashing;
        /// <summary>
        /// Dash velocity in local space, where x is sideways and z is forward.
        /// </summary>
        private Vector3 _dashVector;

        /// <summary>
        /// Only SetState writes this; UpdateLogic, UpdateCommand and CountTimeToMakeDash branch on
        /// it.
        /// </summary>
        private CommanderStates _currentState;

        private AimIK _aimIk;
        private LookAtIK _lookAtIk;
        private TrailRenderer _trailRenderer;
        private AnimationEventBehaviour _animatorEvents;
        private NpcSpawnerController _npcSpawnerController;
        private CommanderAnimatorController _animatorController;
        private GamePointsCounter _pointsCounter;
        /// <summary>
        /// Every building place in the scene, found once in Initialize and filtered by flag point
        /// when needed.
        /// </summary>
        private BuildingPlace[] _buildingPlaces;
        /// <summary>
        /// Every Rigidbody under the commander; they are kinematic while alive and released for the
        /// ragdoll in OnDie.
        /// </summary>
        private Rigidbody[] _hitBoxes;

        /// <summary>
        /// Flag found under the commander's original parent in CreateModel; it supplies the
        /// starting owner and the point of the starting turrets.
        /// </summary>
        private Flag _mainFlag;
        /// <summary>
        /// Flag being travelled to or captured; OwnerChanged is subscribed on it only while
        /// _isCapturingFlag is set.
        /// </summary>
        private Flag _currentFlagTarget;
        private BuildingPlace _currentBuildingPlaceTarget;
        private BotWeightsForPurchase _botWeights;

        /// <summary>
        /// Enemy being shot at, set by TryGetAttackTarget or by TryChangeTargetAfterDamage.
        /// </summary>
        private ITakeDamage _currentAttackTarget;
        /// <summary>
        /// Transform used by both IK solvers, by LookAtTarget and by bullet aiming.
        /// </summary>
        private Transform _currentAttackIkTarget;

        private Vector3 _positionAfterDeath;
        /// <summary>
        /// Agent destination saved at the start of a dash, so EndDash can set it again once the
        /// agent is back on.
        /// </summary>
        private Vector3 _cachedAgentDestination;

        private List<ITakeDamage> _aliveEnemies;
        private List<BuildingPlace> _avaliableTurretPlaces;

        private SkinnedMeshRenderer[] _renderers;
        /// <summary>
        /// Reused buffer for CalculatePath in CheckPathReachable.
        /// </summary>
        private NavMeshPath _path;
        /// <summary>
        /// Handle of the delayed starting-turret call, killed in Dispose so it cannot fire after
        /// destruction.
        /// </summary>
        private DG.Tweening.Tween _placingStartTurretsTween;

        /// <summary>
        /// Counts down from _timeBeforeHealthRegain after each hit; regeneration waits until it
        /// reaches zero.
        /// </summary>
        private float _healthRegainTimer;

        /// <summary>
        /// Collects frame time until a full second has passed, then one regeneration step is
        /// applied.
        /// </summary>
        private float _healthRegainSecondTimer;

        private float _updateCommandsTimer;
        private float _sqrDistanceToTarget;
        private float _distanceToAttackingTarget;
        private float _deathTimer;
        private float _timeStampWhenBorn;
        /// <summary>
        /// Countdown to the next purchase, clamped by SetBotBuyTime to the range from zero to
        /// BotBuyTime; it only advances while IsBuyingBots is true.
        /// </summary>
        private float _timeToBuyBot;
        /// <summary>
        /// Real time of the last reachability check; because it starts at zero, the first check
        /// waits until more than five seconds have passed since startup.
        /// </summary>
        private float _timeStampWhenCheckedPathReachable;

        private int _money;
        /// <summary>
        /// Turrets still to place on the captured flag; PlaceTurret lowers it on each attempt.
        /// </summary>
        private int _amountOfPlacingTurrets;

        /// <summary>
        /// True while subscribed to the target flag's OwnerChanged, so StopCapturingFlag
        /// unsubscribes at most once.
        /// </summary>
        private bool _isCapturingFlag;
        /// <summary>
        /// Set by Shoot and cleared by the OnShootEnd animation event or by EndShooting, so a new
        /// shot starts only after the previous shot animation ends.
        /// </summary>
        private bool _isShooting;
        private bool _isOnTheFloor;
        /// <summary>
        /// Holds the IK weight state last written by ChangeIk.
        /// </summary>
        private bool _isIkEnabled;
        private bool _isBuyingBots;

        public bool IsBuyingBots
        {
            get => _isBuyingBots;

            private set
            {
                if (value != _isBuyingBots) 
                {
                    _isBuyingBots = value;
                    // The agent is enabled before isStopped is set, because NavMeshAgent reports
                    // an error when isStopped is set on a disabled agent. A dead commander's agent
                    // stays off; TryRessurect turns it on again.
                    if (IsAlive)
                    {
                        Agent.enabled = true;
                        Agent.isStopped = _isBuyingBots;
                    }
                }
            }
        }

        private void Awake()
        {
            // Setup and event subscription happen here, before Start sets the first state.
            Initialize();
        }

        private void Start()
        {
            // Entering LookingForFlag chooses the first flag and sets the agent's destination.
            SetState(CommanderStates.LookingForFlag);
        }

        private void Update()
        {
            // The per-state step runs first, before the dash, buying and targeting updates; dash
            // timing and dash movement only run while alive.
            UpdateLogic();
            RegainHealth();
            if (IsAlive)
            {
                CountTimeToMakeDash();
                OnDash();
            }
            UpdateDashCooldown();
            CountTimeToUpdateCommand();
            SetCommanderSpeed();
            ControlBotsAmount();
            // Keeps the previous and current target positions one frame apart for PreemptiveShot.
            UpdateAttackTargetPosition();
            UpdateTimerToCheckReachablePath();
        }

        protected override void OnDestroy()
        {
            // Dispose kills the delayed call and unsubscribes before the base cleanup runs.
            Dispose();
            base.OnDestroy();
        }

        /// <summary>
        /// A living commander loses DamageValue health. If that kills it, Died fires and the Dead
        /// state starts; otherwise the dealer may become the target, and the commander switches to
        /// Attacking from whatever state it was in.
        /// </summary>
        public void TakeDamage(Damage damage)
        {
            if (IsAlive)
            {
                PlayAudioClip(GET_HIT_SFX_ID);

                _npcModel.SetCurrentHealth(CurrentHealth - damage.DamageValue);
                if (!IsAlive)
                {
                    Died?.Invoke(this);
                    SetState(CommanderStates.Dead);
                }
                else
                {
                    TryChangeTargetAfterDamage(damage);
                    SetState(CommanderStates.Attacking);
                }
            }
            else if(!IsAlive && _currentState != CommanderStates.Dead)
            {
                // Handles a commander whose health is already at zero without having entered Dead,
                // so Died and the death state still happen.
                Died?.Invoke(this);
                SetState(CommanderStates.Dead);
            }

            // Runs on every call, even on a dead commander, and restarts the wait before
            // regeneration.
            _healthRegainTimer = _timeBeforeHealthRegain;
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The first dash waits the maximum gap.
            _timerToCastDash = _maxToNextDash;
            _trailRenderer = GetComponent<TrailRenderer>();
            _trailRenderer.emitting = false;
            _animatorEvents = GetComponentInChildren<AnimationEventBehaviour>(true);
            _animatorController = new CommanderAnimatorController(GetComponentInChildren<Animator>(true));
            _npcSpawnerController = GetComponent<NpcSpawnerController>();
            _buildingPlaces = FindObjectsOfType<BuildingPlace>();
            _hitBoxes = GetComponentsInChildren<Rigidbody>(true);
            _pointsCounter = FindObjectOfType<GamePointsCounter>();
            _aimIk = GetComponentInChildren<AimIK>(true);
            _lookAtIk = GetComponentInChildren<LookAtIK>(true);
            _timeStampWhenBorn = Time.time;
            _botWeights = BotWeightsForPurchase.CurrentBotWeightsForPurchase;
            _path = new NavMeshPath();

            SetCommanderSkin();

            // Goes through the setter, which writes only when the value changes.
            Money += _startMoney;

            NpcAudioController = new NpcAudioController(_weaponAudioSource, _hitAudioSource, _stepAudioSource);

            // Subscription has to follow the creation of NpcAudioController, because its PlayClip
            // method is attached to PlayAudioCLip.
            SubscribeEvents();

            // The starting turrets are requested after a 0.1 second delay rather than during
            // Awake.
            _placingStartTurretsTween = DG.Tweening.DOVirtual.DelayedCall(TIME_TO_PLACE_START_TURRETS, InstallStartTurrets);
        }

        protected override void CreateModel()
        {
            // Looked up before SetParent(null) below, because once the commander is detached the
            // flag can no longer be found through transform.parent.
            _mainFlag = transform.parent.GetComponentInChildren<Flag>(true);

            // The actor number comes from the PhotonView owner only in a networked game with a
            // PhotonView; otherwise it is -1.
            int actorNumber = NetworkMainController.IsPlayingNet ? PhotonView != null ? PhotonView.Owner.ActorNumber : -1 : -1;
            _npcModel = new BaseNPCModel(_npcData, new Owner(_mainFlag.StartingOwner, actorNumber, transform));
            transform.SetParent(null);
        }

        private void InstallStartTurrets()
        {
            // Takes the building places that belong to the main flag's point; the two lines below
            // need at least two of them, and both get the same turret prefab entry.
            BuildingPlace[] points = _buildingPlaces.Where(x => x.Flag.PointIndex ==  _mainFlag.PointIndex).ToArray();

            TurretCreateCommand?.Invoke(points[0].gameObject.GetInstanceID(), TeamsData.CurrentTeamsData.TurretPrefabs[3].gameObject);
            TurretCreateCommand?.Invoke(points[1].gameObject.GetInstanceID(), TeamsData.CurrentTeamsData.TurretPrefabs[3].gameObject);
        }

        protected override void Dispose()
        {
            _placingStartTurretsTween?.Kill();
            UnsubscribeEvents();
        }

        private void OnGotMoney(Dictionary<int, int> moneyData)
        {
            // Adds this team's share of the payout; the dictionary indexer throws if there is no
            // entry for TeamId.
            Money += moneyData[TeamId];
        }

        private void UpdateLogic()
        {
            // CapturingFlag has no per-frame step here, because capture progress arrives through
            // the flag's OwnerChanged event and through scan results. Idle and Victory also do
            // nothing each frame.
            switch (_currentState)
            {
                case CommanderStates.LookingForFlag:

                    CheckDistanceToFlag();

                    break;
                case CommanderStates.DefendingFlag:

                    KeepDefendingFlag();

                    break;
                case CommanderStates.PlacingTurret:

                    CountDistanceToBuildingPlace();

                    break;
                case CommanderStates.Attacking:

                    KeepAttacking();

                    break;
                case CommanderStates.Dead:

                    StayDead();

                    break;
            }
        }

        private void SetState(CommanderStates newState)
        {
            // The state is stored before the entry actions run, so an entry action that calls
            // SetState again leaves the later state in place; for example, LookingForFlag with no
            // candidate flag ends as Idle.
            _currentState = newState;

            switch (newState)
            {
                case CommanderStates.LookingForFlag:

                    // Shooting and any flag subscription are cleared before a new flag is chosen,
                    // so StopCapturingFlag unsubscribes from the old _currentFlagTarget rather
                    // than the next one.
                    EndShooting();
                    StopCapturingFlag();
                    OnStartLookingForFlag();

                    break;
                case CommanderStates.CapturingFlag:

                    OnCaptureFlag();

                    break;
                case CommanderStates.DefendingFlag:

                    OnStartDefendingFlag();

                    break;
                case CommanderStates.PlacingTurret:

                    OnPlacingTurret();

                    break;
                case CommanderStates.Attacking:

                    StopCapturingFlag();

                    OnStartAttack();

                    break;
                case CommanderStates.Dead:

                    EndShooting();
                    StopCapturingFlag();

                    OnDie();

                    break;
            }
        }

        /// <summary>
        /// Called every TIME_TO_UPDATE_COMMANDS seconds; it maps each state to the order the bots
        /// should follow and resends orders that events may already have sent.
        /// </summary>
        private void UpdateCommand()
        {
            switch (_currentState)
            {
                case CommanderStates.LookingForFlag:

                    BotCommandSent?.Invoke(BotCommandType.FollowOwner);

                    break;
                case CommanderStates.CapturingFlag:

                    BotCommandSent?.Invoke(BotCommandType.CaptureFlag);

                    break;
                case CommanderStates.DefendingFlag:

                    BotCommandSent?.Invoke(BotCommandType.AttackTarget);

                    break;
                case CommanderStates.PlacingTurret:

                    BotCommandSent?.Invoke(BotCommandType.FollowOwner);

                    break;
                case CommanderStates.Attacking:

                    BotCommandSent?.Invoke(BotCommandType.AttackTarget);

                    break;
                case CommanderStates.Dead:

                    BotCommandSent?.Invoke(BotCommandType.AttackTarget);

                    break;
            }
        }

        private void SubscribeEvents()
        {
            // Paired with UnsubscribeEvents, which removes each handler added here.
            _pointsCounter.MoneyAdded += OnGotMoney;
            _pointsCounter.RoundEnded += OnRoundEnded;
            _npcSpawnerController.AreaScanned += OnAreaScanned;
            _animatorEvents.OnShootStart += OnShootStart;
            _animatorEvents.OnShootEnd += OnShootEnd;
            PlayAudioCLip += NpcAudioController.PlayClip;
            _animatorEvents.OnPlayAudioClip += PlayAudioClip;
        }

        private void UnsubscribeEvents()
        {
            _pointsCounter.MoneyAdded -= OnGotMoney;
            _pointsCounter.RoundEnded -= OnRoundEnded;
            _npcSpawnerController.AreaScanned -= OnAreaScanned;
            _animatorEvents.OnShootStart -= OnShootStart;
            _animatorEvents.OnShootEnd -= OnShootEnd;
            PlayAudioCLip -= NpcAudioController.PlayClip;
            _animatorEvents.OnPlayAudioClip -= PlayAudioClip;
        }

        /// <summary>
        /// Runs when the spawner finishes a scan. Enemies move a commander that is looking for a
        /// flag into Attacking and one that is capturing into DefendingFlag. An empty scan sends a
        /// defending or attacking commander back to LookingForFlag, and other states ignore scans.
        /// </summary>
        private void OnAreaScanned()
        {
            if (_npcSpawnerController.Enemies.Count > 0)
            {
                switch (_currentState)
                {
                    case CommanderStates.LookingForFlag:

                        SetState(CommanderStates.Attacking);

                        break;
                    case CommanderStates.CapturingFlag:

                        SetState(CommanderStates.DefendingFlag);

                        break;
                }
            }
            else
            {
                switch (_currentState)
                {
                    case CommanderStates.DefendingFlag:

                        SetState(CommanderStates.LookingForFlag);

                        break;
                    case CommanderStates.Attacking:

                        SetState(CommanderStates.LookingForFlag);

                        break;
                }
            }
        }

        private void SetCommanderSkin()
        {
            _renderers = GetComponentsInChildren<SkinnedMeshRenderer>(true);

            foreach (SkinnedMeshRenderer renderer in _renderers)
            {
                // Each renderer gets the commander material from its team's entry in TeamDatas,
                // indexed by TeamId.
                renderer.material = TeamsData.CurrentTeamsData.TeamDatas[TeamId].CommanderMaterial;
            }
        }

        private void SetCommanderSpeed()
        {
            // Feeds the agent's current speed to the animator every frame.
            _animatorController.SetMoveSpeed(Agent.velocity.magnitude);
        }

        private void CountTimeToUpdateCommand()
        {
            _updateCommandsTimer -= Time.deltaTime;

            if (_updateCommandsTimer <= 0)
            {
                UpdateCommand();

                _updateCommandsTimer = TIME_TO_UPDATE_COMMANDS;
            }
        }

        /// <summary>
        /// Moves the aim point by PREEMPTIVE_SHOT_DISTANCE in the direction the target moved
        /// between the last two samples. For example, a target that moved from (0,0,0) to (0,0,0.2)
        /// shifts the aim along +z by that distance, while a still target gives a zero offset
        /// because a normalized zero vector is zero.
        /// </summary>
        private Vector3 PreemptiveShot()
        {
            return (_currentAttackTargetPosition - _lastAttackTargetPosition).normalized * PREEMPTIVE_SHOT_DISTANCE;
        }

        private void UpdateAttackTargetPosition()
        {
            // Skips dead or destroyed targets, so the last two samples keep their final values.
            if (_currentAttackTarget == null || !_currentAttackTarget.IsAlive || _currentAttackTarget.IsDestroyed == true)
            {
                return;
            }

            _lastAttackTargetPosition = _currentAttackTargetPosition;

            _currentAttackTargetPosition = _currentAttackTarget.DamagableTransform.position;
        }

        private void CountTimeToMakeDash()
        {
            _timerToCastDash -= Time.deltaTime;

            if (_timerToCastDash <= 0)
            {
                // When the countdown expires, a commander looking for a flag dashes straight
                // forward and then waits a random gap. A defending or attacking commander dashes
                // in a random direction and waits exactly _dashCooldown, and any other state only
                // resets the countdown.
                switch (_currentState)
                {
                    case CommanderStates.LookingForFlag:

                        Dash(1, 0);
                        _timerToCastDash = Random.Range(_dashCooldown, _maxToNextDash);

                        break;
                    case CommanderStates.DefendingFlag:

                        // With int bounds Random.Range excludes the maximum, so each axis is -1, 0
                        // or 1; a roll of (0,0) gives a zero dash vector.
                        Dash(Random.Range(-1, 2), Random.Range(-1, 2));
                        _timerToCastDash = _dashCooldown;

                        break;
                    case CommanderStates.Attacking:

                        Dash(Random.Range(-1, 2), Random.Range(-1, 2));
                        _timerToCastDash = _dashCooldown;

                        break;
                    default:
                        _timerToCastDash = Random.Range(_dashCooldown, _maxToNextDash);
                        break;
                }
            }
        }

        private void Dash(int vertical, int horizontal)
        {
            // ClampMagnitude keeps diagonals at unit length, so (1,0,1) becomes about
            // (0.71,0,0.71) before it is scaled by _dashForce.
            _dashVector = Vector3.ClampMagnitude(new Vector3(horizontal, 0, vertical), 1.0f) * _dashForce;
            _dashCooldownTimer = _dashCooldown;
            _dashTimer = _dashTime;
            _isDashing = true;
            // Saved before the agent is switched off, so EndDash can restore the route.
            _cachedAgentDestination = Agent.destination;
            // The agent is switched off so it does not fight the direct transform movement in
            // OnDash.
            Agent.enabled = false;
            _trailRenderer.emitting = true;
        }

        private void OnDash()
        {
            if (_isDashing)
            {
                // Ends the dash early when an obstacle-layer collider lies within 3 units along
                // the dash direction.
                if (Physics.Raycast(transform.position, _dashVector.normalized, 3.0f, _obstaclesLayers))
                {
                    EndDash();

                    return;
                }
                else
                {
                    // Translate defaults to Space.Self, so the dash vector is relative to the
                    // commander's facing and z points forward.
                    transform.Translate(_dashVector * Time.deltaTime);
                }
            }
        }

        private void UpdateDashCooldown()
        {
            // The dash timer only counts down while dashing; a timeout and an obstacle stop both
            // end the dash through EndDash.
            _dashCooldownTimer -= Time.deltaTime;

            if (_isDashing)
            {
                _dashTimer -= Time.deltaTime;

                if (_dashTimer <= 0)
                {
                    EndDash();
                }
            }
        }

        private void EndDash()
        {
            _dashTimer = 0.0f;
            _trailRenderer.emitting = false;
            _isDashing = false;
            // A dash ended by death leaves the agent off on the body; TryRessurect turns it on
            // again.
            if (IsAlive)
            {
                Agent.enabled = true;
                // Restores the destination cached in Dash, then checks straight away whether it
                // can still be reached from where the dash ended.
                Agent.SetDestination(_cachedAgentDestination);
                CheckPathReachable();
            }
        }

        /// <summary>
        /// A failed path calculation, an invalid path or a partial path counts as being stuck. The
        /// commander then takes a hit of 100000 with no dealer, so TryChangeTargetAfterDamage
        /// ignores it and the usual TakeDamage rules decide the outcome.
        /// </summary>
        private void CheckPathReachable()
        {
            if (Agent.enabled)
            {
                if (!Agent.CalculatePath(Agent.destination, _path) || _path.status == NavMeshPathStatus.PathInvalid || _path.status == NavMeshPathStatus.PathPartial)
                {
                    TakeDamage(new Damage(100000, null));
                }
            }
        }

        private void UpdateTimerToCheckReachablePath()
        {
            // Uses unscaled real time, so the five-second period keeps running when Time.timeScale
            // changes.
            if (Time.realtimeSinceStartup - _timeStampWhenCheckedPathReachable > TIME_TO_UPDATE_REACHABLE_PATH)
            {
                _timeStampWhenCheckedPathReachable = Time.realtimeSinceStartup;

                CheckPathReachable();
            }
        }

        private void ControlBotsAmount()
        {
            // Buying runs only while the commander is alive, near the flag, not placing a turret,
            // below _maxBotsAmount and able to afford some bot. Through its setter IsBuyingBots
            // also stops or resumes the agent, so the commander stands still while buying.
            IsBuyingBots = IsAlive && _npcSpawnerController.IsNearFlag && _currentState != CommanderStates.PlacingTurret
                   && _npcSpawnerController.BotsAmount < _maxBotsAmount && _botWeights.CanAffordSomeBot(Money);

            if (IsBuyingBots)
            {
                // Counts down by frame time, and the clamp in SetBotBuyTime keeps it from going
                // below zero.
                SetBotBuyTime(_timeToBuyBot - Time.deltaTime);

                if (_timeToBuyBot <= 0)
                {
                    BuyBot();
                }
            }
        }

        private void SetBotBuyTime(float time)
        {
            // For example, with a BotBuyTime of 3, a value of -0.02 becomes 0 and a value of 5
            // becomes 3.
            _timeToBuyBot = Mathf.Clamp(time, 0, _npcSpawnerController.BotBuyTime);
        }

        private void BuyBot()
        {
            // The bot type is drawn from the purchase weights among bots that the current money
            // can pay for.
            var botType = _botWeights.GetRandomBot(Money).BotType;
            // Bot count before the request, compared afterwards to detect whether a bot was
            // actually created.
            var botsAmount = _npcSpawnerController.Bots.Count;
            BotCreateCommand?.Invoke(botType);
            // The commander pays for a bot that came.
            if (_npcSpawnerController.Bots.Count > botsAmount)
            {
                // The enum value minus one indexes BotPrefabs, so bot type 1 costs the price of
                // the first prefab.
                Money -= TeamsData.CurrentTeamsData.BotPrefabs[(int)botType - 1].Data.Price;
            }

            // New bots are told to follow while the commander is still on its way to a flag.
            if (_currentState == CommanderStates.LookingForFlag) 
            {
                BotCommandSent?.Invoke(BotCommandType.FollowOwner);
            }

            // Restarts the countdown at the full buy time whether or not a bot appeared.
            SetBotBuyTime(_npcSpawnerController.BotBuyTime);
        }

        private void OnStartLookingForFlag()
        {
            if (Agent.enabled)
            {
                Agent.isStopped = false;
            }

            // Candidates are flags that this team does not own and that are not main bases.
            IEnumerable<Flag> emptyFlags = _pointsCounter.FlagsOnScene.Where(x => x.TeamId != TeamId && x.IsMainBase == false);

            if (emptyFlags.Count() > 0)
            {
                IEnumerable<Flag> emptyEnemyFlags = emptyFlags.Where(x => x.TeamId == 0 && x.IsMainBase == false);

                // Flags with team id 0 are preferred when there are any; otherwise all candidates
                // are used.
                IEnumerable<Flag> chosenFlags = emptyEnemyFlags.Count() == 0 ? emptyFlags : emptyEnemyFlags;

                // Sorted nearest first by squared distance.
                chosenFlags = chosenFlags.OrderBy(x => (transform.position - x.transform.position).sqrMagnitude);

                _currentFlagTarget = GetRandomFromFirstTwoFlags(chosenFlags.ToList());

                GoToFlag();
            }
            else
            {
                // With no candidate flag the commander goes to Idle, which has no per-frame step.
                SetState(CommanderStates.Idle);
            }
        }

        /// <summary>
        /// Returns null for an empty list and the only flag for a one-item list; otherwise it
        /// returns the nearest flag with probability 0.6, or else the second nearest.
        /// </summary>
        private Flag GetRandomFromFirstTwoFlags(List<Flag> flags)
        {
            switch (flags.Count)
            {
                case 0: return null;
                case 1: return flags[0];
            }

            // With float bounds Random.Range includes both ends, so any roll up to 0.6 picks the
            // closest flag.
            return Random.Range(0.0f, 1.0f) <= PROBABILITY_OF_CLOSEST_FLAG ? flags[0] : flags[1];
        }

        private void GoToFlag()
        {
            if (Agent.enabled)
            {
                Agent.destination = _currentFlagTarget.transform.position;
            }

            // The follow order is sent even while the agent is off, for example during a dash.
            BotCommandSent?.Invoke(BotCommandType.FollowOwner);
        }

        private void CheckDistanceToFlag()
        {
            // Squared distance compared with 9, so capture starts within 3 units.
            if ((_currentFlagTarget.transform.position - transform.position).sqrMagnitude <= DISTANCE_TO_CAPTURE_FLAG)
            {
                SetState(CommanderStates.CapturingFlag);
            }
        }

        private void OnCaptureFlag()
        {
            // Bots are told to idle during the capture; the outcome arrives through OwnerChanged.
            BotCommandSent?.Invoke(BotCommandType.Idle);

            if (Agent.enabled)
            {
                Agent.isStopped = false;
            }

            _isCapturingFlag = true;

            _currentFlagTarget.OwnerChanged += OnChosenFlagOwnerChanged;
        }

        private void OnChosenFlagOwnerChanged(Flag flag)
        {
            // Reacts only when the flag turns to this team: with at least the first turret
            // prefab's cost in money it goes on to place turrets, and otherwise to the next flag.
            // Other owner changes keep the capture running.
            if (flag.TeamId == TeamId)
            {
                StopCapturingFlag();

                if (Money >= TeamsData.CurrentTeamsData.TurretPrefabs[0].Cost)
                {
                    SetState(CommanderStates.PlacingTurret);
                }
                else
                {
                    SetState(CommanderStates.LookingForFlag);
                }
            }
        }
        
        private void StopCapturingFlag()
        {
            // Can be called from any state, because it unsubscribes only when a subscription
            // exists.
            if (_isCapturingFlag)
            {
                _currentFlagTarget.OwnerChanged -= OnChosenFlagOwnerChanged;

                _isCapturingFlag = false;
            }
        }

        /// <summary>
        /// Defending stops the agent, chooses a target without moving to it, and orders the bots to
        /// attack.
        /// </summary>
        private void OnStartDefendingFlag()
        {
            if (Agent.enabled)
            {
                Agent.isStopped = true;
            }

            TryGetAttackTarget(false);

            BotCommandSent?.Invoke(BotCommandType.AttackTarget);
        }

        /// <summary>
        /// Works like KeepAttacking but never moves or checks line of sight; a missing target
        /// starts a fresh search, which may end the defending.
        /// </summary>
        private void KeepDefendingFlag()
        {
            if (_currentAttackTarget == null || _currentAttackTarget.IsAlive == false || _currentAttackTarget.IsDestroyed == true)
            {
                TryGetAttackTarget(false);

                return;
            }

            if (IsCloseEnoughToShoot())
            {
                if (!_isShooting)
                {
                    Shoot();
                }

                // IK is on while the target is in range and off outside it.
                ChangeIk(true);
            }
            else
            {
                ChangeIk(false);
            }

            LookAtTarget();
        }

        private void OnPlacingTurret()
        {
            if (Agent.enabled)
            {
                Agent.isStopped = false;
            }

            // The number of turrets is decided once on entering the state; TryToPlaceTurret then
            // starts the first placement.
            ChooseTurretsAmount();
            TryToPlaceTurret();
        }

        private void TryToPlaceTurret()
        {
            // With no free place left on the flag there is nothing to place, so the commander goes
            // on looking for a flag.
            if (_amountOfPlacingTurrets > 0 && GetAvaliableTurretPlaces().Count > 0)
            {
                ChooseTurretPlace();

                GoToChosenTurretForPlacement();
            }
            else
            {
                SetState(CommanderStates.LookingForFlag);
            }
        }

        /// <summary>
        /// Two when two turrets are affordable. When only one is affordable, Random.Range(0, 2)
        /// gives 0 or 1 with even odds, so half the time no turret is placed; otherwise none.
        /// </summary>
        private void ChooseTurretsAmount()
        {
            if (_botWeights.CanAffordTwoTurrets(Money))
            {
                _amountOfPlacingTurrets = 2;
            }
            else if (_botWeights.CanAfforSomeTurret(Money))
            {
                _amountOfPlacingTurrets = Random.Range(0, 2);
            }
            else
            {
                _amountOfPlacingTurrets = 0;
            }
        }

        private void ChooseTurretPlace()
        {
            _avaliableTurretPlaces = GetAvaliableTurretPlaces();

            // Takes the first free place in the order of _buildingPlaces.
            _currentBuildingPlaceTarget = _avaliableTurretPlaces.FirstOrDefault();
        }

        private List<BuildingPlace> GetAvaliableTurretPlaces()
        {
            // Free places on the flag being targeted: the same PointIndex and no Building.
            IEnumerable<BuildingPlace> places = _buildingPlaces.Where(x => x.Flag.PointIndex == _currentFlagTarget.PointIndex && x.Building == null);

            return places.ToList();
        }

        private void GoToChosenTurretForPlacement()
        {
            if (_currentBuildingPlaceTarget != null)
            {
                Agent.SetDestination(_currentBuildingPlaceTarget.transform.position);
            }
        }

        private void CountDistanceToBuildingPlace()
        {
            if (_currentBuildingPlaceTarget != null)
            {
                // Sends the destination again every frame so the agent keeps heading there.
                Agent.SetDestination(_currentBuildingPlaceTarget.transform.position);
            }

            _sqrDistanceToTarget = (_currentBuildingPlaceTarget.Transform.position - transform.position).sqrMagnitude;

            // Squared distance compared with 9, so the turret is placed within 3 units.
            if (_sqrDistanceToTarget <= DISTANCE_TO_PLACE_TURRET)
            {
                PlaceTurret();
            }
        }

        private void PlaceTurret()
        {
            // Buys a weighted random affordable turret, pays its cost, and requests it on the
            // current place.
            if (_botWeights.CanAfforSomeTurret(Money))
            {
                BotWeightsRange chosenTurret = _botWeights.GetRandomTurret(Money);

                Money -= TeamsData.CurrentTeamsData.TurretPrefabs[chosenTurret.BotIndex].Cost;

                TurretCreateCommand?.Invoke(_currentBuildingPlaceTarget.gameObject.GetInstanceID(), TeamsData.CurrentTeamsData.TurretPrefabs[chosenTurret.BotIndex].gameObject);
            }

            // The count drops even when nothing was affordable, so the placement calls always end.
            // TryToPlaceTurret then tries the next place or moves on to LookingForFlag.
            _amountOfPlacingTurrets--;

            TryToPlaceTurret();
        }

        private void TryChangeTargetAfterDamage(Damage damage)
        {
            // Ignores hits without a dealer, dealers without a Target, and dealers on this team.
            if(damage.Dealer == null || damage.Dealer.Target == null || damage.Dealer.Target.TeamId == TeamId)
            {
                return;
            }

            // The dealer becomes the target at most once per _timeNotToChangeTargetAfterDamage
            // seconds of real time. For example, with 3 seconds, hits at t, t+2 and t+4 keep the
            // first dealer at t+2 and switch to the new dealer at t+4.
            if (Time.realtimeSinceStartup - _lastTimeChangedTargetAfterDamage > _timeNotToChangeTargetAfterDamage)
            {
                _lastTimeChangedTargetAfterDamage = Time.realtimeSinceStartup;

                _currentAttackTarget = damage.Dealer;
            }
        }

        private void OnStartAttack()
        {
            // Entering Attacking resumes the agent, chooses a target and moves toward it.
            if (Agent.enabled)
            {
                Agent.isStopped = false;
            }

            TryGetAttackTarget(true);

            BotCommandSent?.Invoke(BotCommandType.AttackTarget);
        }

        private void TryGetAttackTarget(bool doGoToTarget)
        {
            // Rebuilds the list of living, undestroyed enemies from the spawner's latest list.
            _aliveEnemies = _npcSpawnerController.Enemies.Where(x => x.IsAlive == true && x.IsDestroyed == false).ToList();

            if (_aliveEnemies.Count > 0)
            {
                // A live damage dealer taken by TryChangeTargetAfterDamage stays the target while
                // its lock runs; otherwise the nearest enemy is taken.
                if (_currentAttackTarget == null || !_currentAttackTarget.IsAlive || _currentAttackTarget.IsDestroyed
                    || Time.realtimeSinceStartup - _lastTimeChangedTargetAfterDamage > _timeNotToChangeTargetAfterDamage)
                {
                    _currentAttackTarget = _aliveEnemies.OrderBy(x => (x.DamagableTransform.position - transform.position).sqrMagnitude).First();
                }

                if (_currentAttackTarget == null)
                {
                    SetState(CommanderStates.LookingForFlag);

                    return;
                }

                // Both IK solvers aim at the target's damageable transform, while the agent heads
                // for its Target transform.
                _currentAttackIkTarget = _currentAttackTarget.DamagableTransform;
                _aimIk.solver.target = _currentAttackIkTarget;
                _lookAtIk.solver.target = _currentAttackIkTarget;

                // Only Attacking moves toward the target; defending stays at the flag.
                if (doGoToTarget)
                {
                    if (Agent.enabled)
                    {
                        Agent.destination = _currentAttackTarget.Target.Transform.position;
                    }
                }
            }
            else
            {
                // With no living enemy left the commander goes back to looking for a flag.
                SetState(CommanderStates.LookingForFlag);
            }
        }

        private bool IsCloseEnoughToShoot()
        {
            if (_currentAttackTarget == null || _currentAttackTarget.DamagableTransform == null)
            {
                return false;
            }

            // Also caches the squared distance; the limit of 1000 squared is about 31.6 units.
            _sqrDistanceToTarget = (_currentAttackTarget.DamagableTransform.position - transform.position).sqrMagnitude;

            return _sqrDistanceToTarget <= DISTANCE_TO_START_SHOOTING;
        }

        private bool CanSeeTarget()
        {
            _distanceToAttackingTarget = Vector3.Distance(_eyesTransform.position, _currentAttackTarget.DamagableTransform.position);

            // The ray from the eyes runs 0.5 units past the target and ignores triggers; any
            // obstacle-layer hit along it counts as blocked.
            return !Physics.Raycast(_eyesTransform.position, _currentAttackTarget.DamagableTransform.position - _eyesTransform.position, _distanceToAttackingTarget + ADDITIONAL_EYE_DISTANCE, _obstaclesLayers, QueryTriggerInteraction.Ignore);
        }

        private void KeepAttacking()
        {
            if (_currentAttackTarget == null || _currentAttackTarget.IsAlive == false || _currentAttackTarget.IsDestroyed == true)
            {
                TryGetAttackTarget(true);

                return;
            }

            // Stops and shoots while in range with a clear view; otherwise it resumes chasing the
            // target's current position every frame.
            if (IsCloseEnoughToShoot() && CanSeeTarget())
            {
                if (Agent.enabled)
                {
                    Agent.isStopped = true;
                }

                if (!_isShooting)
                {
                    Shoot();
                }

                ChangeIk(true);
            }
            else
            {
                if (Agent.enabled)
                {
                    Agent.isStopped = false;
                    Agent.destination = _currentAttackTarget.Target.Transform.position;
                }

                ChangeIk(false);
            }

            LookAtTarget();
        }

        private void LookAtTarget()
        {
            Vector3 lookPos = _currentAttackIkTarget.position - transform.position;
            // Only the yaw changes: the height difference is removed before the rotation is built,
            // and Slerp turns part of the way each frame.
            lookPos.y = 0;
            Quaternion rotation = Quaternion.LookRotation(lookPos);
            transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * _lookAtTargetDamping);
        }

        private void ChangeIk(bool doEnable)
        {
            // The weights are written only on a change, and both solvers are set fully on or fully
            // off.
            if(_isIkEnabled == doEnable)
            {
                return;
            }
            
            _aimIk.solver.IKPositionWeight = doEnable ? 1f : 0f;
            _lookAtIk.solver.IKPositionWeight = doEnable ? 1f : 0f;

            _isIkEnabled = doEnable;
        }

        private void OnShootStart()
        {
            // Called by an animation event during the shot animation, so the bullet appears on the
            // animation's timing.
            CreateBullet();

            PlayAudioClip(SHOOT_SFX_ID);
        }

        private void OnShootEnd()
        {
            // Animation event at the end of the shot; clearing the flag lets the next frame in
            // range call Shoot again.
            _isShooting = false;
        }

        private void Shoot()
        {
            // The WEAPON_SHOT bool stays true until EndShooting clears it.
            _animatorController.SetBool(CommanderAnimatorController.WEAPON_SHOT, true);

            _isShooting = true;
        }

        private void CreateBullet()
        {
            // The bullet spawns at the muzzle point and is turned toward the IK target plus the
            // lead from PreemptiveShot.
            Bullet bullet = Instantiate(_bulletPrefab, _bulletSpawnPoint.position, _bulletSpawnPoint.rotation);

            // Without an IK target the bullet flies along the aim transform's forward.
            bullet.transform.LookAt(_currentAttackIkTarget != null ? _currentAttackIkTarget.position + PreemptiveShot() : bullet.transform.position + _aimIk.solver.transform.forward);

            // Damage, owner and force are set before PushBullet launches the bullet.
            bullet.bulletDamage = _bulletDamage;
            bullet.Owner = this;
            bullet.PushBullet(_bulletForce, true);
        }

        private void EndShooting()
        {
            // Runs when leaving combat or when dying: it stops the shot animation and turns IK
            // off.
            _animatorController.SetBool(CommanderAnimatorController.WEAPON_SHOT, false);

            _isShooting = false;

            ChangeIk(false);
        }

        private void OnRoundEnded(int teamWinnder)
        {
            // Any round end destroys the commander, and OnDestroy then unsubscribes.
            Destroy(gameObject);
        }

        private void OnDie()
        {
            // The commander becomes a ragdoll: the agent and animator stop and every hitbox
            // Rigidbody is driven by physics; StayDead then counts down DEATH_TIME seconds.
            PlayAudioClip(DEAD_SFX_ID);

            Agent.enabled = false;

            Animator.enabled = false;

            foreach (Rigidbody rigidbody in _hitBoxes)
            {
                rigidbody.isKinematic = false;
            }

            _isOnTheFloor = true;

            _deathTimer = DEATH_TIME;
        }

        private void StayDead()
        {
            // Counts only while on the floor, so TryRessurect runs once per death.
            if (_isOnTheFloor)
            {
                _deathTimer -= Time.deltaTime;

                if (_deathTimer <= 0)
                {
                    TryRessurect();
                }
            }
        }

        private void TryRessurect()
        {
            // Allied flags are those carrying this team's id; any one of them allows a respawn.
            IEnumerable<Flag> alliedFlags = _pointsCounter.FlagsOnScene.Where(x => x.TeamId == TeamId);

            if (alliedFlags.Count() > 0)
            {
                // Reverses OnDie: the animator runs again and the hitboxes go back to kinematic.
                Animator.enabled = true;

                foreach (Rigidbody rigidbody in _hitBoxes)
                {
                    rigidbody.isKinematic = true;
                }

                _npcModel.SetCurrentHealth(_npcModel.MaxHealth);

                _isOnTheFloor = false;

                // Respawns at the SpawnObject of the allied flag with the highest PointIndex.
                transform.position = alliedFlags.OrderBy(x => x.PointIndex).Last().SpawnObject.position;

                // The agent is switched on only after the teleport, so it starts from the new
                // position.
                Agent.enabled = true;

                SetState(CommanderStates.LookingForFlag);

                _timeStampWhenBorn = Time.time;
            }
            else
            {
                CommandDied?.Invoke(TeamId);

                // Removing bots only when commander is truly died
                foreach (BotController bot in _npcSpawnerController.Bots)
                {
                    Destroy(bot.gameObject);
                }

                Destroy(gameObject);
            }
        }

        private void RegainHealth()
        {
            // After _timeBeforeHealthRegain seconds without a hit, health rises by
            // _healthRegaintPerSecond each full second up to MaxHealth; for example, 98 of 100
            // with 5 per second becomes 100.
            if (_healthRegainTimer > 0) 
            {
                _healthRegainTimer -= Time.deltaTime;
            }

            // The countdown above runs even when the commander is dead or at full health; only the
            // seconds accumulator waits.
            if (!IsAlive || _healthRegainTimer > 0 || CurrentHealth >= _npcModel.MaxHealth)
            {
                return;
            }  

            _healthRegainSecondTimer += Time.deltaTime;

            if (_healthRegainSecondTimer >= 1)
            {
                _npcModel.SetCurrentHealth(Mathf.Clamp(_npcModel.CurrentHealth + _healthRegaintPerSecond, 0, _npcModel.MaxHealth));

                // Reset to zero, which drops any fraction beyond one second.
                _healthRegainSecondTimer = 0;
            }
        }

        /// <summary>
        /// Of these states, only LookingForFlag, DefendingFlag, PlacingTurret, Attacking and Dead
        /// have per-frame steps in UpdateLogic.
        /// </summary>
        private enum CommanderStates
        {
            Idle,
            LookingForFlag,
            CapturingFlag,
            PlacingTurret,
            DefendingFlag,
            Attacking,
            Dead,
            Victory
        }
    }
}
