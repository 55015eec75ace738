using System;
using UnityEngine;

namespace Solrovik
{
    /// <summary>
    /// A collider part of something that takes damage: a hit on it reaches the ITakeDamage above
    /// it, scaled for the part, and its death is told as the hit box's own.
    /// </summary>
    public class HitBoxController : MonoBehaviour, ITakeDamage
    {
        public enum DamagePart
        {
            Body,
            Head
        }

        [SerializeField] private DamagePart _damagePart;
        [SerializeField] private float _damageMultiplier = 1f;

        private ITakeDamage _owner;

        public event Action<ITakeDamage> Died;

        public DamagePart HitDamagePart => _damagePart;
        public Transform DamagableTransform => Owner.DamagableTransform;
        public ITargetable Target => Owner.Target;
        public int CurrentHealth => Owner.CurrentHealth;
        public bool IsAlive => Owner.IsAlive;
        public bool IsTurret => Owner.IsTurret;
        public bool IsDestroyed => this == null || Owner.IsDestroyed;

        /// <summary>
        /// The nearest ITakeDamage above this object, found on first use.
        /// </summary>
        private ITakeDamage Owner
        {
            get
            {
                if (_owner == null)
                {
                    _owner = transform.parent.GetComponentInParent<ITakeDamage>();
                    _owner.Died += OnOwnerDied;
                }
                return _owner;
            }
        }

        private void OnDestroy()
        {
            if (_owner != null)
                _owner.Died -= OnOwnerDied;
        }

        public void TakeDamage(Damage damage) => Owner.TakeDamage(new Damage(Mathf.RoundToInt(damage.DamageValue * _damageMultiplier), damage.Dealer));

        private void OnOwnerDied(ITakeDamage owner) => Died?.Invoke(this);
    }
}
