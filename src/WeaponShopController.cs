/*
 * Runs the in-game weapon shop as a singleton WindowEntity, where setting IsOpen to a new value
 * opens or closes it. Opening locks player control, disables the current weapon, shows the
 * interface and frees the cursor; closing re-enables the weapon and hides the interface. It keeps
 * the registered shop items, derives the bought weapons and the current weapon's index from them,
 * and refreshes each item's UI when the shop opens and when a selection changes. Initialize runs
 * on the network game's start event, finding the inventory and following the player's alive state
 * so that death closes the shop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    public class WeaponShopController : Singleton<WeaponShopController>, WindowEntity, IInitialize
    {
        /// <summary>
        /// Rebuilt as a new list on each read, in registration order, holding only weapon items
        /// flagged as bought.
        /// </summary>
        public List<WeaponItemController> BoughtWeapons => RegisteredShopItems.Where(x => x is WeaponItemController && (x as WeaponItemController).IsBought).Select(x => x as WeaponItemController).ToList();
        public bool _isOpen;
        public List<BaseShopItem> RegisteredShopItems => _shopItems;
        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                // Setting the same value does nothing, so OpenShop or CloseShop runs only on a
                // real change.
                if (_isOpen != value)
                {
                    _isOpen = value;
                    if (_isOpen)
                        OpenShop();
                    else
                        CloseShop();
                }
            }
        }

        public EntityInventoryController Inventory { get; private set; }

        /// <summary>
        /// Index within BoughtWeapons of the item whose weapon, looked up by name, has the current
        /// weapon's index; -1 if none matches.
        /// </summary>
        public int CurrentWeaponIndex => BoughtWeapons.FindIndex(x => NetPlayerSingleton<WeaponInfoContainer>.Instance.GetWeaponByName(x.weaponName).WeaponIndex == NetPlayerSingleton<PlayerController>.Instance.CurrentWeapon.WeaponIndex);

        [SerializeField] private List<BaseShopItem> _shopItems;

        public GameObject shopInterface;
        public Text moneyAmountText;
        public ButtonStateSprites buttonSprites;
        private bool _isPlayerAlive = true;

        private void Awake()
        {
            NetworkGameController.StartIinitialize += Initialize;
        }

        private void OnDestroy()
        {
            NetworkGameController.StartIinitialize -= Initialize;
        }

        private void Update()
        {
            // Refreshes the money label every frame, whether or not the shop is open.
            DisplayCurrentMoneyAmount();
        }

        public void OpenShop()
        {
            // A dead player cannot open the shop, and it stays shut, so a later open is a change;
            // CheckIsAlivePlayer also forces it shut on death.
            if (!_isPlayerAlive)
            {
                _isOpen = false;
                return;
            }
            Enable();

            NetPlayerSingleton<PlayerController>.Instance.IsControlLocked = true;
            Singleton<HUDController>.Instance.PlayShopOpenSound();
            shopInterface.SetActive(true);
            Cursor.lockState = CursorLockMode.Confined;
            Cursor.visible = true;
            UpdateUIShopItems();
            DisplayCurrentMoneyAmount();
        }

        public void CloseShop()
        {
            Disable();
            shopInterface.SetActive(false);
        }

        public void DisplayCurrentMoneyAmount()
        {
            moneyAmountText.text = PlayerState.Instance.PlayerMoney.ToString() + " $";
        }

        public void SetWeapon(ShootingWeaponBehaviour weapon, WeaponGroups weaponGroup)
        {
            // Any group other than secondary or main leaves the inventory unchanged.
            switch (weaponGroup)
            {
                case WeaponGroups.SecondaryWeapons:
                    Inventory.SecondaryWeapon = weapon;
                    Inventory.SecondaryWeapon.gameObject.SetActive(true);
                    break;
                case WeaponGroups.MainWeapons:
                    Inventory.MainWeapon = weapon;
                    Inventory.MainWeapon.gameObject.SetActive(true);
                    break;
                default:
                    break;
            }
        }

        public bool RegisterShopItem(BaseShopItem newItem)
        {
            // Duplicates are rejected; the return value tells whether the item was added.
            if (!_shopItems.Contains(newItem))
            {
                _shopItems.Add(newItem);
                return true;
            }
            return false;
        }

        public void UpdateUIShopItems()
        {
            if (_shopItems == null || _shopItems.Count <= 0)
                return;
            _shopItems.ForEach(delegate (BaseShopItem shopitem)
            {
                if (shopitem != null)
                {
                    shopitem.UpdateUI();
                }
            });
        }

        public void SetSelectedWeapon(WeaponItemController weapon)
        {
            // Finds another bought, selected weapon in the same group with a different name, so at
            // most one item is unselected per call; the passed weapon's own flag is not set here.
            var itemToUnselect = (WeaponItemController)_shopItems.Find(delegate (BaseShopItem item)
            {
                return item is WeaponItemController && ((WeaponItemController)item).IsBought && ((WeaponItemController)item).IsSelected && ((WeaponItemController)item).weaponGroup == weapon.weaponGroup && ((WeaponItemController)item).weaponName != weapon.weaponName;
            });
            if (itemToUnselect)
            {
                itemToUnselect.IsSelected = false;
            }
            UpdateUIShopItems();
        }

        public void Initialize()
        {
            Inventory = FindObjectOfType<EntityInventoryController>();

            PlayerState.Instance.IsAliveCallback += CheckIsAlivePlayer;
            DisplayCurrentMoneyAmount();
        }

        private void CheckIsAlivePlayer(bool isAlive)
        {
            _isPlayerAlive = isAlive;
            // Going through IsOpen means the shop closes only if it was open.
            if (!_isPlayerAlive) IsOpen = false;
        }

        private void Enable()
        {
            // A null current weapon is skipped.
            if (NetPlayerSingleton<PlayerController>.Instance.CurrentWeapon != null)
            {
                NetPlayerSingleton<PlayerController>.Instance.CurrentWeapon.enabled = false;
            }
            DisplayCurrentMoneyAmount();
        }
        private void Disable()
        {
            if (NetPlayerSingleton<PlayerController>.Instance.CurrentWeapon != null)
            {
                NetPlayerSingleton<PlayerController>.Instance.CurrentWeapon.enabled = true;
            }
        }
    }
}
