/*
 * Runs a grenade throw for one player. ThrowGrenade spends one grenade from the inventory, shows
 * this object and hides the current weapon. GenerateGrenade spawns and launches the grenade and,
 * in a network game, sends an event. EndThrowing restores the weapon and the weapon selector.
 * Copies belonging to remote players subscribe to that event in Initialize and spawn a matching
 * grenade from their own spawn point.
 */
using UnityEngine;

namespace Solrovik
{
    public class GrenadeThrower : MonoBehaviour, IInitialize
    {
        public Transform grenageSpawnPoint;
        public GrenadeController grenadePrefab;
        public float throwForce = 10f;
        public float startFlyingAngle = 30f;

        private EntityInventoryController _inventory;

        public bool IsThrowingNow { get; private set; }

        public AudioClip onGrenadeActivateSound;
        public AudioClip onGrenadeTrowingSound;
        public AudioSource audioSource;

        private PlayerController _playerController;
        private PlayerState _playerState;

        public void Initialize()
        {
            _playerController = transform.root.GetComponent<PlayerController>();
            _playerState = transform.root.GetComponent<PlayerState>();
            // Only instances whose view is not the local player's listen for network throws; the
            // local player spawns its grenade in GenerateGrenade.
            if (!_playerState.PlayerView.IsMine)
                NetworkMainController.PlayerThrewGrenade += OnThrewGrenadeOverNet;
        }

        private void OnDestroy()
        {
            NetworkMainController.PlayerThrewGrenade -= OnThrewGrenadeOverNet;
        }

        private void OnThrewGrenadeOverNet(int playerIndex)
        {
            // The event carries the thrower's actor number, so each remote copy reacts only to its
            // own player's throws.
            if (playerIndex == _playerState.PlayerView.Owner.ActorNumber)
            {
                var grenade = Instantiate(grenadePrefab, grenageSpawnPoint.position, grenageSpawnPoint.rotation);
                grenade.Owner = _playerState;
                // Adding tan(angle) times up to forward tilts the throw up by startFlyingAngle; at
                // 30 degrees that is forward plus about 0.577 up.
                Vector3 throwDirection = _playerController.MainCamera.transform.forward + Mathf.Tan(startFlyingAngle * Mathf.Deg2Rad) * _playerController.MainCamera.transform.up;
                grenade.AddForceToGrenade(throwDirection, throwForce);
            }
        }

        public void ThrowGrenade()
        {
            if (_inventory == null)
                _inventory = FindObjectOfType<EntityInventoryController>();

            // With no grenades left nothing changes and IsThrowingNow stays false.
            if (_inventory.grenadesNumber > 0)
            {
                IsThrowingNow = true;
                _inventory.ChengeGrenadesAmount(-1);
                gameObject.SetActive(true);
                NetPlayerSingleton<PlayerController>.Instance.CurrentWeapon.gameObject.SetActive(false);
                Singleton<WeaponSelector>.Instance.enabled = false;
            }
        }

        public void GenerateGrenade()
        {
            // Hides the spawn point's parent, then spawns at the spawn point; EndThrowing makes
            // that parent active again.
            grenageSpawnPoint.parent.gameObject.SetActive(false);
            var grenade = Instantiate(grenadePrefab, grenageSpawnPoint.position, grenageSpawnPoint.rotation);
            grenade.Owner = _playerState;
            // Unlike the network path, this direction comes from Camera.main rather than the
            // player controller's camera.
            Vector3 throwDirection = Camera.main.transform.forward + Mathf.Tan(startFlyingAngle * Mathf.Deg2Rad) * Camera.main.transform.up;
            grenade.AddForceToGrenade(throwDirection, throwForce);
            if (NetworkMainController.IsPlayingNet)
                NetworkMainController.CallSimplePhotonEvent(NetworkMainController.PLAYER_THREW_GRENADE, _playerState.PlayerView.Owner.ActorNumber);
        }

        public void EndThrowing()
        {
            gameObject.SetActive(false);
            grenageSpawnPoint.parent.gameObject.SetActive(true);
            NetPlayerSingleton<PlayerController>.Instance.CurrentWeapon.gameObject.SetActive(true);
            Singleton<WeaponSelector>.Instance.enabled = true;
            IsThrowingNow = false;
        }

        public void OnGrenadeActivate()
        {
            audioSource.clip = onGrenadeActivateSound;
            audioSource.Play();
        }

        public void OnGrenadeTrowing()
        {
            audioSource.clip = onGrenadeTrowingSound;
            audioSource.Play();
        }
    }
}
