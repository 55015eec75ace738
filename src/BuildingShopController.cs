using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Random = UnityEngine.Random;

namespace Solrovik
{
    public class BuildingShopController : Singleton<BuildingShopController>, WindowEntity, IInitialize
    {
        public GameObject shopInterface;
        public TMP_Text moneyAmountText;
        public bool _isOpen;

        [SerializeField]
        private GameObject _startTurret;

        private WindowController _duildingShopWindowController;
        private BuildingShopItem _selectedBuildingItem;
        private BuildingPlace[] _buildingPlaces;
        private bool _isPlayerAlive = true;
        private bool _canOpen;

        /// <summary>
        /// Delay for placing the start turret, in seconds.
        /// </summary>
        private const float TIME_TO_PLACE_START_TURRET = 0.1f;

        public event Action<GameObject> BuildingSelected;

        /// <summary>
        /// Setting a different non-null item is the purchase: with a building place ready, it raises
        /// BuildingSelected, deducts the cost and counts the structure; the window closes either
        /// way. Setting the same item again does nothing, and setting null only clears the
        /// selection.
        /// </summary>
        public BuildingShopItem SelectedItemButtonController
        {
            get { return _selectedBuildingItem; }

            set
            {
                if (value != _selectedBuildingItem)
                {
                    _selectedBuildingItem = value;

                    if (_selectedBuildingItem != null)
                    {
                        // Only a building that a place takes is paid for. BuildingShopItem greys out
                        // unaffordable buttons only when it is enabled.
                        if (_buildingPlaces.Any(x => x.IsReadyToPlace))
                        {
                            BuildingSelected?.Invoke(_selectedBuildingItem.ObjectForSale);
                            PlayerState.Instance.ChangeMoneyAmount(-_selectedBuildingItem.BuildingCost);
                            StatisticsManager.IncreaseStructuresBuiltStatistic(1);
                        }
                        _duildingShopWindowController.CloseWindow();
                    }
                }
            }
        }

        public GameObject StartTurret
        {
            get { return _startTurret; }
        }

        /// <summary>
        /// Opening or closing runs only when the value actually changes, so setting the current
        /// value again does not replay the open sound or re-lock control.
        /// </summary>
        public bool IsOpen
        {
            get { return _isOpen; }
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

        /// <summary>
        /// Every BuildingPlace in the scene is found once, here; places created later are not
        /// subscribed to.
        /// </summary>
        private void Awake()
        {
            // Set up once the network game has its local player, like the other shops.
            NetworkGameController.StartIinitialize += Initialize;
            _duildingShopWindowController = GetComponent<WindowController>();
            _buildingPlaces = FindObjectsOfType<BuildingPlace>();

            foreach (var buildingPlace in _buildingPlaces)
            {
                buildingPlace.ReadyToPlaceStateChanged += OnReadyToPlaceBuildingStateChanged;
            }
        }

        /// <summary>
        /// The money text is refreshed every frame even while the shop is hidden.
        /// </summary>
        private void Update()
        {
            DisplayCurrentMoneyAmount();
        }

        private void OnDestroy()
        {
            NetworkGameController.StartIinitialize -= Initialize;
            foreach (var buildingPlace in _buildingPlaces)
            {
                buildingPlace.ReadyToPlaceStateChanged -= OnReadyToPlaceBuildingStateChanged;
            }
        }

        /// <summary>
        /// Subscribes to PlayerState, so it must run after PlayerState.Instance exists.
        /// </summary>
        public void Initialize()
        {
            PlayerState.Instance.IsAliveCallback += CheckIsAlivePlayer;
        }

        /// <summary>
        /// Only a building place reporting ready lets the shop open; the last place to report
        /// decides the value.
        /// </summary>
        private void OnReadyToPlaceBuildingStateChanged(bool isReady)
        {
            _canOpen = isReady;
        }

        private void CheckIsAlivePlayer(bool isAlive)
        {
            _isPlayerAlive = isAlive;

            if (!_isPlayerAlive)
            {
                IsOpen = false;
            }
        }

        /// <summary>
        /// A dead player gets nothing, and the shop stays shut, so a later open is a change. With
        /// no ready place the window is closed at once, but _isOpen stays true, so IsOpen = true
        /// will not retry until it has been set false.
        /// </summary>
        public void OpenShop()
        {
            if (!_isPlayerAlive)
            {
                _isOpen = false;
                return;
            }

            if (!_canOpen)
            {
                _duildingShopWindowController.CloseWindow();
                return;
            }

            Enable();
            HUDController.Instance.PlayShopOpenSound();
            // Player control is locked and the cursor freed while the shop is open; CloseShop
            // restores only the weapon.
            PlayerController.Instance.IsControlLocked = true;
            shopInterface.SetActive(true);
            Cursor.lockState = CursorLockMode.Confined;
            Cursor.visible = true;
        }

        public void CloseShop()
        {
            Disable();
            shopInterface.SetActive(false);
        }

        private void Enable()
        {
            if (PlayerController.Instance.CurrentWeapon != null)
                PlayerController.Instance.CurrentWeapon.enabled = false;

            DisplayCurrentMoneyAmount();
        }

        private void DisplayCurrentMoneyAmount()
        {
            // "#,0.00" gives two decimals with group separators from NumberFormats.SpacedNumber,
            // e.g. 12500 shows as "12 500.00" if that format uses a space.
            moneyAmountText.text = PlayerState.Instance.PlayerMoney.ToString("#,0.00", NumberFormats.SpacedNumber);
        }

        private void Disable()
        {
            if (PlayerController.Instance.CurrentWeapon != null)
                PlayerController.Instance.CurrentWeapon.enabled = true;
        }
    }
}
