/*
 * Runs a turret as a three-state machine, updated each frame while the building works. Patrolling
 * sweeps the gun to random local rotations. Attacking turns toward the attack zone's target and
 * fires once aimed within MIN_ANGLE_DELTA. Reloading keeps tracking until the gun's reload time
 * runs out. The team comes from the flag of the parent BuildingPlace; a new owner is passed to the
 * attack zone through OwnerChanged, and team 0 makes the turret apply 1000000 damage to itself.
 * TurretGun holds the gun's serialized settings and bonus damage.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Solrovik
{
    public sealed class TurretController : SwitchableBuilding, ITargetable
    {
        public event Action OwnerChanged;

        /// <summary>
        /// Measured in degrees, this limit decides both when a shot fires and when patrolling picks
        /// its next random rotation.
        /// </summary>
        private const float MIN_ANGLE_DELTA = 1.0f;
        private const float LIGHT_EFFECT_TIME = 0.1f;

        public UnityEvent OnShotEvent;

        [SerializeField] private TurretGun _gun;
        [SerializeField] private Light _shotLight;
        [SerializeField] private Eye _eye;
        [SerializeField] private AttackZoneController _attackZone;

        [SerializeField] private float _lightLifetime;
        [SerializeField] private float _targetFollowSpeed;
        [SerializeField] private float _bulletFlyForce;

        [Space(10)]
        [SerializeField, Range(0, 180)] private float horizontalDeltaAngle;
        [SerializeField, Range(0, 180)] private float verticalDeltaAngle;

        private BuildingState _buildingState;

        private BuildingPlace _buildingPlace;

        /// <summary>
        /// UpdateLogic holds the update method of the current state. Only ChangeState assigns it.
        /// </summary>
        private delegate void State();
        private State UpdateLogic;
        private enum States { Patrolling, Attacking, Reloading }

        private Quaternion _randomLookRotation;
        private Vector3 _lookAtTargetVector;

        private Tween _lightTween;

        private float _timer;

        private int _teamId;

        public ITakeDamage Damagable => _buildingState;
        public TargetType TargetType => TargetType.Turret;

        public Transform Transform => transform;
        public Eye Eye => _eye;
        public int TeamId => _teamId;

        private void Awake()
        {
            Initialize();
        }

        private void Update()
        {
            if (IsWorking)
            {
                UpdateLogic();
            }
        }

        private void OnDestroy()
        {
            Dispose();
        }
        /// <summary>
        /// Any set of IsWorking, on or off, returns the turret to Patrolling with a fresh random
        /// rotation.
        /// </summary>
        protected override void SwitchObject(bool active)
        {
            ChangeState(States.Patrolling);
        }


        private void Initialize()
        {
            _buildingState = GetComponent<BuildingState>();

            _shotLight.enabled = false;

            _buildingPlace = transform.GetComponentInParent<BuildingPlace>();
            // A parent BuildingPlace with a Flag is required. The flag's team becomes the turret's
            // team, and later changes arrive through OnOwnerChanged.
            _teamId = _buildingPlace.Flag.TeamId;
            _buildingPlace.Flag.OwnerChanged += OnOwnerChanged;

            _attackZone.CurrentTargetChanged += OnCurrentTargetChanged;
            // Setting the first state in Awake assigns UpdateLogic before Update can call it.
            ChangeState(States.Patrolling);
        }

        private void Dispose()
        {
            _lightTween.Kill();
            _buildingPlace.Flag.OwnerChanged -= OnOwnerChanged;
            _attackZone.CurrentTargetChanged -= OnCurrentTargetChanged;
        }

        private void OnOwnerChanged(Flag flag)
        {
            // The team is updated before OwnerChanged is raised, so the attack zone compares its
            // enemies against the new TeamId.
            _teamId = flag.TeamId;
            OwnerChanged?.Invoke();

            if (_teamId == 0)
            {
                _buildingState.TakeDamage(new Damage(1000000));
            }
        }

        private void OnCurrentTargetChanged()
        {
            if (_attackZone.CurrentTarget == null)
            {
                ChangeState(States.Patrolling);
            }
        }

        private void PatrollingLogicUpdate()
        {
            // The state switches when a target appears, but the patrol rotation still runs for
            // this one frame.
            if (_attackZone.CurrentTarget != null)
            {
                ChangeState(States.Attacking);
            }

            // The lerp slows as the gun nears the goal. Within MIN_ANGLE_DELTA a new random
            // rotation is picked, so the sweep never stops.
            _gun.RotatingPart.localRotation = Quaternion.Lerp(_gun.RotatingPart.localRotation, _randomLookRotation, _targetFollowSpeed * Time.deltaTime);
            if (Quaternion.Angle(_gun.RotatingPart.localRotation, _randomLookRotation) < MIN_ANGLE_DELTA)
            {
                UpdateRandomLookRotation();
            }
        }

        private void AttackLogicUpdate()
        {
            LookAtTargetInZone();

            if (Vector3.Angle(Eye.eyePoint.forward, _lookAtTargetVector) < MIN_ANGLE_DELTA)
            {
                MakeShot();
                // CreateBullet has already switched to Reloading. This call sets the same state
                // and reload timer again.
                ChangeState(States.Reloading);
            }
        }

        private void ReloadingLogicUpdate()
        {
            LookAtTargetInZone();

            // The timer was loaded by ChangeState. For example, with a ReloadingTime of 1.5, the
            // next aiming phase starts about 1.5 seconds after the shot.
            _timer -= Time.deltaTime;
            if (_timer <= 0)
            {
                if (_attackZone.CurrentTarget == null)
                {
                    ChangeState(States.Patrolling);
                }
                else
                {
                    ChangeState(States.Attacking);
                }
            }
        }

        private void MakeShot()
        {
            CreateBullet();
            OnShotEvent.Invoke();
        }

        private void CreateBullet()
        {
            var bullet = Instantiate(_gun.BulletPrefab, _eye.eyePoint.transform.position, _gun.RotatingPart.transform.rotation);

            // The bullet is spawned with the gun's rotation and then turned toward the target's
            // DamagableTransform, so it heads straight at the target whatever the gun's current
            // aim.
            bullet.transform.LookAt(_attackZone.CurrentTarget.DamagableTransform);

            bullet.bulletDamage = _gun.Damage;
            bullet.Owner = Damagable;
            
            bullet.PushBullet(_bulletFlyForce, true);

            _shotLight.enabled = true;
            // Keeps the muzzle light on for its lifetime.
            _lightTween = DOVirtual.DelayedCall(_lightLifetime, DisableLight);

            ChangeState(States.Reloading);
        }

        private void DisableLight()
        {
            _lightTween.Kill();
            _shotLight.enabled = false;
        }

        private void LookAtTargetInZone()
        {
            if (_attackZone.CurrentTarget != null)
            {
                // The aim vector runs from the eye to the target position, raised by the zone's
                // TargetOffset. For example, a bot at (0,0,10) with the eye at (0,1,0) and an
                // offset of 1 gives (0,0,10).
                _lookAtTargetVector = _attackZone.CurrentTarget.Target.Transform.position - Eye.eyePoint.position + Vector3.up * _attackZone.TargetOffset;
                _gun.RotatingPart.forward = Vector3.Lerp(_gun.RotatingPart.forward, _lookAtTargetVector, _targetFollowSpeed * Time.deltaTime);
            }
        }

        private void UpdateRandomLookRotation()
        {
            // Pitch is drawn within ±verticalDeltaAngle and yaw within ±horizontalDeltaAngle. For
            // example, 30 and 60 give a pitch between -30 and 30 and a yaw between -60 and 60
            // degrees.
            _randomLookRotation = Quaternion.Euler(new Vector3(UnityEngine.Random.Range(-verticalDeltaAngle, verticalDeltaAngle), UnityEngine.Random.Range(-horizontalDeltaAngle, horizontalDeltaAngle), 0));
        }

        private void ChangeState(States newState)
        {
            switch (newState)
            {
                case States.Patrolling:
                    UpdateRandomLookRotation();
                    UpdateLogic = PatrollingLogicUpdate;
                    break;
                case States.Attacking:
                    UpdateLogic = AttackLogicUpdate;
                    break;
                case States.Reloading:
                    // The reload timer is loaded only when entering Reloading and is counted down
                    // in ReloadingLogicUpdate.
                    _timer = _gun.ReloadingTime;
                    UpdateLogic = ReloadingLogicUpdate;
                    break;
            }
        }
    }

    /// <summary>
    /// Serialized settings for a turret gun. Damage is the base damage plus a bonus set at runtime.
    /// </summary>
    [Serializable]
    public struct TurretGun
    {
        [SerializeField] private Transform _rotatingPart;

        [SerializeField] private Bullet _bulletPrefab;
        [SerializeField] private LayerMask _collisionLayers;

        [SerializeField] private float _reloadingTime;
        [SerializeField] private float _spread;

        [SerializeField] private int _damage;
        [SerializeField] private bool _isLaser;
        
        private int _additionalDamage;

        public Transform RotatingPart => _rotatingPart;
        public Bullet BulletPrefab => _bulletPrefab;
        public LayerMask CollisionLayers => _collisionLayers;

        public float ReloadingTime => _reloadingTime;
        public float Spread => _spread;
        public int Damage
        {
            get { return _damage + _additionalDamage; }
        }
        public bool IsLaser => _isLaser;

        /// <summary>
        /// The bonus is replaced, not added to: with a base of 10, SetAdditionalDamage(5) gives 15,
        /// and a later call with 3 gives 13. TurretGun is a struct, so the call changes only the
        /// instance it is made on.
        /// </summary>
        public void SetAdditionalDamage(int additionalDamage)
        {
            _additionalDamage = additionalDamage;
        }
    }
}
