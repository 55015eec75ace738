using System;
using UnityEngine;

namespace Solrovik
{
    /// <summary>
    /// The fields of view and the weapon's place when aiming and when not.
    /// </summary>
    [CreateAssetMenu(fileName = "Weapon Aim Preset", menuName = "Create Weapon Aim Preset", order = 0)]
    public class WeaponAimPreset : ScriptableObject
    {
        public AimPreset aimPreset = new AimPreset();

        [Serializable]
        public class AimPreset
        {
            public float weaponAimFov = 40f;
            public float weaponDefaultFov = 60f;
            public float mainCameraAimFov = 40f;
            public float mainCameraDefaultFov = 60f;
            public Vector3 defaultPosition;
            public Vector3 aimPosition;
        }
    }
}
