/*
 * Editor-created asset holding decal prefabs, a particle prefab, decal sounds and a spawn-all
 * flag, all exposed through read-only properties; nothing here decides how they are used.
 */
using UnityEngine;

namespace Solrovik
{
    /// <summary>
    /// Adds a menu entry for creating this asset in the Unity editor.
    /// </summary>
    [CreateAssetMenu(fileName = "Decal Data", menuName = "Create Decal Data", order = 1)]
    public class DecalData : ScriptableObject
    {
        [SerializeField] private Transform[] _decalPrefabs;
        public Transform[] DecalPrefabs => _decalPrefabs;

        [SerializeField] private Transform _particlePrefab;
        public Transform ParticlePrefab => _particlePrefab;

        [SerializeField] private AudioClip[] _decalSounds;
        public AudioClip[] DecalSounds => _decalSounds;

        [SerializeField] private bool _doSpawnAll;
        public bool DoSpawnAll => _doSpawnAll;
    }
}
