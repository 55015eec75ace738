/*
 * Damaging effect marked fire, setting its type before the base finds the target.
 */
using UnityEngine;

namespace Solrovik
{
    internal class FireDamageController : DamagingEffectsController
    {
        protected override void Initialize()
        {
            TypeOfDamage = TypeOfDamage.Fire;
            base.Initialize();
        }
    }
}
