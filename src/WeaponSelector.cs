/*
 * Equips the local player's starting weapons and switches between the main and secondary slots. On
 * Start it fills the inventory by name from the player's WeaponInfoContainer. It wears the
 * secondary weapon if there is one, else the main one, else it hides the current weapon. Each
 * frame, unless the current weapon is reloading, the two select buttons call SelectWeapon.
 * SelectWeapon deactivates the old weapon, activates the chosen one, makes it PlayerController's
 * current weapon and passes its index to the character animator.
 */
using UnityEngine;
using System;

namespace Solrovik {
    public class WeaponSelector : Singleton<WeaponSelector>, IInitialize
    {
        public EntityInventoryController inventory;

        [Space(10)] 
        public string startSecondaryWeapon = "Samurai";
        public string startMainWeapon = "Killer";
        
        private WeaponInfoContainer _weaponInfoContainer;

        private void Start()
        {
            Initialize();
        }

        public void Initialize()
        {
            _weaponInfoContainer = NetworkGameController.LocalPlayer
                .GetComponent<WeaponInfoContainer>();
            inventory.SecondaryWeapon = NetPlayerSingleton<WeaponInfoContainer>
                .Instance.GetWeaponByName(startSecondaryWeapon);
            inventory.MainWeapon = NetPlayerSingleton<WeaponInfoContainer>
                .Instance.GetWeaponByName(startMainWeapon);
            // With both slots filled, the secondary weapon is worn first.
            if (inventory.SecondaryWeapon != null)
                SelectWeapon(WeaponGroups.SecondaryWeapons);
            else if (inventory.MainWeapon != null)
                SelectWeapon(WeaponGroups.MainWeapons);
            else
                NetPlayerSingleton<PlayerController>.Instance
                    .GetCurrentWeapon()?.gameObject.SetActive(false);
        }

        private void Update()
        {
            // While the current weapon reloads, both select buttons are ignored.
            if (NetworkGameController.LocalPlayerController.CurrentWeapon.IsReloading)
                return;

            if (Input.GetButtonDown("Secondary Weapon Select"))
                SelectWeapon(WeaponGroups.SecondaryWeapons);
            if (Input.GetButtonDown("Main Weapon Select"))
                SelectWeapon(WeaponGroups.MainWeapons);
        }

        public void SelectWeapon(WeaponGroups weaponGroup)
        {
            try
            {
                ShootingWeaponBehaviour currentWeapon = 
                    NetPlayerSingleton<PlayerController>.Instance.GetCurrentWeapon();
                // Switching is also blocked while aiming. With no current weapon, as Initialize
                // allows, the chosen one is simply worn.
                if (currentWeapon != null && currentWeapon.IsAiming)
                    return;
                ShootingWeaponBehaviour weaponGroupToWear = null;
                // Choosing an empty slot returns without changing anything.
                switch (weaponGroup)
                {
                    case WeaponGroups.SecondaryWeapons:
                        if (inventory.SecondaryWeapon != null)
                            weaponGroupToWear = inventory.SecondaryWeapon;
                        else
                            return;
                        break;
                    case WeaponGroups.MainWeapons:
                        if (inventory.MainWeapon != null)
                            weaponGroupToWear = inventory.MainWeapon;
                        else
                            return;
                        break;
                }

                // Choosing the weapon already worn does nothing.
                if (weaponGroupToWear != null && weaponGroupToWear != currentWeapon)
                {
                    currentWeapon?.gameObject.SetActive(false); // Unequip or discard
                    weaponGroupToWear.gameObject.SetActive(true); // Wear/pick up
                    NetPlayerSingleton<PlayerController>.Instance.CurrentWeapon 
                        = weaponGroupToWear; // Replace the current weapon
                    // Runs after CurrentWeapon is replaced, so the animator receives the new
                    // weapon's index.
                    PlayerState.Instance.PlayerInfo.CharacterAnimatorController.SetWeapon
                    (NetPlayerSingleton<PlayerController>.Instance.CurrentWeapon.WeaponIndex); 
                }
            }
            catch (Exception exc)
            {
                // Exceptions are logged with the object's name and swallowed, so any switching
                // steps that already ran stay in place.
                Debug.LogError(exc.Message + " " + exc.StackTrace);
                Debug.Log(gameObject.name);
                Debug.LogError("Cannot assign weapon!");
            }
        }
    }
}
