/*
 * Turns a building into an explosive barrel. When its BuildingState raises OnDestroyEvent, an
 * explosion with the set effect, radius, damage and lifetime is made at the offset position on
 * behalf of the building's owner. A child AudioSource, if there is one, is then detached, played
 * and removed later. ExplodableEnemyElement is only looked up, and its presence is recorded in
 * _isEnemyPart.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Solrovik
{
    public sealed class BurrelController : SwitchableBuilding
    {
        public GameObject explosionEffect;
        public Vector3 explosionOffset = Vector3.zero;
        public float explosionRadius = 5.0f;

        public int damage = 1;
        public float effectLifeTime = 10.0f;
        public UnityEvent OnDestroyEvent = new UnityEvent();

        private BuildingState _buildingState;
        private ExplodableEnemyElement _explodableEnemyElement;
        
        private int _baseDamage;
        
        private bool _isEnemyPart;

        private void Awake()
        {
            _baseDamage = damage;
            
            // SwitchableBuilding requires a BuildingState, so one is present here and the destroy
            // listener can be attached in Awake without a null check.
            _buildingState = GetComponent<BuildingState>();
            _explodableEnemyElement = GetComponent<ExplodableEnemyElement>();

            if (_explodableEnemyElement != null)
            {
                _isEnemyPart = true;
            }
            
            _buildingState.OnDestroyEvent.AddListener(MakeExplosion);
        }
        
        

        private void MakeExplosion()
        {
            // ExplosionController scales this damage by distance and halves it for bodies on the
            // owner's team.
            ExplosionController.MakeExplosion(explosionEffect,
                transform.position + explosionOffset,
                explosionRadius,
                damage,
                effectLifeTime,
                _buildingState.owner);

            // The sound is optional, as for mines. The source is detached so it keeps playing after
            // the barrel is gone, then is destroyed after effectLifeTime.
            var burelSFX = GetComponentInChildren<AudioSource>();
            if (burelSFX != null)
            {
                burelSFX.transform.SetParent(null);
                burelSFX.Play();
                Destroy(burelSFX.gameObject, effectLifeTime);
            }
        } 
    } 
}
