/*
 * A shop button for stat upgrades, refills and grenades, chosen by groupName. Upgrades step
 * through percentValues one tier per purchase: buyedCategory is the next tier and buyedCount the
 * total percent bought. UpdateUI decides whether the click is wired to BuyItem and picks sprites
 * and colors from WeaponShopController's buttonSprites. BuyItem applies the effect and charges
 * cost, then the base class refreshes the shop's items. Awake and OnEnable both refresh, so the
 * button matches current money and stats when it is shown.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    public class DefaultShopItemController : BaseShopItem
    {
        public enum BaseShopGroup
        {
            none,
            MaxArmor,
            MaxHealth,
            Armor,
            Health,
            MaxCartridges,
            Grenade
        }

        public BaseShopGroup groupName;
        public int cost = 1500;

        [Header("Count values")]
        public List<int> percentValues = new List<int> { 20, 40, 60, 80, 100, 150 };
        public Button button;
        public Image buttonImage;

        [Header("Description buyed items")]
        public Text BuyLable;
        public Text BuyedLable;
        public Text PriceText;
        private Color _defaultPriceTextColor = Color.clear;

        private Image _buttonText;
        private Color _defaultTextColor = Color.clear;
        /// <summary>
        /// Index of the next tier in percentValues. It rises on every MaxArmor, MaxHealth or
        /// MaxCartridges purchase.
        /// </summary>
        public int buyedCategory = 0;
        /// <summary>
        /// Sum of the tier percents bought. For example, it shows "60%" after buying 20 and then
        /// 40.
        /// </summary>
        public int buyedCount = 0;
        /// <summary>
        /// The BuyItem listener now on the button, kept so it can be removed before a new one is
        /// added.
        /// </summary>
        private UnityEngine.Events.UnityAction OnClickAction;

        private void Awake()
        {
            Initialize();
        }

        private void OnEnable()
        {
            UpdateUI();
        }

        protected override void Initialize()
        {
            // The first child of buttonImage must carry an Image; that Image's color is what
            // UpdateUIState tints.
            _buttonText = buttonImage.transform.GetChild(0).GetComponent<Image>();
            _defaultTextColor = _buttonText.color;
            base.Initialize();

            if (PriceText)
            {
                _defaultPriceTextColor = PriceText.color;
            }
            
            UpdateUI();
        }

        public override void UpdateUI()
        {
            if(PriceText)
            {
                PriceText.text = string.Format("{0}$", cost);
                PriceText.color = (PlayerState.Instance.PlayerMoney >= cost) ? WeaponShopController.Instance.buttonSprites.colors.canByeColorForMoneyImage : WeaponShopController.Instance.buttonSprites.colors.canNotByeColorForMoneyImage;
            }

            // Max groups stay buyable while tiers remain, Armor and Health only while below their
            // maximum, and Grenade always. The value none changes nothing here.
            switch (groupName)
            {
                case BaseShopGroup.MaxArmor:
                    UpdateUIState(() => buyedCategory < percentValues.Count);
                    break;
                case BaseShopGroup.MaxHealth:
                    UpdateUIState(() => buyedCategory < percentValues.Count);
                    break;
                case BaseShopGroup.Armor:
                    UpdateUIState(() => PlayerState.Instance.CurrentArmor < PlayerState.Instance.MaxArmor);
                    break;
                case BaseShopGroup.Health:
                    UpdateUIState(() => PlayerState.Instance.CurrentHealth < PlayerState.Instance.MaxHealth);
                    break;
                case BaseShopGroup.MaxCartridges:
                    UpdateUIState(() => buyedCategory < percentValues.Count);
                    break;
                case BaseShopGroup.Grenade:
                    UpdateUIState(() => true);
                    break;
            }

            // Runs after the group check, so an unaffordable item ends with the cannot-buy sprite
            // instead of the select sprite UpdateUIState set.
            if (PlayerState.Instance.PlayerMoney < cost)
            {
                if (OnClickAction != null)
                {
                    button.onClick.RemoveListener(OnClickAction);
                }

                buttonImage.sprite = WeaponShopController.Instance.buttonSprites.cannotBuySprite;
            }
        }

        protected override void BuyItem()
        {
            // Applies the next tier as a share of a base value, then advances the tier whatever
            // happens. With base 200 and tier 20, 200 / 100 * 20 = 40 is passed on, and the int
            // cast cuts off any fraction. Past the last tier percent is 0, so the handler gets 0,
            // or is not called if the base is also 0.
            System.Action<System.Action<int>, double> handler = (recoveryValueHandler, from) =>
            {
                int percent = percentValues.ElementAtOrDefault(buyedCategory);

                if (percent != 0 || from != 0)
                {
                    buyedCount += percent;

                    double recoveryValue = (from / 100f) * percent;
                    recoveryValueHandler?.Invoke((int)recoveryValue);
                }

                buyedCategory++;
            };

            PlayerState playerState = PlayerState.Instance;

            // Without enough money nothing is charged; the UI is refreshed to show the item as
            // unaffordable.
            if (playerState.PlayerMoney < cost)
            {
                UpdateUI();
                return;
            }

            switch (groupName)
            {
                case BaseShopGroup.MaxArmor:
                    handler(playerState.ChangeMaxArmorAmount, playerState.GetBaseMaxArmorValue());
                    break;
                case BaseShopGroup.MaxHealth:
                    handler(playerState.ChangeMaxHealthAmount, playerState.GetBaseMaxHealthValue());
                    break;
                case BaseShopGroup.Armor:
                    // Armor and Health pass the full maximum to the player's methods.
                    playerState.ChangeArmorAmount(playerState.MaxArmor);
                    break;
                case BaseShopGroup.Health:
                    playerState.TakeHealing(playerState.MaxHealth);
                    break;
                case BaseShopGroup.MaxCartridges:
                    // Steps through the tiers like handler, but the raw percent goes to the ammo
                    // booster, and a 0 past the last tier is not passed on.
                    int percent = percentValues.ElementAtOrDefault(buyedCategory);

                    if (percent != 0)
                    {
                        buyedCount += percent;
                        PlayerController.Instance.UpdateAmmoBooster(percent);
                    }

                    buyedCategory++;
                    break;
                case BaseShopGroup.Grenade:
                    WeaponShopController.Instance.Inventory.ChengeGrenadesAmount(1);
                    break;
            }

            // Charged only after the effect is applied; the base call then refreshes the shop's
            // items.
            PlayerState.Instance.ChangeMoneyAmount(-cost);
            WeaponShopController.Instance.DisplayCurrentMoneyAmount();
            base.BuyItem();
        }

        private void UpdateUIState(System.Func<bool> predicate)
        {
            // The bought total is shown in both branches.
            UpdateTextLable(BuyedLable, string.Format("{0}%", buyedCount));

            // Offered only when the group allows it and money covers the cost, as with 1500 money
            // against a cost of 1500.
            if (predicate.Invoke() && PlayerState.Instance.PlayerMoney >= cost)
            {
                UpdateTextLable(BuyLable, string.Format("+{0}%", percentValues.ElementAtOrDefault(buyedCategory)));

                if (OnClickAction != null)
                {
                    button.onClick.RemoveListener(OnClickAction);
                }

                // Removing the old listener first keeps a single BuyItem call per click.
                OnClickAction = BuyItem;
                button.onClick.AddListener(OnClickAction);
                
                if(buttonImage)
                {
                    buttonImage.sprite = WeaponShopController.Instance.buttonSprites.buySprite;
                }

                if(_buttonText)
                {
                    _buttonText.color = WeaponShopController.Instance.buttonSprites.colors.canByeColor;
                }
            }
            else
            {
                if (OnClickAction != null)
                {
                    button.onClick.RemoveListener(OnClickAction);
                }
                
                if(buttonImage)
                {
                    buttonImage.sprite = WeaponShopController.Instance.buttonSprites.selectSprite;
                }

                if(_buttonText)
                {
                    _buttonText.color = WeaponShopController.Instance.buttonSprites.colors.canNotByeColor;
                }

                // The buy label shows 0 when the item cannot be bought.
                UpdateTextLable(BuyLable, string.Format("{0}", 0));
            }
        }

        private void UpdateTextLable(Text text, string newLable)
        {
            // Missing or disabled labels are left untouched.
            if(text && text.enabled)
            {
                text.text = newLable;
            }
        }
    }
}
