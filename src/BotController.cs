/*
 * Drives one combat bot each frame. It measures distances to its attack target, owner, flag and
 * the local player, then runs the behaviour for its current command (idle, attack, capture flag or
 * follow owner) by steering a NavMeshAgent and switching the attack animation. Hits feed back into
 * this loop: they can retarget the bot to the dealer, start a timed crazy run or a stupidity
 * attack that pauses command handling, and a killing hit raises Died and tears the bot down.
 * Target changes go through the CurrentAttackTarget property, whose change hook picks a
 * replacement from the spawner's enemy list when the target is cleared. A thought bubble, faded by
 * distance to the local player, shows sprites chosen by command and health.
 * SetNpcSpawnerController must run before attack or retarget logic, which reads the spawner's Bots
 * and Enemies lists.
 */
namespace Solrovik
{
    using System.Collections.Generic;
    using System.Linq;
    using DG.Tweening;
    using Photon.Pun;
    using RootMotion.FinalIK;
    using UnityEngine;
    using UnityEngine.AI;
    using UnityEngine.UI;

    public sealed class BotController : NpcController, ITakeDamage
    {
        private const int SPAWNER_LOCATOR_RANGE = 100;
        /// <summary>
        /// Seconds of immunity from crazy runs and stupidity attacks, granted on spawn and again
        /// whenever either episode ends.
        /// </summary>
        private const float ERROR_PROTECTED_TIME = 5.0f;
        /// <summary>
        /// Budget of CrazyRun calls per episode; the call that reaches zero only ends the episode,
        /// so 5 yields at most 4 random destinations.
        /// </summary>
        private const int CRAZY_RUN_REPEAT_TIMES = 5;
        /// <summary>
        /// Bounds for the random cooldown between throttled idle sounds (clip id 0), drawn once per
        /// bot in Awake.
        /// </summary>
        private const float MIN_IDLE_SOUND_MISS_TIME = 5.0f;
        private const float MAX_IDLE_SOUND_MISS_TIME = 10.0f;

        /// <summary>
        /// Health fractions that pick the mood of idle and attack thoughts;
        /// MIDDLE_MOOD_HEALTH_PERCENT is also used as the 0.4 chance for the team-based stupidity
        /// roll in TakeDamage and for the courage-1 crazy run chance.
        /// </summary>
        private const float GOOD_MOOD_HEALTH_PERCENT = 0.7f;
        private const float MIDDLE_MOOD_HEALTH_PERCENT = 0.4f;
        private const float THOUGHT_SHOW_TIME = 5.0f;
        /// <summary>
        /// Bounds for the per-bot pause between idle thoughts; the value drawn in Awake is reused
        /// after every hidden thought.
        /// </summary>
        private const float MIN_TIME_BETWEEN_THOUGHTS = 5.0f;
        private const float MAX_TIME_BETWEEN_THOUGHTS = 10.0f;
        /// <summary>
        /// Already squared (2500) because it is compared with a squared distance, so thoughts show
        /// within 50 units of the local player.
        /// </summary>
        private const float THOUGHTS_SHOW_DISTANCE = 50.0f * 50.0f;
        private const float THOUGHTS_SMOOTH_SHOW_DURATION = 2.0f;

        /// <summary>
        /// Owner distance in units beyond which an idle bot starts following; it is squared before
        /// comparison, so the threshold is 16 against the squared distance.
        /// </summary>
        private const float DISTANCE_TO_START_FOLLOW = 4.0f;
        
        public event System.Action<ITakeDamage> Died;
        
        [SerializeField] private Bullet _bulletPrefab;
        [SerializeField] private ParticleSystem _explotionParticles;
        [SerializeField] private ParticleSystem _fireParticles;
        [SerializeField] private ParticleSystem _electricParticles;
        [SerializeField] private ParticleSystem _oilParticles;
        /// <summary>
        /// Muzzle points; index 0 also anchors the line-of-fire raycasts, and shots alternate
        /// between the first two when more than one is set.
        /// </summary>
        [SerializeField] private Transform[] _bulletAimingSpawnPoint;
        /// <summary>
        /// When set, line-of-fire raycasts start from the bot's own transform instead of the first
        /// muzzle point.
        /// </summary>
        [SerializeField] private bool _isTargetByTransform;

        [SerializeField] private SkinnedMeshRenderer _skinnedMeshRenderer;
        [SerializeField] private Transform _thoughtsCanvas;
        [SerializeField] private Transform _portalEffect;
        [SerializeField] private Image _thoughtCloud;
        [SerializeField] private Image _thought;

        [Header("Target choise")]
        [SerializeField] private float _timeNotToChangeTargetAfterDamage;
        
        public SkinnedMeshRenderer SkinnedMeshRenderer => _skinnedMeshRenderer;

        private ITakeDamage _currentAttackTarget;
        public ITakeDamage CurrentAttackTarget 
        { 
            get => _currentAttackTarget;
            private set
            {
                if (_currentAttackTarget != value)
                {
                    // Only unsubscribes here; subscribing to the new target's Died is done by
                    // SetAttackTarget and TryChangeTargetAfterDamage, so assigning this property
                    // directly leaves the new target without a death callback.
                    if (_currentAttackTarget != null)
                        CurrentAttackTarget.Died -= OnTargetDied;

                    _currentAttackTarget = value;
                    OnTargetChanged();
                }
            }
        }

        /// <summary>
        /// Changed only through SetCommand; read every frame by UpdateCommandBahaviour and by the
        /// idle sound and thought timers.
        /// </summary>
        private BotCommandType _currentCommand;

        /// <summary>
        /// Shared list from the spawner; list order decides which bot's target is borrowed and
        /// which bot another one lines up behind.
        /// </summary>
        private List<BotController> _botsContainer => _npcSpawnerController.Bots;

        private NpcSpawnerController _npcSpawnerController;

        private Transform _playerTransform;
        private Transform _destinationTarget;
        private Transform _currentFlag;
        private CanvasGroup _thoughtsCanvasGroup;

        /// <summary>
        /// The crazy run, stupidity attack and thought fade tweens are killed or completed before
        /// reassignment, so only one of each runs at a time.
        /// </summary>
        private Tween _crazyRunTween, _stupidityAttackTween, _portalEffectTween, _canvasThoughtsGroupTween;

        /// <summary>
        /// Position from the previous frame, used to derive CurrentSpeed from displacement.
        /// </summary>
        private Vector3 _previousPosition;
        private Vector3 _canvasLookAtPosition;
        /// <summary>
        /// Squared distances refreshed each frame by UpdateTargetsSqrDistance; -1 marks a missing
        /// target, owner or flag.
        /// </summary>
        private float _sqrDistanceToAttackTarget;
        private float _sqrDistanceToOwner;
        private float _sqrDistanceToFlag;
        private float _sqrDistanceToPlayer;

        /// <summary>
        /// Counts down while _isErrorProtected is set; protection ends when it drops below zero.
        /// </summary>
        private float _currentErrorProtectedTime;
        /// <summary>
        /// _idleSoundMissTime is the per-bot cooldown length; _currentIdleSoundMissTime is the
        /// remaining time, ticked only while idle.
        /// </summary>
        private float _idleSoundMissTime;
        private float _currentIdleSoundMissTime;

        /// <summary>
        /// _thoughtTime is the per-bot idle pause; _currentThoughtTimer counts down either that
        /// pause or the THOUGHT_SHOW_TIME display.
        /// </summary>
        private float _thoughtTime;
        private float _currentThoughtTimer;
        private float _thoughtsCanvasAlpha;

        /// <summary>
        /// Realtime of the last damage-driven retarget; it starts at 0, so the first eligible hit
        /// retargets once realtime exceeds the cooldown.
        /// </summary>
        private float _lastTimeChangedTargetAfterDamage;

        private int _currentBulletSpawnIndex;
        /// <summary>
        /// Overwritten with the bot's list index in AttackTarget before it is used.
        /// </summary>
        private int _currentBotIndex;
        /// <summary>
        /// Remaining CrazyRun calls in the current episode.
        /// </summary>
        private int _crazyRunTimesCount;

        /// <summary>
        /// Writing a new value first completes any running fade, snapping the canvas group to that
        /// fade's end alpha, then starts a 2 second fade to the new value; writing the current
        /// value does nothing, which keeps the per-frame write from restarting the fade.
        /// </summary>
        private float ThoughtsCanvasAlpha 
        {
            get => _thoughtsCanvasAlpha;
            set 
            {
                if (value != _thoughtsCanvasAlpha)
                {
                    if (_canvasThoughtsGroupTween != null)
                        _canvasThoughtsGroupTween.Complete();

                    _thoughtsCanvasAlpha = value;
                    _canvasThoughtsGroupTween = _thoughtsCanvasGroup.DOFade(_thoughtsCanvasAlpha, THOUGHTS_SMOOTH_SHOW_DURATION);
                }
            } 
        }

        /// <summary>
        /// Write-only switch for the stupidity attack state; each write, true or false, shows the
        /// error thought and plays the stupidity sound. True disables the NavMeshAgent and
        /// schedules the end after 7 seconds, which turns the state off and grants
        /// ERROR_PROTECTED_TIME of protection; killing the old tween first means a repeated start
        /// restarts the 7 seconds.
        /// </summary>
        private bool IsStupidityAttack
        {
            set
            {
                SetErrorThought();
                PlayAudioClip(STUPIDITY_ATTACK_SFX_ID);
                _isStupidityAttack = value;
                Agent.enabled = !value;
                NpcAnimatorController.OnStupidityAttack(value);

                if (value)
                {
                    _electricParticles?.Play();
                    _stupidityAttackTween?.Kill();
                    _stupidityAttackTween = DOVirtual.DelayedCall(7.0f, () =>
                    {
                        IsStupidityAttack = false;
                        _isErrorProtected = true;
                        _currentErrorProtectedTime = ERROR_PROTECTED_TIME;
                    });
                }
                else
                {
                    _electricParticles?.Stop();
                }
            }
        }

        private bool _isCrazyRun;
        private bool _isStupidityAttack;
        private bool _isErrorProtected;
        private bool _isShowingThought;

        /// <summary>
        /// Needs NetworkGameController.LocalPlayer to exist already, since the player transform
        /// read here is used every frame for distances and thought facing. The bot starts under
        /// error protection for ERROR_PROTECTED_TIME and draws its idle-sound and thought intervals
        /// once.
        /// </summary>
        private void Awake()
        {
            Initialize();
            _playerTransform = NetworkGameController.LocalPlayer.transform;
            _currentErrorProtectedTime = ERROR_PROTECTED_TIME;
            _idleSoundMissTime = Random.Range(MIN_IDLE_SOUND_MISS_TIME, MAX_IDLE_SOUND_MISS_TIME);
            
            _thoughtTime = Random.Range(MIN_TIME_BETWEEN_THOUGHTS, MAX_TIME_BETWEEN_THOUGHTS);
            _currentThoughtTimer = _thoughtTime;
            // Thought cloud colour comes from the team data entry at this bot's TeamId.
            _thoughtCloud.color = TeamsData.CurrentTeamsData.TeamDatas[TeamId].BotThoughtsColor;
            _thoughtsCanvasGroup = _thoughtsCanvas.GetComponent<CanvasGroup>();
            // Thoughts start fully transparent; UpdateThoughtsVisibility fades them in once the
            // player is near.
            _thoughtsCanvasGroup.alpha = 0.0f;
            
            _isErrorProtected = true;
        }

        private void Start()
        {
            // Routes the PlayAudioCLip event to the audio controller created in Initialize during
            // Awake; OnDestroy removes the same handler.
            PlayAudioCLip += NpcAudioController.PlayClip;
        }

        private void Update()
        {
            // Dead or destroyed bots skip all per-frame work, including movement and thought
            // updates.
            if (IsDestroyed || !IsAlive)
                return;

            // Speed and timers run first, then distances and the target check, and command logic
            // runs last so it sees this frame's distances and target.
            UpdateMovementSpeed();
            UpdateErrorProtectedTime();
            UpdateIdleSoundMissTime();
            UpdateThoughtsTime();
            UpdateThoughtsPosition();

            UpdateTargetsSqrDistance();
            // Runs after the distance update, so a target that is destroyed or whose transform
            // vanished this frame reads distance -1 there and is cleared here before the command
            // logic uses it.
            CheckCurrentTargetNull();
            UpdateThoughtsVisibility();

            UpdateCommandBahaviour();
            // Samples the target position after command handling; the last two samples give the
            // lead direction in TryPreemptiveShot.
            UpdateAttackTargetPosition();
        }

        /// <summary>
        /// Kills the bot's tweens so their delayed callbacks cannot run on a destroyed object.
        /// </summary>
        protected override void OnDestroy()
        {
            PlayAudioCLip -= NpcAudioController.PlayClip;
            _stupidityAttackTween?.Kill();
            _crazyRunTween?.Kill();
            _canvasThoughtsGroupTween?.Kill();
            base.OnDestroy();
        }

        /// <summary>
        /// Ignored once dead. A killing hit unsubscribes from the target, raises Died, plays the
        /// detached explosion, disables animator and agent and destroys the object after 0.2
        /// seconds. A non-lethal hit plays the hit reaction and may escalate: fire below half
        /// health, a crazy run roll below a third, and a stupidity attack roll when the dealer's
        /// target is on the owner's team (chance 0.4 before the stupidity chance). Finally the
        /// dealer may become the new target.
        /// </summary>
        public void TakeDamage(Damage damage)
        {
            if (IsAlive)
            {
                _npcModel.SetCurrentHealth(CurrentHealth - damage.DamageValue);
                if (!IsAlive)
                {
                    if (CurrentAttackTarget != null)
                        CurrentAttackTarget.Died -= OnTargetDied;

                    // Died is raised before teardown, so subscribers such as OnTargetDied handlers
                    // can drop this bot while it still exists.
                    Died?.Invoke(this);
                    Dispose();
                    NpcAnimatorController.OnDead();
                    PlayAudioClip(DEAD_SFX_ID);
                    Animator.enabled = false;
                    Agent.enabled = false;
                    UnparentedTransforms();
                    Destroy(gameObject, 0.2f);
                }
                else
                {
                    NpcAnimatorController.OnGetHit();
                    PlayAudioClip(GET_HIT_SFX_ID);
                    // With MaxHealth 100, health 45 starts the fire particles, and health 30 also
                    // rolls for a crazy run.
                    if (CurrentHealth < _npcModel.MaxHealth / 2 && _fireParticles != null && !_fireParticles.isEmitting)
                        _fireParticles.Play();

                    if (CurrentHealth < _npcModel.MaxHealth / 3)
                        TryCrazyRun();

                    if (damage.Dealer?.Target?.TeamId == _npcModel.Owner?.OwnerTeamId && RandomFloat(0.0f, 1.0f) < MIDDLE_MOOD_HEALTH_PERCENT)
                        TryStupidityAttack();

                    TryChangeTargetAfterDamage(damage);
                }
            }   
        }

        /// <summary>
        /// Ignores damage with no dealer, a dealer without a target, or a dealer on the bot's own
        /// team. Otherwise it retargets at most once per cooldown: with 3 seconds and the last
        /// change at 10, a hit at 12.5 is ignored and one at 13.5 retargets. The timestamp advances
        /// on every hit past the cooldown, even when the dealer is already the target.
        /// </summary>
        private void TryChangeTargetAfterDamage(Damage damage)
        {
            if (damage.Dealer == null || damage.Dealer.Target == null || damage.Dealer.Target.TeamId == TeamId)
                return;

            if (Time.realtimeSinceStartup - _lastTimeChangedTargetAfterDamage > _timeNotToChangeTargetAfterDamage)
            {
                _lastTimeChangedTargetAfterDamage = Time.realtimeSinceStartup;
                // Assigned through the property, which does not subscribe to the dealer's Died
                // event, so a new dealer gets the death callback here.
                if (CurrentAttackTarget != damage.Dealer)
                {
                    CurrentAttackTarget = damage.Dealer;
                    CurrentAttackTarget.Died += OnTargetDied;
                }
            }
        }

        /// <summary>
        /// Points every AimIK part at the target's damageable transform when one exists, and sets
        /// IK weight 1 while attacking or 0 otherwise, so aiming is switched off in other commands
        /// even though the solver target is kept.
        /// </summary>
        private void WeaponLookAtTarget(bool isAttack)
        { 
            foreach (var aimIK in _ikParts)
            {
                if (CurrentAttackTarget != null)
                    aimIK.solver.target = CurrentAttackTarget.DamagableTransform;

                aimIK.solver.IKPositionWeight = isAttack ? 1 : 0;
            }
        }

        /// <summary>
        /// Derives ownership from the parent at spawn: the parent's ITargetable gives the team (0
        /// without a parent), the Photon owner's actor number gives the owner id (-1 without a
        /// PhotonView), and the parent transform becomes the owner to follow. The bot is then
        /// detached so it moves independently in world space.
        /// </summary>
        protected override void CreateModel()
        {
            Transform ownerTransform = transform.parent;
            int teamId = ownerTransform != null ? ownerTransform.GetComponent<ITargetable>().TeamId : 0;
            transform.SetParent(null);
            int ownerId = PhotonView != null ? PhotonView.Owner.ActorNumber : -1;
            _npcModel = new BaseNPCModel(_npcData, new Owner(teamId, ownerId, ownerTransform));
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Builds the audio controller from the weapon, hit and step sources, then applies the
            // model speed to the agent.
            NpcAudioController = new NpcAudioController(_weaponAudioSource, _hitAudioSource, _stepAudioSource);
            Agent.speed = _npcModel.Speed;
        }

        /// <summary>
        /// Detaches the explosion particles before playing them, keeping their world position, so
        /// the effect survives the bot's delayed destruction.
        /// </summary>
        protected override void Dispose()
        {
            if (_explotionParticles != null)
            {
                _explotionParticles.transform.SetParent(null, true);
                _explotionParticles.gameObject.SetActive(true);
                _explotionParticles.Play();
            }
        }

        /// <summary>
        /// Clearing through the property fires OnTargetChanged, which picks a replacement enemy or
        /// falls back to following the owner.
        /// </summary>
        private void CheckCurrentTargetNull()
        {
            if (CurrentAttackTarget != null)
            {
                if (CurrentAttackTarget.IsDestroyed || CurrentAttackTarget.Target == null || CurrentAttackTarget.Target.Transform == null)
                    CurrentAttackTarget = null;
            }
        }

        /// <summary>
        /// -1 is below any squared range, so range checks against these values also need the
        /// matching null check, as TryAutoAttack does.
        /// </summary>
        private void UpdateTargetsSqrDistance()
        {
            _sqrDistanceToAttackTarget = CurrentAttackTarget != null 
                ? !CurrentAttackTarget.IsDestroyed && CurrentAttackTarget.Target?.Transform != null ? (CurrentAttackTarget.Target.Transform.position - transform.position).sqrMagnitude : -1
                : -1;

            _sqrDistanceToOwner = _npcModel.Owner.OwnerTransform != null 
                ? (_npcModel.Owner.OwnerTransform.position - transform.position).sqrMagnitude
                : -1;

            _sqrDistanceToFlag = _currentFlag != null 
                ? (_currentFlag.position - transform.position).sqrMagnitude
                : -1;

            _sqrDistanceToPlayer = (_playerTransform.position - transform.position).sqrMagnitude;
        }

        /// <summary>
        /// Speed is frame displacement over Time.deltaTime: moving 0.1 units in a 0.02 second frame
        /// gives 5 units per second, which feeds the animator's move speed.
        /// </summary>
        private void UpdateMovementSpeed()
        {
            Vector3 movingVector = transform.position - _previousPosition;
            CurrentSpeed = movingVector.magnitude / Time.deltaTime;
            _previousPosition = transform.position;
            NpcAnimatorController.SetMoveSpeed(CurrentSpeed);
        }

        /// <summary>
        /// Ends the protection window once the remaining time drops below zero; the time is
        /// refilled only where protection is granted.
        /// </summary>
        private void UpdateErrorProtectedTime()
        {
            if (!_isErrorProtected)
                return;

            _currentErrorProtectedTime -= Time.deltaTime;
            if (_currentErrorProtectedTime < 0.0f)
                _isErrorProtected = false;
        }

        /// <summary>
        /// Crazy runs and stupidity attacks own movement while active, so command behaviour pauses
        /// until they end.
        /// </summary>
        private void UpdateCommandBahaviour()
        {
            if (_isCrazyRun || _isStupidityAttack)
                return;

            switch (_currentCommand)
            {
                case BotCommandType.Idle:
                    Idle();
                    break;

                case BotCommandType.AttackTarget:
                    AttackTarget();
                    break;

                case BotCommandType.CaptureFlag:
                    CaptureFlag();
                    break;

                case BotCommandType.FollowOwner:
                    FollowOwner();
                    break;
            }
        }

        /// <summary>
        /// Squared comparison: AttackRange 10 and a target 8 units away give 64 &lt;= 100,
        /// switching to AttackTarget.
        /// </summary>
        private void TryAutoAttack()
        {
            if (CurrentAttackTarget != null && _sqrDistanceToAttackTarget <= _npcModel.AttackRange * _npcModel.AttackRange)
                SetCommand(BotCommandType.AttackTarget);
        }

        /// <summary>
        /// Switches to FollowOwner once the owner is more than 4 units away, meaning a squared
        /// distance above 16.
        /// </summary>
        private void TryAutoFollowOwner()
        {
            if (_npcModel.Owner.OwnerTransform != null && _sqrDistanceToOwner > DISTANCE_TO_START_FOLLOW * DISTANCE_TO_START_FOLLOW)
                SetCommand(BotCommandType.FollowOwner);
        }

        /// <summary>
        /// Blocked while any episode runs or protection lasts; the chance comes from the stupidity
        /// table, so stupidity 1 never triggers.
        /// </summary>
        private void TryStupidityAttack()
        {
            if (!_isStupidityAttack && !_isCrazyRun && !_isErrorProtected && RandomFloat(0.0f, 1.0f) < GetErrorSetCommandChance())
                IsStupidityAttack = true;
        }

        /// <summary>
        /// Same guards as TryStupidityAttack, with the chance taken from courage instead; courage 4
        /// never runs.
        /// </summary>
        private void TryCrazyRun() 
        {
            if (!_isCrazyRun && !_isStupidityAttack && !_isErrorProtected && RandomFloat(0.0f, 1.0f) < GetCrazyRunChance())
            {
                _isCrazyRun = true;
                _crazyRunTimesCount = CRAZY_RUN_REPEAT_TIMES;
                CrazyRun();
            }    
        }

        /// <summary>
        /// Each call uses up one repeat; the call that reaches zero stops the oil particles and run
        /// animation and grants error protection. Other calls sample a NavMesh point within 30
        /// units of a random spot up to 30 units away on x and z, run there, and schedule the next
        /// call after 3 seconds, or retry after 0.5 seconds when no point was found.
        /// </summary>
        private void CrazyRun()
        {
            _oilParticles?.Play();
            SetAfraidThought();
            PlayAudioClip(CRAZY_RUN_SFX_ID);
            _crazyRunTimesCount--;

            if (_crazyRunTimesCount <= 0)
            {
                _oilParticles?.Stop();
                _isCrazyRun = false;
                NpcAnimatorController.OnCrazyRun(false);
                _crazyRunTween?.Kill();
                _isErrorProtected = true;
                _currentErrorProtectedTime = ERROR_PROTECTED_TIME;
            }
            else
            {
                bool isSucceded = NavMesh.SamplePosition(new Vector3(transform.position.x + RandomFloat(-30.0f, 30.0f), transform.position.y + 3.0f, transform.position.z + RandomFloat(-30.0f, 30.0f)), 
                    out NavMeshHit hit, 30.0f, NavMesh.AllAreas);

                if (isSucceded)
                {
                    // Re-enables the agent before routing, since SetDestination needs an active
                    // agent.
                    Agent.enabled = true;
                    NpcAnimatorController.OnAttack(false);
                    NpcAnimatorController.OnCrazyRun(true);
                    Agent.SetDestination(hit.position);
                }

                _crazyRunTween?.Kill();
                _crazyRunTween = DOVirtual.DelayedCall(isSucceded ? 3.0f : 0.5f, CrazyRun);
            }   
        }

        /// <summary>
        /// Moving into AttackTarget with a live target, or into CaptureFlag with a flag set, first
        /// rolls for a stupidity attack. While a stupidity attack is active, whether just started
        /// or ongoing, the command is not changed. Otherwise the command is stored and its sound
        /// and thought are shown; Idle only stores the command.
        /// </summary>
        public void SetCommand(BotCommandType commandType)
        {
            if ((commandType == BotCommandType.AttackTarget && _currentCommand != BotCommandType.AttackTarget && CheckCurrentAttackTarget())
                || (commandType == BotCommandType.CaptureFlag && _currentCommand != BotCommandType.CaptureFlag && _currentFlag != null))
                TryStupidityAttack();

            if (!_isStupidityAttack)
            {
                _currentCommand = commandType;

                switch (commandType)
                {
                    case BotCommandType.AttackTarget:
                        PlayAudioClip(ATTACK_SCREAM_SFX_ID);
                        SetAttackingThought();
                        break;

                    case BotCommandType.CaptureFlag:
                        PlayAudioClip(CAPTURE_FLAG_SFX_ID);
                        SetFlagThought();
                        break;

                    case BotCommandType.FollowOwner:
                        SetFollowThought();
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Lowers the weapon and checks each frame whether a target in range or a distant owner
        /// should pull the bot into another command; attack is checked first, so when both apply
        /// the FollowOwner command set last wins.
        /// </summary>
        private void Idle()
        {
            WeaponLookAtTarget(false);
            NpcAnimatorController.OnAttack(false);
            TryAutoAttack();
            TryAutoFollowOwner(); 
        }

        /// <summary>
        /// Without a flag it falls back to following the owner; the destination is set only while
        /// the agent is enabled.
        /// </summary>
        private void CaptureFlag()
        {
            if (_currentFlag != null)
            {
                WeaponLookAtTarget(false);
                NpcAnimatorController.OnAttack(false);
                Agent.isStopped = false;

                _destinationTarget = _currentFlag;
                if (Agent.enabled)
                    Agent.SetDestination(_destinationTarget.position);
            }
            else
            {
                SetCommand(BotCommandType.FollowOwner);
            }
        }

        /// <summary>
        /// Re-targets the owner's position every frame and returns to Idle once the agent's
        /// remaining path distance is within its stopping distance.
        /// </summary>
        private void FollowOwner()
        {
            WeaponLookAtTarget(false);
            NpcAnimatorController.OnAttack(false);
            Agent.isStopped = false;

            _destinationTarget = _npcModel.Owner.OwnerTransform;

            if (_destinationTarget != null)
                Agent.SetDestination(_destinationTarget.position);

            if (Agent.remainingDistance <= Agent.stoppingDistance)
                SetCommand(BotCommandType.Idle);
        }

        /// <summary>
        /// Without a usable target it borrows another bot's target or falls back to following the
        /// owner. With one, it fires (attack animation, agent stopped) only when in range and
        /// CheckIsTargetOnAttackLine sees the target. Otherwise it chases when out of range; when
        /// in range but blocked, it moves near the previous bot in the shared list, while the first
        /// bot heads straight for the target.
        /// </summary>
        private void AttackTarget()
        {
            WeaponLookAtTarget(true);

            if (CurrentAttackTarget == null || CurrentAttackTarget.IsDestroyed || !CurrentAttackTarget.IsAlive)
            {
                // With no usable target the bot takes the first live target any bot in the shared
                // list is attacking. This is the first match in list order, not the nearest.
                var attackingBot = _botsContainer.Where(x => x.CurrentAttackTarget != null 
                    && !x.CurrentAttackTarget.IsDestroyed 
                    && x.CurrentAttackTarget.IsAlive).FirstOrDefault();

                if (attackingBot != null)
                {
                    CurrentAttackTarget = attackingBot.CurrentAttackTarget;
                }
                else
                {
                    SetCommand(BotCommandType.FollowOwner);
                    NpcAnimatorController.OnAttack(false);
                }
            }
            else
            {
                if (_npcModel.AttackRange * _npcModel.AttackRange >= _sqrDistanceToAttackTarget && CheckIsTargetOnAttackLine())
                {
                    NpcAnimatorController.OnAttack(true);
                    Agent.isStopped = true;
                }
                else
                {
                    Agent.isStopped = false;
                    NpcAnimatorController.OnAttack(false);

                    _destinationTarget = CurrentAttackTarget.Target.Transform;

                    if (_destinationTarget != null)
                    {
                        if (_npcModel.AttackRange * _npcModel.AttackRange < _sqrDistanceToAttackTarget)
                        {
                            Agent.SetDestination(_destinationTarget.position);
                        }
                        else
                        {
                            _currentBotIndex = _botsContainer.IndexOf(this);

                            if (_currentBotIndex != 0)
                            {
                                var beforeBot = _botsContainer[_currentBotIndex - 1];

                                if (!beforeBot.IsDestroyed && beforeBot.IsAlive)
                                    Agent.SetDestination(_botsContainer[_currentBotIndex - 1].transform.position + (Vector3.left + Vector3.forward * 5.0f));
                            }
                            else
                            {
                                Agent.SetDestination(_destinationTarget.position);
                            }
                        }
                    }

                    if (CurrentAttackTarget == null)
                        SetCommand(BotCommandType.Idle);
                }
            }
        }

        /// <summary>
        /// Same test as the first guard of AttackTarget; SetCommand uses it to decide the stupidity
        /// roll.
        /// </summary>
        private bool CheckCurrentAttackTarget()
        {
            return CurrentAttackTarget != null && !CurrentAttackTarget.IsDestroyed && CurrentAttackTarget.IsAlive;
        }

        /// <summary>
        /// Needs a target with a Target entry; CreateBullet rechecks destruction and the damageable
        /// transform.
        /// </summary>
        private void Shoot()
        {
            if (CurrentAttackTarget != null)
            {
                if (CurrentAttackTarget.Target != null)
                {
                    CreateBullet();
                    PlayAudioClip(SHOOT_SFX_ID);
                }
            }
        }

        /// <summary>
        /// Spawns at the next muzzle point, aims at the target's damageable transform plus an
        /// optional lead offset, and hands over damage and this bot as owner. The rotate settings
        /// are a symmetric range of plus or minus 0.5 times Stupidity: stupidity 3 gives -1.5 to
        /// 1.5, stupidity 1 gives -0.5 to 0.5.
        /// </summary>
        private void CreateBullet()
        {
            if (CurrentAttackTarget == null || CurrentAttackTarget.IsDestroyed || CurrentAttackTarget.DamagableTransform == null)
                return;

            var spawnTransform = GetBulletSpawnPoint();
            var bullet = Instantiate(_bulletPrefab, spawnTransform.position, spawnTransform.rotation);
            bullet.transform.LookAt(CurrentAttackTarget.DamagableTransform.position + TryPreemptiveShot());
            bullet.bulletDamage = _npcModel.Damage;
            bullet.Owner = this;

            bullet.PushBulletWithRotateSettings(2000, -0.5f * _npcModel.Stupidity, 0.5f * _npcModel.Stupidity);
        }

        /// <summary>
        /// Lead is the direction the target moved between the last two sampled positions, scaled to
        /// PREEMPTIVE_SHOT_DISTANCE and applied with the stupidity-based chance. A target that did
        /// not move gives a zero direction, so no lead.
        /// </summary>
        private Vector3 TryPreemptiveShot()
        {
            Vector3 result = (_currentAttackTargetPosition - _lastAttackTargetPosition).normalized * PREEMPTIVE_SHOT_DISTANCE;
            result = RandomFloat(0.0f, 1.0f) < GetPreemptiveShotChance() ? result : Vector3.zero;
            return result;
        }

        /// <summary>
        /// Skipped for dead or destroyed targets, leaving the samples from the target's last live
        /// frames.
        /// </summary>
        private void UpdateAttackTargetPosition()
        {
            if (CurrentAttackTarget == null || !CurrentAttackTarget.IsAlive || CurrentAttackTarget.IsDestroyed)
                return;

            _lastAttackTargetPosition = _currentAttackTargetPosition;
            _currentAttackTargetPosition = CurrentAttackTarget.DamagableTransform.position;
        }

        /// <summary>
        /// Courage 1 to 4 maps to 0.4, 0.25, 0.15 and 0; any other value gives 0, so no crazy run.
        /// </summary>
        private float GetCrazyRunChance()
        {
            float result = 0;
            switch (_npcModel.Courage)
            {
                case 1:
                    result = MIDDLE_MOOD_HEALTH_PERCENT;
                    break;

                case 2:
                    result = 0.25f;
                    break;

                case 3:
                    result = 0.15f;
                    break;

                case 4:
                    result = 0.0f;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Stupidity 1 to 4 maps to 0, 0.15, 0.25 and 0.35; other values give 0.
        /// </summary>
        private float GetErrorSetCommandChance()
        {
            float result = 0;
            switch (_npcModel.Stupidity)
            {
                case 1:
                    result = 0.0f;
                    break;

                case 2:
                    result = 0.15f;
                    break;

                case 3:
                    result = 0.25f;
                    break;

                case 4:
                    result = 0.35f;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Lower stupidity leads more often: 0.9, 0.6, 0.3 and 0.15 for stupidity 1 to 4, otherwise
        /// 0.
        /// </summary>
        private float GetPreemptiveShotChance()
        {
            float result = 0;
            switch (_npcModel.Stupidity)
            {
                case 1:
                    result = 0.9f;
                    break;

                case 2:
                    result = 0.6f;
                    break;

                case 3:
                    result = 0.3f;
                    break;

                case 4:
                    result = 0.15f;
                    break;
            }

            return result;
        }

        /// <summary>
        /// With one muzzle point it is always used; with more, shots alternate between index 0 and
        /// index 1.
        /// </summary>
        private Transform GetBulletSpawnPoint()
        {
            if (_bulletAimingSpawnPoint.Length <= 1)
                return _bulletAimingSpawnPoint[0];

            return _bulletAimingSpawnPoint[GetBulletSpawnPointIndex()];
        }

        /// <summary>
        /// Toggles the counter: 0 returns 0 and moves to 1; any other value returns 1 and resets to
        /// 0.
        /// </summary>
        private int GetBulletSpawnPointIndex()
        {
            if (_currentBulletSpawnIndex == 0)
            {
                _currentBulletSpawnIndex ++;
                return 0;
            }
            else
            {
                _currentBulletSpawnIndex = 0;
                return 1;
            }
        }

        /// <summary>
        /// Turns the agent's transform to face the target on the horizontal plane before testing.
        /// It then casts three rays of AttackRange length toward the target's damageable transform,
        /// from the spawn point and from points 0.5 units either side on world x, all in the same
        /// direction. A turret counts as seen when a hit object is on the Turret layer, any other
        /// target when a hit object's root is its transform; one seen ray is enough.
        /// </summary>
        private bool CheckIsTargetOnAttackLine()
        {
            if (CurrentAttackTarget.Target.Transform == null)
                return false;

            Vector3 attackTargetPosition = new Vector3(CurrentAttackTarget.Target.Transform.position.x, transform.position.y, CurrentAttackTarget.Target.Transform.position.z);
            Agent.transform.LookAt(attackTargetPosition);
            var spawnPoint = _bulletAimingSpawnPoint[0];

            if (_isTargetByTransform)
                spawnPoint = transform;

            Vector3 leftOffset = new Vector3(0.5f, 0.0f, 0.0f);
            Vector3 rightOffset = new Vector3(-0.5f, 0.0f, 0.0f);

            bool isHitStraight = Physics.Raycast(spawnPoint.position,
                _currentAttackTarget.DamagableTransform.position - spawnPoint.position,
                out RaycastHit hitStraight, _npcModel.AttackRange);

            bool isHitLeft = Physics.Raycast(spawnPoint.position + leftOffset,
                _currentAttackTarget.DamagableTransform.position - spawnPoint.position,
                out RaycastHit hitLeft, _npcModel.AttackRange);

            bool isHitRight = Physics.Raycast(spawnPoint.position + rightOffset,
                _currentAttackTarget.DamagableTransform.position - spawnPoint.position,
                out RaycastHit hitRight, _npcModel.AttackRange);

            // Draws the rays in the Scene view for two seconds; only the first is scaled to
            // AttackRange, the side ones span the full distance to the target.
            UnityEngine.Debug.DrawRay(spawnPoint.position, (_currentAttackTarget.DamagableTransform.position - spawnPoint.position).normalized * _npcModel.AttackRange, Color.red, 2.0f);
            UnityEngine.Debug.DrawRay(spawnPoint.position + leftOffset, (_currentAttackTarget.DamagableTransform.position - spawnPoint.position), Color.red, 2.0f);
            UnityEngine.Debug.DrawRay(spawnPoint.position + rightOffset, (_currentAttackTarget.DamagableTransform.position - spawnPoint.position), Color.red, 2.0f);
                                      
            
            bool isParentLeft, isParentStraight, isParentRight;
            if (CurrentAttackTarget.IsTurret)
            {
                isParentLeft = isHitLeft && hitLeft.transform.gameObject.layer == (int)PhotonLayers.Turret;
                isParentStraight = isHitStraight && hitStraight.transform.gameObject.layer == (int)PhotonLayers.Turret;
                isParentRight = isHitRight && hitRight.transform.gameObject.layer == (int)PhotonLayers.Turret;
            }
            else
            {
                // hit.transform is null when a ray hit nothing, so that side compares as not seen.
                isParentLeft = hitLeft.transform?.root == CurrentAttackTarget?.Target.Transform;
                isParentStraight = hitStraight.transform?.root == CurrentAttackTarget?.Target.Transform;
                isParentRight = hitRight.transform?.root == CurrentAttackTarget?.Target.Transform;
            }
 
            if (!isParentStraight && !isParentLeft && !isParentRight)
                return false;

            return true;
        }

        /// <summary>
        /// Unsubscribes before clearing so the dead target keeps no handler of this bot; clearing
        /// then fires OnTargetChanged to pick a new enemy.
        /// </summary>
        private void OnTargetDied(ITakeDamage target)
        {
            target.Died -= OnTargetDied;
            CurrentAttackTarget = null;
        }

        private void OnTargetChanged()
        {
            if (CurrentAttackTarget == null && IsAlive && !IsDestroyed)
            {
                // Picks the living enemy nearest the owner, not the bot, so bots defend their
                // owner; a bot without an owner takes the one nearest itself. Passing false lets
                // this bypass the guard against replacing a target while already attacking.
                if (_npcSpawnerController.Enemies.Where(x => x.IsAlive && !x.IsDestroyed).Count() > 0)
                    SetAttackTarget(_npcSpawnerController.Enemies.Where(x => x.IsAlive && !x.IsDestroyed)
                        .OrderBy(x => (x.Target.Transform.position - (_npcModel.Owner.OwnerTransform != null ? _npcModel.Owner.OwnerTransform : transform).position).sqrMagnitude).First(), false);
                else
                    SetCommand(BotCommandType.FollowOwner);
            }
        }

        /// <summary>
        /// Ticks the idle sound cooldown only in Idle, clamped to 0 through
        /// MAX_IDLE_SOUND_MISS_TIME.
        /// </summary>
        private void UpdateIdleSoundMissTime()
        {
            if (_currentCommand == BotCommandType.Idle)
                _currentIdleSoundMissTime = Mathf.Clamp(_currentIdleSoundMissTime - Time.deltaTime, 0, MAX_IDLE_SOUND_MISS_TIME);
        }

        /// <summary>
        /// Ignored while already attacking unless needCheckAttackCommand is false, and while the
        /// current target's squared distance is at least 10000 (100 units); with no target that
        /// distance is -1, so the guard passes. The old target is unsubscribed before the property
        /// is assigned.
        /// </summary>
        public void SetAttackTarget(ITakeDamage target, bool needCheckAttackCommand = true)
        {
            if ((needCheckAttackCommand && _currentCommand == BotCommandType.AttackTarget) || (_sqrDistanceToAttackTarget >= 100.0f * 100.0f))
                return;

            if (target != _currentAttackTarget && CurrentAttackTarget != null)
                CurrentAttackTarget.Died -= OnTargetDied;

            CurrentAttackTarget = target;

            // Targets set through this method get the death callback; the other place Died is
            // subscribed is TryChangeTargetAfterDamage.
            if (CurrentAttackTarget != null)
                CurrentAttackTarget.Died += OnTargetDied;
        }

        /// <summary>
        /// Null clears the flag; CaptureFlag then falls back to following the owner.
        /// </summary>
        public void SetCurrentFlag(Transform flag)
        {
            _currentFlag = flag;
        }

        private Vector3 GetOffsetPosition(Vector3 position, float min, float max) 
        {
            return new Vector3(position.x + RandomFloat(min, max), position.y, position.z + RandomFloat(min, max));
        }

        private float RandomFloat(float min, float max)
        {
            return UnityEngine.Random.Range(min, max);
        }

        /// <summary>
        /// Compares with the owner's team id.
        /// </summary>
        public bool IsMineNpc(int teamId)
        {
            return _npcModel.Owner.OwnerTeamId == teamId;
        }

        /// <summary>
        /// Stores the spawner whose Bots and Enemies lists AttackTarget and OnTargetChanged read.
        /// </summary>
        public void SetNpcSpawnerController(NpcSpawnerController npcSpawnerController, int index, List<BotController> bots)
        {
            _npcSpawnerController = npcSpawnerController;
            _currentBotIndex = index;
        }

        /// <summary>
        /// Clip id 0 is throttled: it plays only when the idle cooldown has run out, then the
        /// cooldown restarts at this bot's _idleSoundMissTime, such as 7.3 seconds of Idle before
        /// the next one. Other clips always play.
        /// </summary>
        protected override void PlayAudioClip(int clipId)
        {
            if ( clipId == 0)
            {
                if (_currentIdleSoundMissTime <= 0.0f)
                {
                    base.PlayAudioClip(clipId);
                    _currentIdleSoundMissTime = _idleSoundMissTime;
                }
            }
            else
            {
                base.PlayAudioClip(clipId);
            }
           
        }

        private void SetThoughtSprite(Sprite thought)
        {
            _thought.sprite = thought;
        }

        /// <summary>
        /// Writes every frame; the alpha setter ignores unchanged values, so a fade starts only
        /// when the player crosses the 50 unit boundary.
        /// </summary>
        private void UpdateThoughtsVisibility()
        {
            ThoughtsCanvasAlpha = _sqrDistanceToPlayer <= THOUGHTS_SHOW_DISTANCE ? 1.0f : 0.0f;
        }

        /// <summary>
        /// Counts down while idle or while a thought is shown. Expiry hides a shown thought and
        /// restarts the idle pause; otherwise it picks a mood thought and shows it for
        /// THOUGHT_SHOW_TIME. A command thought shown outside Idle still times out here.
        /// </summary>
        private void UpdateThoughtsTime()
        {
            if (_currentCommand == BotCommandType.Idle || _isShowingThought)
            {
                _currentThoughtTimer -= Time.deltaTime;

                if (_currentThoughtTimer <= 0)
                {
                    if (_isShowingThought)
                    {
                        HideThought();
                    }
                    else
                    {
                        SetThoughtWhileIdle();
                        ShowThought();
                    }
                }
            }
        }

        /// <summary>
        /// At 55% health the first test fails (below 0.7) and the second passes (at least 0.4), so
        /// a middle-mood thought is shown.
        /// </summary>
        private void SetThoughtWhileIdle()
        {
            if (CurrentHealthPercent >= GOOD_MOOD_HEALTH_PERCENT)
            {
                SetThoughtSprite(BotThoughtsData.CurrentBotThoughtsData.GetRandomGoodMoodThought());
            }
            else if (CurrentHealthPercent >= MIDDLE_MOOD_HEALTH_PERCENT)
            {
                SetThoughtSprite(BotThoughtsData.CurrentBotThoughtsData.GetRandomMiddleMoodThought());
            }
            else
            {
                SetThoughtSprite(BotThoughtsData.CurrentBotThoughtsData.GetRandomBadMoodThought());
            }
        }

        /// <summary>
        /// Restarts the display time, so a new thought replaces the current one with a full 5
        /// seconds.
        /// </summary>
        private void ShowThought()
        {
            _thoughtsCanvas.gameObject.SetActive(true);
            _isShowingThought = true;
            _currentThoughtTimer = THOUGHT_SHOW_TIME;
        }

        private void HideThought() 
        {
            _thoughtsCanvas.gameObject.SetActive(false);
            _isShowingThought = false;
            _currentThoughtTimer = _thoughtTime;
        }

        /// <summary>
        /// Turns the canvas toward the local player on the horizontal plane only, keeping the
        /// bubble upright.
        /// </summary>
        private void UpdateThoughtsPosition()
        {
            if (_isShowingThought)
            {
                _canvasLookAtPosition.Set(_playerTransform.position.x, _thoughtsCanvas.position.y, _playerTransform.position.z);
                _thoughtsCanvas.LookAt(_canvasLookAtPosition);
            }
        }

        /// <summary>
        /// Below 40% health an attack shows a bad-mood thought instead of the battle thought.
        /// </summary>
        private void SetAttackingThought() 
        {
            SetThoughtSprite(CurrentHealthPercent < MIDDLE_MOOD_HEALTH_PERCENT
                ? BotThoughtsData.CurrentBotThoughtsData.GetRandomBadMoodThought()
                : BotThoughtsData.CurrentBotThoughtsData.BattleThought);
            
            ShowThought();
        }

        private void SetFlagThought() 
        {
            SetThoughtSprite(BotThoughtsData.CurrentBotThoughtsData.FlagThought);
            ShowThought();
        }

        private void SetFollowThought() 
        {
            SetThoughtSprite(BotThoughtsData.CurrentBotThoughtsData.FollowThought);
            ShowThought();
        }

        private void SetAfraidThought() 
        {
            SetThoughtSprite(BotThoughtsData.CurrentBotThoughtsData.AfraidThought);
            ShowThought();
        }

        private void SetErrorThought()
        {
            SetThoughtSprite(BotThoughtsData.CurrentBotThoughtsData.ErrorThought);
            ShowThought();
        }
    }
}
