using System;
using UnityEngine;

namespace Solrovik
{
    /// <summary>
    /// How a weapon kicks the view shot after shot in a burst.
    /// </summary>
    [CreateAssetMenu(fileName = "Weapon Spread Data", menuName = "Create Weapon Spread Data", order = 0)]
    public class WeaponSpreadData : ScriptableObject
    {
        public enum SpreadTypes
        {
            Default,
            FromSprint,
            FromAim
        }

        public SpreadData spreadData = new SpreadData();

        [Serializable]
        public class SpreadData
        {
            /// <summary>
            /// Per shot of a burst: x is the widest sideways kick, y the upward kick, in degrees.
            /// </summary>
            public Vector2[] deltaSpread = new Vector2[0];
            /// <summary>
            /// Seconds after the last shot before the view settles.
            /// </summary>
            public float weaponStabilizationTimer = 0.5f;
            public float sprintMultiplier = 2f;
            public float aimMultiplier = 0.5f;

            /// <summary>
            /// Turns the body sideways by a random part of the shot's kick and the camera up by
            /// its kick, and adds the shift to the spreading so far.
            /// </summary>
            public void ShiftBySpread(SpreadTypes spreadType, int spreadCount, MouseLook cameraLook, MouseLook playerLook, ref Vector3 spreading)
            {
                var multiplier = spreadType == SpreadTypes.FromSprint ? sprintMultiplier : spreadType == SpreadTypes.FromAim ? aimMultiplier : 1f;
                var kick = deltaSpread[spreadCount] * multiplier;
                var shift = new Vector3(UnityEngine.Random.Range(-kick.x, kick.x), kick.y, 0f);
                playerLook.RotationX += shift.x;
                cameraLook.RotationY -= shift.y;
                spreading += shift;
            }
        }
    }
}
