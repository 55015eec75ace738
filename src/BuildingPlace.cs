/*
 * Marks a spot that holds at most one building and decides when the local player may place one
 * there. The local player's character entering or leaving the trigger sets a nearness flag. Each
 * such change recomputes a ready state that shows a preview child and raises an event. Placement
 * requests come from the shop singleton's selection event and from commanders' turret commands,
 * and both paths create the building as a child, which happens only outside network play. When the
 * building's destroy event fires, the spot is freed and readiness is recomputed.
 */
using UnityEngine;
namespace Solrovik
{
    [RequireComponent(typeof(Collider))]
    public sealed class BuildingPlace : MonoBehaviour, ITargetable
    {
        #region Constants
        /// <summary>
        /// Flags whose starting owner equals this team index get a starting turret when the scene
        /// loads.
        /// </summary>
        private const int PLAYER_TEAM_INDEX = 1;
        #endregion //CONSTANTS

        #region Fields

        [SerializeField]
        private Flag _flag;

        /// <summary>
        /// The preview shown only while placing is allowed.
        /// </summary>
        private Transform _turretView;
        private GameObject _building;
        private BuildingState _buildingState;
        private BuildingShopController _buildingShop;
        private CommanderController[] _commanders;

        private bool _isPlayerNear;
        private bool _isReadyToPlace;

        #endregion //FIELDS

        #region Events

        public event System.Action<bool> ReadyToPlaceStateChanged;

        #endregion //EVENTS

        #region Properties

        public ITakeDamage Damagable => null;

        public TargetType TargetType => TargetType.None;

        public Transform Transform => transform;

        public GameObject Building => _building;

        public BuildingState BuildingState => _buildingState;

        public Flag Flag => _flag;

        public int TeamId => _flag.TeamId;

        public bool IsPlayerNear => _isPlayerNear;

        public bool IsReadyToPlace
        {
            get => _isReadyToPlace;
            // Acts only on a real change, so the preview toggle and the event happen once per
            // transition.
            private set
            {
                if (value != _isReadyToPlace)
                {
                    _isReadyToPlace = value;
                    
                    _turretView.gameObject.SetActive(_isReadyToPlace);

                    ReadyToPlaceStateChanged?.Invoke(_isReadyToPlace);
                }
            }
        }

        #endregion //PROPERTIES

        #region Unity Event Functions

        private void Start()
        {
            // This must run before the starting turret is placed, because each new building is
            // moved to sibling index 0 and would then be child 0.
            _turretView = transform.GetChild(0);
            
            _buildingShop = Singleton<BuildingShopController>.Instance;
            // The true argument includes inactive commanders, so their commands are subscribed as
            // well.
            _commanders = FindObjectsOfType<CommanderController>(true);
            
            // This needs the preview and shop set above, since creating a building recomputes
            // readiness and toggles the preview.
            PlaceStartTurretForPlayer();
            SubscribeEvents();
        }

        private void OnTriggerEnter(Collider other)
        {
            // In network play only the locally owned character counts, so remote players pass
            // through without changing nearness.
            if (other.TryGetComponent(out PlayerState player))
            {
                if (NetworkMainController.IsPlayingNet)
                {
                    if (player.PlayerView.IsMine)
                    {
                        _isPlayerNear = true;
                    }
                }
                else
                {
                    _isPlayerNear = true;
                }
            }

            // Runs for any collider, but the setter ignores unchanged values, so other objects
            // raise no event.
            UpdateIsReadyToPlaceState();
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.TryGetComponent(out PlayerState player))
            {
                if (NetworkMainController.IsPlayingNet)
                {
                    if (player.PlayerView.IsMine)
                    {
                        _isPlayerNear = false;
                    }
                }
                else
                {
                    _isPlayerNear = false;
                }
            }

            UpdateIsReadyToPlaceState();
        }

        private void OnDestroy()
        {
            // Detaches from the shop singleton and the commanders, which would otherwise keep
            // calling into this destroyed place.
            UnsubscribeEvents();
        }

        #endregion //UNITY_EVENT_FUNCTIONS

        #region Methods

        private void SubscribeEvents()
        {
            _buildingShop.BuildingSelected += PlaceBuilding;
            
            for (int i = 0; i < _commanders.Length; i++)
            {
                // Entries that are null are skipped.
                if (_commanders[i] != null)
                {
                    _commanders[i].TurretCreateCommand += PlaceBuilding;
                }
            }
        }

        private void UnsubscribeEvents()
        {
            _buildingShop.BuildingSelected -= PlaceBuilding;
            
            for (int i = 0; i < _commanders.Length; i++)
            {
                if (_commanders[i] != null)
                {
                    _commanders[i].TurretCreateCommand -= PlaceBuilding;
                }
            }
        }

        private void PlaceStartTurretForPlayer()
        {
            if (_flag.StartingOwner == PLAYER_TEAM_INDEX)
            {
                CreateBuilding(_buildingShop.StartTurret);
            }
        }

        /// <summary>
        /// Every place receives the shop selection, so nearness of the player decides which place
        /// builds. An occupied spot ignores it.
        /// </summary>
        private void PlaceBuilding(GameObject prefab)
        {
            if (IsPlayerNear && Building == null)
            {
                CreateBuilding(prefab);
            }
        }
        
        /// <summary>
        /// The commander path needs no nearby player, only an id equal to this object's instance
        /// id, so only the targeted place builds.
        /// </summary>
        private void PlaceBuilding(int instanceId, GameObject prefab)
        {
            if (Building == null && instanceId == gameObject.GetInstanceID())
            {
                CreateBuilding(prefab);
            }
        }

        private void CreateBuilding(GameObject prefab)
        {
            // In network play nothing is created here, and the spot stays empty.
            if (!NetworkMainController.IsPlayingNet)
            {
                _building = Instantiate(prefab, transform.position, transform.rotation, transform);
                // Index 0 puts the building ahead of the preview child.
                _building.transform.SetSiblingIndex(0);
                _buildingState = _building.GetComponent<BuildingState>();

                // The spot frees itself when the building is destroyed.
                _buildingState.OnDestroyEvent.AddListener(OnBuildingGone);
                
                UpdateIsReadyToPlaceState();
            }
        }

        private void OnBuildingGone()
        {
            // The listener is removed before the references are cleared, because the state object
            // is about to go away.
            _buildingState.OnDestroyEvent.RemoveListener(OnBuildingGone);

            _building = null;
            _buildingState = null;

            UpdateIsReadyToPlaceState();
        }

        private void UpdateIsReadyToPlaceState()
        {
            // Ready means the local player is near, the spot is empty and the flag's team equals
            // the local player's team. For example, a flag of another team never becomes ready.
            IsReadyToPlace = _isPlayerNear &&
                              _building == null &&
                              _flag.TeamId == NetworkGameController.LocalPlayerController.TeamId;
        }

        #endregion //METHODS
    }
}
