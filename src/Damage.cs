/*
 * Carries an integer damage amount with an optional ITakeDamage dealer; both are set once in the
 * constructor and are read-only afterwards.
 */
using UnityEngine;
namespace Solrovik
{
    public sealed class Damage
    {
        private int _damage;
        public int DamageValue { get => _damage; }
        private ITakeDamage _dealer;
        public ITakeDamage Dealer { get => _dealer; }

        public Damage(int damage, ITakeDamage dealer = null)
        {
            _damage = damage;
            _dealer = dealer;
        }
    }
}
