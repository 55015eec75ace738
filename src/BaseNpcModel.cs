/*
 * Runtime state of one NPC: the stats copied from a BaseNPCData, its owner, and its current
 * health, which is the only value that can change after construction.
 */
using UnityEngine;

namespace Solrovik
{
    public sealed class BaseNPCModel
    {
        private int _maxHealth;
        private int _speed;
        private int _damage;
        private int _attackSpeed;
        private int _attackRange;
        private int _price;
        private int _stupidity;
        private int _courage;
        private int _currentHealth;
        private Owner _owner;

        public int MaxHealth => _maxHealth;
        public int CurrentHealth => _currentHealth;
        public int Speed => _speed;
        public int Damage => _damage;
        public int AttackSpeed => _attackSpeed;
        public int AttackRange => _attackRange;
        public int Price => _price;
        public int Stupidity => _stupidity;
        public int Courage => _courage;
        public Owner Owner => _owner;

        public BaseNPCModel(BaseNPCData data, Owner owner)
        {
            // The asset's Health becomes both the cap and the starting value, so an NPC spawns at
            // full health.
            _currentHealth = _maxHealth = data.Health;
            _speed = data.Speed;
            _damage = data.Damage;
            _attackSpeed = data.AttackSpeed;
            _attackRange = data.AttackRange;
            _price = data.Price;
            _stupidity = data.Stupidity;
            _courage = data.Courage;
            _owner = owner;
        }

        /// <summary>
        /// Keeps health within 0 to max: with max 100, a value of -20 gives 0 and a value of 130
        /// gives 100.
        /// </summary>
        public  void SetCurrentHealth(int value)
        {
            _currentHealth = Mathf.Clamp(value, 0, _maxHealth);
            
        }
    }
}
