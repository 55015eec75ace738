/*
 * Resets this object's world rotation to identity every frame, so it stays upright whatever its
 * parent does.
 */
using UnityEngine;

namespace Solrovik
{
    public sealed class NoRotationPart : MonoBehaviour
    {
        private void Update() =>
            KeepZeroRotation();

        private void KeepZeroRotation() =>
            transform.rotation = Quaternion.identity;
    }
}
