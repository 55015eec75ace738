/*
 * A shop entry for one weapon, found by weaponName, whose button UpdateUI puts in one of three
 * states. Unaffordable and unbought, the click has no listener. Affordable and unbought, a click
 * runs BuyItem. Bought, the sprites switch once and a click runs SelectItem, which equips the
 * weapon into its group's inventory slot and tells the weapon shop. Start runs Initialize, which
 * marks the weapon bought if the player already holds it, registers with the shop and draws the
 * first state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    public class WeaponItemController : BaseShopItem
    {
        public string weaponName = "Killer";
        public WeaponGroups weaponGroup = WeaponGroups.MainWeapons;
        public int cost = 1500;
        public int currentAmmoCount = 25;
        public int spareAmmoCount = 75;

        [Header("Ammo Count")]
        public Text currentAmmoCountText;
        public Text spareAmmoCountText;

        public Text priceText;
        public Button button;

        [SerializeField]
        private Sprite _avaliableSprite = null;
        [SerializeField]
        private Sprite _avaliablePressedSprite = null;

        private LocalizationController _localization = null;
        private Color _defaultPriceTextColor = Color.clear;
        private Color _defaultTextColor = new Color(255, 255, 255, 255);
        private ShootingWeaponBehaviour _sellingWeapon = null;

        /// <summary>
        /// Set by a purchase, or in Initialize when the player's current weapon has the same index.
        /// Once set, money no longer decides the state.
        /// </summary>
        public bool IsBought { get; set; }
        public bool IsSelected { get; set; }

        private UnityEngine.Events.UnityAction OnClickAction = null;
        private bool _isInit = false;
        /// <summary>
        /// Set the first time the bought state is drawn. Later UpdateUI calls return early there,
        /// keeping the select listener and sprites.
        /// </summary>
        private bool _isAvaliable = false;

        private void Start()
        {
            Initialize();
        }

        private void OnEnable()
        {
            // OnEnable fires before Start, so on the first enable nothing is set up yet and the
            // refresh waits for Initialize.
            if(_isInit)
            {
                UpdateUI();
            }
        }

        private void OnDestroy()
        {
            // Removes every click listener on the button, not only the ones this item added.
            button.onClick.RemoveAllListeners();
        }

        protected override void Initialize()
        {
            _defaultTextColor = Color.white;
            _localization = button.GetComponentInChildren<LocalizationController>();

            // The weapon may already have been set through SetSellingWeapon.
            if (!_sellingWeapon)
            {
                SetSellingWeapon();
            }

            if(priceText)
            {
                _defaultPriceTextColor = priceText.color;
            }
            else
            {
                _defaultPriceTextColor = _defaultTextColor;
            }

            // Needs a current weapon and a weapon found by name. A match marks the entry owned
            // before the first UpdateUI.
            if(PlayerController.Instance.CurrentWeapon.WeaponIndex == _sellingWeapon.WeaponIndex)
            {
                IsBought = true;
            }

            base.Initialize();
            // Set before UpdateUI, so later OnEnable calls refresh.
            _isInit = true;
            UpdateUI();
        }

        public override void UpdateUI()
        {
            currentAmmoCountText.text = currentAmmoCount.ToString();
            spareAmmoCountText.text = spareAmmoCount.ToString();
            if(priceText)
            {
                priceText.text = string.Format("{0}$", cost);
                // When money is short, only an unbought entry is made non-interactable.
                if (PlayerState.Instance.PlayerMoney >= cost)
                {
                    button.interactable = true;
                }
                else if (!IsBought)
                {
                    button.interactable = false;
                }
            }
            
            // Unaffordable and unbought: the click listener is removed and nothing else changes.
            if (PlayerState.Instance.PlayerMoney < cost && !IsBought)
            {
                if (OnClickAction != null)
                {
                    button.onClick.RemoveListener(OnClickAction);
                }

                return;
            }

            if (IsBought)
            {
                if (_isAvaliable)
                    return;

                // SpriteState is a struct, so it is copied, changed and assigned back for the
                // button to use it.
                SpriteState state = button.spriteState;
                state.highlightedSprite = _avaliableSprite;
                state.selectedSprite = _avaliableSprite;
                state.pressedSprite = _avaliablePressedSprite;
                button.spriteState = state;
                button.image.sprite = _avaliableSprite;
                _isAvaliable = true;
                priceText.gameObject.SetActive(false);
                if (OnClickAction != null)
                    button.onClick.RemoveListener(OnClickAction);

                // From now on a click equips instead of buying.
                OnClickAction = SelectItem;
                button.onClick.AddListener(OnClickAction);
                return;
            }

            // Affordable and unbought: the click buys.
            button.interactable = true;
            if (OnClickAction != null)
                button.onClick.RemoveListener(OnClickAction);

            OnClickAction = BuyItem;
            button.onClick.AddListener(OnClickAction);
        }

        protected override void BuyItem()
        {
            // No money check here; UpdateUI attaches BuyItem only when money covers cost. For
            // example, 2000 money and a cost of 1500 leave 500.
            PlayerState.Instance.ChangeMoneyAmount(-cost);
            WeaponShopController.Instance.DisplayCurrentMoneyAmount();
            IsBought = true;
            // Redraws into the bought state before the base call refreshes the shop's items.
            UpdateUI();
            base.BuyItem();
        }

        public void SetSellingWeapon()
        {
            _sellingWeapon = WeaponInfoContainer.Instance.GetWeaponByName(weaponName);
        }

        public void SelectItem()
        {
            if (_sellingWeapon != null)
            {
                // Only a different weapon is swapped in: the old one's component is re-enabled and
                // its object hidden, then the new one goes into the slot for weaponGroup and is
                // shown. Any other group leaves the inventory unchanged.
                if (_sellingWeapon != PlayerController.Instance.CurrentWeapon)
                {
                    PlayerController.Instance.CurrentWeapon.enabled = true;
                    PlayerController.Instance.CurrentWeapon.gameObject.SetActive(false);

                    switch (weaponGroup)
                    {
                        case WeaponGroups.SecondaryWeapons:
                            WeaponShopController.Instance.Inventory.SecondaryWeapon = _sellingWeapon;
                            WeaponShopController.Instance.Inventory.SecondaryWeapon.gameObject.SetActive(true);
                            break;
                        case WeaponGroups.MainWeapons:
                            WeaponShopController.Instance.Inventory.MainWeapon = _sellingWeapon;
                            WeaponShopController.Instance.Inventory.MainWeapon.gameObject.SetActive(true);
                            break;
                    }

                    PlayerController.Instance.CurrentWeapon = _sellingWeapon;
                    // The new weapon's component is turned off, the same state the shops give the
                    // current weapon while they are open.
                    PlayerController.Instance.CurrentWeapon.enabled = false;
                    PlayerState.Instance.PlayerInfo.CharacterAnimatorController.SetWeapon(PlayerController.Instance.CurrentWeapon.WeaponIndex);
                }
                
                if (_sellingWeapon.HasBeenSelected == false)
                {
                    _sellingWeapon.HasBeenSelected = true;
                }

                IsSelected = true;
                // The weapon shop is told even when this weapon was already current.
                WeaponShopController.Instance.SetSelectedWeapon(this);
            }
        }

        private void FillAmmoOnWeapon()
        {
            if (_sellingWeapon.HasBeenSelected == false)
            {
                _sellingWeapon.HasBeenSelected = true;
            }

            _sellingWeapon.CurrentAmmunition = currentAmmoCount;
        }
    }

    /// <summary>
    /// Holds sprites for the buy, select, cannot-buy and selected looks, plus ShopItemsColors. The
    /// constructor only copies its arguments into the fields.
    /// </summary>
    [System.Serializable]
    public struct ButtonStateSprites
    {
        public ShopItemsColors colors;
        public Sprite buySprite;
        public Sprite selectSprite;
        public Sprite cannotBuySprite;
        public Sprite selectedSprite;

        public ButtonStateSprites(Sprite buy_sprite, Sprite select_sprite, Sprite cannot_buy_sprite, Sprite selectedSprite, ShopItemsColors colors)
        {
            this.colors = colors;
            this.buySprite = buy_sprite;
            this.selectSprite = select_sprite;
            this.cannotBuySprite = cannot_buy_sprite;
            this.selectedSprite = selectedSprite;
        }
    }
}
