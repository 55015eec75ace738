/*
 * Turns a building into a mine. When a collider whose root is tagged Enemy enters while the mine
 * is working, the mine damages itself by its MaxHealth. The listener on its BuildingState destroy
 * event then makes the explosion and plays a detached sound that is destroyed after
 * effectLifeTime.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Solrovik
{
    public class MineController : SwitchableBuilding
    {
        public GameObject explosionEffect;
        public Vector3 explosionOffset = Vector3.zero;
        public float explosionRadius = 5.0f;

        public int damage = 1;
        public float effectLifeTime = 10.0f;

        public UnityEvent OnDestroyEvent = new UnityEvent();

        private BuildingState _buildingState;

        private int _baseDamage;
        
        private void Awake()
        {
            _baseDamage = damage;
            
            _buildingState = GetComponent<BuildingState>();
            // Without a BuildingState, no destroy listener is added and the trigger does nothing.
            if (_buildingState != null)
            {
                _buildingState.OnDestroyEvent.AddListener(MakeExplosion);
            }
        }
        
        private void OnTriggerEnter(Collider other)
        {
            if (other.transform.root.gameObject.CompareTag("Enemy") && IsWorking)
            {
                // The explosion is not made here. It is made only by the OnDestroyEvent listener
                // added in Awake.
                _buildingState?.TakeDamage(new Damage(_buildingState.MaxHealth));
            }
        }

        private void MakeExplosion()
        {
            ExplosionController.MakeExplosion(explosionEffect,
                transform.position + explosionOffset,
                explosionRadius,
                damage,
                effectLifeTime,
                _buildingState.owner);

            // The sound is optional. Detaching it lets it keep playing after the mine is gone, and
            // it is destroyed after effectLifeTime.
            var mineSFX = GetComponentInChildren<AudioSource>();
            if (mineSFX != null)
            {
                mineSFX.transform.SetParent(null);
                mineSFX.Play();
                Destroy(mineSFX.gameObject, effectLifeTime);
            }
        }
    }
}
