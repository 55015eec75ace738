/*
 * Component with no fields or behaviour; on its own it does nothing.
 */
using UnityEngine;

namespace Solrovik {
    public sealed class SceneCameraSearch : MonoBehaviour
    {
    }
}
