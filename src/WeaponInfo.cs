/*
 * Tags a weapon object with the index and name that WeaponInfoContainer searches by.
 */
using UnityEngine;

namespace Solrovik
{
    [RequireComponent(typeof(ShootingWeaponBehaviour))]
    public class WeaponInfo : MonoBehaviour
    {
        public int WeaponIndex = 0;
        public string weaponName = "Killer";
    }
}
