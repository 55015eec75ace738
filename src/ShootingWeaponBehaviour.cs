/*
 * Drives one first-person gun through a table of weapon states built in Awake. Once a state
 * exists, TrySetState switches only when the target state's IsConnectedWith accepts the current
 * one, and it runs the old state's exit callback before the new one's enter callback. Input
 * handlers only request states; animation events decide when a shot or a reload takes effect.
 * ShootStart spends a round, spawns bullets, kicks the view by the spread data and reports the
 * shot to the network, and ShootEnd picks the next state. Aiming swaps crosshairs and tweens the
 * weapon position and both camera fields of view, and after a burst the view eases back by the
 * spread it gathered. Initialize must run before any state callback uses the animator, look or
 * sound references it fills; remote copies fill theirs in OnShootOverNet on their first replayed
 * shot.
 */
using DG.Tweening;
using Knife.Effects;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solrovik
{
    public sealed class ShootingWeaponBehaviour : MonoBehaviour, IInitialize
    {

        /// <summary>
        /// Cartridge spawns one bullet per shot in ShootStart; any other type spawns _bulletAmount
        /// bullets for the same single round.
        /// </summary>
        [SerializeField]
        private ShootingTypes _shootingType;
        /// <summary>
        /// Only Clip refills the magazine when the reload animation ends; other types leave
        /// CurrentAmmunition unchanged there.
        /// </summary>
        [SerializeField]
        private ReloadTypes _reloadType;

        [SerializeField]
        private int _weaponIndex;

        [Header("Spread Settings")]
        [SerializeField]
        private GunTypes _gunType;
        /// <summary>
        /// Optional; when present it drives the per-shot view kick and sets the stabilization time.
        /// </summary>
        [SerializeField]
        private WeaponSpreadData _weaponSpreadData;

        #region Parameters

        [Header("Aiming Settings")]
        [SerializeField]
        private Camera _mainCamera;
        [SerializeField]
        private Camera _weaponCamera;
        [SerializeField]
        private WeaponAimPreset _weaponAimPreset;
        [SerializeField]
        private WeaponBodyPositionData _weaponBodyPositionPreset;
        [SerializeField]
        private CrosshairTypes _crosshairType;
        /// <summary>
        /// Layers the hip-fire ray in CreateBullet can hit; trigger colliders are ignored.
        /// </summary>
        [SerializeField]
        private LayerMask _rayHitLayers;
        /// <summary>
        /// Seconds a full aim-in or aim-out swing takes; the tween velocities divide by it, hence
        /// the lower bound above zero.
        /// </summary>
        [Range(0.01f, 5f)]
        [SerializeField]
        private float _aimingTimer;

        [Header("Ammunition Settings")]
        [Min(0)]
        [SerializeField]
        private int _maxAmmunitionInClip;
        /// <summary>
        /// Rounds left; ShootStart takes one per shot however many bullets it spawns, and
        /// ReloadClip sets it to MaxAmmunitionInClip.
        /// </summary>
        [Min(0)]
        public int CurrentAmmunition;

        [Header("Bullet Settings")]
        [SerializeField]
        private Transform _bulletSpawnPoint;
        /// <summary>
        /// Used instead of _bulletSpawnPoint while IsAiming is true.
        /// </summary>
        [SerializeField]
        private Transform _bulletAimingSpawnPoint;
        [SerializeField]
        private Bullet _bulletPrefab;
        [Min(0)]
        [SerializeField]
        private int _bulletDamage;
        [Min(0)]
        [SerializeField]
        private int _bulletForce;
        /// <summary>
        /// Bullets per shot for any shooting type other than Cartridge.
        /// </summary>
        [Min(0)]
        [SerializeField]
        private int _bulletAmount;
        /// <summary>
        /// Length of the hip-fire ray, and distance of the fallback aim point when the ray hits
        /// nothing.
        /// </summary>
        [Min(0)]
        [SerializeField]
        private int _bulletMaxDistance;

        [Header("Effects")]
        [SerializeField]
        private ParticleGroupEmitter _muzzleFlashEffect;

        [NonSerialized] public bool HasBeenSelected = false;

        #endregion

        public CharacterAnimatorController FullBodyAnimatorController { get; private set; }
        public MouseLook CameraMouseLook { get; private set; }
        public MouseLook PlayerMouseLook { get; private set; }
        public WeaponSoundManager WeaponSoundManager { get; private set; }

        #region Properties

        /// <summary>
        /// Set on each accepted switch; AimingStateStart reads it to tell a return from AimShooting
        /// apart from a fresh aim.
        /// </summary>
        public WeaponStateBehavior PreviousState { get; private set; } = null;
        public WeaponStateBehavior CurrentState { get; private set; } = null;
        /// <summary>
        /// Holds the requested state only during a TrySetState call, so exit callbacks can see
        /// where the weapon is going; it is null outside that call.
        /// </summary>
        public WeaponStateBehavior NextTargetState { get; private set; } = null;

        /// <summary>
        /// Built once in Awake; each entry names its linked states and its enter and exit
        /// callbacks.
        /// </summary>
        private Dictionary<WeaponStates, WeaponStateBehavior> _weaponStates;
        private PlayerController _playerController;
        private PlayerState _playerState;
        private PlayerInfo _playerInfo;
        private GameplayCanvasContext _canvasContext;
        private InputController _input;

        private AnimationEventBehaviour _animatorEvents;
        /// <summary>
        /// The running aim-in or aim-out sequence, killed before a new one starts so that two never
        /// move the weapon at once.
        /// </summary>
        private Sequence _aimingSequence;

        public int WeaponIndex => _weaponIndex;
        /// <summary>
        /// The clip grows by the player's ammo booster percent: 30 rounds with +20 % hold 36.
        /// </summary>
        public int MaxAmmunitionInClip => _maxAmmunitionInClip + _maxAmmunitionInClip * NetPlayerSingleton<PlayerController>.Instance.GetAmmoBuster() / 100;
        /// <summary>
        /// These checks dereference CurrentState, so they are valid only after Awake has entered
        /// None.
        /// </summary>
        public bool IsReloading => CurrentState.StateName == WeaponStates.Reloading;
        public bool IsAiming => CurrentState.StateName == WeaponStates.Aiming || CurrentState.StateName == WeaponStates.AimShooting;
        /// <summary>
        /// Compares against the boosted capacity, so a larger booster makes a full clip need
        /// reloading again.
        /// </summary>
        public bool NeedsReload => CurrentAmmunition < MaxAmmunitionInClip;
        public bool MustReload => CurrentAmmunition <= 0;
        /// <summary>
        /// Always true, so ReloadingStateStart never falls back to Idle for lack of ammo.
        /// </summary>
        public bool HasAmmoToReload => true;
        public bool IsHidden => CurrentState.StateName == WeaponStates.Hidden;

        #endregion

        /// <summary>
        /// Reused output of the hip-fire raycast.
        /// </summary>
        private RaycastHit _bulletRayHit;

        #region Stabilization Fields

        /// <summary>
        /// Target view angles that the post-burst return eases toward.
        /// </summary>
        private Vector3 _stabilizationPosition;
        /// <summary>
        /// Angles reached by the previous stabilization step; Stabilize applies only the difference
        /// from it.
        /// </summary>
        private Vector3 _stabilisationTick;

        /// <summary>
        /// Sum of the view kicks ShiftBySpread adds during a burst; StartStabilization turns it
        /// into the return target and then zeroes it.
        /// </summary>
        private Vector3 _spreading = new Vector3();
        /// <summary>
        /// Return duration in seconds, taken from the spread data in Initialize.
        /// </summary>
        private float _deltaStabilization;
        /// <summary>
        /// Explosion damage read from the bullet prefab's ExplodingShell and written onto each
        /// spawned shell.
        /// </summary>
        private int _customExplosionDamage;
        /// <summary>
        /// Index passed to ShiftBySpread; it grows with each shot and is reset to 1 when a burst
        /// ends.
        /// </summary>
        private int _spreadCount;
        /// <summary>
        /// Limits PrepareOverNet to the first replayed shot.
        /// </summary>
        private bool _isPreparedOverNet;
        #endregion

        /// <summary>
        /// The running return tween; it is killed when a new burst starts or a new return begins.
        /// </summary>
        private Tween _stabilazeTween;

        /// <summary>
        /// Builds the state table and enters None without a link check, because CurrentState is
        /// still null; None has no callbacks, so nothing else runs yet.
        /// </summary>
        private void Awake()
        {
            _input = FindObjectOfType<InputController>();
            AnimationEventBehaviour[] animators = transform.root.GetComponentsInChildren<AnimationEventBehaviour>();
            _spreading = new Vector3();
            // The first AnimationEventBehaviour under the root is used if it calls events;
            // otherwise the second is taken without a check.
            _animatorEvents = animators[0].IsCallingEvents ? animators[0] : animators[1];
            _playerController = transform.root.GetComponent<PlayerController>();
            _weaponStates = new Dictionary<WeaponStates, WeaponStateBehavior>()
            {
                {
                    WeaponStates.None,
                    new WeaponStateBehavior(WeaponStates.None, new WeaponStates[]
                        {
                            WeaponStates.Idle
                        })
                },
                {
                    WeaponStates.Idle,
                    new WeaponStateBehavior(WeaponStates.Idle, new WeaponStates[]
                        {
                            WeaponStates.None,
                            WeaponStates.Aiming,
                            WeaponStates.Reloading,
                            WeaponStates.Shooting,
                            WeaponStates.AimShooting,
                            WeaponStates.Hidden
                        },
                        onEnter: () => IdleStateStart())
                },
                {
                    WeaponStates.Hidden,
                    new WeaponStateBehavior(WeaponStates.Hidden, new[]
                    {
                        WeaponStates.Idle
                    },
                    onEnter: () => HiddenStateStart(),
                    onExit: () => HiddenStateEnd())
                },
                {
                    WeaponStates.Aiming,
                    new WeaponStateBehavior(WeaponStates.Aiming, new WeaponStates[]
                        {
                            WeaponStates.Idle,
                            WeaponStates.AimShooting
                        },
                        onEnter: () => AimingStateStart(),
                        onExit: () => AimingStateEnd())
                },
                {
                    WeaponStates.AimShooting,
                    new WeaponStateBehavior(WeaponStates.AimShooting, new WeaponStates[]
                        {
                            WeaponStates.Aiming,
                            WeaponStates.Reloading
                        },
                        onEnter: () => ShootingStateStart(),
                        onExit: () => AimShootingStateEnd())
                },
                {
                    WeaponStates.Reloading,
                    new WeaponStateBehavior(WeaponStates.Reloading, new WeaponStates[]
                        {
                            WeaponStates.Idle,
                            WeaponStates.Shooting,
                            WeaponStates.AimShooting
                        },
                        onEnter: () => ReloadingStateStart())
                },
                {
                    WeaponStates.Shooting,
                    new WeaponStateBehavior(WeaponStates.Shooting, new WeaponStates[]
                        {
                            WeaponStates.Idle,
                            WeaponStates.Reloading
                        },
                        onEnter: () => ShootingStateStart(),
                        onExit: () => ShootingStateEnd())
                }
            };

            TrySetState(WeaponStates.None);
        }

        /// <summary>
        /// Subscriptions come before the move to Idle. Entering Idle can go straight on to
        /// Reloading when the clip is empty, and that path uses the animator and sound manager that
        /// Initialize sets.
        /// </summary>
        private void OnEnable()
        {
            SubscribeEvents();
            TrySetState(WeaponStates.Idle);
            // Костыль для редактирования позиции оружия в игре
            _animatorEvents.transform.localPosition = _weaponBodyPositionPreset.BodyPosition;
            _animatorEvents.transform.localEulerAngles = _weaponBodyPositionPreset.BodyEulers;
        }

        private void Start()
        {
            // These lookups include inactive objects; PrepareOverNet calls Start again for remote
            // copies.
            _playerState = transform.root.GetComponentInChildren<PlayerState>(true);
            _playerInfo = transform.root.GetComponentInChildren<PlayerInfo>(true);
            _canvasContext = FindObjectOfType<GameplayCanvasContext>(true);
        }

        private void OnDisable()
        {
            UnsubscribeEvents();
        }

        /// <summary>
        /// Animation events decide when a shot or reload takes effect, WeaponChanged hides this
        /// weapon, and the end of the hide animation returns it to Idle.
        /// </summary>
        private void SubscribeEvents()
        {
            // A remote player's copy shoots only through OnShootOverNet.
            if (_playerController.PhotonView.IsMine)
            {
                _input.LeftMousePressed += OnShootingPressed;
                _input.RightMousePressed += OnAimingPressed;
                _input.ReloadPressed += OnReloadPressed;
                _input.RemoveWeaponPressed += OnRemovePressed;
            }
            _animatorEvents.OnShootStart += ShootStart;
            _animatorEvents.OnShootEnd += ShootEnd;
            _animatorEvents.OnReloadStart += ReloadStart;
            _animatorEvents.OnReloadEnd += ReloadEnd;
            _animatorEvents.OnWeaponHidden += TrySetIdleState;
            _playerController.WeaponChanged += TrySetHiddenState;
        }

        /// <summary>
        /// A weapon disabled mid-reload finishes the reload first, so the clip is filled and the
        /// reload animator flags are cleared before the handlers are removed.
        /// </summary>
        private void UnsubscribeEvents()
        { 
            if (IsReloading)
            { 
                ReloadEnd();
            }

            // Input handlers are removed even on remote copies that never added them; removing a
            // delegate that is not subscribed leaves the event unchanged.
            _input.LeftMousePressed -= OnShootingPressed;
            _input.RightMousePressed -= OnAimingPressed;
            _input.ReloadPressed -= OnReloadPressed;
            _input.RemoveWeaponPressed -= OnRemovePressed;
            _animatorEvents.OnShootStart -= ShootStart;
            _animatorEvents.OnShootEnd -= ShootEnd;
            _animatorEvents.OnReloadStart -= ReloadStart;
            _animatorEvents.OnReloadEnd -= ReloadEnd;
            _animatorEvents.OnWeaponHidden -= TrySetIdleState;
            _playerController.WeaponChanged -= TrySetHiddenState;
        }

        #region State Changes

        /// <summary>
        /// Pressing fires from the aimed or the hip state, whichever is linked from the current
        /// state; releasing goes back to Aiming or Idle. Nothing happens while control is locked,
        /// while reloading or while hidden.
        /// </summary>
        private void OnShootingPressed(bool isPressed)
        {
            if (NetPlayerSingleton<PlayerController>.Instance.IsControlLocked || CurrentState.StateName == WeaponStates.Reloading || IsHidden)
            {
                return;
            }

            if (isPressed)
            {
                if (IsAiming && _weaponStates[WeaponStates.AimShooting].IsConnectedWith(CurrentState.StateName))
                {
                    TrySetState(WeaponStates.AimShooting);
                }
                else if (_weaponStates[WeaponStates.Shooting].IsConnectedWith(CurrentState.StateName))
                {
                    TrySetState(WeaponStates.Shooting);
                }
            }
            else
            {
                if (IsAiming)
                {
                    TrySetState(WeaponStates.Aiming);
                }
                else
                {
                    TrySetState(WeaponStates.Idle);
                }
            }
        }

        /// <summary>
        /// Press asks for Aiming and release asks for Idle, each only when the target state accepts
        /// the current one.
        /// </summary>
        private void OnAimingPressed(bool isPressed)
        {
            if (NetPlayerSingleton<PlayerController>.Instance.IsControlLocked
                || CurrentState.StateName == WeaponStates.Reloading || IsHidden)
            {
                return;
            }

            if (isPressed)
            {
                TrySetAiming();
            }
            else
            {
                TrySetIdle();
            }
        }

        private void TrySetAiming()
        {
            if (_weaponStates[WeaponStates.Aiming].IsConnectedWith(CurrentState.StateName))
            {
                TrySetState(WeaponStates.Aiming);
            }
        }

        private void TrySetIdle()
        {
            if (_weaponStates[WeaponStates.Idle].IsConnectedWith(CurrentState.StateName))
            {
                TrySetIdleState();
            }
        }

        /// <summary>
        /// A reload starts only for a visible weapon whose clip is below capacity and that is not
        /// in a shooting state; a full clip does nothing.
        /// </summary>
        private void OnReloadPressed()
        {
            if (NetPlayerSingleton<PlayerController>.Instance.IsControlLocked)
            {
                return;
            }

            if (!IsHidden && NeedsReload 
                && CurrentState.StateName != WeaponStates.Shooting 
                && CurrentState.StateName != WeaponStates.AimShooting 
                && NeedsReload)
            {
                TrySetState(WeaponStates.Reloading);
            }
        }

        private void OnRemovePressed()
        {
        }

        #endregion

        #region Common State Changer

        /// <summary>
        /// A refused switch runs no callbacks and keeps the state. Callbacks may call TrySetState
        /// themselves, as IdleStateStart does when it moves on to Reloading; the nested switch
        /// finishes before the outer call clears NextTargetState.
        /// </summary>
        private void TrySetState(WeaponStates newStateName)
        {
            if (CurrentState == null)
            {
                CurrentState = _weaponStates[newStateName];
                CurrentState.OnEnterState?.Invoke();
                return;
            }

            // Set before the exit callback so that AimingStateEnd and AimShootingStateEnd can read
            // the destination.
            NextTargetState = _weaponStates[newStateName];

            if (NextTargetState.IsConnectedWith(CurrentState.StateName))
            {
                CurrentState.OnExitState?.Invoke();
                PreviousState = CurrentState;
                CurrentState = NextTargetState;
                CurrentState.OnEnterState?.Invoke();
            }

            NextTargetState = null;
        }

        #endregion

        #region Hidden State And Events

        private void TrySetHiddenState()
        {
            TrySetState(WeaponStates.Hidden);
        }

        /// <summary>
        /// Restores the three animator flags that HiddenStateStart changed.
        /// </summary>
        private void HiddenStateEnd()
        {
            Debug.Log("Hidden state end");

            FullBodyAnimatorController.SetBool(CharacterAnimatorController.WEAPON_HIDE, false);
            FullBodyAnimatorController.SetBool(CharacterAnimatorController.WEAPON_CAN_SHOOT, true);
            FullBodyAnimatorController.SetBool(CharacterAnimatorController.WEAPON_CAN_RELOAD, true);
        }

        private void HiddenStateStart()
        {
            Debug.Log("Hidden state start");

            FullBodyAnimatorController.SetBool(CharacterAnimatorController.WEAPON_HIDE, true);
            FullBodyAnimatorController.SetBool(CharacterAnimatorController.WEAPON_CAN_SHOOT, false);
            FullBodyAnimatorController.SetBool(CharacterAnimatorController.WEAPON_CAN_RELOAD, false);
        }

        #endregion

        #region IdleState

        private void TrySetIdleState()
        {
            TrySetState(WeaponStates.Idle);
        }

        /// <summary>
        /// An empty clip on entering Idle starts a reload at once, for example when the weapon
        /// comes back from Hidden or is enabled with no rounds.
        /// </summary>
        private void IdleStateStart()
        {
            if (MustReload)
            {
                TrySetState(WeaponStates.Reloading);
            }
        }
        #endregion

        #region Shooting State And Events

        /// <summary>
        /// Shared by Shooting and AimShooting. With no rounds it leaves the shooting state at once,
        /// so the shooting flag is never raised.
        /// </summary>
        private void ShootingStateStart()
        {
            EndStabilization();

            if (CurrentAmmunition == 0)
            {
                if (CurrentState.StateName == WeaponStates.Aiming)
                {
                    TrySetState(WeaponStates.Aiming);
                }
                else
                {
                    TrySetState(WeaponStates.Idle);
                }
                return;
            }

            FullBodyAnimatorController.SetBool(CharacterAnimatorController.WEAPON_SHOOTING, true);
        }

        /// <summary>
        /// Resets the spread index and starts easing the view back from the current body and camera
        /// angles.
        /// </summary>
        private void ShootingStateEnd()
        {
            _spreadCount = 1;
            StartStabilization(new Vector3(PlayerMouseLook.RotationX, CameraMouseLook.RotationY, 0f));
            FullBodyAnimatorController.SetBool(CharacterAnimatorController.WEAPON_SHOOTING, false);
            FullBodyAnimatorController.SetBool(CharacterAnimatorController.WEAPON_SHOT, false);
        }

        /// <summary>
        /// Aim is dropped only when leaving for Reloading or Idle; going back to Aiming keeps the
        /// aim view, and AimingStateStart also leaves it untouched in that case.
        /// </summary>
        private void AimShootingStateEnd()
        {
            ShootingStateEnd();
            if (NextTargetState.StateName == WeaponStates.Reloading || NextTargetState.StateName == WeaponStates.Idle)
            {
                AimingStateEnd();
            }
        }

        /// <summary>
        /// Runs on the animation's shot event, so each animation cycle spends one round whatever
        /// the bullet count: a Fraction gun with _bulletAmount 8 spends one round and spawns 8
        /// bullets.
        /// </summary>
        private void ShootStart()
        {
            WeaponSoundManager.PlayShotClip();
            FullBodyAnimatorController.SetBool(CharacterAnimatorController.WEAPON_SHOT, true);
            CurrentAmmunition--;

            if (_shootingType == ShootingTypes.Cartridge)
            {
                CreateBullet();
            }
            else
            {
                for (int i = 0; i < _bulletAmount; ++i)
                {
                    CreateBullet();
                }
            }

            if ((_weaponSpreadData != null))
            {
                _stabilizationPosition = new Vector3(PlayerMouseLook.RotationX, CameraMouseLook.RotationY, 0f);

                // Sprint speed takes precedence over aiming when the spread type is chosen.
                WeaponSpreadData.SpreadTypes spreadType = WeaponSpreadData.SpreadTypes.Default;

                if (NetPlayerSingleton<PlayerMovement>.Instance.currentMoveSpeed == NetPlayerSingleton<PlayerMovement>.Instance.sprintSpeed)
                {
                    spreadType = WeaponSpreadData.SpreadTypes.FromSprint;
                }
                else
                   if (IsAiming)
                {
                    spreadType = WeaponSpreadData.SpreadTypes.FromAim;
                }
                _weaponSpreadData.spreadData.ShiftBySpread(spreadType, _spreadCount, CameraMouseLook, PlayerMouseLook, ref _spreading);



                // With a four-entry deltaSpread, a burst that starts after the reset to 1 passes
                // 1, 2, 3, 3 and so on, so the index stays inside the array.
                _spreadCount++;
                _spreadCount = Mathf.Clamp(_spreadCount, 0, _weaponSpreadData.spreadData.deltaSpread.Length - 1);
            }

            // Each crosshair part is nudged once per shot.
            if (Crosshair.Instance != null)
            {
                foreach (var i in Crosshair.Instance.crosshairParts)
                {
                    i.GetComponent<CrosshairPart>().Move();
                }
            }

            if (_muzzleFlashEffect != null)
            {
                _muzzleFlashEffect.PlayAll();
            }

            // Other clients are told of the shot by the local player's view id.
            if (NetworkMainController.IsConnectedToRoom)
            {
                NetDebug.Log($"Calling player shoot event with id {NetworkGameController.LocalPlayerPhotonViewID}");
                NetworkMainController.CallSimplePhotonEvent(NetworkMainController.PLAYER_SHOOT_EVENT_CODE, NetworkGameController.LocalPlayerPhotonViewID);
            }
        }

        /// <summary>
        /// Runs on the animation's shot-end event and picks what follows the shot: an empty clip
        /// goes to Reloading first; otherwise the shooting flag stays up only while the left button
        /// is held.
        /// </summary>
        private void ShootEnd()
        {
            FullBodyAnimatorController.SetBool(CharacterAnimatorController.WEAPON_SHOT, false);

            if (MustReload)
            {
                TrySetState(WeaponStates.Reloading);
                return;
            }

            if (!_input.IsLeftMousePressed)
            {
                FullBodyAnimatorController.SetBool(CharacterAnimatorController.WEAPON_SHOOTING, false);
            }

            // Guns that are not Auto leave the shooting state after every shot.
            if (_gunType != GunTypes.Auto)
            {
                switch (CurrentState.StateName)
                {
                    case WeaponStates.Shooting:
                        TrySetState(WeaponStates.Idle);
                        break;
                    case WeaponStates.AimShooting:
                        TrySetState(WeaponStates.Aiming);
                        break;
                }
            }
            else
            {
                // Auto guns stay in Shooting while the left button is held. From AimShooting,
                // releasing both buttons asks for Idle, releasing only the right asks for
                // Shooting, releasing only the left asks for Aiming, and holding both keeps firing
                // aimed.
                switch (CurrentState.StateName)
                {
                    case WeaponStates.Shooting:
                        if (!_input.IsLeftMousePressed)
                        {
                            TrySetState(WeaponStates.Idle);
                        }

                        break;
                    case WeaponStates.AimShooting:
                        if (!_input.IsLeftMousePressed && !_input.IsRightMousePressed)
                        {
                            TrySetState(WeaponStates.Idle);
                        }
                        else 
                        {
                            if (!_input.IsRightMousePressed)
                            {
                                TrySetState(WeaponStates.Shooting);
                            }
                            else if (!_input.IsLeftMousePressed)
                            {
                                TrySetState(WeaponStates.Aiming);
                            }
                        }

                        break;
                }

            }
        }

        #endregion

        #region Reloading State And Events

        /// <summary>
        /// Plays the reload sound and raises the reload flag; the clip itself is filled later, in
        /// ReloadEnd.
        /// </summary>
        private void ReloadingStateStart()
        {
            if (!HasAmmoToReload)
            {
                TrySetState(WeaponStates.Idle);
                return;
            }
            WeaponSoundManager.PlayReloadClip();
            FullBodyAnimatorController.SetBool(CharacterAnimatorController.WEAPON_RELOAD, true);
        }

        /// <summary>
        /// Blocks another reload while the animation runs; ReloadEnd lifts the block.
        /// </summary>
        private void ReloadStart()
        {
            FullBodyAnimatorController.SetBool(CharacterAnimatorController.WEAPON_CAN_RELOAD, false);
        }

        /// <summary>
        /// Reached from the animation event, or early from UnsubscribeEvents when the weapon is
        /// disabled mid-reload. A held left button goes straight to Shooting.
        /// </summary>
        private void ReloadEnd()
        {
            if (_reloadType == ReloadTypes.Clip)
            {
                ReloadClip();
            }

            FullBodyAnimatorController.SetBool(CharacterAnimatorController.WEAPON_RELOAD, false);
            FullBodyAnimatorController.SetBool(CharacterAnimatorController.WEAPON_CAN_RELOAD, true);

            if (_input.IsLeftMousePressed)
            {
                TrySetState(WeaponStates.Shooting);
                return;
            }

            TrySetState(WeaponStates.Idle);
        }

        /// <summary>
        /// Sets the clip to the current capacity: with capacity 36 and 10 rounds left, the fill is
        /// 26; a count above capacity gives a negative fill and is cut back to 36.
        /// </summary>
        public void ReloadClip()
        {
            int fillNumber = MaxAmmunitionInClip - CurrentAmmunition;
            CurrentAmmunition += fillNumber;
        }

        #endregion

        #region Aiming State

        /// <summary>
        /// If the right button has already been released, Aiming hands straight on to Idle.
        /// </summary>
        private void AimingStateStart()
        {
            if (PreviousState.StateName == WeaponStates.AimShooting)
            {
                return;
            }

            if (!_input.IsRightMousePressed)
            {
                TrySetState(WeaponStates.Idle);
                return;
            }

            FullBodyAnimatorController.SetBool(CharacterAnimatorController.WEAPON_AIM, true);
            OnStartAiming();
        }

        /// <summary>
        /// Kept when going on to AimShooting, so firing aimed keeps the aim view.
        /// </summary>
        private void AimingStateEnd()
        {
            if (NextTargetState.StateName == WeaponStates.AimShooting)
            {
                return;
            }

            FullBodyAnimatorController.SetBool(CharacterAnimatorController.WEAPON_AIM, false);
            OnEndAiming();
        }

        /// <summary>
        /// Scoped crosshair types turn off the weapon camera and show their overlay. The FOV move
        /// is skipped when the weapon camera is already at or below the aim FOV.
        /// </summary>
        private void OnStartAiming()
        {
            _canvasContext.CrosshairParts.SetActive(false);
            if (_crosshairType != CrosshairTypes.None)
            {
                _weaponCamera.enabled = false;
                switch (_crosshairType)
                {
                    case CrosshairTypes.AutomaticRifle:
                        _canvasContext.AutomatocRifleCrosshair.SetActive(true);
                        break;
                    case CrosshairTypes.Sniper:
                        _canvasContext.SniperCrosshair.SetActive(true);
                        break;
                }
            }
            
            if (_weaponCamera.fieldOfView <= _weaponAimPreset.aimPreset.weaponAimFov)
            {
                return;
            }

            MakeAimingMove(true);
        }

        /// <summary>
        /// Undoes OnStartAiming; the move back is skipped when the weapon camera is already at or
        /// above the default FOV.
        /// </summary>
        private void OnEndAiming()
        {
            _canvasContext.CrosshairParts.SetActive(true);
            if (_crosshairType != CrosshairTypes.None)
            {
                _weaponCamera.enabled = true;
                switch (_crosshairType)
                {
                    case CrosshairTypes.AutomaticRifle:
                        _canvasContext.AutomatocRifleCrosshair.SetActive(false);
                        break;
                    case CrosshairTypes.Sniper:
                        _canvasContext.SniperCrosshair.SetActive(false);
                        break;
                }
            }

            if (_weaponCamera.fieldOfView >= _weaponAimPreset.aimPreset.weaponDefaultFov)
            {
                return;
            }

            MakeAimingMove(false);
        }

        /// <summary>
        /// Kill(false) stops the old sequence where it is, so the new move starts from the current
        /// position and FOV.
        /// </summary>
        private void MakeAimingMove(bool doAim)
        {
            if (_aimingSequence != null)
            {
                _aimingSequence.Kill(false);
            }

            if (doAim)
            {
                _aimingSequence = DOTween.Sequence();

                // The empty interval only keeps the sequence alive for _aimingTimer seconds; the
                // movement happens in the per-frame OnUpdate.
                _aimingSequence
                    .AppendInterval(_aimingTimer)
                    .OnUpdate(MoveAimCloser);
            }
            else
            {
                _aimingSequence = DOTween.Sequence();

                _aimingSequence
                    .AppendInterval(_aimingTimer)
                    .OnUpdate(MoveAimFar);
            }
        }

        /// <summary>
        /// Each velocity is the full swing divided by _aimingTimer, so a complete move takes that
        /// long and an interrupted one continues at the same speed. With a weapon FOV going from 60
        /// to 40 and a timer of 0.25 s, the camera closes 80 degrees per second, about 1.33 per
        /// frame at 60 fps, and the clamp stops it at 40.
        /// </summary>
        private void MoveAimCloser()
        {
            float transitionVelocity = Vector3.Distance(_weaponAimPreset.aimPreset.defaultPosition, _weaponAimPreset.aimPreset.aimPosition) / _aimingTimer;

            float weaponFovTransitionVelocity =
                (_weaponAimPreset.aimPreset.weaponDefaultFov - _weaponAimPreset.aimPreset.weaponAimFov)
                / _aimingTimer;

            float mainCameraFovTransitionVelocity =
                (_weaponAimPreset.aimPreset.mainCameraDefaultFov - _weaponAimPreset.aimPreset.mainCameraAimFov)
                / _aimingTimer;

            // Change weapon position
            transform.localPosition = Vector3.MoveTowards(transform.localPosition,
                _weaponAimPreset.aimPreset.aimPosition,
                transitionVelocity * Time.deltaTime);

            // Change weapon camera interim
            _weaponCamera.fieldOfView -= weaponFovTransitionVelocity * Time.deltaTime;
            _weaponCamera.fieldOfView = Mathf.Clamp(_weaponCamera.fieldOfView,
                _weaponAimPreset.aimPreset.weaponAimFov,
                _weaponAimPreset.aimPreset.weaponDefaultFov);

            // Change main camera interim
            _mainCamera.fieldOfView -= mainCameraFovTransitionVelocity * Time.deltaTime;
            _mainCamera.fieldOfView = Mathf.Clamp(_mainCamera.fieldOfView,
                _weaponAimPreset.aimPreset.mainCameraAimFov,
                _weaponAimPreset.aimPreset.mainCameraDefaultFov);
        }

        /// <summary>
        /// Mirror of MoveAimCloser toward the default position and FOVs, clamped at the defaults.
        /// </summary>
        private void MoveAimFar()
        {
            float transitionVelocity = Vector3.Distance(_weaponAimPreset.aimPreset.defaultPosition, _weaponAimPreset.aimPreset.aimPosition) / _aimingTimer;

            float weaponFovTransitionVelocity =
                (_weaponAimPreset.aimPreset.weaponDefaultFov - _weaponAimPreset.aimPreset.weaponAimFov)
                / _aimingTimer;

            float mainCameraFovTransitionVelocity =
                (_weaponAimPreset.aimPreset.mainCameraDefaultFov - _weaponAimPreset.aimPreset.mainCameraAimFov)
                / _aimingTimer;

            // Change weapon position
            transform.localPosition = Vector3.MoveTowards(transform.localPosition,
                _weaponAimPreset.aimPreset.defaultPosition,
                transitionVelocity * Time.deltaTime);

            // Change weapon camera interim
            _weaponCamera.fieldOfView += weaponFovTransitionVelocity * Time.deltaTime;
            _weaponCamera.fieldOfView = Mathf.Clamp(_weaponCamera.fieldOfView,
                _weaponAimPreset.aimPreset.weaponAimFov,
                _weaponAimPreset.aimPreset.weaponDefaultFov);

            // Change main camera interim
            _mainCamera.fieldOfView += mainCameraFovTransitionVelocity * Time.deltaTime;
            _mainCamera.fieldOfView = Mathf.Clamp(_mainCamera.fieldOfView,
                _weaponAimPreset.aimPreset.mainCameraAimFov,
                _weaponAimPreset.aimPreset.mainCameraDefaultFov);
        }

        #endregion

        #region Bullet Place

        /// <summary>
        /// Aimed shots leave the aiming spawn point and are pushed along it. Hip shots are pushed
        /// toward what the weapon camera's ray hits, or toward a point _bulletMaxDistance along the
        /// main camera's view when the ray hits nothing, and the muzzle flash is turned toward the
        /// same point.
        /// </summary>
        private void CreateBullet()
        {
            Bullet bullet = IsAiming
                ? Instantiate(_bulletPrefab, _bulletAimingSpawnPoint.position, _bulletAimingSpawnPoint.rotation)
                : Instantiate(_bulletPrefab, _bulletSpawnPoint.position, _bulletSpawnPoint.rotation);

            // Grenade and crossbow shells carry the explosion damage read from the prefab.
            if (_gunType == GunTypes.Grenadegun || _gunType == GunTypes.Crossbow)
            {
                if (bullet.TryGetComponent(out ExplodingShell explodingShell))
                {
                    explodingShell.explosionDamage = _customExplosionDamage;
                }
            }

            bullet.Owner = _playerState;
            bullet.IsPlayers = true;
            bullet.bulletDamage = _bulletDamage;

            // A shot replayed from the network through OnShootOverNet comes from a remote copy.
            bool bulletIsRemote = !_playerController.PhotonView.IsMine;
            if (IsAiming)
            {
                bullet.PushBullet(_bulletForce, bulletIsRemote);
            }
            else
            {
                if (Physics.Raycast(_weaponCamera.transform.position, _weaponCamera.transform.forward,
                   out _bulletRayHit, _bulletMaxDistance, _rayHitLayers, QueryTriggerInteraction.Ignore))
                {
                    bullet.PushBulletDirectly(_bulletForce, _bulletRayHit.point, bulletIsRemote);
                    if (_muzzleFlashEffect != null)
                    {
                        _muzzleFlashEffect.transform.LookAt(_bulletRayHit.point);
                    }
                }
                else
                {
                    bullet.PushBulletDirectly(_bulletForce, _mainCamera.transform.position + _mainCamera.transform.forward * _bulletMaxDistance, bulletIsRemote);
                    if (_muzzleFlashEffect != null)
                    {
                        _muzzleFlashEffect.transform.LookAt(_mainCamera.transform.position + _mainCamera.transform.forward * _bulletMaxDistance);
                    }
                }
            }
        }

        #endregion

        #region Stabilization

        /// <summary>
        /// Over the stabilization timer the view goes back by the kick that the burst added: the
        /// body turns back and the camera comes down. A new burst stops the return.
        /// </summary>
        private void StartStabilization(Vector3 currentPosition)
        {
            EndStabilization();
            // The target is the angles at the end of the burst plus the summed kick, with x
            // reversed and y kept: angles (10, 5) with spreading (2, -3) give (8, 2).
            _stabilizationPosition = currentPosition + new Vector3(-_spreading.x, _spreading.y, 0f);
            _stabilisationTick = currentPosition;
            _spreading = new Vector3();
            _stabilazeTween = DOVirtual.Float(0f, 1f, _deltaStabilization, part => Stabilize(Vector3.Lerp(currentPosition, _stabilizationPosition, part)));
        }

        /// <summary>
        /// Moves the view by the return's step since the last one, so the player's own look
        /// meanwhile stays.
        /// </summary>
        private void Stabilize(Vector3 currentPositionMove)
        {
            // If the first update of that example lands halfway, Lerp gives (9, 3.5), so the step
            // is (-1, -1.5), and later steps add only what is left.
            var step = currentPositionMove - _stabilisationTick;
            _stabilisationTick = currentPositionMove;
            PlayerMouseLook.RotationX += step.x;
            CameraMouseLook.RotationY += step.y;
        }

        private void EndStabilization()
        {
            _stabilazeTween?.Kill();
        }

        #endregion

        #region Reset Weapon

        /// <summary>
        /// Fills, for a remote copy, what Start and Initialize fill locally: the player and canvas
        /// references, the sound manager and the shell explosion damage.
        /// </summary>
        private void PrepareOverNet()
        {
            Start();
            WeaponSoundManager = GetComponent<WeaponSoundManager>();

            if (_gunType == GunTypes.Grenadegun || _gunType == GunTypes.Crossbow)
            {
                if (_bulletPrefab.TryGetComponent<ExplodingShell>(out ExplodingShell explodingShell))
                {
                    _customExplosionDamage = explodingShell.explosionDamage;
                }
                else
                {
                    Debug.LogWarning("No found component ExplodingShell in  bulletPrefab");
                }
            }

            _isPreparedOverNet = true;
        }

        /// <summary>
        /// Drops aim only from plain Aiming; other states are left as they are.
        /// </summary>
        private void OnDead()
        {
            if (CurrentState.StateName == WeaponStates.Aiming)
            {
                TrySetIdle();
            }
        }

        #endregion

        /// <summary>
        /// Reads the animator and look components from the network's local player, not from this
        /// weapon's own root.
        /// </summary>
        public void Initialize()
        {
            FullBodyAnimatorController = NetworkGameController.LocalPlayer.GetComponent<PlayerInfo>().CharacterAnimatorController;
            // Hierarchy order decides the roles: the first MouseLook found is used as the body
            // look and the second as the camera look.
            MouseLook[] mouseLooks = NetworkGameController.LocalPlayer.GetComponentsInChildren<MouseLook>();
            PlayerMouseLook = mouseLooks[0];
            CameraMouseLook = mouseLooks[1];
            WeaponSoundManager = GetComponent<WeaponSoundManager>();

            if (_weaponSpreadData == null)
            {
                Debug.LogError("Файл разброса не найден! (Create -> Create Weapon Spread Data)");
                // Without spread data the weapon still works, but the stabilization timer is
                // never set.
            }
            else
            {
                _deltaStabilization = _weaponSpreadData.spreadData.weaponStabilizationTimer;
            }

            if (_gunType != GunTypes.none)
            {
                if (_gunType == GunTypes.Grenadegun || _gunType == GunTypes.Crossbow)
                {
                    if (_bulletPrefab.TryGetComponent<ExplodingShell>(out ExplodingShell explodingShell))
                    {
                        _customExplosionDamage = explodingShell.explosionDamage;
                    }
                    else
                    {
                        Debug.LogWarning("No found component ExplodingShell in  bulletPrefab");
                    }
                }
            }
        }

        /// <summary>
        /// Replays a shot without touching ammo, spread or state: one bullet, the shot clip on the
        /// player's audio source, and the weapon's shooting particles if they exist.
        /// </summary>
        public void OnShootOverNet()
        {
            if (!_isPreparedOverNet)
            {
                PrepareOverNet();
            }

            CreateBullet();
            _playerState.audioSource.PlayOneShot(WeaponSoundManager.shotClip);
            _playerInfo.CurrentWeaponParticles?.ShootingParticles?.Play();
        }

        /// <summary>
        /// Leaves every other state, including AimShooting, unchanged.
        /// </summary>
        public void RemoveAiming()
        {
            if (CurrentState.StateName == WeaponStates.Aiming)
            {
                TrySetIdle();
            }
        }

        /// <summary>
        /// Auto selects the hold-to-fire branch of ShootEnd, Grenadegun and Crossbow get the
        /// explosion damage setup, and none skips Initialize's gun setup.
        /// </summary>
        public enum GunTypes
        {
            none,
            Pistol,
            Shotgun,
            SMG,
            Auto,
            Sniper,
            Crossbow,
            Grenadegun
        }

        public enum ReloadTypes
        {
            Clip,
            Cartridge
        }

        public enum ShootingTypes
        {
            Cartridge,
            Fraction
        }
    }
}
