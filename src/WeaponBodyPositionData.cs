using UnityEngine;

namespace Solrovik
{
    /// <summary>
    /// Where the arms holding a weapon sit under the camera.
    /// </summary>
    [CreateAssetMenu(fileName = "Weapon Body Position Data", menuName = "Create Weapon Body Position Data", order = 0)]
    public class WeaponBodyPositionData : ScriptableObject
    {
        [SerializeField] private Vector3 _bodyPosition;
        [SerializeField] private Vector3 _bodyEulers;

        public Vector3 BodyPosition => _bodyPosition;
        public Vector3 BodyEulers => _bodyEulers;
    }
}
