/*
 * Tracks a building's health, takes damage only on the controlling side and tears the building
 * down when health runs out. Each hit lowers health. Once health is below half, the building turns
 * weak and raises the half-health event. At zero or below, one destroying coroutine detaches the
 * listed children and waits a switchable building's delay if there is one. It then destroys the
 * object over the network as host, or locally offline. Destruction raises the died and destroy
 * events, and the resale price scales the cost by the remaining health share.
 */
using System;
using System.Collections;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;

namespace Solrovik
{
	public sealed class BuildingState : MonoBehaviour, ITakeDamage, IPunObservable
	{
		#region Constants
		/// <summary>
		/// Seconds that detached children live after they are released.
		/// </summary>
		private const float CHILDREN_LIFE_TIME = 4.0f;
		#endregion //CONSTANTS
		
		#region Fields
		[Header("Setting For Building")] 
		[SerializeField] private AudioSource audioSourse;
		[SerializeField] private AudioClip endOfBuildingSound;
		[SerializeField] private int _maxHealth;
		[SerializeField] private int _startHealth;
		[SerializeField] private int _cost;
		[SerializeField] private bool _isUnbreakable;
		/// <summary>
		/// Children released from the building when it is destroyed, so they briefly outlive it.
		/// </summary>
		[SerializeField] private Transform[] _detachChildrenIfDestroy = Array.Empty<Transform>();
		
		private ITargetable _target;
		/// <summary>
		/// Stored so the destroying coroutine starts only once, however many hits land while it
		/// waits.
		/// </summary>
		private IEnumerator _IDestroying;
		private PhotonView _buildingView;
		
		private int _currentHealth;
		private bool _isWeak;
		#endregion //FIELDS

		#region Events
		public UnityEvent OnHalfHealthEvent = new UnityEvent();
		public UnityEvent OnDestroyEvent = new UnityEvent();
		public event Action<ITakeDamage> Died;
		#endregion //EVENTS

		#region Properties
		public PhotonView BuildingView => _buildingView;
		/// <summary>
		/// The player the building belongs to, credited with its explosion: the local player
		/// unless one is set.
		/// </summary>
		public PlayerState owner
		{
			get => _owner != null ? _owner : NetworkGameController.LocalPlayerState;
			set => _owner = value;
		}
		private PlayerState _owner;

		public Transform DamagableTransform => transform;
		public ITargetable Target => _target;

		/// <summary>
		/// The cast avoids integer division, e.g. 30 of 120 gives 0.25.
		/// </summary>
		public float CurrentHealthPart => (float)CurrentHealth / MaxHealth;
		public int MaxHealth => _maxHealth;
		public int CurrentHealth => _currentHealth;
		public int Cost => _cost;
		public bool IsAlive => CurrentHealth > 0;
		public bool IsHitBox => false;
		public bool IsUnbreakable => _isUnbreakable;
		public bool IsWeak
		{
			get => _isWeak;
			private set
			{
				// The building turns weak only when health is strictly below the integer half. For
				// example, with 101 max that means below 50. Once weak, it never returns to false,
				// so the event fires at most once.
				if (_isWeak != value)
				{
					if (CurrentHealth < MaxHealth / 2)
					{
						_isWeak = true;
						OnHalfHealthEvent?.Invoke();
					}
				}
			}
		}

		public bool IsTurret => true;
		public bool IsDestroyed { get; private set; } = false;
		#endregion //PROPERTIES

		#region Methods
		public void TakeDamage(Damage damage)
		{
			// Unbreakable buildings and every side but the main control ignore damage, so health
			// changes in one place only.
			if(IsUnbreakable || !NetworkMainController.IsMainControl)
				return;
			
			GetDamage(damage.DamageValue);
		}
		
		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			
		}
		#endregion //INTERFACES
		
		#region Unity Event Functions
		private void Awake() => Initialize();
		private void Update() 
		{
			
		}
		private void OnDestroy()
		{
			// The events fire before the flag is set, so listeners still see the building as not
			// destroyed.
			Died?.Invoke(this);
			OnDestroyEvent?.Invoke();
			IsDestroyed = true;
		}
		#endregion //UNITY_EVENT_FUNCTIONS
		
		#region Methods
		private void Initialize()
        {
			_target = GetComponent<ITargetable>();
			_buildingView = GetComponent<PhotonView>();
			_currentHealth = _startHealth;
        }

        private void GetDamage(int damage)
        {
	        _currentHealth -= damage;
					
	        if (!IsAlive)
	        {
		        // Later fatal hits find the coroutine already running and start nothing new.
		        if (_IDestroying is null)
		        {
			        _IDestroying = IDestroying();
			        StartCoroutine(_IDestroying);
		        }
	        }
	        else if (CurrentHealth <= MaxHealth / 2)
	        {
		        // The setter raises the half-health event once, when the building turns weak.
		        IsWeak = true;
	        }
        }
        
        /// <summary>
        /// Restores the maximum rather than the start health and leaves the weak flag as it is.
        /// </summary>
        public void RepairHealth() => _currentHealth = _maxHealth;

        public int GetCurrentPrice()
        {
	        // The cost is scaled by the remaining share and truncated, e.g. 75 of 100 health and a
	        // cost of 200 give 150.
	        return (int)((float)_currentHealth / (float)_maxHealth * Cost);
        }

        public void GetDamageEffect(GameObject effect) => Instantiate(effect, transform.position, Quaternion.identity);
        #endregion //METHODS

        #region Coroutines
        public IEnumerator IDestroying()
        {
            foreach (var child in _detachChildrenIfDestroy)
            {
	            child.SetParent(null);
                Destroy(child.gameObject, CHILDREN_LIFE_TIME);            
            }
            
            SwitchableBuilding sb = GetComponent<SwitchableBuilding>();

            if (sb != null)
            {
	            yield return new WaitForSeconds(sb.destroyDelay);
            }

            // The host destroys the object for everyone at once, offline play destroys it locally,
            // and a non-host client destroys nothing here.
            if (NetworkMainController.IsHost)
            {
                NetworkGameController.DestroyNetObject(gameObject, 0.0f);
            }
            else if(!NetworkMainController.IsPlayingNet)
            {
                Destroy(gameObject);
            }
        }
		#endregion //COROUTINES
	}
}
