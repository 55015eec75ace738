using UnityEngine;

namespace Solrovik
{
    /// <summary>
    /// A physical bullet: pushed once, it damages the first ITakeDamage it hits and is gone.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public class Bullet : MonoBehaviour
    {
        public int bulletDamage;

        [SerializeField] private float _lifeTime = 5f;

        public ITakeDamage Owner { get; set; }
        /// <summary>
        /// Set on the local player's bullets.
        /// </summary>
        public bool IsPlayers { get; set; }

        private bool _isRemote;

        private void Start() => Destroy(gameObject, _lifeTime);

        private void OnCollisionEnter(Collision collision) => OnHit(collision);

        /// <summary>
        /// Pushes the bullet along its forward direction. isRemote tells that the shooter is not
        /// the local player's weapon.
        /// </summary>
        public void PushBullet(float force, bool isRemote)
        {
            _isRemote = isRemote;
            GetComponent<Rigidbody>().AddForce(transform.forward * force);
        }

        /// <summary>
        /// A player's shot replayed from another client: only the shooter's own client deals its
        /// damage.
        /// </summary>
        protected bool IsReplayed => _isRemote && IsPlayers;

        public void PushBulletDirectly(float force, Vector3 targetPoint, bool isRemote)
        {
            transform.LookAt(targetPoint);
            PushBullet(force, isRemote);
        }

        /// <summary>
        /// Turns the bullet by a random angle in [min, max] on both axes first, for a shooter's
        /// spread.
        /// </summary>
        public void PushBulletWithRotateSettings(float force, float minAngle, float maxAngle)
        {
            transform.Rotate(Random.Range(minAngle, maxAngle), Random.Range(minAngle, maxAngle), 0f);
            PushBullet(force, true);
        }

        /// <summary>
        /// The local player's bullets count the head shots they land and the kills they make, and
        /// show the hit on the crosshair.
        /// </summary>
        protected virtual void OnHit(Collision collision)
        {
            if (!IsReplayed && collision.collider.TryGetComponent(out ITakeDamage target) && target.IsAlive)
            {
                target.TakeDamage(new Damage(bulletDamage, Owner));
                if (IsPlayers && target is HitBoxController hitBox && hitBox.HitDamagePart == HitBoxController.DamagePart.Head)
                    StatisticsManager.IncreaseHeadshotsStatistic();
                if (IsPlayers && !target.IsAlive)
                    StatisticsManager.IncreaseKillsStatistic();
                if (IsPlayers)
                    Crosshair.Instance.onEnemyHit(target);
            }
            Destroy(gameObject);
        }
    }
}
