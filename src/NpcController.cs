/*
 * Base for networked NPCs that take damage and can be targeted. It gathers the PhotonView,
 * NavMeshAgent, Animator and an animator wrapper, then has the subclass build the model that holds
 * health and owner. Health, team and alive state all read from that model, so it must exist before
 * they are used. Damage lowers health and raises Died on the hit that first drops it to zero or
 * below.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using RootMotion.FinalIK;
using UnityEngine.AI;

namespace Solrovik
{
    public abstract class NpcController : MonoBehaviour, ITakeDamage, ITargetable
    {
        /// <summary>
        /// Raised from TakeDamage on the hit that takes health from above zero to zero or below.
        /// </summary>
        public event Action<ITakeDamage> Died;
        /// <summary>
        /// Carries the clip looked up by id together with the id, for a listener to play.
        /// </summary>
        public event Action<AudioClip, int> PlayAudioCLip;

        public PhotonView PhotonView { get; private set; }
        public NavMeshAgent Agent { get; private set; }
        public Animator Animator { get; private set; }
        public AudioSource AudioSource { get; private set; }
        public NpcAnimatorController NpcAnimatorController { get; private set; }
        public NpcAudioController NpcAudioController { get; protected set; }
        [SerializeField] protected TargetType _targetType;
        [SerializeField] protected BaseNPCData _npcData;
        [SerializeField] protected List<Transform> _robotParts;
        [SerializeField] protected List<AimIK> _ikParts;

        [SerializeField] protected AudioSource _weaponAudioSource;
        [SerializeField] protected AudioSource _hitAudioSource;
        [SerializeField] protected AudioSource _stepAudioSource;

        protected BaseNPCModel _npcModel = null;

        protected Vector3 _currentAttackTargetPosition;
        protected Vector3 _lastAttackTargetPosition;

        protected const float PREEMPTIVE_SHOT_DISTANCE = 4.0f;

        // Audio clips ids
        protected const int SHOOT_SFX_ID = 2;
        /// <summary>
        /// These ids are keys into the NPC data's audio clip dictionary, which PlayAudioClip reads.
        /// </summary>
        protected const int GET_HIT_SFX_ID = 3;
        protected const int DEAD_SFX_ID = 4;
        protected const int STUPIDITY_ATTACK_SFX_ID = 5;
        protected const int CRAZY_RUN_SFX_ID = 6;
        protected const int ATTACK_SCREAM_SFX_ID = 7;
        protected const int CAPTURE_FLAG_SFX_ID = 8;

        public BaseNPCData Data
        {
            get => _npcData;
        }

        public ITakeDamage Damagable
        {
            get => this;
        }

        public ITargetable Target
        {
            get => this;
        }

        public TargetType TargetType
        {
            get => _targetType;
        }

        public Transform Transform
        {
            // After OnDestroy this returns null instead of the transform, so holders of the
            // interface can tell the object is gone.
            get => IsDestroyed ? null : transform;
        }

        public Transform DamagableTransform
        {
            get => IsDestroyed ? null : transform;
        }

        public float CurrentSpeed
        {
            get; set;
        }

        public float CurrentHealthPercent
        {
            // The float cast avoids integer division: 30 of 120 gives 0.25, not 0.
            get => (float)_npcModel.CurrentHealth / _npcModel.MaxHealth;
        }
        public int CurrentHealth
        {
            get => _npcModel.CurrentHealth;
        }
        public int TeamId
        {
            get => _npcModel.Owner.OwnerTeamId;
        }
        public bool IsAlive
        {
            get => _npcModel.CurrentHealth > 0;
        }
        public bool IsHitBox
        {
            get => false;
        }
        public bool IsTurret
        {
            get => false;
        }
        public bool IsDestroyed { get; private set; }

        /// <summary>
        /// Dead NPCs ignore damage. With 10 health, a 25 damage hit passes -15 to the model, and
        /// once IsAlive reads false Died is raised; later hits are skipped.
        /// </summary>
        public void TakeDamage(Damage damage)
        {
            if (IsAlive)
            {
                _npcModel.SetCurrentHealth(CurrentHealth - damage.DamageValue);

                if (!IsAlive)
                    Died?.Invoke(this);
            }
        }

        /// <summary>
        /// Components are fetched before CreateModel runs, so the subclass can use them there; the
        /// Animator search includes inactive children.
        /// </summary>
        protected virtual void Initialize()
        {
            PhotonView = GetComponent<PhotonView>();
            Agent = GetComponent<NavMeshAgent>();
            Animator = GetComponentInChildren<Animator>(true);
            NpcAnimatorController = new NpcAnimatorController(Animator);

            CreateModel();

            CurrentSpeed = 0.0f;
        }

        /// <summary>
        /// Detaches every robot part while keeping its world position. Parts with a Rigidbody are
        /// handed to physics with gravity and an impulse of 5 along world -Z.
        /// </summary>
        protected void UnparentedTransforms()
        {
            foreach (Transform transform in _robotParts)
            {
                transform.SetParent(null, true);

                transform.TryGetComponent(out Rigidbody rb);
                if (rb != null)
                {
                    rb.isKinematic = false;
                    rb.useGravity = true;
                    rb.AddForce(Vector3.back * 5.0f, ForceMode.Impulse);
                }
            }
        }

        /// <summary>
        /// Raises PlayAudioCLip rather than playing anything directly; nothing sounds unless a
        /// listener handles it.
        /// </summary>
        protected virtual void PlayAudioClip(int id)
        {
            PlayAudioCLip?.Invoke(_npcData.AudioClipsDic[id], id);
        }

        /// <summary>
        /// Marks the object, so Transform and DamagableTransform return null from now on.
        /// </summary>
        protected virtual void OnDestroy()
        {
            IsDestroyed = true;
        }

        protected abstract void CreateModel();
        protected abstract void Dispose();
    }
}
