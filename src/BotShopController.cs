/*
 * Runs the bot purchase window for the local player. Awake subscribes Initialize to the network
 * start event, and Initialize then binds the player's life, money and spawner events. Setting
 * IsOpen to true locks controls and the weapon, then turns on each bot button that money and
 * IsNearFlag allow. Creating a bot greys every button and starts a one-second fill on the buttons
 * that are affordable at that moment. When the fill ends, each button is checked again; checks
 * from money changes or from opening are skipped until then.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Solrovik
{
    public class BotShopController : Singleton<BotShopController>, WindowEntity, IInitialize 
    {
        /// <summary>
        /// Seconds the recharge fill takes to go from 0 to 1.
        /// </summary>
        private const float RECHARGE_DELAY = 1f;

        [SerializeField]
        private List<BotShopItemController> _shopItems;

        /// <summary>
        /// Buttons that were affordable when the last recharge began; only these get the fill
        /// animation. A new list replaces it on each recharge.
        /// </summary>
        private List<BotShopItemController> _rechargingItems;
        private bool _isPlayerAlive = true;

        public bool _isOpen;
        public GameObject shopInterface;
        public Text moneyAmountText;

        private PlayerState _player;
        private NpcSpawnerController _playerSpawner;
        private EntityInventoryController _inventory;
        private Tween _buttonsTween;
        /// <summary>
        /// True from a new bot until the recharge tween completes. While it is set, opening the
        /// shop and money changes leave the buttons as they are.
        /// </summary>
        private bool _isRecharging;

        public List<BotShopItemController> RegisteredShopItems
        {
            get { return _shopItems; }
        }

        public bool IsOpen
        {
            get { return _isOpen; }
            // Only a real change calls OpenShop or CloseShop, so setting the same value again does
            // nothing. OpenShop may put _isOpen back to false.
            set
            {
                if (_isOpen != value)
                {
                    _isOpen = value;

                    if (_isOpen)
                    {
                        OpenShop();
                    }
                    else
                    {
                        CloseShop();
                    }
                }
            }
        }

        public EntityInventoryController Inventory
        {
            get { return _inventory; }
            private set { _inventory = value; }
        }

        private void Awake()
        {
            NetworkGameController.StartIinitialize += Initialize;
        }

        /// <summary>
        /// Before Initialize has run, _player and _playerSpawner are null and only the start event
        /// is left.
        /// </summary>
        private void OnDestroy()
        {
            if (_player != null)
            {
                _player.IsAliveCallback -= CheckIsAlivePlayer;
                _player.MoneyAmountChanged -= OnPlayerMoneyChanged;
                _playerSpawner.NewBotCreated -= OnNewBotCreated;
            }
            NetworkGameController.StartIinitialize -= Initialize;
        }

        private void Update()
        {
            // Refreshed every frame while open, so money changes appear without waiting for an
            // event.
            if (IsOpen)
            {
                DisplayCurrentMoneyAmount();
            }
        }

        public void OpenShop()
        {
            // A dead player's shop stays shut, so a later open is a change.
            if (!_isPlayerAlive)
            {
                _isOpen = false;
                return;
            }

            Enable();
            HUDController.Instance.PlayShopOpenSound();
            PlayerController.Instance.IsControlLocked = true;
            shopInterface.SetActive(true);
            Cursor.lockState = CursorLockMode.Confined;
            Cursor.visible = true;
            CheckBotsAvaliable();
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
            // Reads PlayerState.Instance rather than _player, so it works before Initialize. For
            // example, 250 shows as "250 $".
            moneyAmountText.text = PlayerState.Instance.PlayerMoney.ToString() + " $";
        }

        public void UpdateUIShopItems()
        {
            // A null or empty list leaves nothing to refresh.
            if(_shopItems == null || _shopItems.Count <= 0)
            {
                return;
            }

            _shopItems.ForEach(shopitem => { if (shopitem != null) shopitem.UpdateUI(); });
        }

        /// <summary>
        /// фул инит
        /// </summary>
        public void Initialize()
        {
            _player = NetworkGameController.LocalPlayerState;
            _player.IsAliveCallback += CheckIsAlivePlayer;
            _player.MoneyAmountChanged += OnPlayerMoneyChanged;
            _playerSpawner = _player.GetComponent<NpcSpawnerController>();
            _playerSpawner.NewBotCreated += OnNewBotCreated;
            // Inventory stays null until this runs.
            Inventory = FindObjectOfType<EntityInventoryController>();
            DisplayCurrentMoneyAmount();
        }

        private void CheckIsAlivePlayer(bool isAlive)
        {
            _isPlayerAlive = isAlive;

            if (!_isPlayerAlive)
            {
                IsOpen = false;
            }
        }

        private void Enable()
        {
            // The current weapon's component stays off while the shop is open; Disable turns it
            // back on when it closes.
            if (PlayerController.Instance.CurrentWeapon != null)
                PlayerController.Instance.CurrentWeapon.enabled = false;
            
            DisplayCurrentMoneyAmount();
        }

        private void Disable()
        {
            if (PlayerController.Instance.CurrentWeapon != null)
                PlayerController.Instance.CurrentWeapon.enabled = true;
        }

        private void CheckBotsAvaliable()
        {
            if (!_isRecharging)
            {
                foreach (BotShopItemController item in RegisteredShopItems)
                {
                    CheckIfBotAvaliable(item);
                }
            }
        }

        /// <summary>
        /// проверка продаваемых ботов
        /// </summary>
        /// <param name="botButton">кнопка с ботом</param>
        private void CheckIfBotAvaliable(BotShopItemController botButton)
        {
            // The prefab index is the bot type's number minus one, so a type with value 1 reads
            // BotPrefabs[0]. A button is turned off when the price exceeds the money or the player
            // is not near a flag; money equal to the price is enough.
            if (TeamsData.CurrentTeamsData.BotPrefabs[(int)botButton.BotType - 1].Data.Price > _player.PlayerMoney || !_playerSpawner.IsNearFlag)
            {
                botButton.DeactivateButton();
                return;
            }

            botButton.ActivateButton();
        }

        private void OnPlayerMoneyChanged(int money)
        {
            if (!_isRecharging)
            {
                CheckBotsAvaliable();
            }
        }

        private void OnNewBotCreated()
        {
            // Set first, so money changes during the recharge cannot turn buttons back on early.
            _isRecharging = true;

            foreach(BotShopItemController item in RegisteredShopItems)
            {
                item.DeactivateButton();
            }

            StartRecharging();
        }

        #region RECHARGE

        private void StartRecharging()
        {
            _rechargingItems = new List<BotShopItemController>();

            foreach (BotShopItemController item in RegisteredShopItems)
            {
                // Affordability is judged once, here. Buttons left out keep an empty fill until
                // the recharge ends.
                if(item.CanAfford)
                {
                    _rechargingItems.Add(item);
                }
            }

            // A recharge still running is dropped, so its end cannot cut the new one short.
            _buttonsTween.Kill();
            _buttonsTween = DOVirtual.Float(0, 1, RECHARGE_DELAY, UpdateImageFilling).OnComplete(OnRechargingEnded);
        }

        private void UpdateImageFilling(float value)
        {
            // The tween calls this every frame with a value from 0 to 1, which becomes each
            // recharging button's fill amount.
            foreach(BotShopItemController item in _rechargingItems)
            {
                item.UpdateImageFilling(value);
            }
        }

        /// <summary>
        /// The end of recharge checks money and IsNearFlag, like every other availability check.
        /// </summary>
        private void OnRechargingEnded()
        {
            _buttonsTween.Kill();

            foreach(BotShopItemController item in RegisteredShopItems)
            {
                CheckIfBotAvaliable(item);
            }

            // From here on, money changes and opening the shop run availability checks again.
            _isRecharging = false;
        }

        #endregion
    }
}
