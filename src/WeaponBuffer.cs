/*
 * Holds a weapon's type and group next to static lists of buffed weapon types and groups, on an
 * object that must also carry a ShootingWeaponBehaviour.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solrovik
{
    [RequireComponent(typeof(ShootingWeaponBehaviour))]
    public class WeaponBuffer : MonoBehaviour
    {
        #region < —————— Weapon state data > Fields ——————— >

        /// <summary>
        /// Static, so the lists are shared by every WeaponBuffer and last across scene loads until
        /// changed.
        /// </summary>
        public static List<WeaponType> buffedWeaponTypes = new List<WeaponType>(0);
        public static List<WeaponGroup> buffedWeaponGroups = new List<WeaponGroup>(0);
        #endregion

        #region < —————— Local Data > Fields ——————— > 

        public bool IsBuffed { get; private set; }
        /// <summary>
        /// Public fields, so Unity serializes them and they are set per weapon in the Inspector.
        /// </summary>
        public WeaponType weaponType;
        public WeaponGroup weaponGroup;
        #endregion

        #region < —————— Local Data > Methods ——————— >

        private void Awake()
        {
            Initialize();
        }
        #endregion

        #region < —————— Specific Data > Methods ——————— >

        private void Initialize()
        {

        }
        #endregion
    }
}
