/*
 * Asset listing the network prefabs. NetworkMainController loads it from Resources by its type
 * name and registers each prefab in Photon's pool under its object name.
 */
using UnityEngine;

namespace Solrovik
{
    [CreateAssetMenu(fileName = "NetworkPrefabsHolder", menuName = "Create Network Prefabs Holder", order = 0)]
	public sealed class NetworkPrefabsHolder : ScriptableObject
	{
		[SerializeField]
		private GameObject[] _networkPrefabs;
		public GameObject[] NetworkPrefabs => _networkPrefabs;
	}
}
