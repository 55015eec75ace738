using System;
using UnityEngine;

namespace Solrovik
{
    /// <summary>
    /// Something that takes damage and can die: players, bots, commanders, buildings, hit boxes.
    /// </summary>
    public interface ITakeDamage
    {
        event Action<ITakeDamage> Died;

        Transform DamagableTransform { get; }
        ITargetable Target { get; }
        int CurrentHealth { get; }
        bool IsAlive { get; }
        bool IsTurret { get; }
        bool IsDestroyed { get; }

        void TakeDamage(Damage damage);
    }
}
