/*
 * Keeps a two-slot weapon inventory (main and secondary) and grenade and molotov counts, and
 * mirrors them onto HUD elements. Assigning a weapon to a slot shows that slot's images and passes
 * its WeaponState to the weapon's WeaponUI, which initialises, refreshes and starts in its
 * disabled look. Clearing a slot hides the weapon icon and dims and shrinks the slot through
 * WeaponStateEnable. Throwable counts change only through methods that refuse to drop below zero
 * and then rewrite the label text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik {

    /// <summary>
    /// HUD elements for one slot. As a struct it is copied when passed, but its fields are
    /// references, so changes reach the same UI objects.
    /// </summary>
    [System.Serializable]
    public struct WeaponState
    {
        public Image weaponImage;
        public Text currentAmmunitionText;
        public Text spareAmmunitionText;
        public Image backgroundImage;

        public WeaponState(Image weapon_image, Text current_ammunition_text,
            Text spare_ammunition_text, Image backgroundImage)
        {
            weaponImage = weapon_image;
            currentAmmunitionText = current_ammunition_text;
            spareAmmunitionText = spare_ammunition_text;
            this.backgroundImage = backgroundImage;
        }
    }

    public class EntityInventoryController : MonoBehaviour
    {
        private ShootingWeaponBehaviour _secondaryWeaponContainer;
        public ShootingWeaponBehaviour SecondaryWeapon
        {
            get
            {
                return _secondaryWeaponContainer;
            }
            set
            {
                _secondaryWeaponContainer = value;
                // A null weapon keeps the background visible, hides the icon and draws the slot as
                // inactive.
                if (_secondaryWeaponContainer != null)
                {
                    secondaryWeaponState.backgroundImage.enabled = true;
                    secondaryWeaponState.weaponImage.enabled = true;
                    // If the weapon has no WeaponUI, SetWeapon catches the resulting failure and
                    // logs it, leaving both images enabled.
                    SetWeapon(_secondaryWeaponContainer?.GetComponent<WeaponUI>(),
                        secondaryWeaponState);
                }
                else
                {
                    secondaryWeaponState.weaponImage.enabled = false;
                    secondaryWeaponState.backgroundImage.enabled = true;
                    WeaponStateEnable(false, secondaryWeaponState);
                }
            }
        }

        private ShootingWeaponBehaviour _mainWeaponContainer;
        public ShootingWeaponBehaviour MainWeapon
        {
            get
            {
                return _mainWeaponContainer;
            }
            set
            {
                _mainWeaponContainer = value;
                if (_mainWeaponContainer != null)
                {
                    mainWeaponState.backgroundImage.enabled = true;
                    mainWeaponState.weaponImage.enabled = true;
                    SetWeapon(_mainWeaponContainer?.GetComponent<WeaponUI>(), mainWeaponState);
                }
                else
                {
                    mainWeaponState.weaponImage.enabled = false;
                    mainWeaponState.backgroundImage.enabled = true;
                    WeaponStateEnable(false, mainWeaponState);
                }
            }
        }
        
        public WeaponState secondaryWeaponState;
        public WeaponState mainWeaponState;

        public Text grenadesNumberText;
        public Text molotovCocktailNumberText;

        public int grenadesNumber { get; private set; }
        public int molotovCocktailNumber { get; private set; }

        /// <summary>
        /// true gives an opaque background and parent scale 0.9; false gives 80% alpha and scale
        /// 0.7. The background's parent is scaled, so everything under that parent resizes with it.
        /// </summary>
        public void WeaponStateEnable(bool enable, WeaponState weaponStateUI)
        {
            if (enable)
            {
                weaponStateUI.backgroundImage.color = new Color(1, 1, 1, 1);
                weaponStateUI.backgroundImage.transform.parent
                    .localScale = Vector3.one * 0.9f;
            }
            else
            {
                weaponStateUI.backgroundImage.color = new Color(1, 1, 1, 0.8f);
                weaponStateUI.backgroundImage.transform.parent
                    .localScale = Vector3.one * 0.7f;
            }
        }

        /// <summary>
        /// Adds value, or subtracts it when negative, only if the result stays at zero or above.
        /// For example, with 1 grenade and value -2 it returns false and leaves the count and text
        /// unchanged.
        /// </summary>
        public bool ChengeGrenadesAmount(int value)
        {
            if ((grenadesNumber + value) >= 0)
            {
                grenadesNumber += value;
                grenadesNumberText.text = grenadesNumber.ToString();
                return true;
            }
            return false;
        }

        /// <summary>
        /// When money is short nothing happens. Otherwise money is deducted before the grenade is
        /// added; with money equal to cost the balance ends at 0.
        /// </summary>
        public void TryToBuyGrenade(int cost)
        {
            if (PlayerState.Instance.PlayerMoney >= cost)
            {
                PlayerState.Instance.ChangeMoneyAmount(-cost);
                ChengeGrenadesAmount(1);
            }
        }

        /// <summary>
        /// Same non-negative rule and boolean result as for grenades, applied to molotovs.
        /// </summary>
        public bool ChengeMolotovsAmount(int value)
        {
            if ((molotovCocktailNumber + value) >= 0)
            {
                molotovCocktailNumber += value;
                molotovCocktailNumberText.text 
                    = molotovCocktailNumber.ToString();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any exception while linking, such as a null weaponUI, is logged and swallowed, so the
        /// caller never sees the failure.
        /// </summary>
        private void SetWeapon(WeaponUI weaponUI, WeaponState weaponState)
        {
            try
            {
                weaponUI.weaponStateUI = weaponState;
                weaponUI.Initialize();
                weaponUI.RefreshUIInformation();
                weaponUI.Enable(false);
            }
            catch
            {
                Debug.Log($"Smth is empty; WeaponUI = " +
                    $"{weaponUI}, WeaponState = {weaponState}");
                return;
            }
        }
    }
}
