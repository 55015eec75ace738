/*
 * Applies periodic damage to the damageable component on the same object for a limited lifetime,
 * then removes itself. Each frame the timer grows. Once it passes one over the hit rate, it resets
 * and, if the target lives, deals a fixed hit and raises an event. Subclasses set the damage type
 * before the base looks up its target.
 */
using UnityEngine;

namespace Solrovik
{
    public class DamagingEffectsController : MonoBehaviour
    {
        #region Properties
        public TypeOfDamage TypeOfDamage { get; set; }
        
        public bool HasUnlimitedLifetime { get; set; } = false;
        #endregion //PROPERTIES

        public float lifetime = 10f;
        public int oneHitDamage = 1;
        [Min(1)] public int hitsPerSecond = 2;
        private ITakeDamage _target;
        private float _timer;

        public delegate void OnSetDamage();
        public event OnSetDamage OnSetDamageEvent;

        private void Start() => Initialize();
        protected virtual void Initialize()
        {
            _target = GetComponent<ITakeDamage>();
        }

        private void Update()
        {
            if (!HasUnlimitedLifetime)
            {
                lifetime -= Time.deltaTime;
                if (lifetime <= 0)
                {
                    // Removes only this component, not the object, and the rest of this frame
                    // still runs.
                    Destroy(this);
                }
            }

            // For example, 2 hits per second gives a 0.5 s period. The strict comparison and reset
            // to zero make the real gap slightly longer.
            if (_timer > (1f / hitsPerSecond))
            {
                _timer = 0;

                if (_target.IsAlive)
                {
                    _target.TakeDamage(new Damage(oneHitDamage, null));

                    OnSetDamageEvent?.Invoke();
                }
            }

            _timer += Time.deltaTime;
        }
    }
}
