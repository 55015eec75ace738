/*
 * Keeps a list of enemy body hit boxes inside this trigger and picks the turret's current target
 * from them. Entering and leaving the trigger adds and removes enemies. Each added enemy is
 * subscribed to its Died event, and death, exit or a turret owner change can drop it and choose a
 * new target. The target is the nearest live enemy with no obstacle between the turret's eye and
 * the enemy's center. While there is no target, Update retries once every TARGET_UPDATE_TIME.
 * Every assignment raises CurrentTargetChanged for the turret, and TargetOffset keeps the offset
 * of the last candidate checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

namespace Solrovik
{
    public sealed class AttackZoneController : MonoBehaviour
    {
        public event Action CurrentTargetChanged;

        private const float TARGET_UPDATE_TIME = 1.0f;

        [SerializeField] private LayerMask _obstaclesMask;

        private TurretController _controller;

        private HitBoxController _currentTarget;

        private float _targetOffset;
        private float _targetUpdateTimer;

        private List<HitBoxController> _enemies = new List<HitBoxController>();

        public HitBoxController CurrentTarget
        {
            get => _currentTarget;
            // Every assignment raises CurrentTargetChanged, even when the value is null or has not
            // changed. A non-null target also refills the retry timer, so the first retry after
            // losing that target waits a full period.
            private set
            {
                _currentTarget = value;

                if (_currentTarget != null)
                {
                    _targetUpdateTimer = TARGET_UPDATE_TIME;
                }
                CurrentTargetChanged?.Invoke();
            }
        }

        public float TargetOffset => _targetOffset;

        private void Awake()
        {
            // A TurretController is needed on this object or a parent, because TeamId and Eye are
            // read from it throughout.
            _controller = GetComponentInParent<TurretController>();
            _controller.OwnerChanged += OnOwnerChanged;
        }

        private void OnTriggerEnter(Collider other)
        {
            // Only body hit boxes from another team that are alive, not destroyed and not already
            // listed are added. A target is picked only when none is held, so a nearer newcomer
            // does not replace the current target.
            if(other.transform.TryGetComponent(out HitBoxController hitBox)
            && hitBox.Target.TeamId != _controller.TeamId
            && hitBox.HitDamagePart == HitBoxController.DamagePart.Body
            && !_enemies.Contains(hitBox)
            && hitBox.IsAlive
            && !hitBox.IsDestroyed)
            {
                AddEnemy(hitBox);
                
                if (CurrentTarget == null)
                {
                    AssignTarget();
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            // Leaving is handled only for enemies still alive; a dead enemy is removed through
            // OnEnemyDie instead.
            if(other.transform.TryGetComponent(out HitBoxController hitBox)
                && hitBox.Target.TeamId != _controller.TeamId 
                && hitBox.HitDamagePart == HitBoxController.DamagePart.Body
                && _enemies.Contains(hitBox)
                && hitBox.IsAlive)
            {
                RemoveEnemy(hitBox);

                if (hitBox == CurrentTarget)
                {
                    CurrentTarget = null;
                }
                // A new target is chosen on every qualifying exit, even when the enemy that left
                // was not the target, so the nearest reachable enemy can take over.
                AssignTarget();
            }
        }

        private void Update()
        {
            TryUpdateTarget();
        }

        private void OnDestroy()
        {
            _controller.OwnerChanged -= OnOwnerChanged;

            // The loop runs backwards because RemoveEnemy shrinks the list. It unsubscribes Died
            // from every enemy that is still listed.
            for (int i = _enemies.Count - 1; i >= 0; i--)
            {
                RemoveEnemy(_enemies[i]);
            }
        }

        /// <summary>
        /// The timer counts down only while there is no target. For example, with the 1 second
        /// period, an enemy hidden behind a wall is checked again about once a second until a clear
        /// ray reaches it.
        /// </summary>
        private void TryUpdateTarget()
        {
            if (CurrentTarget == null)
            {
                _targetUpdateTimer -= Time.deltaTime;
                if (_targetUpdateTimer <= 0)
                {
                    AssignTarget();
                    _targetUpdateTimer = TARGET_UPDATE_TIME;
                }
            }
        }

        /// <summary>
        /// After a capture, enemies now on the turret's team are dropped, and a dropped target is
        /// replaced. Members of the old team are not added until they enter the trigger again.
        /// </summary>
        private void OnOwnerChanged()
        {
            // The loop runs backwards because RemoveEnemy deletes entries while the loop walks the
            // list.
            for (int i = _enemies.Count - 1; i >= 0; i--)
            {
                if (_enemies[i].Target.TeamId == _controller.TeamId)
                {
                    RemoveEnemy(_enemies[i]);
                }
            }

            if (CurrentTarget != null && !_enemies.Contains(CurrentTarget))
            {
                AssignTarget();
            }
        }

        private void AddEnemy(HitBoxController enemy)
        {
            enemy.Died += OnEnemyDie;
            _enemies.Add(enemy);
        }

        private void RemoveEnemy(HitBoxController enemy)
        {
            enemy.Died -= OnEnemyDie;
            _enemies.Remove(enemy);
        }

        /// <summary>
        /// The enemy is removed before the check. If it was the current target, a new one is picked
        /// from the enemies that remain.
        /// </summary>
        private void OnEnemyDie(ITakeDamage enemy)
        {
            RemoveEnemy(enemy as HitBoxController);

            if (enemy as HitBoxController == CurrentTarget)
            {
                AssignTarget();
            }
        }

        private void AssignTarget()
        {
            CurrentTarget = GetNearestReachableTarget();
        }
        
        /// <summary>
        /// Live, undestroyed enemies are sorted by squared distance from this zone to their
        /// transforms. They are then raycast from the eye in that order, and the first one with no
        /// hit on the obstacle mask is returned. The method returns null when the list is empty or
        /// every enemy is blocked.
        /// </summary>
        private HitBoxController GetNearestReachableTarget()
        {
            if (_enemies.Count == 0)
            {
                return null;
            }

            List<HitBoxController> aliveTargets = _enemies
                .Where(x => x.IsAlive && !x.IsDestroyed)
                .OrderBy(x => (x.Target.Transform.position - transform.position).sqrMagnitude)
                .ToList();

            for (int i = 0; i < aliveTargets.Count; i++)
            {
                // A bot is aimed at half the height of the NavMeshAgent on its root. For example,
                // a height of 2 gives an offset of 1. Other target types are aimed at their
                // position.
                _targetOffset = aliveTargets[i].Target.TargetType == TargetType.Bot ? aliveTargets[i].Target.Transform.root.GetComponent<NavMeshAgent>().height / 2 : 0;
                
                Vector3 targetCenter = aliveTargets[i].Target.Transform.position + Vector3.up * _targetOffset;
                float distanceToTarget = Vector3.Distance(_controller.Eye.eyePoint.position, targetCenter);

                Ray ray = new Ray(_controller.Eye.eyePoint.position, targetCenter - _controller.Eye.eyePoint.position);
                // The ray stops at the target center, so obstacles behind the target do not block
                // it. Only layers in _obstaclesMask count.
                if (!Physics.Raycast(ray, distanceToTarget, _obstaclesMask))
                {
                    return aliveTargets[i];
                }
            }
            return null;
        }
    }
}
