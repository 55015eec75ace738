/*
 * Base for shop entries tied to the weapon shop. Subclasses call Initialize to register with
 * WeaponShopController, and BuyItem after a purchase asks that shop to refresh its items.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
    public abstract class BaseShopItem : MonoBehaviour
    {
        public abstract void UpdateUI();
        
        protected virtual void BuyItem()
        {
            // Unity's bool cast is false for a missing or destroyed object, so with no weapon shop
            // present nothing is called.
            if((bool)WeaponShopController.Instance)
            {
                WeaponShopController.Instance.UpdateUIShopItems();
            }
        }

        protected virtual void Initialize()
        {
            // Registers with the shop, which then updates and lists this item.
            if ((bool)WeaponShopController.Instance)
            {
                WeaponShopController.Instance.RegisterShopItem(this);
            }
        }
    }
}
