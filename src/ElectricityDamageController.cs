/*
 * Damaging effect marked electric, setting its type before the base finds the target.
 */
using UnityEngine;

namespace Solrovik
{
    public class ElectricityDamageController : DamagingEffectsController
    {
        protected override void Initialize()
        {
            TypeOfDamage = TypeOfDamage.Electric;
            base.Initialize();
        }
    }
}
