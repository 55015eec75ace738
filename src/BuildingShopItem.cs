/*
 * One button in the building shop that sells a BuildingState prefab. Awake writes the cost label
 * and hooks up the click. Each time the button is enabled, it becomes interactable only if the
 * player's money covers the cost.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Solrovik
{
    public sealed class BuildingShopItem : MonoBehaviour
    {
        [SerializeField]
        private BuildingState _objectForSale;
        [SerializeField]
        private TMP_Text _costText;

        private Button button;

        public GameObject ObjectForSale
        {
            get { return _objectForSale.gameObject; }
        }

        public TMP_Text CostText
        {
            get { return _costText; }
        }

        public int BuildingCost
        {
            get { return _objectForSale.Cost; }
        }

        private void OnEnable()
        {
            button.interactable = PlayerState.Instance.PlayerMoney < BuildingCost ? false : true;
        }

        private void Awake()
        {
            Initialize();
        }

        private void Initialize()
        {
            button = GetComponent<Button>();
            // Always shows two decimals, with grouping set by NumberFormats.SpacedNumber.
            CostText.text = BuildingCost.ToString("#,0.00", NumberFormats.SpacedNumber);
            button = GetComponent<Button>();
            button.onClick.AddListener(SelectObjectForBuilding);
        }

        public void SelectObjectForBuilding()
        {
            // Clearing first makes the controller see a change even if this item was chosen last,
            // because its setter ignores the same value. So every click reaches the purchase step
            // again.
            BuildingShopController.Instance.SelectedItemButtonController = null;
            BuildingShopController.Instance.SelectedItemButtonController = this;
        }
    }
}
