/*
 * Looks up weapons in a singleton's list by name or by index, and maps a weapon back to its name,
 * each by a linear search over the WeaponInfo entries.
 */
using System.Collections.Generic;

namespace Solrovik
{
    public class WeaponInfoContainer : NetPlayerSingleton<WeaponInfoContainer>
    {
        public List<WeaponInfo> weapons = new List<WeaponInfo>();

        /// <summary>
        /// Returns the weapon of the first name match, or null if no entry matches.
        /// </summary>
        public ShootingWeaponBehaviour GetWeaponByName(string weaponName)
        {
            foreach (var weaponInfo in weapons)
            {
                if (weaponInfo.weaponName == weaponName)
                {
                    return weaponInfo.GetComponent<ShootingWeaponBehaviour>();
                }
            }
            return null;
        }

        public ShootingWeaponBehaviour GetWeaponByIndex(int index)
        {
            // For an index with no entry, Find returns null and the GetComponent call on it
            // throws.
            return weapons.Find(x => x.WeaponIndex == index).GetComponent<ShootingWeaponBehaviour>();
        }

        public string GetNameByWeapon(ShootingWeaponBehaviour weapon)
        {
            string name = null;
            // ForEach visits every entry, so with duplicates the last match's name is returned; no
            // match gives null.
            weapons.ForEach(tempWeapon => { if (tempWeapon.GetComponent<ShootingWeaponBehaviour>() == weapon) name = tempWeapon.weaponName; });
            return name;
        }
        
    }
}
