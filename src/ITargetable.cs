using UnityEngine;

namespace Solrovik
{
    /// <summary>
    /// Something of a team that others can aim at.
    /// </summary>
    public interface ITargetable
    {
        ITakeDamage Damagable { get; }
        TargetType TargetType { get; }
        Transform Transform { get; }
        int TeamId { get; }
    }
}
