/*
 * Asset listing the blood decal prefabs that a painter picks from at random.
 */
using UnityEngine;

namespace Solrovik
{
    [CreateAssetMenu(fileName = "Blood Points Data",
        menuName = "Create Blood Points Data", order = 5)]
    public class BloodData : ScriptableObject
    {
        public GameObject[] bloodPointPrefabs = new GameObject[0];
    }
}
