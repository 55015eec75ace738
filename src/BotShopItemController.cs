/*
 * One bot button in the bot shop. BotShopController turns it on or off and drives its fill image
 * during a recharge. BuyBot only raises BotCreateShopCommand with the bot type and leaves the
 * purchase to its listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Solrovik
{
    public class BotShopItemController : BaseShopItem
    {
        [SerializeField]
        private BotTypes _botType;
        [SerializeField]
        private Button _button;
        [SerializeField]
        private Image _bgImage;
        [SerializeField]
        private Image _fillableImage;

        public event Action<BotTypes> BotCreateShopCommand;

        public BotTypes BotType
        {
            get { return _botType; }
        }

        public int BotIndex
        {
            get { return (int)BotType; }
        }

        public bool CanAfford
        {
            // Uses index BotIndex - 1, as BotShopController does. A price of 300 with 300 money
            // counts as affordable.
            get { return TeamsData.CurrentTeamsData.BotPrefabs[BotIndex - 1].Data.Price <= NetworkGameController.LocalPlayerState.PlayerMoney; }
        }

        public void BuyBot()
        {
            BotCreateShopCommand?.Invoke(BotType);
        }

        public override void UpdateUI()
        {
            //do nothing
        }

        public void ActivateButton()
        {
            _button.interactable = true;
            _bgImage.color = Color.white;
        }

        public void DeactivateButton()
        {
            _button.interactable = false;
            _bgImage.color = Color.gray;
            // Deactivating also empties the fill, so a recharge starts from an empty bar.
            _fillableImage.fillAmount = 0f;
        }

        public void UpdateImageFilling(float currentFilling)
        {
            _fillableImage.fillAmount = currentFilling;
        }

        public void CheckIfAvaliable()
        {
            // Checks only money, whereas BotShopController also requires IsNearFlag.
            if(CanAfford)
            {
                ActivateButton();
            }
            else
            {
                DeactivateButton();
            }
        }
    }
}
