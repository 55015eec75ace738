/*
 * Damaging effect marked toxic, setting its type before the base finds the target.
 */
using UnityEngine;

namespace Solrovik
{
    public class ToxicDamageController : DamagingEffectsController
    {
        protected override void Initialize()
        {
            TypeOfDamage = TypeOfDamage.Toxic;
            base.Initialize();
        }
    }
}
